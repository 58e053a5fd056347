/*
 * Runs the Excalibur block ability. A local block made off cooldown starts a charge, Update counts
 * it down on the owning client, and the charge and fire steps are each broadcast as RPCs that
 * every client runs. The charge RPC sets the cooldown, shows the charge effects and grants Avalon
 * invulnerability. The fire RPC spawns the beam and can carve terrain. When Camelot and Rho Aias
 * are also present, the charge raises a petal shield, and petals lost before firing strengthen the
 * beam.
 */
using OtherverseCards.Cards;
using OtherverseCards.Core;
using OtherverseCards.Terrain;
using OtherverseCards.Util;
using System;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace OtherverseCards.Sections.Fate
{
    /// <summary>
    /// Excalibur. Blocking while it is ready starts a charge; when the charge
    /// completes, a beam fires along the aim, optionally carving terrain.
    /// </summary>
    public class FateExcaliburEffect : BlockTechnique, IFateGauge
    {
        /// <summary>
        /// The Time.time at which the ability is ready again. The charge RPC sets it on every
        /// client, so each client's HUD gauge tracks the cooldown.
        /// </summary>
        internal float readyAt;
        private bool charging;
        private float chargeLeft;
        private int camelotPetals;

        /// <summary>Extra copies of the card (capped) multiply beam damage.</summary>
        internal static float StackMultiplier(Player p)
        {
            // Negative per-copy values count as zero. For example, 0.5 per copy with 3 counted
            // copies gives 1 + 0.5 × 2 = 2.
            return 1f + Mathf.Max(0f, FateCfg.ExDamagePerCopy.Value)
                * (Copies.Capped<FateExcaliburEffect>(p, FateCfg.ExMaxCopies.Value) - 1);
        }

        /// <summary>True when the player also has both Camelot and Rho Aias.</summary>
        internal bool Camelot
        {
            get { return GetComponent<FateCamelotEffect>() != null && GetComponent<FateRhoAiasEffect>() != null; }
        }

        public int GaugeOrder { get { return 10; } }
        public int GaugeCount { get { return 1; } }
        /// <summary>
        /// Shows one HUD dot, ordered 10 in the shared row, which lights once the cooldown has
        /// passed.
        /// </summary>
        public int GaugeLit { get { return Time.time >= readyAt ? 1 : 0; } }
        public Color GaugeColor { get { return FateColors.Gold; } }

        protected override void Started()
        {
            FateHud.Ensure(player);
        }

        protected override void Awake()
        {
            base.Awake();
            FateRegistry<FateExcaliburEffect>.All.Add(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            FateRegistry<FateExcaliburEffect>.All.Remove(this);
        }

        /// <summary>Clears every Excalibur's cooldown and pending charge.</summary>
        internal static void RearmAll()
        {
            // A readyAt of zero makes every Excalibur ready at once. chargeLeft and camelotPetals
            // are reset by the next block.
            FateRegistry<FateExcaliburEffect>.ForEach(e => { e.readyAt = 0f; e.charging = false; });
        }

        protected override void OnBlock()
        {
            if (!IsLocal || !Alive || charging || Time.time < readyAt) return;

            // Camelot uses its own charge time.
            bool camelot = Camelot;
            // A floor of 0.05 s keeps the charge positive even when the setting is zero or
            // negative.
            float charge = Mathf.Max(0.05f, camelot ? FateCfg.CamCharge.Value : FateCfg.ExCharge.Value);
            // The charge is applied locally first and then sent to the others, so the cooldown
            // starts on every client, this one included.
            FateExcaliburCharge(player.playerID, charge);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(FateExcaliburEffect), nameof(FateExcaliburCharge),
                    player.playerID, charge);

            // Begin charging; further blocks are ignored until it fires, and
            // death or disabling cancels it.
            charging = true;
            chargeLeft = charge;
            camelotPetals = 0;

            if (camelot)
            {
                int petals = Mathf.Clamp(FateRhoAiasEffect.PetalCount(player)
                    + Mathf.Max(0, FateCfg.CamExtraPetals.Value), 1, 16);
                // The shield lasts the whole charge plus at least 0.2 s, so petals can still break
                // right up until the beam fires.
                float hold = charge + Mathf.Max(0.2f, FateCfg.CamHold.Value);
                FateRhoAiasEffect.OwnerRaise(player, petals, hold);
                camelotPetals = petals;
                FateLog.Once("camelot",
                    $"Lord Camelot: shield ({petals} petals) raised with the Excalibur charge.");
            }
        }

        private void Update()
        {
            if (!charging || !IsLocal) return;
            if (!Alive)
            {
                // Death during the charge drops it without firing, but the cooldown set at the
                // charge start still applies.
                charging = false;
                return;
            }
            chargeLeft -= Time.deltaTime;
            if (chargeLeft > 0f) return;

            charging = false;
            // Aim and origin are read when the beam fires, not when the block started.
            Vector2 aim = AimOwner();
            Vector2 origin = transform.position;

            // Camelot: each petal broken during the charge raises the beam's
            // damage and width.
            float mult = StackMultiplier(player);
            float width = 1f;
            if (camelotPetals > 0)
            {
                // This is petals raised minus petals left. For example, 5 raised and 2 left gives
                // 3, and with 0.25 per petal the multiplier is scaled by 1.75.
                int gone = Mathf.Max(0, camelotPetals - FateRhoShield.PetalsLeft(player));
                mult *= 1f + Mathf.Max(0f, FateCfg.CamPerPetal.Value) * gone;
                width = 1f + Mathf.Max(0f, FateCfg.CamWidthPerPetal.Value) * gone;
                camelotPetals = 0;
                if (gone > 0) FateLog.Once("camelotbeam",
                    $"Lord Camelot: {gone} petal(s) broken, beam x{mult:0.##}.");
            }

            FateExcaliburFire(player.playerID, origin.x, origin.y, aim.x, aim.y, mult, width);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(FateExcaliburEffect), nameof(FateExcaliburFire),
                    player.playerID, origin.x, origin.y, aim.x, aim.y, mult, width);

            FateLog.Once("excalibur", $"Excalibur fired (damage {FateCfg.ExDamage.Value:0}, "
                + $"width {FateCfg.ExWidth.Value:0.##}, carve {FateCfg.ExCarve.Value}).");

            FateGalatineEffect galatine = GetComponent<FateGalatineEffect>();
            if (galatine != null) galatine.OnExcalibur(origin, aim);
        }

        private void OnDisable()
        {
            // Disabling cancels a pending charge, so no beam fires.
            charging = false;
        }

        [UnboundRPC]
        public static void FateExcaliburCharge(int playerID, float seconds)
        {
            Player target = Players.ById(playerID);
            if (target == null || target.data == null || target.data.dead) return;

            FateExcaliburEffect effect = target.GetComponent<FateExcaliburEffect>();
            // The cooldown is at least 0.5 s and counts from the start of the charge, not from
            // firing.
            if (effect != null) effect.readyAt = Time.time + Mathf.Max(0.5f, FateCfg.ExCooldown.Value);

            FateExcaliburChargeFx.Spawn(target, seconds);
            Sfx.Play("fate_excalibur_charge", 0.8f);

            // Avalon: brief invulnerability from the start of the charge, shown
            // by an aura.
            if (target.GetComponent<FateAvalonEffect>() != null)
            {
                // Invulnerability and its aura share one duration. A setting of zero gives no
                // aura, since Show ignores durations that are not positive.
                float inv = Mathf.Max(0f, FateCfg.AvInvuln.Value);
                FateState.SetInvulnerable(target, inv);
                FateAura.Show(target, "avalon", new Color(0.6f, 0.8f, 1f, 1f), inv, 3f);
                FateLog.Once("avalon", $"Avalon: invulnerable for {inv:0.##}s.");
            }
        }

        /// <summary>
        /// Fire the beam from `origin` along the aim and optionally carve
        /// terrain along it. Runs identically on every client.
        /// </summary>
        [UnboundRPC]
        public static void FateExcaliburFire(int playerID, float ox, float oy, float dx, float dy,
            float mult, float widthMult)
        {
            Player owner = Players.ById(playerID);
            // Unlike the charge RPC, this does not check for death, so a charged beam is still
            // drawn on clients where the owner has already died.
            if (owner == null || owner.data == null) return;
            Vector2 dir = new Vector2(dx, dy);
            // A zero direction falls back to pointing right, so Normalize always gets a usable
            // vector.
            if (dir.sqrMagnitude < 1e-4f) dir = Vector2.right;
            dir.Normalize();
            Vector2 origin = new Vector2(ox, oy);

            FateExcaliburChargeFx.End(owner);
            FateExcaliburBeam.Spawn(owner, origin, dir, mult, widthMult);
            // Broken Camelot petals add a ring burst
            if (widthMult > 1.001f)
                Fx.Ring(origin, 0.5f, 6f * widthMult, FateColors.Petal, 0.35f);

            // Optional terrain carve along the beam.
            if (FateCfg.ExCarve.Value)
            {
                // The beam has already been spawned, so a failing carve is only logged and skips
                // the carving.
                try
                {
                    float radius = Mathf.Max(0f, FateCfg.ExCarveRadius.Value);
                    // Carving starts 0.2 beyond the player's radius, so the capsule begins clear
                    // of the owner's body. It ends at ExLength, or just past the start if ExLength
                    // is shorter.
                    float skin = Players.Radius(owner) + 0.2f;
                    if (radius > 0f)
                        TerrainCarve.CarveCapsule(origin + dir * skin,
                            origin + dir * Mathf.Max(skin + 0.1f, FateCfg.ExLength.Value),
                            radius, CarveFilter.All, 1.3f);
                }
                catch (Exception e) { FateLog.Warn("Excalibur carve", e); }
            }
        }
    }

    /// <summary>
    /// Avalon marker: with Excalibur, each charge grants brief invulnerability.
    /// </summary>
    public class FateAvalonEffect : MonoBehaviour
    {
    }
}
