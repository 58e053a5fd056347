/*
 * Spawns volleys of blades in three patterns and keeps every client's copy of a volley the same.
 * Volley spawns the pattern locally, then sends the same arguments by RPC to the other clients,
 * and FateBladeVolley rebuilds it from the shared seed. Because of that seed, random offsets,
 * blade types and per-blade ids (seed + i) match on every machine. Only the client where the owner
 * is local computes nonzero damage, and the other copies spawn with zero damage. Gone and
 * FateBladeGone carry a blade's removal to the other clients the same way, and ClearAll forwards
 * to FateBlade.ClearAll.
 */
using System;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace OtherverseCards.Sections.Fate
{
    public static class FateBlades
    {
        /// <summary>
        /// Kind codes passed through Volley and the RPC; FateBladeVolley and Damage treat any value
        /// other than 0 or 1 as Rain.
        /// </summary>
        internal const int Babylon = 0;
        internal const int Traced = 1;
        internal const int Rain = 2;

        internal static void Volley(Player owner, int kind, Vector2 origin, Vector2 target, int count, int seed)
        {
            // A null owner or a count of zero or less sends nothing, so no client receives an
            // empty volley.
            if (owner == null || count <= 0) return;
            // The local spawn is done by a direct call because RPC_Others goes only to the other
            // clients.
            FateBladeVolley(owner.playerID, kind, origin.x, origin.y, target.x, target.y, count, seed);
            if (Util.Players.Networked)
                NetworkingManager.RPC_Others(typeof(FateBlades), nameof(FateBladeVolley), owner.playerID, kind, origin.x, origin.y, target.x, target.y, count, seed);
        }

        /// <summary>
        /// Seeds fall in 1..268435455 because the int overload's upper bound is exclusive, so seed
        /// + i stays far below int overflow for the at most 24 blades of a volley.
        /// </summary>
        internal static int NewSeed()
        {
            return UnityEngine.Random.Range(1, 268435456);
        }

        [UnboundRPC]
        public static void FateBladeVolley(int playerID, int kind, float ox, float oy, float tx, float ty, int count, int seed)
        {
            Player p = Util.Players.ById(playerID);
            if (p == null || p.data == null) return;
            try
            {
                bool isOwner = Util.Players.IsLocal(p.data);
                Vector2 origin = new Vector2(ox, oy);
                Vector2 target = new Vector2(tx, ty);
                // Every client seeds System.Random identically, so positions and types match only
                // while each Spawn method draws its numbers in the same order.
                System.Random rnd = new System.Random(seed);
                // Only the owner's copy carries damage, so a hit is applied once and not once per
                // client.
                float dmg = isOwner ? Damage(kind, p) : 0f;
                // The clamp applies to incoming RPCs as well: a count of 0 becomes 1 and 30
                // becomes 24.
                count = Mathf.Clamp(count, 1, 24);

                switch (kind)
                {
                    case Babylon: SpawnBabylon(p, isOwner, origin, target, count, seed, rnd, dmg); break;
                    case Traced: SpawnTraced(p, isOwner, origin, target, count, seed, dmg); break;
                    default: SpawnRain(p, isOwner, target, count, seed, rnd, dmg); break;
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged here and not rethrown out of the RPC handler.
                FateLog.Warn("Blade volley", e);
            }
        }

        private static float Damage(int kind, Player p)
        {
            // The scale comes from the owner's gun, and null is passed when the player has no
            // weapon handler.
            float scale = Core.Technique.DamageScale(p.data.weaponHandler != null ? p.data.weaponHandler.gun : null);
            switch (kind)
            {
                case Babylon: return Mathf.Max(0f, FateCfg.GbDamage.Value) * scale;
                case Traced:
                    // The SbTracedDamage multiplier applies only when the player has
                    // FateSwordBarrelEffect, and 1 is used otherwise; negative config values are
                    // floored at 0.
                    float mul = p.GetComponent<FateSwordBarrelEffect>() != null ? Mathf.Max(0f, FateCfg.SbTracedDamage.Value) : 1f;
                    return Mathf.Max(0f, FateCfg.TrDamage.Value) * scale * mul;
                default: return Mathf.Max(0f, FateCfg.UbwRainDamage.Value) * scale;
            }
        }

        private static float RandomRange(System.Random r, float a, float b)
        {
            // Gives a uniform float in [a, b) from the seeded generator, so the value repeats on
            // every client, unlike UnityEngine.Random.
            return a + (float)r.NextDouble() * (b - a);
        }

        /// <summary>
        /// Pulls a spawn point back toward origin so no terrain lies between them. Example: a point
        /// 3 units away with terrain at 2 returns the point 1.93 units out. Points within 0.01 are
        /// returned unchanged.
        /// </summary>
        private static Vector2 Clear(Vector2 origin, Vector2 from)
        {
            Vector2 d = from - origin;
            float len = d.magnitude;
            if (len < 0.01f) return from;
            float hit = Core.Technique.CastTerrain(origin, d / len, len, out Vector2 _);
            if (hit >= len) return from;
            return origin + (d / len) * Mathf.Max(0f, hit - 0.07f);
        }

        private static void SpawnBabylon(Player p, bool isOwner, Vector2 origin, Vector2 target, int count, int seed, System.Random rnd, float dmg)
        {
            Vector2 forward = target - origin;
            // Falls back to Vector2.right when the target is within 0.1 units of origin.
            forward = forward.sqrMagnitude > 0.01f ? forward.normalized : Vector2.right;
            Vector2 side = new Vector2(-forward.y, forward.x);
            // The perpendicular is flipped to point upward, so the lopsided -1.6..2.4 spread below
            // leans to the upper side whichever way the player aims.
            if (side.y < 0f) side = -side;
            float scale = Mathf.Max(0.8f, Mathf.Abs(p.transform.lossyScale.x));
            float speed = Mathf.Max(5f, FateCfg.GbSpeed.Value);

            for (int i = 0; i < count; i++)
            {
                // Example for 5 blades: f = 0, 0.25, 0.5, 0.75 and 1, giving side offsets of -1.6,
                // -0.6, 0.4, 1.4 and 2.4 times scale.
                float f = count == 1 ? 0.5f : (float)i / (count - 1);
                Vector2 spawn = origin
                    - forward * RandomRange(rnd, 1.3f, 2.3f) * scale
                    + side * Mathf.Lerp(-1.6f, 2.4f, f) * scale
                    + Vector2.up * RandomRange(rnd, 0.9f, 2f) * scale;
                // The point is clamped to the map bounds first, then pulled back out of terrain.
                spawn = Clear(origin, Core.MapBounds.Clamp(spawn));

                // This draw follows the two spawn draws and comes before the delay jitter;
                // reordering them would desync clients.
                int type = rnd.Next(3);
                float delay = 0.16f + i * 0.06f + RandomRange(rnd, 0f, 0.04f);
                Color col = type == 0 ? FateColors.Gold : type == 1 ? FateColors.PaleGold : new Color(1f, 0.55f, 0.3f, 1f);
                FateBlade.Spawn(p, isOwner, seed + i, Babylon, spawn, target, delay, speed, 1.7f * scale, type, col, dmg);
                Core.Fx.Spinner(FateSprites.Portal, spawn, 1.5f * scale, new Color(1f, 0.9f, 0.55f, 0.95f), delay + 0.35f, 220f, 16);
                Core.Fx.Flash(spawn, 1.1f * scale, FateColors.A(FateColors.Gold, 0.6f), 0.2f);
            }
            // The pitch uses UnityEngine.Random, so it stays outside the seeded sequence.
            Util.Sfx.Play("fate_portal", 0.55f, UnityEngine.Random.Range(0.95f, 1.1f));
        }

        // Arc from 155deg down to 25deg, 1.55u out, plus a 0.35u lift (scaled).
        // The fan's width stays fixed; more swords just pack tighter between
        // those same two ends.
        internal static Vector2 TraceSlot(Vector2 center, float scale, int i, int max)
        {
            // Example with max 3: slots sit at 155, 90 and 25 degrees, and the vertical offset is
            // squashed by 0.85.
            max = Mathf.Max(1, max);
            float f = max == 1 ? 0.5f : (float)i / (max - 1);
            float angle = Mathf.Lerp(155f, 25f, f) * Mathf.Deg2Rad;
            float off = 1.55f * scale;
            return center + new Vector2(Mathf.Cos(angle) * off, Mathf.Sin(angle) * off * 0.85f + 0.35f * scale);
        }

        private static void SpawnTraced(Player p, bool isOwner, Vector2 origin, Vector2 target, int count, int seed, float dmg)
        {
            float scale = Mathf.Max(0.8f, Mathf.Abs(p.transform.lossyScale.x));
            FateTraceEffect trace = p.GetComponent<FateTraceEffect>();
            // Slots are spread over at least MaxSwords positions, so a partial launch fills the
            // first ones from the 155-degree side. For example, 2 swords out of 6 slots sit at 155
            // and 129 degrees.
            int slots = trace != null ? Mathf.Max(count, trace.MaxSwords) : count;
            float speed = Mathf.Max(5f, FateCfg.TrSpeed.Value);
            for (int i = 0; i < count; i++)
            {
                Vector2 spawn = Clear(origin, TraceSlot(origin, scale, i, slots));
                FateBlade.Spawn(p, isOwner, seed + i, Traced, spawn, target, 0.05f + i * 0.05f, speed, 1.5f * scale, 2,
                    FateColors.TraceBlue, dmg);
            }
            if (trace != null) trace.OnLaunched();
            Util.Sfx.Play("fate_blade", 0.7f, 1.05f);
        }

        private static void SpawnRain(Player p, bool isOwner, Vector2 target, int count, int seed, System.Random rnd, float dmg)
        {
            float ceiling = Core.MapBounds.Top;
            for (int i = 0; i < count; i++)
            {
                Vector2 anchor = new Vector2(target.x + RandomRange(rnd, -0.6f, 0.6f), target.y);
                // Each blade starts at least 9 units above its anchor and at least 0.5 above the
                // map top. It is placed up to ±3 sideways from an anchor that is itself up to ±0.6
                // from the target.
                Vector2 spawn = new Vector2(anchor.x + RandomRange(rnd, -3f, 3f), Mathf.Max(anchor.y + 9f, ceiling + 0.5f));
                int type = rnd.Next(3);
                // The last argument is the spawn-to-anchor distance minus 3.5, floored at 0.
                FateBlade.Spawn(p, isOwner, seed + i, Rain, spawn, anchor, 0.12f + i * 0.05f, 48f, 2.1f, type,
                    new Color(1f, 0.45f, 0.25f, 1f), dmg, Mathf.Max(0f, Vector2.Distance(spawn, anchor) - 3.5f));
                Core.Fx.Flash(spawn, 1.2f, new Color(1f, 0.6f, 0.3f, 0.7f), 0.25f);
            }
        }

        /// <summary>Tells the other clients to remove the given blade.</summary>
        internal static void Gone(Player owner, int id, Vector2 at)
        {
            // Nothing is sent offline or with a null owner.
            if (owner == null || !Util.Players.Networked) return;
            NetworkingManager.RPC_Others(typeof(FateBlades), nameof(FateBladeGone), owner.playerID, id, at.x, at.y);
        }

        [UnboundRPC]
        public static void FateBladeGone(int playerID, int id, float x, float y)
        {
            // Works because blade ids (seed + i) are identical on every client for the same
            // volley.
            FateBlade.Remove(playerID, id, new Vector2(x, y));
        }

        internal static void ClearAll()
        {
            FateBlade.ClearAll();
        }
    }
}
