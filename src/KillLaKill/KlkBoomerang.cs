/*
 * Each blade is moved every frame in Update. On the way out it stops short of terrain or at its
 * range cap; it then homes back to its owner. On every client it erases bullets inside the capsule
 * swept this frame. Only the owner's client tests enemies, applying damage and knockback and
 * broadcasting the cut effect by RPC. Separate hit sets for each leg allow at most one strike per
 * enemy per leg, and a static list lets ClearAll destroy every blade in flight.
 */
using System;
using System.Collections.Generic;
using OtherverseCards.Core;
using OtherverseCards.Util;
using UnityEngine;
using Random = UnityEngine.Random;

namespace OtherverseCards.Sections.KillLaKill
{
    /// <summary>A Twin Scissor Blade in flight: it flies out until it reaches its range or hits terrain, then homes back to its owner and is destroyed on
    /// arrival. It cuts bullets along its path, and each enemy can be struck once on the way out and once on the way back. Decapitation blades are
    /// larger and hit harder.</summary>
    public class KlkBoomerang : MonoBehaviour
    {
        /// <summary>
        /// Blades in flight, used by ClearAll; each entry is removed in OnDestroy.
        /// </summary>
        private static readonly List<KlkBoomerang> All = new List<KlkBoomerang>();
        private Player owner;
        private int id;
        private Vector2 dir;
        private bool decap;
        private bool returning;
        private float travelled;
        private float age;
        private float spin;
        private float trail;
        private SpriteRenderer blade;
        private SpriteRenderer glow;
        /// <summary>
        /// Player ids already struck on the outbound leg; hitBack does the same for the return leg.
        /// </summary>
        private readonly HashSet<int> hitOut = new HashSet<int>();
        private readonly HashSet<int> hitBack = new HashSet<int>();
        /// <summary>
        /// The decapitation scale enlarges the blade, the glow and the hit radius.
        /// </summary>
        private float Scale { get { return decap ? 1.4f : 1f; } }

        internal void Init(Player p, int bladeId, Vector2 aim, bool isDecap)
        {
            owner = p;
            id = bladeId;
            dir = aim;
            decap = isDecap;
            glow = KlkFx.Make("TwinGlow", Visuals.GlowSprite, KlkColors.A(KlkColors.Crimson, 0.55f), 15, transform);
            Sprite bladeArt = Core.Fx.Sprite("klk_blade", 0.5f, 0.5f);
            // Without the blade art, the beam sprite is stretched thin instead.
            blade = KlkFx.Make("TwinBlade", bladeArt != null ? bladeArt : Core.Fx.BeamSprite, bladeArt != null ? Color.white : KlkColors.White, 16, transform);
            float len = 1.9f * Scale;
            blade.transform.localScale = bladeArt != null ? new Vector3(len, len, 1f) : new Vector3(len, 0.2f, 1f);
            glow.transform.localScale = Vector3.one * 2.2f * Scale;
            All.Add(this);
            Sfx.Play("klk_throw", 0.8f, Random.Range(0.95f, 1.05f));
        }

        internal static void ClearAll()
        {
            foreach (KlkBoomerang b in All.ToArray()) if (b != null) Destroy(b.gameObject);
            All.Clear();
        }

        private void OnDestroy()
        {
            All.Remove(this);
        }

        private void Update()
        {
            float dt = TimeHandler.deltaTime;
            // Frames with non-positive delta time skip everything, including aging.
            if (dt <= 0f) return;
            age += dt;

            // The 3s lifetime cap removes a blade that never gets back to its owner.
            if (owner == null || owner.data == null || owner.data.dead || !owner.gameObject.activeInHierarchy || age > 3f)
            {
                Destroy(gameObject);
                return;
            }

            // Outbound until terrain or the range cap, then homing back to the owner slightly faster; destroyed when it reaches the owner.
            float speed = Mathf.Max(2f, KlkConfig.TwSpeed.Value);
            Vector2 pos = transform.position;
            Vector2 next;
            if (!returning)
            {
                float step = speed * dt;
                // The cast extends 0.3 past the step so the blade stops 0.3 short of a wall.
                // Example: speed 20 and dt 0.02 give step 0.4 and a cast of 0.7; a hit at 0.5
                // moves the blade 0.2 and starts the return.
                float blocked = Technique.CastTerrain(pos, dir, step + 0.3f, out _);
                bool hitWall = blocked < step + 0.3f;
                next = pos + dir * (hitWall ? Mathf.Max(0f, blocked - 0.3f) : step);
                travelled += step;
                // The range is floored at 1.
                if (hitWall || travelled >= Mathf.Max(1f, KlkConfig.TwRange.Value))
                {
                    returning = true;
                    if (hitWall) Core.Fx.Sparks(next, -dir, 120f, 6, 4f, 9f, KlkColors.White, 0.25f, 0.12f);
                }
            }
            else
            {
                Vector2 toOwner = (Vector2)owner.transform.position - pos;
                float d = toOwner.magnitude;
                // Within 0.8 of the owner the blade counts as caught.
                if (d < 0.8f) { Destroy(gameObject); return; }
                // The return runs at 1.15x speed, and Min stops it from overshooting the owner.
                next = pos + (toOwner / d) * Mathf.Min(d, speed * 1.15f * dt);
            }

            transform.position = new Vector3(next.x, next.y, 0f);
            spin += dt * 1080f;
            blade.transform.localRotation = Quaternion.Euler(0f, 0f, -spin);
            trail -= dt;
            if (trail <= 0f)
            {
                trail = 0.03f;
                Core.Fx.Spark(pos, Random.insideUnitCircle * 1.5f, 0.12f, Random.value < 0.6f ? KlkColors.Crimson : KlkColors.White, 0.25f, 14);
            }

            float r = Mathf.Max(0.2f, KlkConfig.TwRadius.Value) * Scale;
            // The test uses a capsule from the old position to the new one, so a fast blade cannot
            // pass over targets between frames.
            CutBullets(pos, next, r);
            // Only the owner's client applies hits, so each strike is applied once.
            if (Players.IsLocal(owner.data)) Cut(pos, next, r);
        }

        private void CutBullets(Vector2 a, Vector2 b, float radius)
        {
            if (!KlkConfig.BladeEraseBullets.Value) return;
            try
            {
                if (Core.Bullets.EraseInCapsule(a, b, radius, owner, KlkColors.Hot) > 0) KlkLog.Once("twincut", "Twin Scissor Blades cut a bullet out of the air.");
            }
            catch (Exception e)
            {
                KlkLog.WarnOnce("twinbullets", "Twin blade bullet cut: " + e.Message);
            }
        }

        private void Cut(Vector2 a, Vector2 b, float radius)
        {
            PlayerManager pm = PlayerManager.instance;
            if (pm == null) return;
            HashSet<int> struck = returning ? hitBack : hitOut;
            Vector2 seg = b - a;
            // If the blade did not move this frame, the heading falls back to the throw direction.
            Vector2 heading = seg.sqrMagnitude > 0.0001f ? seg.normalized : dir;
            foreach (Player t in new List<Player>(pm.players))
            {
                if (t == null || t == owner || t.data == null || t.data.dead || t.teamID == owner.teamID || !t.gameObject.activeInHierarchy) continue;
                if (struck.Contains(t.playerID)) continue;
                if (Core.Bullets.DistanceToSegment(t.transform.position, a, b) > radius + Players.Radius(t)) continue;
                // The target is marked before the block check, so a blocked pass still uses up
                // this leg's strike.
                struck.Add(t.playerID);

                // A block within the last 0.3s cancels damage and knockback, but the cut effect is
                // still sent, with the blocked flag.
                bool blocked = t.data.block != null && t.data.block.sinceBlock < 0.3f;
                if (!blocked)
                {
                    Gun gun = owner.data.weaponHandler != null ? owner.data.weaponHandler.gun : null;
                    // Example: TwDamage 20 with a DamageScale of 1.2 on a decapitation blade gives
                    // 20 * 1.2 * 1.5 = 36.
                    float damage = Mathf.Max(0f, KlkConfig.TwDamage.Value) * Technique.DamageScale(gun) * (decap ? 1.5f : 1f);
                    HealthHandler h = t.data.healthHandler;
                    if (h != null) h.CallTakeDamage(heading * damage, t.transform.position, null, owner, true);
                    float kb = Mathf.Max(0f, KlkConfig.TwKnockback.Value);
                    // Knockback follows the heading tilted upward by 0.3, normalized, then scaled
                    // by the configured strength.
                    if (kb > 0.1f) KlkNet.Launch(t, (heading + Vector2.up * 0.3f).normalized * kb);
                    KlkLog.Once("twinhit", "Twin Scissor Blades cut an enemy for the first time.");
                }

                Vector2 p = t.transform.position;
                // Called locally, then on the other clients, so every client shows the cut.
                KlkTwinBlades.KlkRpcTwinCut(p.x, p.y, heading.x, heading.y, blocked);
                if (Players.Networked) UnboundLib.NetworkingManager.RPC_Others(typeof(KlkTwinBlades), nameof(KlkTwinBlades.KlkRpcTwinCut), p.x, p.y, heading.x, heading.y, blocked);
            }
        }
    }
}
