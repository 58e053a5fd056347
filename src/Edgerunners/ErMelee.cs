/*
 * Resolves block-triggered melee attacks and their shared hit math. On the local, living owner,
 * Mantis Blades lunges and slices enemies near its path, while Gorilla Arms hits every enemy
 * inside a forward cone. Hits are resolved only on that client, which applies damage and
 * knockback. Each result is then broadcast by calling a static RPC locally and, in networked
 * games, on the other clients, so every client plays the same sounds and effects. ErMelee supplies
 * the damage scaling, the closest-point test and the terrain-line test that both hit checks use.
 * ErMantisSwing is a short-lived visual that the lunge RPC spawns.
 */
using System.Collections.Generic;
using OtherverseCards.Core;
using OtherverseCards.Util;
using UnboundLib;
using UnityEngine;

namespace OtherverseCards.Sections.Edgerunners
{
    // Helpers shared by the three melee techniques.
    internal static class ErMelee
    {
        /// <summary>
        /// Negative base damage is clamped to zero, and an owner carrying ErPsycho has it scaled by
        /// the non-negative PsychoDamage setting; for example, base 20 with a setting of 1.5 gives
        /// 30, while a null owner just gets the clamped base.
        /// </summary>
        internal static float Damage(Player owner, float baseDamage)
        {
            float dmg = Mathf.Max(0f, baseDamage);
            if (owner != null &&
                owner.GetComponent<ErPsycho>() != null)
                dmg *= Mathf.Max(0f, ErConfig.PsychoDamage.Value);
            return dmg;
        }

        internal static float SegmentDistance(Vector2 p, Vector2 a, Vector2 b) =>
            Bullets.DistanceToSegment(p, a, b);

        /// <summary>
        /// Projects p onto segment ab and clamps the projection to the segment. For a=(0,0),
        /// b=(4,0) and p=(1,3), t = 4/16 = 0.25, giving (1,0); for p=(6,1), t = 24/16 is clamped to
        /// 1, giving b.
        /// </summary>
        internal static Vector2 Closest(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            // A near-zero-length segment would divide by almost zero, so it falls back to t = 0
            // and returns a.
            float t = ab.sqrMagnitude > 0.000001f
                ? Mathf.Clamp01(Vector2.Dot(p - a, ab) / ab.sqrMagnitude) : 0f;
            return a + ab * t;
        }

        // True when terrain lies between two points (the clash is blocked).
        internal static bool Wall(Vector2 a, Vector2 b)
        {
            Vector2 d = b - a;
            float len = d.magnitude;
            // Points under 0.05 apart are never treated as walled off.
            if (len < 0.05f) return false;
            // The 0.05 slack means a terrain hit right at the far endpoint, such as a target
            // touching a wall, does not count as blocking.
            return Technique.CastTerrain(a, d / len, len, out _) < len - 0.05f;
        }
    }

    // Mantis Blades: dashes along the aim and slices enemies crossing the dash path.
    public class ErMantis : BlockTechnique
    {
        internal const string CardName = "Mantis Blades";
        /// <summary>
        /// Player IDs already struck during the current lunge, so a target crossed repeatedly by
        /// the dash takes only one slice.
        /// </summary>
        private readonly HashSet<int> hits = new HashSet<int>();
        /// <summary>
        /// Stays unnormalized when the lunge falls back to a short in-place slice with a weak aim,
        /// which is why the damage call normalizes it again.
        /// </summary>
        private Vector2 lungeDir;
        private float damageMult = 1f;

        protected override void OnBlock()
        {
            if (!IsLocal || !Alive) return;
            // When an afterimage component is present, it takes over the block completely and no
            // normal lunge happens here.
            var afterimage = GetComponent<ErAfterimage>();
            if (afterimage != null)
            {
                afterimage.OnBlock(this, AimOwner());
                return;
            }
            Lunge(AimOwner(), 1f, 1f);
        }

        internal void Lunge(Vector2 aim, float distanceMult, float dmgMult, string tag = "Mantis Blades")
        {
            // Only the local, living owner drives the lunge; other clients see it only through the
            // RPCs.
            if (!IsLocal || !Alive) return;
            var lunge = aim;
            // A grounded player aiming downward has the vertical part zeroed so the dash runs
            // along the floor instead of into it.
            if (data.isGrounded && lunge.y < 0f) lunge.y = 0f;
            // The aim counts only when it is longer than 0.3 after that flattening. For example,
            // (0.5,-0.8) on the ground becomes (0.5,0) and lunges right, but (0.2,-0.9) becomes
            // (0.2,0), fails the test, and keeps the raw aim as its direction.
            bool hasAim = lunge.sqrMagnitude > 0.09f;
            lungeDir = hasAim ? lunge.normalized : aim;
            damageMult = Mathf.Max(0f, dmgMult);
            // Cleared before each lunge so targets struck by the previous lunge can be hit again.
            hits.Clear();
            // Called directly for the local client, then sent to the others, so the swing visual
            // and sound play everywhere.
            RPCA_ErMantis(player.playerID, lungeDir.x, lungeDir.y);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(ErMantis), nameof(RPCA_ErMantis),
                    player.playerID, lungeDir.x, lungeDir.y);
            ErLog.First("mantis", "Mantis Blades lunge fired for the first time.");
            Vector2 start = transform.position;
            // The distance multiplier is floored at 0.1 and the result at 0.5, so even a tiny
            // multiplier still travels half a unit.
            float distance = Mathf.Max(0.5f,
                ErConfig.MantisDistance.Value * Mathf.Max(0.1f, distanceMult));
            // Open arms out a touch: the lunge reads a hair before the slices land, so it
            // never looks like the arms snap out after the hit.
            if (!hasAim || !ErDash.Begin(player, lungeDir, distance,
                    Mathf.Max(5f, ErConfig.MantisSpeed.Value),
                    0.2f, tag, Contact))
                Contact(start, start + lungeDir * 1.2f);
        }

        /// <summary>
        /// Tests every hittable enemy against the segment a-b and skips anyone already struck or
        /// behind terrain, checked from the closest segment point to the target. It is passed to
        /// the dash as its contact callback and is also called once directly when there is no
        /// usable aim or the dash does not begin.
        /// </summary>
        private void Contact(Vector2 a, Vector2 b)
        {
            if (PlayerManager.instance == null) return;
            float meRadius = Players.Radius(player);
            float reach = Mathf.Max(0f, ErConfig.MantisReach.Value);
            foreach (Player target in PlayerManager.instance.players)
            {
                if (!ErNet.Hittable(player, target) || hits.Contains(target.playerID)) continue;
                Vector2 tp = target.transform.position;
                Vector2 c = ErMelee.Closest(tp, a, b);
                // The hit distance is both body radii plus the reach; with radii of 0.5 and a
                // reach of 1, a target must be within 2 units of the segment.
                if ((tp - c).magnitude > meRadius + Players.Radius(target) + reach) continue;
                if (ErMelee.Wall(c, tp)) continue;
                // A blocking target is recorded too, so it cannot be hit later in the same lunge
                // after it drops its block.
                hits.Add(target.playerID);
                Vector2 sparkAt = Vector2.Lerp(c, tp, 0.5f);
                bool blocked = ErNet.Blocking(target);
                if (!blocked)
                {
                    var h = target.data.healthHandler;
                    if (h != null)
                        h.CallTakeDamage(lungeDir.normalized * ErMelee.Damage(player, ErConfig.MantisDamage.Value) * damageMult,
                            tp, null, player, true);
                    // The knockback is tilted upward by adding 0.3 up before normalizing, so a
                    // horizontal slice also lifts the target.
                    ErNet.Knock(target, (lungeDir + Vector2.up * 0.3f).normalized
                        * Mathf.Max(0f, ErConfig.MantisKnockback.Value), 0.35f);
                    ErLog.First("mantishit", "Mantis Blades sliced an enemy for the first time.");
                }
                // Sent for both outcomes; the blocked flag picks the spark-only effect on each
                // client.
                RPCA_ErMantisHit(sparkAt.x, sparkAt.y, lungeDir.x, lungeDir.y, blocked);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(ErMantis), nameof(RPCA_ErMantisHit),
                        sparkAt.x, sparkAt.y, lungeDir.x, lungeDir.y, blocked);
            }
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void RPCA_ErMantis(int playerID, float dx, float dy)
        {
            var owner = Players.ById(playerID);
            // The RPC does nothing when the player ID is unknown on this client.
            if (owner == null) return;
            Sfx.Play("er_blade", vol: 0.9f,
                pitch: UnityEngine.Random.Range(0.95f, 1.08f));
            new GameObject("OV_ErMantisSwing").AddComponent<ErMantisSwing>()
                .Init(owner, new Vector2(dx, dy));
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void RPCA_ErMantisHit(float x, float y, float dx, float dy, bool blocked)
        {
            var at = new Vector2(x, y);
            var dir = new Vector2(dx, dy);
            if (blocked)
            {
                // Sparks fly back along the reversed direction to show the blade glancing off the
                // block.
                Fx.Sparks(at, -dir, 90f, 8, 6f, 12f, ErColors.Chrome, 0.25f, 0.12f);
                return;
            }
            Sfx.Play("er_slice", vol: 0.8f, pitch: UnityEngine.Random.Range(0.95f, 1.1f));
            var slash = Fx.Sprite("er_slash", 0.5f, 0.5f);
            float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            if (slash != null)
                Fx.Spawn(slash, at, angle + UnityEngine.Random.Range(-25f, 25f),
                    1.6f, 2.6f, Color.white, 0.22f, 18);
            Fx.Flash(at, 2f, ErColors.A(ErColors.Magenta, 0.9f), 0.14f);
            Fx.Sparks(at, dir, 70f, 12, 8f, 16f, ErColors.Magenta, 0.3f, 0.12f);
            Fx.Shake(dir * 0.6f);
        }
    }

    // Visual-only double-blade sweep for Mantis Blades. The actual mechanical lunge starts
    // immediately; this gives the lunge a readable opening gesture when the card is exposed.
    public class ErMantisSwing : MonoBehaviour
    {
        /// <summary>
        /// Total swing duration in seconds; Update turns the age into the 0-to-1 progress that
        /// Place uses.
        /// </summary>
        private const float Life = 0.38f;

        private Player owner;
        private Vector2 dir;
        private float age;
        private float nextGhost;
        private SpriteRenderer upper;
        private SpriteRenderer lower;
        /// <summary>
        /// Where the last trail segment ended; trail beams are drawn from here to the current
        /// position.
        /// </summary>
        private Vector2 lastPos;

        internal void Init(Player p, Vector2 d)
        {
            owner = p;
            // A near-zero direction falls back to facing right so the blade angles are always
            // defined.
            dir = d.sqrMagnitude > 0.0001f ? d.normalized : Vector2.right;
            lastPos = p.transform.position;
            var sprite = Fx.Sprite("er_mantis_blade", 0.06f, 0.5f) ?? Fx.BeamSprite;
            upper = Fx.MakeSprite("OV_ErBladeA", sprite, Color.white, 19);
            lower = Fx.MakeSprite("OV_ErBladeB", sprite, Color.white, 19);
            // The lower blade is flipped so the two blades mirror each other across the lunge
            // direction.
            lower.flipY = true;
            // Placed once right away so the blades are positioned correctly before the first
            // Update.
            Place(0f);
        }

        private void Update()
        {
            age += Time.deltaTime;
            // The swing ends when its life runs out, when the owner is gone, or when the owner's
            // object is inactive.
            if (owner == null
                || age >= Life || !owner.gameObject.activeInHierarchy)
            {
                Destroy(gameObject);
                return;
            }
            Place(age / Life);
            Vector2 at = owner.transform.position;
            bool visible = BodyVisibility.Visible(owner);
            if (visible)
            {
                // A trail segment is added only after the owner moves more than 0.2 units (0.04
                // squared), which avoids stacking tiny beams.
                if ((at - lastPos).sqrMagnitude > 0.04f)
                {
                    Fx.Beam(lastPos, at, 0.35f, ErColors.A(ErColors.Violet, 0.7f), 0.2f);
                    lastPos = at;
                }
            }
            if (visible && Time.time >= nextGhost)
            {
                nextGhost = Time.time + 0.035f;
                // Ghosts spawn every 0.035 seconds, magenta for about the first half of the 0.38
                // second life and violet after that.
                ErFx.Ghost(owner, age < 0.19f ? ErColors.Magenta : ErColors.Violet, 0.25f, 0.35f);
            }
        }

        private void Place(float t)
        {
            if (owner == null || upper == null) return;
            bool visible = BodyVisibility.Visible(owner);
            // The blades hide whenever the owner's body is hidden, and their placement is skipped
            // while hidden.
            upper.enabled = lower.enabled = visible;
            if (!visible) return;

            float bodyScale = Mathf.Abs(owner.transform.lossyScale.x);
            Vector2 origin = owner.transform.position;
            float baseAngle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            // Reveal ramps from 0 to 1 over the first 20% of the swing. The blades close from 70
            // to 18 degrees off the aim, then open again after 75%, so at t = 1 they sit at 18 +
            // 0.25 × 160 = 58 degrees.
            float reveal = t < 0.2f ? t / 0.2f : 1f;
            float outward = Mathf.Lerp(70f, 18f, reveal)
                + (t > 0.75f ? (t - 0.75f) * 160f : 0f);
            // Forearm length: hands clear the body, not a giant circle centered on it.
            float blade = 1.7f * bodyScale;
            // The alpha stays at 1 until 70% of the swing and then fades linearly; at t = 0.85 it
            // is 0.5.
            float alpha = Mathf.Clamp01(1f - Mathf.Max(0f, t - 0.7f) / 0.3f);
            // Perpendicular offset that places the two blades on opposite sides of the body,
            // scaled by body size.
            Vector2 lateral = new Vector2(-dir.y, dir.x) * 0.35f * bodyScale;
            upper.transform.position = origin + lateral;
            lower.transform.position = origin - lateral;
            upper.transform.rotation = Quaternion.Euler(0f, 0f, baseAngle + outward);
            lower.transform.rotation = Quaternion.Euler(0f, 0f, baseAngle - outward);
            var scale = new Vector3(blade, blade, 1f);
            upper.transform.localScale = scale;
            lower.transform.localScale = scale;
            upper.color = lower.color = new Color(1f, 1f, 1f, alpha);
        }

        private void OnDestroy()
        {
            // The blade sprites are destroyed along with the swing object.
            if (upper != null)
                Destroy(upper.gameObject);
            if (lower != null)
                Destroy(lower.gameObject);
        }
    }

    // Gorilla Arms: a heavy wind-up that launches every enemy in a forward cone away.
    public class ErGorilla : BlockTechnique
    {
        internal const string CardName = "Gorilla Arms";
        protected override void OnBlock()
        {
            // The cone punch runs only on the local, living owner; other clients learn the result
            // from RPCA_ErPunch.
            if (!IsLocal || !Alive) return;
            Vector2 aim = AimOwner();
            Vector2 origin = transform.position;
            float reach = Mathf.Max(0.5f, ErConfig.GorillaRange.Value);
            // The cone is clamped between 5 and 360 degrees and halved, and its cosine is the
            // dot-product threshold. A 90 degree cone gives 0.707, so targets must be within 45
            // degrees of the aim; a 360 degree cone gives -1, which passes every direction.
            float half = Mathf.Clamp(ErConfig.GorillaCone.Value, 5f, 360f) * 0.5f * Mathf.Deg2Rad;
            float threshold = Mathf.Cos(half);
            float meRadius = Players.Radius(player);
            int landed = 0;
            if (PlayerManager.instance != null)
            {
                foreach (Player target in PlayerManager.instance.players)
                {
                    if (!ErNet.Hittable(player, target)) continue;
                    Vector2 d = (Vector2)target.transform.position - origin;
                    float dist = d.magnitude;
                    float r = Players.Radius(target);
                    // Point-blank always counts so a jammed-in target is not missed.
                    if (dist > meRadius + r + 0.4f && (dist > reach + r
                        || Vector2.Dot(d / Mathf.Max(0.001f, dist), aim) < threshold)) continue;
                    if (ErMelee.Wall(origin, target.transform.position)) continue;
                    // Blocking targets are skipped outright: they take no damage or launch and are
                    // not counted in landed.
                    if (ErNet.Blocking(target)) continue;
                    Vector2 toward = dist > 0.01f ? d / dist : aim;
                    // The force mostly follows the aim, with some pull toward the target and some
                    // lift. For aim and toward both (1,0), it normalizes (1,0.35) to about
                    // (0.94,0.33).
                    Vector2 force = (aim * 0.75f + toward * 0.25f + Vector2.up * 0.35f).normalized;
                    var h = target.data.healthHandler;
                    if (h != null)
                        h.CallTakeDamage(force * ErMelee.Damage(player, ErConfig.GorillaDamage.Value),
                            target.transform.position, null, player, true);
                    ErNet.Knock(target, force * Mathf.Max(0f, ErConfig.GorillaLaunch.Value), 0.7f);
                    landed++;
                }
            }
            // Landed is sent so every client can scale the sound and shake to whether the punch
            // connected.
            RPCA_ErPunch(player.playerID, origin.x, origin.y, aim.x, aim.y, landed);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(ErGorilla), nameof(RPCA_ErPunch),
                    player.playerID, origin.x, origin.y, aim.x, aim.y, landed);
            ErLog.First("gorilla", $"Gorilla Arms punch fired for the first time ({landed} enemies launched).");
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void RPCA_ErPunch(int playerID, float x, float y,
            float dx, float dy, int landed)
        {
            var owner = Players.ById(playerID);
            var origin = new Vector2(x, y);
            var dir = new Vector2(dx, dy);
            // A zero direction falls back to right before normalizing so the box push and effect
            // have a valid direction.
            if (dir.sqrMagnitude < 0.0001f) dir = Vector2.right;
            dir.Normalize();
            // Reach and cone are recomputed from each client's own settings rather than being sent
            // in the RPC.
            float reach = Mathf.Max(0.5f, ErConfig.GorillaRange.Value);
            float half = Mathf.Clamp(ErConfig.GorillaCone.Value, 5f, 360f) * 0.5f * Mathf.Deg2Rad;
            // Boxes are pushed on every client, including when no player was hit.
            ErNet.PushBoxes(origin, dir, reach, Mathf.Cos(half),
                Mathf.Max(0f, ErConfig.GorillaBoxForce.Value));
            // A connecting punch plays louder and lower-pitched and shakes harder, at 2.2 instead
            // of 1.
            Sfx.Play("er_punch", vol: landed > 0 ? 1f : 0.8f,
                pitch: landed > 0 ? 0.95f : 1.1f);
            Fx.Shake(dir * (landed > 0 ? 2.2f : 1f));
            // The punch visual is skipped only for a known owner whose body is hidden; an unknown
            // owner still gets it.
            if (owner != null
                && !BodyVisibility.Visible(owner)) return;
            var fx = new GameObject("OV_ErPunch");
            fx.transform.position = new Vector3(origin.x, origin.y, 0f);
            fx.AddComponent<ErPunchFx>().Init(owner, dir, reach, landed > 0);
        }
    }

}
