/*
 * Runs a timed petal barrier around one player. Raise builds one instance per player and replaces
 * any earlier one, and a static map keyed by player ID lets the RPCs and the hit patch find it.
 * Each frame, Update ages the shield, swallows enemy shots that this client decides on while the
 * shield stands, and animates the core, rim and petals. The owner broadcasts each absorb so that
 * every client breaks the matching petals. When petals or time run out, endAge is set and the
 * visuals fade for 0.3 seconds before the object is destroyed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using HarmonyLib;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using OtherverseCards.Core;
using OtherverseCards.Util;

namespace OtherverseCards.Sections.Fate
{
    // The petal barrier. While it stands, enemy shots inside its radius are
    // swallowed one petal each, and enemy hits on the covered player are
    // marked blocked (FateRhoHitPatch). Out of petals or time, it fades out.
    public class FateRhoShield : MonoBehaviour
    {
        /// <summary>
        /// Holds at most one shield per player ID, filled by Raise and read by the static helpers
        /// and the RPC.
        /// </summary>
        private static readonly Dictionary<int, FateRhoShield> ByPlayer = new Dictionary<int, FateRhoShield>();

        private Player player;
        private int petals;
        private float life;
        /// <summary>
        /// Age at which the shield began fading, with -1 meaning it is still standing. It is set
        /// once, either by the timeout in Update or by the last petal breaking in Consume.
        /// </summary>
        private float endAge = -1f;

        internal int Petals => petals;

        /// <summary>
        /// The config radius is scaled by the player's horizontal scale, with floors of 0.5 and
        /// 0.8. For example, radius 3 on a player scaled 1.5 gives 4.5.
        /// </summary>
        internal float Radius => Mathf.Max(0.5f, FateCfg.RhoRadius.Value)
            * Mathf.Max(0.8f, player ? Mathf.Abs(player.transform.lossyScale.x) : 1f);
        private float age;

        private SpriteRenderer core, rim;
        private readonly List<SpriteRenderer> petalSr = new List<SpriteRenderer>();
        /// <summary>
        /// Runs parallel to petalSr and holds the age at which each petal broke, with -1 marking an
        /// intact petal.
        /// </summary>
        private readonly List<float> petalBreak = new List<float>();
        /// <summary>
        /// Holds the shot IDs already swallowed, so a shot that is still inside the radius on later
        /// frames costs only one petal.
        /// </summary>
        private readonly List<int> absorbedIds = new List<int>();

        internal static int PetalsLeft(Player p)
        {
            // This still counts petals while the shield is fading; ActiveOn is the check for
            // whether the shield is still protecting.
            if (!p || !ByPlayer.TryGetValue(p.playerID, out var s) || !s) return 0;
            return Mathf.Max(0, s.petals);
        }
        internal static FateRhoShield ActiveOn(Player p)
        {
            if (!p || !ByPlayer.TryGetValue(p.playerID, out var s) || !s) return null;
            // A shield out of petals or time may still be fading out; it must
            // not shield anyone now.
            return s.petals > 0 && s.endAge < 0f && s.age < s.life ? s : null;
        }

        internal static void Raise(Player p, int count, float seconds)
        {
            // Destroy is deferred to the end of the frame, so the old shield's OnDestroy runs
            // after the new shield is stored below. It then finds a different instance in the map
            // and leaves the entry alone.
            if (ByPlayer.TryGetValue(p.playerID, out var old) && old) Destroy(old.gameObject);

            var go = new GameObject("OV_FateRhoAias");
            var s = go.AddComponent<FateRhoShield>();
            s.player = p;
            s.petals = count;
            s.life = seconds;
            // The sprites start fully transparent, and Update then fades them in and positions
            // them.
            s.core = Fx.MakeSprite("OV_FateRhoCore", Visuals.GlowSprite, FateColors.A(FateColors.Petal, 0f), 18);
            s.rim = Fx.MakeSprite("OV_FateRhoRim", Fx.RingSprite, FateColors.A(FateColors.Gold, 0f), 21);
            for (int i = 0; i < count; i++)
            {
                // Neighbouring petals alternate between sorting orders 19 and 20.
                s.petalSr.Add(Fx.MakeSprite("OV_FateRhoPetal", FateSprites.Petal, FateColors.A(Color.white, 0f), 19 + i % 2));
                s.petalBreak.Add(-1f);
            }
            ByPlayer[p.playerID] = s;
            Sfx.Play("fate_shield", 0.85f, 1f);
            Vector2 origin = p.transform.position;
            Fx.Flash(origin, s.Radius * 3f, FateColors.A(FateColors.Petal, 0.7f), 0.25f);
            Fx.Ring(origin, 0.3f, s.Radius * 2.4f, FateColors.Gold, 0.35f);
        }

        internal static void ClearAll()
        {
            // Iterates over a copy of the values and then empties the map at once, without waiting
            // for the deferred OnDestroy calls.
            foreach (var k in new List<FateRhoShield>(ByPlayer.Values)) if (k) Destroy(k.gameObject);
            ByPlayer.Clear();
        }

        // ------------------------------------------------ absorb (owner-local)

        // Called when a shot hits the barrier. `bullet` asks the other clients
        // to erase the matching shot as well.
        internal static void OwnerAbsorb(Player shielded, Vector2 at, int cost, bool bullet = false)
        {
            if (!shielded) return;
            // The local call passes false because the owner's ScanBullets has already erased the
            // shot; only remote clients receive the erase flag.
            FateRhoAbsorb(shielded.playerID, at.x, at.y, cost, false);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(FateRhoShield), nameof(FateRhoAbsorb),
                new object[] { shielded.playerID, at.x, at.y, cost, bullet });
        }

        [UnboundRPC]
        public static void FateRhoAbsorb(int playerID, float x, float y, int cost, bool eraseBullet)
        {
            if (!ByPlayer.TryGetValue(playerID, out var s) || !s) return;
            Vector2 hit = new Vector2(x, y);
            s.Consume(hit, cost);
            if (!eraseBullet) return;
            // Erase the nearest enemy shot near the hit that this client
            // doesn't decide on.
            Bullets.Entry best = null;
            // Only shots within 1.6 units of the reported hit qualify, and the closest one wins.
            float bestD = 1.6f;
            foreach (var e in Bullets.All())
            {
                // Shots this client controls are skipped, because this client's own ScanBullets
                // absorbs those.
                if (!e.Go || !Bullets.IsEnemyOf(e, s.player) || ShooterDecides(e)) continue;
                float d = Vector2.Distance(e.Go.transform.position, hit);
                if (d < bestD) { best = e; bestD = d; }
            }
            if (best != null) Bullets.Erase(best, FateColors.A(FateColors.Petal, 0.8f));
        }

        // Breaks up to `cost` petals, those nearest the hit first.
        internal void Consume(Vector2 at, int cost)
        {
            if (!player) return;
            Vector2 c = player.transform.position;
            float aim = Mathf.Atan2(at.y - c.y, at.x - c.x) * Mathf.Rad2Deg;
            // Each pass breaks the intact petal whose current angle is closest to the hit
            // direction. The loop stops after cost petals or when no petals remain.
            for (int k = 0; k < cost && petals > 0; k++)
            {
                // The petal that is (still) over the hit.
                int pick = -1;
                float best = 999f;
                for (int i = 0; i < petalSr.Count; i++)
                {
                    if (petalBreak[i] >= 0f) continue;
                    // DeltaAngle wraps around 0/360 degrees, so a hit at 350 degrees picks a petal
                    // at 5 degrees over one at 300 degrees.
                    float off = Mathf.Abs(Mathf.DeltaAngle(PetalAngle(i), aim));
                    if (off < best) { pick = i; best = off; }
                }
                if (pick < 0) break;
                petalBreak[pick] = age;
                petals--;
                float a = PetalAngle(pick) * Mathf.Deg2Rad;
                Vector2 petal = c + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * Radius * 0.7f;
                Fx.Flash(petal, 1.4f, FateColors.A(FateColors.Petal, 0.9f), 0.18f);
                Fx.Sparks(petal, new Vector2(Mathf.Cos(a), Mathf.Sin(a)), 140f, 8, 4f, 10f, FateColors.Petal, 0.35f, 0.12f);
            }
            // Pitch rises by 0.03 for each petal below seven. For example, with 4 petals left it
            // adds 0.09 to a random base of 0.95..1.1.
            Sfx.Play("fate_petal", 0.7f, UnityEngine.Random.Range(0.95f, 1.1f) + (7 - petals) * 0.03f);
            // The endAge guard stops a shield that is already fading from timeout from restarting
            // its fade or replaying the burst ring.
            if (petals <= 0 && endAge < 0f)
            {
                // Last petal gone: the shield shatters.
                endAge = age;
                Fx.Ring(c, Radius * 0.5f, Radius * 2.6f, FateColors.Petal, 0.3f);
            }
        }

        /// <summary>
        /// Petals are spaced evenly from the top (90 degrees), and the whole ring turns 18 degrees
        /// per second; six petals sit 60 degrees apart. Broken petals keep their slots, so the
        /// spacing of the remaining petals never changes.
        /// </summary>
        private float PetalAngle(int i) => 90f + i * 360f / Mathf.Max(1, petalSr.Count) + age * 18f;

        private void Update()
        {
            age += Time.deltaTime;
            // The shield is removed when its player is gone, has no data, is dead or is
            // deactivated.
            if (!player || !player.data || player.data.dead || !player.gameObject.activeInHierarchy) { Destroy(gameObject); return; }

            // Out of petals or time, the wall fades out over a short moment.
            if (endAge < 0f && age >= life) endAge = age;
            // burn falls from 1 to 0 over the 0.3 seconds after endAge, and every alpha below is
            // multiplied by it.
            float burn = endAge >= 0f ? Mathf.Clamp01(1f - (age - endAge) / 0.3f) : 1f;
            if (endAge >= 0f && burn <= 0f) { Destroy(gameObject); return; }

            // Only a standing shield swallows shots; a fading shield keeps drawing but blocks
            // nothing.
            if (endAge < 0f) ScanBullets();

            bool visible = BodyVisibility.Visible(player);
            Vector2 c = player.transform.position;
            float r = Radius;
            float grow = Mathf.Clamp01(age / 0.18f);
            // A smoothstep over the first 0.18 seconds makes the barrier ease open instead of
            // growing linearly.
            grow = grow * grow * (3f - 2f * grow);
            // In the last second of life, the alpha pulses between 0.3 and 1 times its normal
            // value.
            float flicker = life - age < 1f ? 0.65f + 0.35f * Mathf.Sin(age * 30f) : 1f;
            core.enabled = rim.enabled = visible;

            core.transform.position = new Vector3(c.x, c.y, 0f);
            float cd = r * 2.3f * grow;
            core.transform.localScale = new Vector3(cd, cd, 1f);
            core.color = FateColors.A(FateColors.Petal, 0.22f * burn * flicker);

            rim.transform.position = core.transform.position;
            float rd = r * 2.05f * grow;
            rim.transform.localScale = new Vector3(rd, rd, 1f);
            rim.transform.rotation = Quaternion.Euler(0f, 0f, -age * 40f);
            rim.color = FateColors.A(FateColors.Gold, 0.55f * burn * flicker);

            for (int i = 0; i < petalSr.Count; i++)
            {
                var sr = petalSr[i];
                if (!sr) continue;
                float brokeAt = petalBreak[i];
                float ang = PetalAngle(i);
                float wall = r * 1.02f * grow;
                float op = 0.8f * burn * flicker;
                if (brokeAt >= 0f)
                {
                    // Shattered: the petal flashes outward, thins and fades.
                    float k = Mathf.Clamp01((age - brokeAt) / 0.22f);
                    // The break animation lasts 0.22 seconds, after which the petal stays hidden.
                    if (k >= 1f) { sr.enabled = false; continue; }
                    wall *= 1f + 0.5f * k;
                    op *= 1f - k;
                }
                sr.enabled = visible;
                sr.transform.position = new Vector3(c.x, c.y, 0f);
                sr.transform.rotation = Quaternion.Euler(0f, 0f, ang - 90f);
                Vector2 sz = sr.sprite ? (Vector2)sr.sprite.bounds.size : Vector2.one;
                // Scales the sprite so its height matches the wall radius whatever the sprite's
                // size, and the width is then stretched 10% wider.
                float scale = wall / Mathf.Max(0.1f, sz.y);
                sr.transform.localScale = new Vector3(scale * 1.1f, scale, 1f);
                sr.color = new Color(1f, 1f, 1f, op);
            }
        }

        // Swallows enemy shots inside the wall, one petal each, while petals
        // remain.
        private void ScanBullets()
        {
            if (petals <= 0) return;
            Vector2 c = player.transform.position;
            float rr = Radius;
            foreach (var e in Bullets.All())
            {
                // This is rechecked for each shot, because each absorb breaks a petal and the last
                // break must stop the scan.
                if (petals <= 0) return;
                if (!e.Go || !Bullets.IsEnemyOf(e, player)) continue;
                Vector2 p = e.Go.transform.position;
                if ((p - c).sqrMagnitude > rr * rr) continue;
                // Only shots this client decides on, and each one only once.
                if (!ShooterDecides(e) || absorbedIds.Contains(e.Id)) continue;
                absorbedIds.Add(e.Id);
                Bullets.Erase(e, FateColors.A(FateColors.Petal, 0.9f));
                // Uses cost 1 and sets the erase flag, so other clients break the same petal and
                // erase their copy of the shot.
                OwnerAbsorb(player, p, 1, true);
            }
        }

        /// <summary>
        /// The field is looked up once by reflection. If it is null, ShooterDecides falls back to
        /// checking the owner.
        /// </summary>
        private static readonly FieldInfo HasControlField = AccessTools.Field(typeof(ProjectileHit), "hasControl");

        private static bool ShooterDecides(Bullets.Entry e)
        {
            // Reads ProjectileHit.hasControl. If that fails, the shot counts as decided here only
            // when its owner is the local player, and a shot with no owner counts as not decided
            // here.
            try { if (e.Hit && HasControlField != null) return (bool)HasControlField.GetValue(e.Hit); }
            catch { }
            return e.Owner ? Players.IsLocal(e.Owner.data) : false;
        }

        private void OnDestroy()
        {
            // The map entry is removed only while it still points at this instance, so a newer
            // shield stored by Raise survives.
            if (player && ByPlayer.TryGetValue(player.playerID, out var s) && ReferenceEquals(s, this)) ByPlayer.Remove(player.playerID);
            if (core) Destroy(core.gameObject);
            if (rim) Destroy(rim.gameObject);
            foreach (var p in petalSr) if (p) Destroy(p.gameObject);
        }
    }

    // An enemy hit on a player behind a standing shield costs a petal and is
    // marked blocked instead of landing.
    [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    internal static class FateRhoHitPatch
    {
        /// <summary>
        /// High priority makes this run ahead of other prefixes. If an earlier prefix has already
        /// cancelled the original, it returns false to keep it cancelled.
        /// </summary>
        [HarmonyPriority(Priority.High)]
        private static bool Prefix(ProjectileHit __instance, Vector2 hitPoint, int viewID, ref bool wasBlocked, bool __runOriginal)
        {
            if (!__runOriginal) return false;
            try
            {
                // A hit that is already blocked, or one whose viewID is -1, is passed straight to
                // the original method.
                if (!__instance || viewID == -1 || wasBlocked) return true;
                var view = PhotonView.Find(viewID);
                Player target = view ? view.GetComponent<Player>() : null;
                var shield = FateRhoShield.ActiveOn(target);
                if (!shield) return true;
                Player shooter = __instance.ownPlayer;
                // Hits from the target itself and from teammates pass through the shield
                // untouched.
                if (!shooter || shooter == target || shooter.teamID == target.teamID) return true;
                // Each client that runs this hit breaks the petal itself, with no RPC. It then
                // marks the hit blocked, destroys the projectile and skips the original, so no
                // damage lands.
                shield.Consume(hitPoint, 1);
                wasBlocked = true;
                UnityEngine.Object.Destroy(__instance.gameObject);
                return false;
            }
            catch (Exception ex)
            {
                FateLog.Warn("Rho Aias hit", ex);
                // Any exception lets the original hit proceed, so a failure here never swallows a
                // hit.
                return true;
            }
        }
    }
}
