/*
 * Drives a drill projectile that moves from origin along dir, carves a tunnel in fixed-length
 * segments and erases bullets at its head, then bursts. Spawn builds the sprites and registers the
 * drill in the static All list. Each frame, Update advances the drill and Draw places its visuals.
 * On the owner's client the drill bursts on enemy contact or at full range: OwnerBurst calls
 * FateEnumaEffect.FateEnumaBurst locally and by RPC to the others, then applies damage and
 * knockback. BurstFromRpc finishes the matching drill, and Finish carves the rest of the tunnel
 * and the crater, plays the blast and erases nearby enemy bullets.
 */
using System;
using System.Collections.Generic;
using UnboundLib;
using UnityEngine;

namespace OtherverseCards.Sections.Fate
{
   
    public class FateEnumaDrill : MonoBehaviour
    {
        /// <summary>
        /// Length of one tunnel segment; segment k spans k*Step to (k+1)*Step along dir, and carved
        /// counts the segments already cut.
        /// </summary>
        private const float Step = 1.5f;
        /// <summary>
        /// Non-owner copies carve only up to this far behind their head. Carving cannot be undone,
        /// so this limits how far a remote copy can cut past the point where the owner actually
        /// stopped.
        /// </summary>
        private const float RemoteLag = 1.5f;
        private const int TrailRings = 8;

        private Player owner;
        private int ownerId;
        private int id;
        private int carved;
        private bool isOwner;
        /// <summary>
        /// Set by Finish; it stops Update and keeps BurstFromRpc from finishing the same drill
        /// twice.
        /// </summary>
        private bool finished;
        private Vector2 origin;
        private Vector2 dir;
        private float speed;
        private float range;
        private float dist;
        private float age;
        private float windTimer;
        private float waitAtEnd;
        private SpriteRenderer drill;
        private SpriteRenderer core;
        private SpriteRenderer scar;
        private readonly List<SpriteRenderer> rings = new List<SpriteRenderer>();

        /// <summary>
        /// Every live drill, searched by owner and id in BurstFromRpc and emptied by ClearAll.
        /// </summary>
        private static readonly List<FateEnumaDrill> All = new List<FateEnumaDrill>();

        private float Size => 1.9f;

        internal static void Spawn(Player p, int id, Vector2 origin, Vector2 dir, float range)
        {
            var drill = new GameObject("OV_FateEnumaDrill").AddComponent<FateEnumaDrill>();
            drill.owner = p;
            drill.ownerId = p.playerID;
            drill.id = id;
            drill.isOwner = Util.Players.IsLocal(p.data);
            drill.origin = origin;
            drill.dir = dir;
            // Range is at least 1 and speed at least 3, whatever the config holds.
            drill.range = Mathf.Max(1f, range);
            drill.speed = Mathf.Max(3f, FateCfg.EeSpeed.Value);
            // These sprites start fully transparent until Draw first sets their colors; only the
            // drill head starts white.
            drill.scar = Core.Fx.MakeSprite("OV_FateEeScar", Core.Fx.BeamSprite, Color.clear, 14);
            drill.core = Core.Fx.MakeSprite("OV_FateEeHead", Util.Visuals.GlowSprite, Color.clear, 17);
            for (int i = 0; i < TrailRings; i++) drill.rings.Add(Core.Fx.MakeSprite("OV_FateEeTrail", Core.Fx.RingSprite, Color.clear, 16));
            drill.drill = Core.Fx.MakeSprite("OV_FateEeDrillHead", FateSprites.Drill, Color.white, 18);
            All.Add(drill);

            Util.Sfx.Play("fate_enuma", 1f, 1f);
            Core.Fx.Shake(dir * 2f);
            Core.Fx.Flash(origin, 5f, new Color(1f, 0.35f, 0.3f, 0.9f), 0.25f);
            Core.Fx.Ring(origin, 0.4f, 6f, FateColors.Crimson, 0.35f);
        }

        internal static void ClearAll()
        {
            // Iterates over a copy, and the list is cleared right away because Unity runs
            // OnDestroy later, not during the Destroy call.
            foreach (var d in All.ToArray()) if (d != null) Destroy(d.gameObject);
            All.Clear();
        }

        internal static void BurstFromRpc(int ownerId, int id, float stop)
        {
            foreach (var d in All.ToArray())
                if (d != null && d.ownerId == ownerId && d.id == id && !d.finished)
                {
                    // Only the first unfinished drill matching both owner and id is finished.
                    d.Finish(stop);
                    return;
                }
        }

        private Vector2 Head => origin + dir * dist;

        private void Update()
        {
            if (finished) return;
            float dt = Time.deltaTime;
            age += dt;
            // When the owner is gone the drill is destroyed with no burst, carving or damage.
            if (owner == null) { Destroy(gameObject); return; }

            dist = Mathf.Min(range, dist + speed * dt);
            // Example: at dist 4.5 the owner has confirmed 4.5 and carves segments 0 to 2, while a
            // remote copy has confirmed 3 and carves only 0 and 1. The range check leaves any
            // partial last segment for Finish.
            float confirmed = isOwner ? dist : dist - RemoteLag;
            while ((carved + 1) * Step <= confirmed && (carved + 1) * Step <= range) CarveSegment(carved++);

            // Each frame, bullets in a capsule one Step long behind the head are erased.
            Core.Bullets.EraseInCapsule(Head - dir * Step, Head, Size, owner, FateColors.A(FateColors.Crimson, 0.8f));

            if (isOwner)
            {
                if (EnemyTouching() || dist >= range)
                {
                    OwnerBurst(dist);
                    // Returns before Draw so the frame that triggers the burst draws nothing.
                    return;
                }
            }
            else if (dist >= range)
            {
                waitAtEnd += dt;
                // A remote copy that reaches its range and gets no burst within 2 seconds is
                // destroyed without Finish's effects.
                if (waitAtEnd > 2f) { Destroy(gameObject); return; }
            }

            Draw();
        }

        private bool EnemyTouching()
        {
            if (PlayerManager.instance == null) return false;
            float r = Mathf.Max(0.3f, FateCfg.EeHitRadius.Value);
            Vector2 head = Head;
            foreach (Player pl in PlayerManager.instance.players)
            {
                if (!FateAim.IsEnemy(owner, pl)) continue;
                // Only the last 1.2 units of the drill count for contact, padded by half the
                // enemy's radius.
                if (Core.Bullets.DistanceToSegment(pl.transform.position, head - dir * 1.2f, head) <= r + Util.Players.Radius(pl) * 0.5f) return true;
            }
            return false;
        }

        private void OwnerBurst(float stop)
        {
            // Called directly because RPC_Others skips the sender; damage is then applied only
            // here on the owner.
            FateEnumaEffect.FateEnumaBurst(ownerId, id, stop);
            if (Util.Players.Networked)
                NetworkingManager.RPC_Others(typeof(FateEnumaEffect), nameof(FateEnumaEffect.FateEnumaBurst), ownerId, id, stop);
            OwnerDamage(origin + dir * stop);
        }

        private void OwnerDamage(Vector2 at)
        {
            if (PlayerManager.instance == null || owner == null) return;
            Gun gun = owner.data.weaponHandler != null ? owner.data.weaponHandler.gun : null;
            float rad = Mathf.Max(0.5f, FateCfg.EeBurstRadius.Value);
            float edge = Mathf.Clamp01(FateCfg.EeEdge.Value);
            float dmg = Mathf.Max(0f, FateCfg.EeDamage.Value) * Core.Technique.DamageScale(gun);
            float launch = Mathf.Max(0f, FateCfg.EeLaunch.Value);
            foreach (Player pl in PlayerManager.instance.players)
            {
                if (!FateAim.IsEnemy(owner, pl)) continue;
                Vector2 d = (Vector2)pl.transform.position - at;
                float distance = d.magnitude;
                if (distance > rad + Util.Players.Radius(pl) * 0.5f) continue;
                // Falloff runs from 1 at the center to edge at rad. Example: rad 4, edge 0.5 and
                // distance 2 give 0.75, and players just past rad but inside the padding get edge.
                float mul = Mathf.Lerp(1f, edge, Mathf.Clamp01(distance / rad));
                // The push points away from the blast, or along dir when the player is nearly at
                // its center, with a 0.4 upward bias before normalizing.
                Vector2 away = (distance > 0.05f ? d / distance : dir) + Vector2.up * 0.4f;

                HealthHandler hh = pl.data.healthHandler;
                if (hh != null && dmg > 0f) hh.CallTakeDamage(away.normalized * dmg * mul, pl.transform.position, null, owner, true);
                if (launch > 0f) FateNet.Launch(pl, away.normalized * launch * mul, 0.7f, false);
            }
        }

        private void Finish(float stop)
        {
            finished = true;
            stop = Mathf.Clamp(stop, 0f, range);

            if (FateCfg.EeCarve.Value)
            {
                // k is the number of whole segments up to stop, and the epsilon keeps a stop that
                // lands on a segment boundary from rounding down. Example: stop 5.0 gives k = 3,
                // and the capsule then covers 4.5 to 5.0. Segments already carved past k are left
                // as they are.
                int k = Mathf.FloorToInt(stop / Step + 0.0001f);
                while (carved < k) CarveSegment(carved++);
                float coveredFrom = k * Step;
                try
                {
                    float tr = Mathf.Max(0f, FateCfg.EeCarveRadius.Value);
                    if (tr > 0f && stop - coveredFrom > 0.05f) Terrain.TerrainCarve.CarveCapsule(origin + dir * coveredFrom, origin + dir * stop, tr);
                    float cr = Mathf.Max(0f, FateCfg.EeCraterRadius.Value);
                    if (cr > 0f) Terrain.TerrainCarve.CarveCircle(origin + dir * stop, cr);
                }
                catch (Exception e) { FateLog.Warn("Enuma Elish crater", e); }
            }

            Vector2 at = origin + dir * stop;
            float radius = Mathf.Max(0.5f, FateCfg.EeBurstRadius.Value);
            Util.Sfx.Play("fate_boom", 1f, 1f);
            Core.Fx.Shake(Vector2.up * 3f);
            Core.Fx.Flash(at, radius * 3f, new Color(1f, 0.85f, 0.8f, 1f), 0.22f);
            Core.Fx.Flash(at, radius * 2.2f, new Color(0.9f, 0.1f, 0.12f, 0.9f), 0.45f);
            Core.Fx.Ring(at, 0.5f, radius * 2.3f, FateColors.Crimson, 0.35f);
            Core.Fx.Ring(at, 0.4f, radius * 1.6f, FateColors.Gold, 0.45f);
            Core.Fx.Ring(at, 0.3f, radius * 3f, new Color(1f, 1f, 1f, 0.45f), 0.25f);
            Core.Fx.Sparks(at, Vector2.up, 360f, 26, 10f, 26f, new Color(1f, 0.3f, 0.25f, 1f), 0.5f, 0.16f);
            Core.Fx.Sparks(at, Vector2.up, 360f, 14, 6f, 14f, new Color(0.15f, 0.02f, 0.04f, 1f), 0.8f, 0.2f);

            // Only enemy bullets within the burst radius of the stop point are erased.
            foreach (Core.Bullets.Entry e in Core.Bullets.All())
            {
                if (e.Go == null) continue;
                if (Core.Bullets.IsEnemyOf(e, owner) && Vector2.Distance(e.Go.transform.position, at) <= radius)
                    Core.Bullets.Erase(e, FateColors.A(FateColors.Crimson, 0.8f));
            }

            Destroy(gameObject);
        }

        private void CarveSegment(int k)
        {
            // The config is checked here as well, since Update calls this directly.
            if (!FateCfg.EeCarve.Value) return;
            try
            {
                float r = Mathf.Max(0f, FateCfg.EeCarveRadius.Value);
                if (r <= 0f) return;
                Terrain.TerrainCarve.CarveCapsule(origin + dir * (k * Step), origin + dir * ((k + 1) * Step), r);
            }
            catch (Exception e) { FateLog.Warn("Enuma Elish tunnel", e); }
        }

        private void Draw()
        {
            Vector2 head = Head;
            float ang = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;

            float flicker = Mathf.Sin(age * 55f);
            float s = Size * 2.2f;
            // The drill sprite sits s (4.18) units behind the head and rotates to match dir.
            drill.transform.position = new Vector3(head.x - dir.x * s, head.y - dir.y * s, 0);
            drill.transform.rotation = Quaternion.Euler(0, 0, ang);
            drill.transform.localScale = new Vector3(s, s * (0.9f + 0.1f * flicker), 1f);
            // Toggles the flip twice per cycle, 26 cycles per second.
            drill.flipY = Mathf.Repeat(age * 26f, 1f) < 0.5f;

            core.transform.position = new Vector3(head.x, head.y, 0);
            float cs = Size * 3.2f * (1f + 0.15f * Mathf.Sin(age * 35f));
            core.transform.localScale = new Vector3(cs, cs, 1f);
            core.color = new Color(1f, 0.2f, 0.18f, 0.55f);

            Core.Fx.Stretch(scar, origin, head, Size * 1.4f);
            scar.color = new Color(0.35f, 0.02f, 0.05f, 0.45f);

            for (int i = 0; i < rings.Count; i++)
            {
                SpriteRenderer r = rings[i];
                float back = s * 0.6f + i * 0.85f;
                // Rings sit 0.85 apart, starting 0.6*s behind the head, and are hidden while that
                // point would lie behind the origin.
                if (back > dist) { r.enabled = false; continue; }
                r.enabled = true;
                Vector2 p = head - dir * back;
                float size = Size * 2f * (1f - i * 0.07f);
                float f = Mathf.Sin(age * 30f + i * 1.3f);
                r.transform.position = new Vector3(p.x, p.y, 0);
                r.transform.rotation = Quaternion.Euler(0, 0, ang);
                r.transform.localScale = new Vector3(size * (0.22f + 0.1f * f), size, 1f);
                // Colors alternate between red and orange, and alpha fades with each ring further
                // back.
                r.color = i % 2 == 0 ? new Color(1f, 0.2f, 0.18f, 0.8f - i * 0.08f) : new Color(1f, 0.75f, 0.35f, 0.65f - i * 0.07f);
            }

            windTimer -= Time.deltaTime;
            if (windTimer <= 0f)
            {
                // At most one spark is emitted per frame, at intervals of at least 0.02 s.
                windTimer = 0.02f;
                Vector2 nx = new Vector2(-dir.y, dir.x);
                float w = Mathf.Sin(age * 40f);
                Core.Fx.Spark(head - dir * UnityEngine.Random.Range(0f, 2f) + nx * w * Size, nx * w * 10f - dir * 6f, 0.14f,
                    UnityEngine.Random.value < 0.5f ? new Color(0.9f, 0.08f, 0.1f, 1f) : new Color(0.12f, 0.02f, 0.03f, 1f), 0.35f);
            }
        }

        private void OnDestroy()
        {
            All.Remove(this);
            // The sprites are destroyed explicitly along with the drill.
            foreach (SpriteRenderer r in new[] { drill, core, scar })
                if (r != null) Destroy(r.gameObject);
            foreach (SpriteRenderer r in rings)
                if (r != null) Destroy(r.gameObject);
        }
    }
}
