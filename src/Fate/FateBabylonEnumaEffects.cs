/*
 * Gate of Babylon attaches a handler to the owner's gun shot event; on the owner's client it
 * launches a throttled volley of blades toward an aimed anchor, and adds trace when a Sword Barrel
 * component sits beside it. Enuma Elish starts on a local block while ready: the charge runs
 * locally and, through an RPC, on other clients, which sets the cooldown and spawns the charge
 * visual. Update then counts the charge down, clips the range to the map and broadcasts the fire
 * RPC, which ends the visual and spawns the drill. The charge visual keeps a static list, so
 * starting or firing for a player removes that player's earlier visual.
 */
using System.Collections.Generic;
using OtherverseCards.Cards;
using OtherverseCards.Core;
using OtherverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace OtherverseCards.Sections.Fate
{
    /// <summary>Gate of Babylon: whenever the owner's gun fires a projectile, a volley of blades is launched toward the aimed target, at most once per
    /// interval. With Sword Barrel also held, each volley adds trace.</summary>
    public class FateBabylonEffect : Technique
    {
        /// <summary>
        /// The gun that OnShoot is currently attached to, kept so the handler can be detached from
        /// that exact gun when the gun changes or this component is destroyed.
        /// </summary>
        private Gun boundGun;
        /// <summary>
        /// Time.time before which OnShoot ignores shots, so volleys are throttled by time rather
        /// than by shot count.
        /// </summary>
        private float nextVolley;

        private void Start() { Bind(); }

        private void Update()
        {
            // Rebinding every 30 frames picks up a replaced gun without checking every frame. Bind
            // returns early when the gun is unchanged, so repeated calls add no duplicate
            // handlers.
            if (Time.frameCount % 30 == 0) Bind();
        }

        private void Bind()
        {
            Gun g = Gun;
            if (g == boundGun) return;
            // Detaching first keeps at most one subscription across gun changes.
            Unbind();
            boundGun = g;
            if (boundGun != null) boundGun.ShootPojectileAction += OnShoot;
        }

        private void Unbind()
        {
            if (boundGun != null) boundGun.ShootPojectileAction -= OnShoot;
            boundGun = null;
        }

        private void OnDestroy() { Unbind(); }

        internal static int Blades(Player p)
        {
            // The base count plus the per-copy amount for each copy beyond the first, clamped to
            // 1..12. Example: base 3, per-copy 2 and three copies give 3 + 2*2 = 7; a negative
            // per-copy value counts as 0.
            return Mathf.Clamp(FateCfg.GbBlades.Value + Mathf.Max(0, FateCfg.GbBladesPerCopy.Value) * (Copies.Of<FateBabylonEffect>(p) - 1), 1, 12);
        }

        private void OnShoot(GameObject bullet)
        {
            try
            {
                // Shots on non-owner clients, shots after death and shots before nextVolley
                // produce nothing.
                if (!IsLocal || !Alive || Time.time < nextVolley) return;
                // The interval is floored at 0.05s. Example: with interval 0.5 and shots at t=1.0
                // and t=1.3, only the first launches a volley.
                nextVolley = Time.time + Mathf.Max(0.05f, FateCfg.GbInterval.Value);
                Vector2 muzzle = transform.position;
                Vector2 aim = AimOwner();
                float range = Mathf.Max(4f, FateCfg.GbRange.Value);
                Vector2 anchor = FateAim.Target(player, muzzle, aim, range, 10f);
                int count = Blades(player);
                FateBlades.Volley(player, FateBlades.Babylon, muzzle, anchor, count, FateBlades.NewSeed());
                FateLog.Once("babylon", string.Format("Gate of Babylon volley ({0} blades).", count));
                // With Sword Barrel, each volley adds trace.
                if (GetComponent<FateSwordBarrelEffect>() != null)
                {
                    // Trace is added only when both the Sword Barrel and trace components exist; a
                    // negative config value adds 0.
                    FateTraceEffect trace = GetComponent<FateTraceEffect>();
                    if (trace != null) trace.OwnerAdd(Mathf.Max(0, FateCfg.SbTracePerVolley.Value));
                }
            }
            catch (System.Exception e)
            {
                // The exception is caught and logged, so it does not propagate out of the gun's
                // shot callback.
                FateLog.Warn("Gate of Babylon", e);
            }
        }
    }

    /// <summary>Enuma Elish: blocking starts a charge and the cooldown; when the charge completes, a drill fires along the aim from just in front of the
    /// owner, its range cut short at the map's edge. The gauge is lit while the ability is ready.</summary>
    public class FateEnumaEffect : BlockTechnique, IFateGauge
    {
        /// <summary>
        /// Time.time at which the ability is ready. FateEnumaCharge sets it on every client, so the
        /// gauge matches everywhere; RearmAll sets it to 0 to make the ability ready at once.
        /// </summary>
        internal float readyAt;
        private bool charging;
        private float chargeLeft;
        public int GaugeOrder { get { return 30; } }
        public int GaugeCount { get { return 1; } }
        /// <summary>
        /// One segment, lit while the cooldown has expired.
        /// </summary>
        public int GaugeLit { get { return Time.time >= readyAt ? 1 : 0; } }
        public Color GaugeColor { get { return FateColors.Crimson; } }

        protected override void Started()
        {
            FateHud.Ensure(player);
        }

        protected override void Awake()
        {
            base.Awake();
            // Registration lets RearmAll reach every instance; OnDestroy removes it again.
            FateRegistry<FateEnumaEffect>.All.Add(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            FateRegistry<FateEnumaEffect>.All.Remove(this);
        }

        internal static void RearmAll()
        {
            // Clears the cooldown and cancels any pending charge; a charge visual that is already
            // showing is not removed here.
            FateRegistry<FateEnumaEffect>.ForEach(e => { e.readyAt = 0f; e.charging = false; });
        }

        protected override void OnBlock()
        {
            // The ability is refused while charging or cooling down. Because FateEnumaCharge also
            // sets readyAt, a block during the charge fails the cooldown check as well.
            if (!IsLocal || !Alive || charging || Time.time < readyAt) return;
            float charge = Mathf.Max(0.05f, FateCfg.EeCharge.Value);
            // Called directly so the local client gets the cooldown and visual too; the RPC
            // repeats it on the other clients.
            FateEnumaCharge(player.playerID, charge);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(FateEnumaEffect), "FateEnumaCharge", player.playerID, charge);
            charging = true;
            chargeLeft = charge;
        }

        private void Update()
        {
            if (!charging || !IsLocal) return;
            // Death cancels the charge without firing.
            if (!Alive) { charging = false; return; }
            chargeLeft -= Time.deltaTime;
            if (chargeLeft > 0f) return;
            charging = false;

            Vector2 aim = AimOwner();
            Vector2 center = transform.position;
            // The drill starts just outside the owner's body, at the player's radius plus 0.6
            // along the aim.
            Vector2 origin = center + aim * (Players.Radius(player) + 0.6f);
            // The range is capped both by the configured value (at least 3) and by the map edge.
            float range = RangeInsideMap(origin, aim, Mathf.Max(3f, FateCfg.EeRange.Value));
            int id = FateBlades.NewSeed();
            FateEnumaFire(player.playerID, id, origin.x, origin.y, aim.x, aim.y, range);
            // Every client receives the same seed id, origin, direction and range. FateEnumaBurst
            // later uses the id to find this drill.
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(FateEnumaEffect), "FateEnumaFire", player.playerID, id, origin.x, origin.y, aim.x, aim.y, range);
            FateLog.Once("enuma", string.Format("Enuma Elish released (range {0:0.#}, carve {1}).", range, FateCfg.EeCarve.Value));
        }

        private void OnDisable()
        {
            // Disabling cancels a pending charge; the cooldown already set remains.
            charging = false;
        }

        /// <summary>Steps along the direction while still inside the map bounds; the result is clamped between 3 and the cap.</summary>
        private static float RangeInsideMap(Vector2 o, Vector2 d, float cap)
        {
            // Example: with a cap of 20, if the point at 7.5 is the first one outside the bounds
            // (with a 2 margin), the loop stops at 7.5 and that is returned. An origin that is
            // already outside gives 0, which is clamped up to 3.
            float dist = 0f;
            while (dist < cap && MapBounds.Contains(o + d * dist, 2f)) dist += 0.5f;
            return Mathf.Clamp(dist, 3f, cap);
        }

        /// <summary>Starts the cooldown and shows the charge effect on every client.</summary>
        [UnboundRPC]
        public static void FateEnumaCharge(int playerID, float seconds)
        {
            Player p = Players.ById(playerID);
            // Dead or missing players get neither a cooldown nor a visual.
            if (p == null || p.data == null || p.data.dead) return;
            FateEnumaEffect eff = p.GetComponent<FateEnumaEffect>();
            // The cooldown is counted from the start of the charge, with a minimum of 0.5s.
            // Example: a cooldown of 8 at t=10 makes the ability ready at 18.
            if (eff != null) eff.readyAt = Time.time + Mathf.Max(0.5f, FateCfg.EeCooldown.Value);
            FateEnumaChargeFx.Spawn(p, seconds);
            Sfx.Play("fate_enuma_charge", 0.85f);
        }

        /// <summary>Ends the charge effect and spawns the drill on every client.</summary>
        [UnboundRPC]
        public static void FateEnumaFire(int playerID, int id, float ox, float oy, float dx, float dy, float range)
        {
            Player p = Players.ById(playerID);
            if (p == null || p.data == null) return;
            Vector2 dir = new Vector2(dx, dy);
            // A near-zero direction is replaced with right, so normalizing still yields a usable
            // direction.
            if (dir.sqrMagnitude < 0.0001f) dir = Vector2.right;
            FateEnumaChargeFx.End(p);
            FateEnumaDrill.Spawn(p, id, new Vector2(ox, oy), dir.normalized, range);
        }

        /// <summary>Bursts the drill at the distance where it stopped.</summary>
        [UnboundRPC]
        public static void FateEnumaBurst(int playerID, int id, float stop)
        {
            FateEnumaDrill.BurstFromRpc(playerID, id, stop);
        }
    }

    /// <summary>Charge effect above a player: a growing, flickering drill with a glowing core, stacked rings and inward sparks. Hidden while the
    /// player's body is not visible.</summary>
    public class FateEnumaChargeFx : MonoBehaviour
    {
        /// <summary>
        /// All live charge visuals, used by End and ClearAll; each entry is removed in OnDestroy.
        /// </summary>
        private static readonly List<FateEnumaChargeFx> All = new List<FateEnumaChargeFx>();
        private readonly SpriteRenderer[] rings = new SpriteRenderer[3];
        private Player player;
        private float life;
        private float age;
        private float windTimer;
        private SpriteRenderer drill;
        private SpriteRenderer core;

        internal static void Spawn(Player p, float seconds)
        {
            // Ending first keeps at most one charge visual per player.
            End(p);
            GameObject go = new GameObject("OV_FateEnumaCharge");
            FateEnumaChargeFx fx = go.AddComponent<FateEnumaChargeFx>();
            fx.player = p;
            // The visual outlasts the charge by 0.4s. FateEnumaFire normally ends it first;
            // otherwise Update destroys it once age reaches life.
            fx.life = seconds + 0.4f;
            // The sprites are created unparented, so OnDestroy has to destroy them explicitly.
            fx.core = Fx.MakeSprite("OV_FateEeCore", Visuals.GlowSprite, Color.clear, 17, null);
            fx.drill = Fx.MakeSprite("OV_FateEeDrill", FateSprites.Drill, Color.white, 18, null);
            for (int i = 0; i < 3; i++) fx.rings[i] = Fx.MakeSprite("OV_FateEeRing", Fx.RingSprite, Color.clear, 19, null);
            All.Add(fx);
        }

        internal static void End(Player p)
        {
            foreach (FateEnumaChargeFx f in All.ToArray()) if (f != null && f.player == p) Destroy(f.gameObject);
        }

        internal static void ClearAll()
        {
            foreach (FateEnumaChargeFx f in All.ToArray()) if (f != null) Destroy(f.gameObject);
            // Destroy takes effect later, so the list is cleared explicitly. The later OnDestroy
            // calls to Remove then find nothing.
            All.Clear();
        }

        private void Update()
        {
            age += Time.deltaTime;
            if (player == null || player.data == null || player.data.dead || age >= life)
            {
                Destroy(gameObject);
                return;
            }
            bool visible = BodyVisibility.Visible(player);
            drill.enabled = core.enabled = visible;
            foreach (SpriteRenderer r in rings) r.enabled = visible;
            if (!visible) return;

            float scale = Mathf.Max(0.8f, Mathf.Abs(player.transform.lossyScale.x));
            // Progress runs from 0 to 1 over the charge time, which is life minus the 0.4 tail.
            // Example: with seconds 2, life is 2.4, so age 1 gives 0.5; during the tail it stays
            // 1.
            float progress = Mathf.Clamp01(age / Mathf.Max(0.05f, life - 0.4f));
            Vector2 frame = (Vector2)player.transform.position + Vector2.up * (0.9f * scale);

            // The drill above the player, growing in, pulsing and flipping as it charges.
            float size = 2.4f * scale * Mathf.Lerp(0.5f, 1f, Mathf.Clamp01(age / 0.15f));
            drill.transform.position = new Vector3(frame.x, frame.y, 0f);
            drill.transform.rotation = Quaternion.Euler(0f, 0f, 90f);
            float wobble = Mathf.Sin(age * 60f);
            drill.transform.localScale = new Vector3(size, size * (0.85f + 0.15f * wobble), 1f);
            // The flip toggles twice per 1/24s cycle, which is 48 changes a second.
            drill.flipY = Mathf.Repeat(age * 24f, 1f) < 0.5f;
            drill.color = Color.Lerp(Color.white, new Color(1f, 0.6f, 0.55f, 1f), progress);

            // The core grows and brightens with the charge, and the rings are stacked along the drill.
            Vector2 mid = frame + Vector2.up * size * 0.45f;
            core.transform.position = new Vector3(mid.x, mid.y, 0f);
            float coreSize = scale * (1.5f + 2.5f * progress) * (1f + 0.12f * Mathf.Sin(age * 40f));
            core.transform.localScale = new Vector3(coreSize, coreSize, 1f);
            core.color = new Color(0.9f, 0.1f, 0.12f, 0.3f + 0.45f * progress);
            for (int i = 0; i < 3; i++)
            {
                SpriteRenderer ring = rings[i];
                // Rings sit at 0.25, 0.5 and 0.75 of the drill size above the frame, and each one
                // is smaller than the last.
                Vector2 rp = frame + Vector2.up * size * (0.25f + 0.25f * i);
                float rs = size * (0.55f - 0.12f * i) * (1f + 0.1f * Mathf.Sin(age * 50f + i * 2f));
                ring.transform.position = new Vector3(rp.x, rp.y, 0f);
                ring.transform.rotation = Quaternion.identity;
                ring.transform.localScale = new Vector3(rs, rs * 0.32f, 1f);
                ring.color = (i % 2 == 0) ? new Color(1f, 0.25f, 0.2f, 0.85f) : new Color(1f, 0.8f, 0.4f, 0.75f);
            }

            // Sparks drawn inward toward the core with a swirl.
            windTimer -= Time.deltaTime;
            if (windTimer <= 0f)
            {
                // Spawns at most one spark every 0.03s, and at most one per frame.
                windTimer = 0.03f;
                float a = Random.value * Mathf.PI * 2f;
                // The spark starts on a circle of radius 3*scale around the core. Its velocity
                // points toward the core with a tangential swirl added.
                Vector2 sp = mid + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * scale * 3f;
                Vector2 tangent = new Vector2(-Mathf.Sin(a), Mathf.Cos(a));
                Fx.Spark(sp, (mid - sp) * 4f + tangent * 8f, 0.12f, new Color(0.8f, 0.05f, 0.08f, 0.9f), 0.3f, 18);
            }
        }

        private void OnDestroy()
        {
            All.Remove(this);
            // The sprites are not children of this object, so they are destroyed here.
            if (drill != null) Destroy(drill.gameObject);
            if (core != null) Destroy(core.gameObject);
            foreach (SpriteRenderer r in rings) if (r != null) Destroy(r.gameObject);
        }
    }
}
