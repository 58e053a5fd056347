using System.Collections.Generic;
using HarmonyLib;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using OtherverseCards.Core;
using OtherverseCards.Cards;
using OtherverseCards.Terrain;
using OtherverseCards.Util;

namespace OtherverseCards.Sections.Fate
{
    /// <summary>
    /// Noble Phantasms on the Fate gun:
    ///  - Knight of Owner: gun fires faster, more ammo, more damage, and
    ///    its bullets get a dark crimson look.
    ///  - Caladbolg II: once its cooldown is up, the next shot is an
    ///    arrow - harder-hitting, faster, and where it lands the Broken
    ///    Phantasm opens: a burst that hurts and launches every enemy
    ///    near it and carves a crater in the terrain.
    ///  - Zabaniya: bullet hits stack a heartbeat mark per target (each
    ///    hit inside the window refreshes it); the stack that reaches the
    ///    hit count CRUSHES the heart - flat damage, bigger with copies,
    ///    plus a share of max HP, and below a low-HP line the crush kills
    ///    outright.
    /// The Zabaniya RPCs are declared on FateZabaniyaEffect.
    /// </summary>
    public class FateCaladbolgArrow : MonoBehaviour
    {
        private Player owner;
        private float burstDamage;
        private bool done;

        /// <summary>shooter = the duelist who loosed it; burst damage is
        /// shared across the bullets of one shot.</summary>
        internal void Init(Player shooter, int bulletsInShot)
        {
            owner = shooter;
            // Burst damage is split across the shot's bullets, so e.g. 40 burst damage with 4
            // bullets gives 10 per arrow; a bullet count of zero is treated as one.
            burstDamage = Mathf.Max(0f, FateNpCfg.CalBurstDamage.Value) / Mathf.Max(1, bulletsInShot);
            var skin = FateBulletSkin.On(gameObject);
            // bigger than a bullet; the lunge reads as it travels
            skin.Add(FateSprites.Glow, FateColors.A(FateColors.TraceBlue, 0.7f), 1.5f, 1.5f, false, 15, 0.2f);
            skin.Add(Fx.Sprite("fate_caladbolg", 0.85f, 0.5f) ?? FateSprites.Drill,
                     Color.white, 1.7f, 0.32f, true, 17, 0.04f);
            skin.Trail(FateColors.A(FateColors.Sky, 0.85f), 0.02f);
        }

        /// <summary>Called by FateNpHitPatch when the arrow's bullet
        /// hits (wall or whoever stopped it). First call wins -
        /// the remote detonates too, for visuals.</summary>
        internal void Detonate(Vector2 at, bool control)
        {
            // Detonate can be reached more than once for the same bullet; only the first call
            // carves and deals damage.
            if (done) return;
            done = true;

            // The radius has a floor of 0.3 so the falloff division further down never divides by
            // zero.
            float r = Mathf.Max(0.3f, FateNpCfg.CalBurstRadius.Value);
            Sfx.Play("fate_caladbolg", 0.95f, Random.Range(0.95f, 1.05f));
            // If carving throws, it is logged and the visuals and damage still run.
            try
            {
                float crater = Mathf.Max(0f, FateNpCfg.CalCrater.Value);
                if (crater > 0f) TerrainCarve.CarveCircle(at, crater, CarveFilter.All, 1.3f);
            }
            catch (System.Exception ex) { FateLog.Warn("Caladbolg crater", ex); }

            // visuals (everyone)
            Fx.Flash(at, r * 2.4f, FateColors.A(FateColors.Sky, 0.9f), 0.2f);
            Fx.Flash(at, r * 1.1f, FateColors.A(Color.white, 0.95f), 0.12f);
            Fx.Ring(at, 0.3f, r * 2.1f, FateColors.A(FateColors.TraceBlue, 0.9f), 0.3f);
            Fx.Ring(at, 0.2f, r * 1.4f, FateColors.A(FateColors.PaleGold, 0.8f), 0.24f);
            Fx.Sparks(at, Vector2.up, 360f, 20, 6f, 17f, FateColors.Sky, 0.32f, 0.14f);
            for (int i = 0; i < 6; i++)
            {
                float ang = i * 60f + Random.Range(-15f, 15f);
                var d = new Vector2(Mathf.Cos(ang * Mathf.Deg2Rad), Mathf.Sin(ang * Mathf.Deg2Rad));
                Fx.Beam(at, at + d * r * Random.Range(0.7f, 1.1f), 0.12f,
                        FateColors.A(Color.white, 0.9f), 0.14f);
            }
            Fx.Shake(Vector2.up * 1.6f);

            // Every client plays the visuals, but only the client controlling the bullet applies
            // damage and launch, so each enemy is hit once.
            if (!control || owner == null || PlayerManager.instance == null) return;

            Gun gun = owner.data != null && owner.data.weaponHandler != null
                ? owner.data.weaponHandler.gun : null;
            // The gun's damage scale is clamped to 0.5 to 3, so burst damage stays within 0.5x to
            // 3x its base value.
            float dmg = burstDamage * Mathf.Clamp(Technique.DamageScale(gun), 0.5f, 3f);
            int hits = 0;
            foreach (Player p in PlayerManager.instance.players)
            {
                if (!FateAim.IsEnemy(owner, p)) continue;
                // Enemies who are blocking take neither damage nor launch from the burst.
                if (p.data.block != null && p.data.block.IsBlocking()) continue;
                Vector2 toP = (Vector2)p.transform.position - at;
                float dist = toP.magnitude;
                // The player's radius is added to the reach, so a body whose edge overlaps the
                // burst still counts.
                if (dist > r + Players.Radius(p)) continue;
                // Falloff runs from full at the centre to half at the radius; with r = 3.2 and
                // dist = 1.6, fall = 0.75.
                float fall = Mathf.Lerp(1f, 0.5f, Mathf.Clamp01(dist / r));
                // An enemy standing right at the centre has no usable direction, so the push goes
                // straight up.
                Vector2 dir = dist > 0.05f ? (toP / dist) : Vector2.up;
                HealthHandler hh = p.data.healthHandler;
                if (hh != null && dmg > 0f)
                    hh.CallTakeDamage(dir * dmg * fall, p.transform.position, null, owner, true);
                // The added upward share lifts enemies off the ground even when the burst is level
                // with them.
                FateNet.Launch(p, (dir + Vector2.up * 0.35f).normalized
                    * Mathf.Max(0f, FateNpCfg.CalLaunch.Value) * fall, 0.4f, false);
                hits++;
            }
            FateLog.Once("caladbolg_burst",
                $"Caladbolg II detonated for the first time ({hits} enemies in the burst).");
        }
    }

    // Gun.Attack's damage multiplier reaches the projectiles in
    // ApplyProjectileStats - we mark our arrow shot with a distinct
    // multiplier (1.3334961f) that the bullet patch recognises and
    // undoes; everything else passes untouched.
    [HarmonyPatch(typeof(Gun), "Attack")]
    internal static class FateCaladbolgAttackPatch
    {
        /// <summary>
        /// Running last means damageM already holds every other prefix's changes, so the check
        /// against 1 sees the final value.
        /// </summary>
        [HarmonyPriority(Priority.Last)]
        private static void Prefix(Gun __instance, bool forceAttack, ref float damageM,
                                   out FateCaladbolgEffect __state)
        {
            __state = null;
            // Only a plain, unforced shot with no other multiplier gets marked, because any other
            // value would clash with the marker.
            if (forceAttack || damageM != 1f
                || __instance == null || __instance.player == null) return;
            try
            {
                var eff = __instance.player.GetComponent<FateCaladbolgEffect>();
                if (eff == null || !eff.OwnerReady) return;
                // only arm a shot that will actually fire
                if (__instance.isReloading || !__instance.IsReady(0f)) return;
                // This value works only as a marker; the bullet patch compares it exactly and
                // divides it back out.
                damageM = 1.3334961f;
                __state = eff;
            }
            catch (System.Exception ex) { FateLog.Warn("Caladbolg arm", ex); }
        }

        private static void Postfix(bool __result, FateCaladbolgEffect __state)
        {
            // If Attack returned false, nothing fired, so the cooldown must not start.
            if (__state == null || !__result) return;
            // the shot actually fired: cooldown starts now
            __state.readyAt = Time.time + FateCaladbolgEffect.Cooldown;
            FateLog.Once("caladbolg_fire",
                "Caladbolg II arrow fired for the first time (Gun.Attack marker set).");
        }
    }

    // Arrow projectile (damage, speed, sprite via FateBulletSkin) + the
    // burst on hit; also the bullet look for Knight of Owner holders
    [HarmonyPatch(typeof(Gun), "ApplyProjectileStats")]
    internal static class FateNpBulletPatch
    {
        private static void Postfix(Gun __instance, GameObject obj, int numOfProj,
                                    float damageM)
        {
            if (obj == null || __instance == null || __instance.player == null) return;
            Player player = __instance.player;
            try
            {
                // The component check stops one bullet from being turned into an arrow twice when
                // the postfix runs again.
                if (damageM == 1.3334961f
                    && obj.GetComponent<FateCaladbolgArrow>() == null)
                {
                    var hit = obj.GetComponent<ProjectileHit>();
                    if (hit != null)
                        hit.damage *= Mathf.Max(0f, FateNpCfg.CalDamage.Value)
                                      / 1.3334961f;
                    var move = obj.GetComponent<MoveTransform>();
                    if (move != null)
                        move.localForce *= Mathf.Clamp(FateNpCfg.CalSpeed.Value, 0.2f, 5f);
                    obj.AddComponent<FateCaladbolgArrow>().Init(player, numOfProj);
                    // the local shooter's cooldown is started by the
                    // Attack postfix; remote copies of the shot start it here
                    var eff = player.GetComponent<FateCaladbolgEffect>();
                    // Remote copies never run the shooter's Attack postfix, so they set their own
                    // cooldown here to keep the arrow state in step across clients.
                    if (eff != null && (player.data == null || !Players.IsLocal(player.data)))
                        eff.readyAt = Time.time + FateCaladbolgEffect.Cooldown;
                }

                // The skin check keeps an arrow that already has its own look from getting the
                // crimson look on top.
                if (player.GetComponent<FateOwnerEffect>() != null
                    && obj.GetComponent<FateBulletSkin>() == null)
                {
                    var skin = FateBulletSkin.On(obj);
                    skin.Add(FateSprites.Glow, new Color(0.08f, 0f, 0.03f, 0.75f),
                             1.15f, 1.15f, false, 14, 0.15f);
                    skin.Add(FateSprites.Glow, FateColors.A(FateColors.Crimson, 0.7f),
                             0.6f, 0.6f, false, 15, 0.35f);
                    skin.Trail(new Color(0.55f, 0.02f, 0.08f, 0.8f), 0.05f);
                    FateLog.Once("owner_bullet",
                        "Knight of Owner bullet look applied for the first time.");
                }
            }
            catch (System.Exception ex) { FateLog.Warn("Noble Phantasm bullet setup", ex); }
        }
    }

    /// <summary>
    /// Zabaniya: bullet hits stack a heartbeat mark; hits inside Window
    /// refresh it; the stack that reaches Hits crushes the heart
    /// (flat damage scaling with copies + max-HP share, execute under the
    /// low-HP line) and puts that target on a cooldown. Stacks live HERE
    /// (per owner-player component, cleared each round by FateNp.Clear);
    /// marker visuals are driven by the synced RPCs.
    /// </summary>
    public class FateZabaniyaEffect : MonoBehaviour
    {
        // clamped on READ, so a config change mid-battle stays in range
        internal static int Hits { get { return Mathf.Clamp(FateNpCfg.ZabHits.Value, 2, 6); } }

        /// <summary>
        /// The keys here are target playerIDs. Stacks, expiry times and per-target lockouts belong
        /// to this owner's component only.
        /// </summary>
        private readonly Dictionary<int, int> stacks = new Dictionary<int, int>();
        private readonly Dictionary<int, float> expires = new Dictionary<int, float>();
        private readonly Dictionary<int, float> lockedUntil = new Dictionary<int, float>();
        private static readonly List<FateZabaniyaEffect> All
            = new List<FateZabaniyaEffect>();

        private void Awake() { All.Add(this); }
        private void OnDestroy() { All.Remove(this); }

        internal static void ClearAll()
        {
            foreach (FateZabaniyaEffect f in All)
            {
                if (f == null) continue;
                f.stacks.Clear(); f.expires.Clear(); f.lockedUntil.Clear();
            }
        }

        /// <summary>Called for every bullet hit on an enemy (authority-gated
        /// at the patch). One stack per hit.</summary>
        internal void OnHit(Player owner, Player target)
        {
            int id = target.playerID;
            float until;
            // While a target is locked after a crush, hits on it neither stack nor refresh the
            // mark.
            if (lockedUntil.TryGetValue(id, out until) && Time.time < until) return;

            float exp;
            // A stack whose window has expired starts over from zero before this hit is counted.
            if (!expires.TryGetValue(id, out exp) || Time.time > exp) stacks[id] = 0;
            int n = 0; stacks.TryGetValue(id, out n);
            n++;
            float window = Mathf.Max(0.3f, FateNpCfg.ZabWindow.Value);
            expires[id] = Time.time + window;

            if (n < Hits)
            {
                stacks[id] = n;
                Send("FateZabMark", owner.playerID, id, n, window);
                return;
            }
            // The hit that reaches Hits resets the stack, starts the lockout and crushes; no mark
            // RPC is sent, because the crush RPC clears the mark.
            stacks[id] = 0;
            lockedUntil[id] = Time.time + Mathf.Max(0f, FateNpCfg.ZabCooldown.Value);
            Crush(owner, target);
        }

        private static void Crush(Player owner, Player target)
        {
            CharacterData d = target.data;
            int copies = Copies.Capped<FateZabaniyaEffect>(
                owner, FateNpCfg.ZabMaxCopies.Value);
            // With the defaults and 2 copies on a 100 max HP target: 30 + 10 + 12 = 52 damage.
            float dmg = Mathf.Max(0f, FateNpCfg.ZabDamage.Value)
                + Mathf.Max(0f, FateNpCfg.ZabDamagePerCopy.Value) * (copies - 1)
                + Mathf.Clamp01(FateNpCfg.ZabMaxHpShare.Value) * d.maxHealth;
            bool execute = d.health - dmg
                < Mathf.Clamp01(FateNpCfg.ZabExecute.Value) * d.maxHealth;
            // The extra 10 covers any reduction between the call and the health change, so the
            // execute still kills.
            if (execute) dmg = Mathf.Max(dmg, d.health + 10f); // reliably lethal

            if (d.healthHandler != null)
                d.healthHandler.CallTakeDamage(Vector2.down * dmg, target.transform.position,
                                               null, owner, true);
            Send("FateZabCrush", owner.playerID, target.playerID, execute ? 1 : 0, 0f);
            FateLog.Once("zabaniya",
                $"Zabaniya crushed a heart for the first time ({dmg:0} damage{(execute ? ", execute" : "")}).");
        }

        // runs locally, then on every other client
        private static void Send(string rpc, int ownerID, int targetID, int n, float seconds)
        {
            // Calling the method directly means the local client runs it even when offline, when
            // no RPC is sent.
            if (rpc == "FateZabMark") FateZabMark(ownerID, targetID, n, seconds);
            else FateZabCrush(ownerID, targetID, n, seconds);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(FateZabaniyaEffect), rpc,
                    ownerID, targetID, n, seconds);
        }

        [UnboundRPC]
        public static void FateZabMark(int ownerID, int targetID, int n, float seconds)
        {
            Player target = Players.ById(targetID);
            if (target == null) return;
            var mark = target.GetComponent<FateZabMarkFx>() ?? target.gameObject.AddComponent<FateZabMarkFx>();
            mark.Set(n, Hits, seconds);
            Sfx.Play("fate_heartbeat", 0.55f + 0.1f * n, 0.9f + 0.08f * n);
        }

        [UnboundRPC]
        public static void FateZabCrush(int ownerID, int targetID, int execute, float unused)
        {
            Player target = Players.ById(targetID);
            if (target == null) return;
            var mark = target.GetComponent<FateZabMarkFx>();
            if (mark != null) mark.Set(0, Hits, 0f);
            Sfx.Play("fate_crush", 1f, execute == 1 ? 0.85f : 1f);
            // the crush flash would give away a hidden target; an execute
            // always shows
            if (!BodyVisibility.Visible(target) && execute == 0) return;
            Vector2 at = target.transform.position;
            var violet = new Color(0.45f, 0.1f, 0.6f, 1f);
            Fx.Ring(at, 3.6f, 0.3f, FateColors.A(violet, 0.9f), 0.22f);
            Fx.Flash(at, 3.4f, new Color(0.08f, 0f, 0.1f, 0.9f), 0.25f);
            Fx.Flash(at, 1.6f, FateColors.A(FateColors.Crimson, 0.95f), 0.16f);
            var heart = Fx.Sprite("fate_zab_heart", 0.5f, 0.5f);
            if (heart != null)
                Fx.Spawn(heart, at + Vector2.up * 0.2f, 0f, 1.4f, 0.4f, Color.white, 0.25f, 19);
            Fx.Sparks(at, Vector2.up, 360f, 16, 5f, 14f, FateColors.Crimson, 0.3f, 0.13f);
            Fx.Sparks(at, Vector2.up, 360f, 10, 3f, 9f, violet, 0.4f, 0.16f);
            Fx.Shake(Vector2.down * (execute == 1 ? 2f : 1.2f));
        }
    }

    // the heartbeat indicator: a pulsing heart above the head circled by
    // orbs that light up one per hit. Purely local read of a synced number.
    public class FateZabMarkFx : MonoBehaviour
    {
        private static readonly List<FateZabMarkFx> All = new List<FateZabMarkFx>();
        private readonly List<SpriteRenderer> orbs = new List<SpriteRenderer>();
        private SpriteRenderer heart;
        private Player player;
        private int lit;
        private int total;
        private float until;

        internal static void ClearAll()
        {
            foreach (FateZabMarkFx z in All.ToArray())
                if (z != null) Object.Destroy(z);
            All.Clear();
        }

        internal void Set(int n, int of, float seconds)
        {
            player = GetComponent<Player>();
            if (!All.Contains(this)) All.Add(this);
            // The stack that reaches Hits crushes rather than marks, so only Hits - 1 orbs are
            // shown, and there is always at least one.
            lit = n; total = Mathf.Max(1, of - 1);
            until = Time.time + seconds;
            // A count of zero or below clears the marker; OnDestroy removes its sprites.
            if (n <= 0) { Object.Destroy(this); return; }
            while (orbs.Count < total)
                orbs.Add(Fx.MakeSprite("OV_FateZabOrb", Visuals.GlowSprite, Color.white, 24));
            if (heart == null)
                heart = Fx.MakeSprite("OV_FateZabHeart",
                    Fx.Sprite("fate_zab_heart", 0.5f, 0.5f) ?? Visuals.DotSprite, Color.white, 25);
            if (player != null && BodyVisibility.Visible(player))
                Fx.Flash((Vector2)player.transform.position + Vector2.up * 1.6f, 1.2f,
                    new Color(0.6f, 0.1f, 0.8f, 0.8f), 0.12f);
        }

        private void LateUpdate()
        {
            // If no hit refreshes the mark before the window ends, it removes itself; this matches
            // the expiry on the owner's side.
            if (player == null || Time.time >= until) { Object.Destroy(this); return; }
            bool vis = BodyVisibility.Visible(player);
            Vector2 c = (Vector2)player.transform.position + Vector2.up * (Players.Radius(player) + 1.1f);
            float pulse = 1f + 0.18f * Mathf.Max(0f, Mathf.Sin(Time.time * (6f + 4f * lit)));
            if (heart != null)
            {
                heart.enabled = vis;
                heart.transform.position = c;
                heart.transform.localScale = Vector3.one * 0.55f * pulse;
                heart.color = new Color(1f, 1f, 1f, 0.6f + 0.4f * (float)lit / Mathf.Max(1f, (float)total));
            }
            for (int i = 0; i < orbs.Count; i++)
            {
                SpriteRenderer o = orbs[i];
                o.enabled = vis && i < total;
                float a = Time.time * 3f + i * Mathf.PI * 2f / Mathf.Max(1, total);
                o.transform.position = c + new Vector2(Mathf.Cos(a), Mathf.Sin(a) * 0.45f) * 0.55f;
                bool on = i < lit;
                o.transform.localScale = Vector3.one * (on ? 0.42f : 0.22f);
                o.color = on ? new Color(0.65f, 0.15f, 0.95f, 0.95f) : new Color(1f, 1f, 1f, 0.25f);
            }
        }

        /// <summary>
        /// The sprites are separate objects, so disabling this component alone would leave them
        /// showing.
        /// </summary>
        private void OnDisable()
        {
            if (heart != null) heart.enabled = false;
            foreach (SpriteRenderer o in orbs) if (o != null) o.enabled = false;
        }

        private void OnDestroy()
        {
            All.Remove(this);
            if (heart != null) Object.Destroy(heart.gameObject);
            foreach (SpriteRenderer o in orbs) if (o != null) Object.Destroy(o.gameObject);
        }
    }

    // bullet hits: the Caladbolg arrow detonates where it hits (on every
    // client, damage only where the bullet is controlled); an unblocked
    // hit on an enemy player stacks Zabaniya on the controlling client.
    [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    internal static class FateNpHitPatch
    {
        [HarmonyPriority(Priority.Last)]
        private static void Prefix(bool __runOriginal, out bool __state)
        {
            __state = __runOriginal;
        }

        private static void Postfix(ProjectileHit __instance, bool ___hasControl,
            Vector2 hitPoint, int viewID, bool wasBlocked, bool __state)
        {
            if (!__state || __instance == null) return;
            try
            {
                var arrow = __instance.GetComponent<FateCaladbolgArrow>();
                // The arrow detonates on any hit, walls included, and does so before the blocked
                // and no-target checks below.
                if (arrow != null) arrow.Detonate(hitPoint, ___hasControl);

                // viewID -1 means the bullet hit no networked object, so there is no player to
                // mark.
                if (!___hasControl || viewID == -1 || wasBlocked) return;
                Player owner = __instance.ownPlayer;
                var z = owner != null ? owner.GetComponent<FateZabaniyaEffect>() : null;
                if (z == null) return;
                PhotonView pv = PhotonView.Find(viewID);
                Player target = pv != null ? pv.GetComponent<Player>() : null;
                if (!FateAim.IsEnemy(owner, target)) return;
                if (target.data.block != null && target.data.block.IsBlocking()) return;
                z.OnHit(owner, target);
            }
            catch (System.Exception ex) { FateLog.Warn("Noble Phantasm hit", ex); }
        }
    }
}
