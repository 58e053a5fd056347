/*
 * Restores health once per battle when a player's health fraction falls below a configured
 * threshold. Update watches health each frame, StartKnit marks the heal as spent and fills a pool
 * of health to hand out over a configured time, and Knit moves that pool into health a slice per
 * frame while spawning thread particles. ResetForBattle re-arms the trigger, and OnDisable throws
 * away whatever is left of the pool.
 */
using OtherverseCards.Core;
using OtherverseCards.Util;
using UnityEngine;

namespace OtherverseCards.Sections.KillLaKill
{
    public class KlkLifeFiber : MonoBehaviour
    {
        private Player player; private CharacterData data;
        private bool used;
        private float knitLeft; private float knitRate; private float threadTimer;

        private void Awake() { player = GetComponent<Player>(); data = GetComponent<CharacterData>(); }

        internal void ResetForBattle() { used = false; knitLeft = 0f; }

        private void Update()
        {
            if (data == null || data.dead || !data.isPlaying || data.maxHealth <= 0f) return;
            float frac = data.health / data.maxHealth;
            // A zero fraction does not trigger. Because the threshold is clamped to 0..1, a
            // configured value above 1 triggers on any damage. The used flag limits this to one
            // knit until ResetForBattle runs.
            if (!used && frac > 0f && frac < Mathf.Clamp01(KlkConfig.FiberKnitBelow.Value)) StartKnit();
            if (knitLeft > 0f) Knit();
        }

        private void StartKnit()
        {
            used = true;
            // The 0.05 second floor keeps the rate division below finite.
            float seconds = Mathf.Max(0.05f, KlkConfig.FiberKnitSeconds.Value);
            // For example, a share of 0.3 and max health 100 give a 30 health pool; over 2 seconds
            // that is 15 health per second.
            knitLeft = KnitShare(player) * data.maxHealth;
            knitRate = knitLeft / seconds;
            KlkLog.Once("knit", "Life Fiber knit triggered.");
            try
            {
                Sfx.Play("klk_knit", 0.9f, UnityEngine.Random.Range(0.96f, 1.05f));
                if (BodyVisibility.Visible(player))
                {
                    Fx.Ring(transform.position, 3.5f, 0.4f, KlkColors.Crimson, 0.35f);
                    Fx.Flash(transform.position, 2.2f, KlkColors.A(KlkColors.Hot, 0.7f), 0.2f);
                }
            }
            catch (System.Exception e) { KlkLog.WarnOnce("knitfx", "Knit visual: " + e.Message); }
        }

        private void Knit()
        {
            // Min stops the last frame from overshooting the pool. Healing follows
            // TimeHandler.deltaTime, while the thread timer below uses unscaled Time.deltaTime.
            float amount = Mathf.Min(knitLeft, knitRate * TimeHandler.deltaTime);
            knitLeft -= amount;
            // The pool is spent even when health is already at the cap, so healing past max health
            // is lost.
            data.health = Mathf.Min(data.maxHealth, data.health + amount);

            threadTimer -= Time.deltaTime;
            if (threadTimer <= 0f && BodyVisibility.Visible(player))
            {
                threadTimer = 0.05f;
                float r = Players.Radius(player);
                Vector2 pos = transform.position;
                Vector2 from = pos + UnityEngine.Random.insideUnitCircle.normalized * r * 3f;
                Fx.Drift(Fx.Sprite("klk_fiber", 0.5f, 0.5f) ?? Visuals.DotSprite, from, (pos - from) * 4f,
                    r * 1.4f, UnityEngine.Random.value < 0.3f ? KlkColors.White : KlkColors.Crimson, 0.25f, 0f, 18);
            }
        }

        private void OnDisable() { knitLeft = 0f; }

        /// <summary>
        /// The base share is clamped to 0..1. Each copy beyond the first adds the per-copy share,
        /// and the total is capped at the larger of base and max. Example: base 0.3, per copy 0.1,
        /// three copies give 0.5, cut to 0.4 when max is 0.4.
        /// </summary>
        internal static float KnitShare(Player p)
        {
            return Mathf.Min(Mathf.Clamp01(KlkConfig.FiberKnitHeal.Value)
                             + Mathf.Max(0f, KlkConfig.FiberKnitPerCopy.Value) * (Cards.Copies.Of<KlkLifeFiber>(p) - 1),
                             Mathf.Max(Mathf.Clamp01(KlkConfig.FiberKnitHeal.Value), Mathf.Clamp01(KlkConfig.FiberKnitMax.Value)));
        }
    }
}
