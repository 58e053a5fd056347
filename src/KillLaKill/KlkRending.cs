/*
 * Applies stacking "fray" to enemies hit by a holder of this component and makes each stack raise
 * the damage the victim takes. State sits in a static dictionary keyed by playerID and shared by
 * every instance. OnDealt computes the new stack count and whether this hit severs, runs
 * KlkRpcFray locally and sends it to other clients, so each client stores the same stacks, expiry
 * and sever cooldown. IncomingMultiplier reads the live stacks, LateUpdate draws drifting fibers
 * for all frayed players once per frame, and ClearAll empties the state.
 */
using System.Collections.Generic;
using OtherverseCards.Core;
using OtherverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace OtherverseCards.Sections.KillLaKill
{
    public class KlkRending : MonoBehaviour
    {
        internal static void ClearAll() { Frayed.Clear(); }

        /// <summary>
        /// This base cap ignores copies and only paces the thread visuals in LateUpdate.
        /// </summary>
        private static int MaxStacks => Mathf.Clamp(KlkConfig.RendMaxStacks.Value, 1, 20);

        /// <summary>
        /// Example: base 5, 2 per copy, and Capped returning 3 give 5 + 2*2 = 9, kept within 1..30.
        /// </summary>
        internal static int MaxStacksFor(Player dealer)
        {
            return Mathf.Clamp(KlkConfig.RendMaxStacks.Value
                               + Mathf.Max(0, KlkConfig.RendStacksPerCopy.Value)
                                 * (Cards.Copies.Capped<KlkRending>(dealer, KlkConfig.RendMaxCopies.Value) - 1),
                1, 30);
        }

        /// <summary>
        /// Until is when the stacks expire, SeverReady is the earliest time another sever may
        /// happen, and ThreadTimer counts down to the next fiber particle.
        /// </summary>
        private sealed class Fray { public int Stacks; public float Until; public float SeverReady; public float ThreadTimer; }
        private static readonly Dictionary<int, Fray> Frayed = new Dictionary<int, Fray>();
        /// <summary>
        /// Every KlkRending shares the dictionary, so this frame stamp lets only the first
        /// LateUpdate in a frame draw.
        /// </summary>
        private static int lastDrawFrame = -1;

        private static Fray Get(Player p, bool create)
        {
            if (p == null) return null;
            Fray f;
            if (Frayed.TryGetValue(p.playerID, out f))
            {
                // Expired stacks are zeroed lazily when read, and the entry is kept, so its
                // SeverReady cooldown survives expiry.
                if (UnityEngine.Time.time > f.Until) f.Stacks = 0;
                return f;
            }
            // Read-only callers pass false so that queries never add entries.
            if (!create) return null;
            f = new Fray();
            Frayed[p.playerID] = f;
            return f;
        }

        internal static int StacksOn(Player p) { Fray f = Get(p, false); return f == null ? 0 : f.Stacks; }

        internal static float IncomingMultiplier(Player victim)
        {
            if (Frayed.Count == 0) return 1f;
            int stacks = StacksOn(victim);
            if (stacks <= 0) return 1f;
            // Example: 3 stacks at 0.1 per stack give a 1.3 multiplier.
            return 1f + stacks * Mathf.Max(0f, KlkConfig.RendPerStack.Value);
        }

        internal static void OnDealt(Player dealer, Player victim)
        {
            if (dealer == null || victim == null || dealer.GetComponent<KlkRending>() == null) return;
            // Hits on the dealer's own team add no stacks.
            if (dealer.teamID == victim.teamID) return;

            Fray f = Get(victim, true);
            int before = f.Stacks;
            int cap = MaxStacksFor(dealer);
            // Max with before keeps stacks from dropping when an earlier dealer with a higher cap
            // stacked past this dealer's cap. Cap 5: before 4 gives 5, and before 7 stays 7.
            int stacks = Mathf.Max(before, Mathf.Min(cap, before + 1));
            // A sever happens only on the hit that first reaches the cap and once the cooldown has
            // passed. With cap 5, going from 4 to 5 severs, and the next hit from 5 to 5 does not.
            bool sever = stacks >= cap && before < cap && UnityEngine.Time.time >= f.SeverReady;
            float seconds = Mathf.Max(0.2f, KlkConfig.RendStackSeconds.Value);

            // Running the RPC body locally first, then on the other clients, gives every client
            // the same stacks, a fresh expiry and the sever cooldown.
            KlkRpcFray(victim.playerID, stacks, seconds, sever);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(KlkRending), nameof(KlkRpcFray), victim.playerID, stacks, seconds, sever);

            if (sever)
            {
                // Silence is called only on the client running OnDealt, not inside the RPC that
                // every client runs.
                KlkNet.Silence(victim, Mathf.Max(0f, KlkConfig.RendSeverSilence.Value));
                KlkLog.Once("sever", "Rending severed a foe (max stacks).");
            }
            KlkLog.Once("fray", "Rending frayed a foe.");
        }

        [UnboundRPC]
        public static void KlkRpcFray(int victimID, int stacks, float seconds, bool sever)
        {
            Player p = Players.ById(victimID);
            if (p == null) return;
            Fray f = Get(p, true);
            f.Stacks = stacks;
            // The expiry is refreshed on each hit against each client's own clock.
            f.Until = UnityEngine.Time.time + seconds;
            if (sever) f.SeverReady = UnityEngine.Time.time + Mathf.Max(0f, KlkConfig.RendSeverCooldown.Value);

            try
            {
                // State is already stored above, so an invisible body skips only the sound and
                // visuals.
                if (!BodyVisibility.Visible(p)) return;
                Vector2 pos = p.transform.position;
                if (sever)
                {
                    Sfx.Play("klk_sever", 0.9f, UnityEngine.Random.Range(0.95f, 1.05f));
                    Fx.Flash(pos, 2.6f, KlkColors.A(KlkColors.Hot, 0.8f), 0.18f);
                    Fx.Ring(pos, 0.3f, 3.2f, KlkColors.White, 0.25f);
                    KlkFx.Threads(pos, 12, 10f, 0.8f, 0.4f);
                }
                else
                {
                    // Pitch rises with stacks; for example, 5 stacks play at 1.2.
                    Sfx.Play("klk_rend", 0.45f, 0.9f + 0.06f * stacks);
                    KlkFx.Threads(pos, 2 + stacks, 6f, 0.55f, 0.3f);
                }
            }
            catch (System.Exception e) { KlkLog.WarnOnce("frayfx", "Fray visual: " + e.Message); }
        }

        private void LateUpdate()
        {
            if (Frayed.Count == 0 || lastDrawFrame == UnityEngine.Time.frameCount) return;
            lastDrawFrame = UnityEngine.Time.frameCount;

            foreach (KeyValuePair<int, Fray> kv in Frayed)
            {
                Fray f = kv.Value;
                // Until is checked directly because this loop reads entries without going through
                // Get.
                if (f.Stacks <= 0 || UnityEngine.Time.time > f.Until) continue;
                f.ThreadTimer -= UnityEngine.Time.deltaTime;
                if (f.ThreadTimer > 0f) continue;
                // The interval falls from 0.35 seconds at no stacks to 0.08 at MaxStacks. With a
                // max of 4, two stacks give 0.215; stacks above MaxStacks, reachable through the
                // copy bonus, stay at 0.08.
                f.ThreadTimer = Mathf.Lerp(0.35f, 0.08f, Mathf.Clamp01(f.Stacks / (float)MaxStacks));

                Player p = Players.ById(kv.Key);
                if (p == null || !BodyVisibility.Visible(p)) continue;
                float r = Players.Radius(p);
                Vector2 at = (Vector2)p.transform.position + UnityEngine.Random.insideUnitCircle * r;
                Fx.Drift(Fx.Sprite("klk_fiber", 0.5f, 0.5f) ?? Visuals.DotSprite, at,
                         new Vector2(UnityEngine.Random.Range(-1f, 1f), -1.5f), r * 0.9f,
                         KlkColors.Crimson, 0.5f, UnityEngine.Random.Range(-200f, 200f), 17);
            }
        }
    }
}
