using System.Collections;
using OtherverseCards.Cards;
using OtherverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace OtherverseCards.Sections.Edgerunners
{
    /// <summary>
    /// Blackwall Gateway: a connecting melee hit opens a breach on the victim. After a short delay
    /// it bites for flat damage plus a share of the victim's missing health. A victim that is
    /// blocking at that moment takes no bite.
    /// </summary>
    public class ErBlackwall : MonoBehaviour
    {
        internal const string CardName = "Blackwall Gateway";

        private float readyAt;

        internal static void RearmAll()
        {
            foreach (var t in FindObjectsOfType<ErBlackwall>()) t.readyAt = 0;
        }

        internal static void CancelAll()
        {
            // Pending bites are cancelled.
            foreach (var t in FindObjectsOfType<ErBlackwall>()) t.StopAllCoroutines();
        }

        private void OnDisable()
        {
            StopAllCoroutines();
        }

        internal static float FlatDamage(Player owner)
        {
            // Flat damage grows per copy, up to the copy cap.
            int copies = Copies.Capped<ErBlackwall>(owner, ErFinaleConfig.BwMaxCopies.Value);
            return Mathf.Max(0f, ErFinaleConfig.BwDamage.Value) +
                   Mathf.Max(0f, ErFinaleConfig.BwDamagePerCopy.Value) * (copies - 1);
        }

        internal void OnHit(Player owner, Player target)
        {
            // The cooldown starts when the breach opens, not when the bite lands.
            if (Time.time < readyAt || !ErNet.Hittable(owner, target)) return;
            readyAt = Time.time + Mathf.Max(0.5f, ErFinaleConfig.BwCooldown.Value);
            Send(owner, target, 0);
            StartCoroutine(Bite(owner, target));
        }

        private IEnumerator Bite(Player owner, Player target)
        {
            // The delay is held between 0 and 2 s; the victim's static effect uses the same clamp.
            yield return new WaitForSeconds(Mathf.Clamp(ErFinaleConfig.BwDelay.Value, 0f, 2f));
            // The bite is dropped if the owner died or left during the delay, or if the target can
            // no longer be hit.
            if (owner == null || owner.data == null || owner.data.dead || !ErNet.Hittable(owner, target)) yield break;

            bool blocked = ErNet.Blocking(target);
            if (!blocked)
            {
                CharacterData td = target.data;
                // Missing health is read at the moment of the bite, not at the hit, so damage
                // taken during the delay adds to it.
                float missing = Mathf.Max(0f, td.maxHealth - td.health);
                // Example: 20 flat damage, 100 max, 40 health and a 0.25 share give 20 + 60 × 0.25
                // = 35.
                float dmg = ErMelee.Damage(owner, FlatDamage(owner)) + missing * Mathf.Clamp01(ErFinaleConfig.BwMissingShare.Value);
                if (td.healthHandler != null && dmg > 0f)
                {
                    td.healthHandler.CallTakeDamage(Vector2.down * dmg, target.transform.position, null, owner, true);
                }
                ErLog.First("bwbite", $"Blackwall Gateway bit for the first time ({dmg:0} damage, {missing:0} missing health).");
            }

            Send(owner, target, blocked ? 2 : 1);
        }

        // phase 0: the breach opens on the victim · phase 1: the bite landed ·
        // phase 2: the victim was blocking.
        private static void Send(Player owner, Player target, int phase)
        {
            // Played locally first, then sent to the others, so each client shows it once.
            RPCA_ErBreach(owner.playerID, target.playerID, phase);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(ErBlackwall), nameof(RPCA_ErBreach), owner.playerID, target.playerID, phase);
        }

        [UnboundRPC]
        public static void RPCA_ErBreach(int ownerID, int targetID, int phase)
        {
            Player target = Players.ById(targetID);
            if (target == null) return;

            if (phase == 0)
            {
                Sfx.Play("er_breach", 0.85f, UnityEngine.Random.Range(0.96f, 1.04f));
                // Red static on the victim for the duration of the bite.
                (target.GetComponent<ErBreachFx>() ?? target.gameObject.AddComponent<ErBreachFx>()).Open(
                    Mathf.Clamp(ErFinaleConfig.BwDelay.Value, 0f, 2f) + 0.15f);
                return;
            }

            ErBreachFx breach = target.GetComponent<ErBreachFx>();
            // Phases 1 and 2 both end the static before their own visuals play.
            if (breach != null) breach.Close();

            if (!Core.BodyVisibility.Visible(target)) return;
            Vector2 at = (Vector2)target.transform.position;
            if (phase == 2)
            {
                Core.Fx.Sparks(at, Vector2.up, 360f, 10, 5f, 11f, ErColors.Chrome, 0.25f, 0.12f);
                return;
            }

            // A fan of red bolts converging on the victim, a red flash, a closing red ring and
            // a burst of red sparks.
            Sfx.Play("er_zap", 0.7f, 0.7f);
            for (int i = 0; i < 7; i++)
            {
                float ang = i * Mathf.PI * 2f / 7f + UnityEngine.Random.Range(-0.2f, 0.2f);
                Vector2 d = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang));
                Color bolt = i % 2 == 0 ? ErColors.Red : new Color(0.55f, 0.02f, 0.08f, 1f);
                ErFx.Arc(at + d * UnityEngine.Random.Range(2.6f, 3.6f), at, bolt, 0.12f, 0.22f, 4);
            }
            Core.Fx.Flash(at, 3.4f, new Color(1f, 0.1f, 0.15f, 0.9f), 0.2f);
            Core.Fx.Ring(at, 3.2f, 0.4f, ErColors.A(ErColors.Red, 0.9f), 0.25f);
            Core.Fx.Sparks(at, Vector2.up, 360f, 18, 6f, 16f, ErColors.Red, 0.30f, 0.12f);
            Core.Fx.Shake(Vector2.right * 1.4f);
        }
    }

    /// <summary>
    /// The bite's mark on the victim: a red flash when it opens, then red static until it is
    /// closed or its time runs out.
    /// </summary>
    public class ErBreachFx : MonoBehaviour
    {
        private static readonly System.Collections.Generic.List<ErBreachFx> All = new System.Collections.Generic.List<ErBreachFx>();
        private Player player;
        private float until;
        private float next;

        internal static void ClearAll()
        {
            // Iterates over a copy, because each Destroy later removes the entry from All through
            // OnDestroy.
            foreach (var f in All.ToArray()) if (f != null) Destroy(f);
            All.Clear();
        }

        internal void Open(float seconds)
        {
            player = GetComponent<Player>();
            // The static lasts at least 0.2 s.
            until = Time.time + Mathf.Max(0.2f, seconds);
            next = 0f;
            if (!All.Contains(this)) All.Add(this);
            if (player != null && Core.BodyVisibility.Visible(player))
            {
                Vector2 at = (Vector2)player.transform.position;
                Core.Fx.Flash(at, 2.6f, new Color(0.8f, 0.02f, 0.1f, 0.8f), 0.18f);
                Core.Fx.Ring(at, 0.3f, 2.8f, ErColors.A(ErColors.Red, 0.85f), 0.25f);
            }
        }

        internal void Close()
        {
            until = 0;
        }

        private void OnDestroy()
        {
            All.Remove(this);
        }

        private void Update()
        {
            // The component removes itself when its time is up; Close works by zeroing that time.
            if (player == null || Time.time >= until) { Destroy(this); return; }
            if (Time.time < next || !Core.BodyVisibility.Visible(player)) return;
            // New static is spawned at most every 0.05 s.
            next = Time.time + 0.05f;
            Sprite spark = Core.Fx.Sprite("er_glitch", 0.5f, 0.5f) ?? Visuals.DotSprite;
            float r = Players.Radius(player);
            Vector2 at = (Vector2)player.transform.position;
            // Static on the victim: mostly red, some dark-red interference.
            for (int i = 0; i < 2; i++)
            {
                Vector2 o = at + UnityEngine.Random.insideUnitCircle * r * 2.2f;
                Color c = UnityEngine.Random.value < 0.7f ? ErColors.A(ErColors.Red, 0.9f) : new Color(0.10f, 0.02f, 0.03f, 0.9f);
                Core.Fx.Spawn(spark, o, UnityEngine.Random.value < 0.5f ? 0f : 90f,
                    0.35f, UnityEngine.Random.Range(0.4f, 0.8f), c, 0.12f, 18);
            }
        }
    }
}
