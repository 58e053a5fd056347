/*
 * Awakens Kamui when its owner blocks, then drains the owner's health while it lasts and draws a
 * crimson aura around them. On a block, the local owner calls TryAwaken, unless both blade
 * components are present. TryAwaken works out the duration and cooldown and applies them through
 * the static KlkRpcKamui, first locally and then on the other clients. Every client then sets the
 * same timers from its own Time.time and plays the effects. Update reads those timers each frame
 * to drain health and to draw the aura, which is built the first time it is shown.
 */
using OtherverseCards.Core;
using OtherverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace OtherverseCards.Sections.KillLaKill
{
    /// <summary>
    ///  Kamui awakens on a block: the blood-red eye, a flash and the alarm, visible to
    ///  everyone, then a constant health drain while it lasts.
    /// </summary>
    public class KlkKamui : BlockTechnique
    {
        /// <summary>
        /// All three are Time.time stamps. An awakeUntil of 0 means not awake, and a readyAt of 0
        /// means ready at once.
        /// </summary>
        private float awakeUntil;
        private float readyAt;
        private float awakeStart;

        private SpriteRenderer aura;
        private SpriteRenderer core;
        private readonly System.Collections.Generic.List<SpriteRenderer> threads = new System.Collections.Generic.List<SpriteRenderer>();
        private ParticleSystem mist;
        private float spin;
        private float sparkTimer;

        /// <summary>
        /// A dead owner counts as not awake, even when time remains.
        /// </summary>
        internal bool IsAwake { get { return Time.time < awakeUntil && data != null && !data.dead; } }

        internal float Remaining { get { return Mathf.Max(0f, awakeUntil - Time.time); }
        }

        /// <summary>
        /// Clearing readyAt as well lets the first block of a battle awaken right away.
        /// </summary>
        internal void ResetForBattle()
        {
            awakeUntil = 0f;
            readyAt = 0f;
            ShowAura(false);
        }

        /// <summary>
        /// With both KlkKamuiBlade and KlkScissorBlade attached, a block does not awaken Kamui. If
        /// Kamui is awakened some other way, the drain is scaled by KsBlood.
        /// </summary>
        internal bool Combo { get { return GetComponent<KlkKamuiBlade>() != null && GetComponent<KlkScissorBlade>() != null; } }

        internal bool Ready { get { return Time.time >= readyAt; } }

        protected override void OnBlock()
        {
            if (Combo) return;
            TryAwaken();
        }

        internal bool TryAwaken()
        {
            // Only the local, living owner can start it, and only off cooldown. The false result
            // tells callers nothing happened.
            if (!IsLocal || !Alive || Time.time < readyAt) return false;

            float seconds = Mathf.Max(0.5f, KlkConfig.KamuiSeconds.Value);
            if (GetComponent<KlkOverride>() != null) seconds += Mathf.Max(0f, KlkConfig.OvExtraSeconds.Value);
            // Example: 3 s of Kamui plus 2 s from KlkOverride gives 5 s. A 4 s cooldown setting is
            // raised to 5, so the cooldown never ends while Kamui is still awake.
            float cooldown = Mathf.Max(seconds, KlkConfig.KamuiCooldown.Value);

            KlkRpcKamui(player.playerID, seconds, cooldown);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(KlkKamui), "KlkRpcKamui", player.playerID, seconds, cooldown);
            KlkLog.Once("kamui", "Kamui awakened (" + seconds.ToString("0.#") + "s, damage x" + KlkConfig.KamuiDamage.Value.ToString("0.##") + ").");
            return true;
        }

        [UnboundRPC]
        public static void KlkRpcKamui(int playerID, float seconds, float cooldown)
        {
            Player owner = Players.ById(playerID);
            KlkKamui kamui = owner != null ? owner.GetComponent<KlkKamui>() : null;
            // Calls for a missing player, a player without this component or a dead player are
            // dropped before any timer changes.
            if (kamui == null || owner.data == null || owner.data.dead) return;
            if (!Players.IsLocal(owner.data)) KlkLog.Once("kamuirpc", "Received a Kamui awakening from another client.");

            kamui.awakeStart = Time.time;
            kamui.awakeUntil = Time.time + seconds;
            kamui.readyAt = Time.time + cooldown;
            // Timers are set before the effects, so a failure in the effects is logged and does
            // not undo the awakening.
            try { kamui.AwakenFx(); }
            catch (System.Exception e) { KlkLog.WarnOnce("kamuifx", "Kamui visual: " + e.Message); }
        }

        private void AwakenFx()
        {
            Vector2 at = transform.position;
            float radius = Players.Radius(player);

            Sfx.Play("klk_kamui", 1f, UnityEngine.Random.Range(0.97f, 1.04f), 0f);
            // The sound always plays; the visual effects are skipped while the body is hidden.
            if (!BodyVisibility.Visible(player)) return;

            // Sizes scale with radius / 0.53, so a radius of 0.53 gives a flash of 4.5 and a
            // radius of 1.06 gives 9.
            Fx.Flash(at, 4.5f * radius / 0.53f, KlkColors.A(KlkColors.Hot, 0.9f), 0.22f);
            Fx.Ring(at, 0.3f, 5f * radius / 0.53f, KlkColors.Crimson, 0.35f);
            Fx.Ring(at, 0.2f, 3.2f * radius / 0.53f, KlkColors.White, 0.25f);
            Sprite eye = Fx.Sprite("klk_eye", 0.5f, 0.5f);
            if (eye != null) Fx.Spawn(eye, at + Vector2.up * radius * 2.4f, 0f, 0.6f, 2.6f, Color.white, 0.6f, 18);
            KlkFx.Threads(at, 14, 12f, 0.9f, 0.45f);
            Fx.Shake(Vector2.up * 0.8f);
        }

        private void Update()
        {
            if (data == null) return;

            bool awake = IsAwake;
            // The drain runs only while awake during play. The aura is updated every frame, so it
            // also hides once Kamui ends.
            if (awake && data.isPlaying) Drain();
            DrawAura(awake);
        }

        private void Drain()
        {
            float max = data.maxHealth;
            if (max <= 0f) return;

            // Example: with 100 max health and a floor share of 0.25, health is never drained
            // below 25, and at or below 25 nothing is taken.
            float floor = Mathf.Clamp01(KlkConfig.KamuiBloodFloor.Value) * max;
            if (data.health <= floor) return;

            // The drain is a share of max health per second. A rate of 0.05 with a frame time of
            // 0.02 s takes 0.1 health from 100 max health.
            float drain = Mathf.Max(0f, KlkConfig.KamuiBlood.Value) * max * TimeHandler.deltaTime;
            if (Combo) drain *= Mathf.Max(0f, KlkConfig.KsBlood.Value);
            data.health = Mathf.Max(floor, data.health - drain);
        }

        private void DrawAura(bool awake)
        {
            bool show = awake && BodyVisibility.Visible(player);
            if (show && aura == null) BuildAura();
            ShowAura(show);
            if (!show) return;

            float radius = Players.Radius(player);
            float since = Time.time - awakeStart;
            // Fade falls from 1 to 0 over the last 0.6 s; with 0.3 s left everything is at half
            // strength.
            float fade = Mathf.Clamp01(Remaining / 0.6f);
            // Pulse moves between 0 and 1 and sets the size and alpha breathing of the aura and
            // core.
            float pulse = 0.5f + 0.5f * Mathf.Sin(since * 9f);

            Vector3 at = transform.position;
            aura.transform.position = at;
            aura.transform.localScale = Vector3.one * radius * (5.2f + 0.5f * pulse);
            aura.color = KlkColors.A(KlkColors.Crimson, (0.28f + 0.12f * pulse) * fade);

            core.transform.position = at;
            core.transform.localScale = Vector3.one * radius * (3f + 0.3f * pulse);
            core.color = KlkColors.A(KlkColors.Ink, 0.35f * fade);

            /* the fibers unravel around Senketsu */
            spin += Time.deltaTime * 260f;
            // The threads are spaced evenly around the body, 120° apart for three, and turn at
            // 260° per second.
            for (int i = 0; i < threads.Count; i++)
            {
                SpriteRenderer r = threads[i];
                float angle = spin + i * 360f / threads.Count;
                float span = radius * (1.7f + 0.25f * Mathf.Sin(since * 5f + i));
                Vector2 dir = new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad));
                r.transform.position = (Vector2)at + dir * span;
                r.transform.rotation = Quaternion.Euler(0f, 0f, angle + 90f);
                r.transform.localScale = new Vector3(radius * 2.2f, radius * 2.2f, 1f);
                // Even-indexed threads are crimson and odd-indexed ones white.
                r.color = KlkColors.A(i % 2 == 0 ? KlkColors.Crimson : KlkColors.White, 0.9f * fade);
            }

            if (mist != null)
            {
                mist.transform.position = at + Vector3.down * radius * 0.6f;
                ParticleSystem.EmissionModule em = mist.emission;
                // Mist emission fades along with the sprites and stops at 0 in the last instant.
                em.rateOverTime = 22f * fade;
                if (!mist.isPlaying) mist.Play();
            }

            sparkTimer -= Time.deltaTime;
            if (sparkTimer <= 0f)
            {
                // A blood spark is spawned about every 0.09 s while the aura shows.
                sparkTimer = 0.09f;
                Fx.Spark((Vector2)at + UnityEngine.Random.insideUnitCircle * radius,
                    new Vector2(UnityEngine.Random.Range(-1f, 1f), -3f), 0.1f, KlkColors.Blood, 0.35f, 12);
            }
        }

        private void BuildAura()
        {
            aura = KlkFx.Make("KamuiAura", Visuals.GlowSprite, KlkColors.Crimson, 3, null);
            core = KlkFx.Make("KamuiCore", Visuals.GlowSprite, KlkColors.Ink, 2, null);
            BodyVisibility.SortWithBody(player, core, true);
            BodyVisibility.SortWithBody(player, aura, true);
            // After SortWithBody, the aura is lowered one sorting step so it sits one step below
            // the order that call gave it.
            aura.sortingOrder--;

            // Falls back to Fx.BeamSprite if the fiber sprite fails to load.
            Sprite thread = Fx.Sprite("klk_fiber", 0.5f, 0.5f) ?? Fx.BeamSprite;
            for (int i = 0; i < 3; i++) threads.Add(KlkFx.Make("KamuiThread" + i, thread, KlkColors.Crimson, 19, null));
            mist = Visuals.MakeEmitter(null, "OV_KlkKamuiMist", KlkColors.A(KlkColors.Crimson, 0.8f), KlkColors.A(KlkColors.Blood, 0.6f), 1f, 2.5f, 0.12f, 0.3f, 0.7f, 0f, 25f);
            if (mist != null) mist.transform.rotation = Quaternion.Euler(-90f, 0f, 0f);
        }

        private void ShowAura(bool on)
        {
            if (aura != null) aura.enabled = on; 
            if (core != null) core.enabled = on;
            foreach (SpriteRenderer r in threads) if (r != null) r.enabled = on;
            // Hiding stops the mist and clears its particles; DrawAura starts it again when it is
            // next shown.
            if (mist != null && !on && mist.isPlaying) mist.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }

        /// <summary>
        /// Ends the awakening but keeps readyAt, so the cooldown still holds if the component is
        /// enabled again.
        /// </summary>
        private void OnDisable()
        {
            awakeUntil = 0f;
            ShowAura(false);
        }

        /// <summary>
        /// The aura, core, threads and mist are separate objects made in BuildAura, so they are
        /// destroyed here along with this component.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (aura != null) Destroy(aura.gameObject);
            if (core != null) Destroy(core.gameObject);
            foreach (SpriteRenderer r in threads) if (r != null) Destroy(r.gameObject);
            if (mist != null) Destroy(mist.gameObject);
        }
    }
}
