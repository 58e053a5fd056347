/*
 * Gives a player the Rho Aias block. A block raises a petal shield through FateRhoShield once the
 * cooldown has passed, and readiness shows on the Fate HUD as a single gauge pip. The owner's
 * client makes the decision and broadcasts it by RPC, and FateRhoRaise runs both locally and on
 * the other clients to set readyAt and build the shield. A static registry tracks live instances
 * so that RearmAll can reset every cooldown at once.
 */
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using OtherverseCards.Core;
using OtherverseCards.Cards;
using OtherverseCards.Util;

namespace OtherverseCards.Sections.Fate
{
    public class FateRhoAiasEffect : BlockTechnique, IFateGauge
    {
        internal float readyAt;
        public int GaugeOrder => 20;
        public int GaugeCount => 1;
        public int GaugeLit => Time.time >= readyAt ? 1 : 0;
        public Color GaugeColor => FateColors.Petal;

        protected override void Started()
        {
            FateHud.Ensure(player);
        }
        protected override void Awake()
        {
            base.Awake();
            FateRegistry<FateRhoAiasEffect>.All.Add(this);
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            FateRegistry<FateRhoAiasEffect>.All.Remove(this);
        }

        internal static void RearmAll() => FateRegistry<FateRhoAiasEffect>.ForEach(r => r.readyAt = 0f);

        /// <summary>
        /// The base petal count gets a per-copy bonus for each extra copy, and the result is
        /// clamped to 1..12. For example, base 6 and 2 per copy with three copies gives 6 + 2*2 =
        /// 10.
        /// </summary>
        internal static int PetalCount(Player p) => Mathf.Clamp(
            FateCfg.RhoPetals.Value + Mathf.Max(0, FateCfg.RhoPetalsPerCopy.Value) * (Copies.Of<FateRhoAiasEffect>(p) - 1), 1, 12);

        protected override void OnBlock()
        {
            // Holding both Camelot and Excalibur disables the raise here.
            if (GetComponent<FateCamelotEffect>() && GetComponent<FateExcaliburEffect>()) return;
            if (!IsLocal || !Alive || Time.time < readyAt) return;
            int petals = PetalCount(player);
            float secs = Mathf.Max(0.5f, FateCfg.RhoSeconds.Value);
            OwnerRaise(player, petals, secs);
            FateLog.Once("rho", "Rho Aias raised (" + petals + " petals, " + secs.ToString("0.#") + "s).");
        }

        internal static void OwnerRaise(Player p, int petals, float secs)
        {
            if (!p) return;
            FateRhoRaise(p.playerID, petals, secs);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(FateRhoAiasEffect), nameof(FateRhoRaise),
                new object[] { p.playerID, petals, secs });
        }

        [UnboundRPC]
        public static void FateRhoRaise(int playerID, int petals, float seconds)
        {
            var p = Players.ById(playerID);
            if (!p || p.data == null || p.data.dead) return;
            var self = p.GetComponent<FateRhoAiasEffect>();
            // readyAt is set on every client that receives the raise, so the gauge pip goes dark
            // for the shielded player's instance on every client, not just the owner's.
            if (self) self.readyAt = Time.time + Mathf.Max(0.5f, FateCfg.RhoCooldown.Value);
            FateRhoShield.Raise(p, petals, seconds);
        }
    }
}
