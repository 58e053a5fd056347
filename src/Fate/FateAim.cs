using OtherverseCards.Core;
using UnityEngine;

namespace OtherverseCards.Sections.Fate
{
    /// <summary>
    /// Shared targeting for Fate's projectile-like effects: terrain-limited
    /// points, enemy selection and aim assist. Aim assist only chooses where
    /// an effect heads.
    /// </summary>
    internal static class FateAim
    {
        /// <summary>Terrain-limited endpoint of an aimed effect.</summary>
        internal static Vector2 Point(Vector2 origin, Vector2 dir, float max)
        {
            // CastTerrain returns the free distance along dir, up to max.
            float hit = Technique.CastTerrain(origin, dir, max, out _);
            // The endpoint is at least 2 units out, so an effect aimed point-blank into a wall
            // still travels. dir is expected to be normalized.
            return origin + dir * Mathf.Max(2f, hit);
        }

        internal static bool IsEnemy(Player owner, Player p)
        {
            return p != null && owner != null && p != owner && p.data != null && !p.data.dead
                && p.gameObject.activeInHierarchy && p.teamID != owner.teamID;
        }

        /// <summary>Nearest enemy within `range`.</summary>
        internal static Player Nearest(Player owner, Vector2 from, float range)
        {
            if (PlayerManager.instance == null) return null;
            Player best = null;
            // Starting the best distance at range makes anyone farther than range unselectable;
            // with none found, null is returned.
            float bestDist = range;
            foreach (Player p in PlayerManager.instance.players)
            {
                // Teammates, the owner, dead and inactive players are skipped.
                if (!IsEnemy(owner, p)) continue;
                float d = Vector2.Distance(from, p.transform.position);
                if (d < bestDist) { best = p; bestDist = d; }
            }
            return best;
        }

        /// <summary>Best enemy within `range` and the aim cone, with a clear line.</summary>
        internal static Player Assist(Player owner, Vector2 origin, Vector2 aim, float range, float degrees)
        {
            // A near-zero aim has no direction to build a cone around.
            if (PlayerManager.instance == null || aim.sqrMagnitude < 1e-4f) return null;
            Player best = null;
            float bestAngle = degrees;
            foreach (Player p in PlayerManager.instance.players)
            {
                if (!IsEnemy(owner, p)) continue;
                Vector2 to = (Vector2)p.transform.position - origin;
                float dist = to.magnitude;
                // A target closer than 0.01 units is skipped so dividing by dist cannot blow up.
                if (dist > range || dist < 0.01f) continue;
                float angle = Vector2.Angle(aim, to);
                // The smallest angle wins, not the nearest distance.
                if (angle > bestAngle) continue;
                // Only targets with a clear line are assisted, so the cone never
                // assists through terrain.
                if (Technique.CastTerrain(origin, to / dist, dist, out _) < dist - 0.3f) continue;
                best = p;
                bestAngle = angle;
            }
            return best;
        }

        /// <summary>
        /// The point an aimed effect should head for: a clear assisted target,
        /// otherwise the terrain-limited aim point.
        /// </summary>
        internal static Vector2 Target(Player owner, Vector2 origin, Vector2 aim, float range, float assistDegrees)
        {
            Player target = Assist(owner, origin, aim, range, assistDegrees);
            // An assisted target overrides both the range and the aim-point terrain limit.
            return target != null ? (Vector2)target.transform.position : Point(origin, aim, range);
        }
    }
}
