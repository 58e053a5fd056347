using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using OtherverseCards.Core;
using OtherverseCards.Util;

namespace OtherverseCards.Sections.Fate
{
    // Excalibur Galatine. After an Excalibur strike, a sun is spawned after a
    // short delay on the first enemy along the sword's line, or ahead of the
    // caster toward the terrain.
    public class FateGalatineEffect : Technique
    {
        // Picks where the first sun lands: the nearest enemy inside the
        // sword's line, else a point short of the terrain ahead.
        internal void OnExcalibur(Vector2 origin, Vector2 aim)
        {
            if (!IsLocal || !Alive) return;
            // A near-zero aim falls back to facing right, which avoids normalizing a zero vector.
            Vector2 dir = aim.sqrMagnitude > 0.0001f ? aim.normalized : Vector2.right;
            // The search line starts partway out from the caster's centre.
            Vector2 from = origin + dir * (Players.Radius(player) * 0.6f);
            Vector2 line = origin + dir * Mathf.Max(2f, FateCfg.ExLength.Value);
            float width = Mathf.Max(0.2f, FateCfg.ExWidth.Value);

            Player target = null; float best = float.MaxValue;
            if (PlayerManager.instance != null)
                foreach (var q in PlayerManager.instance.players)
                {
                    if (!FateAim.IsEnemy(player, q)) continue;
                    Vector2 qp = q.transform.position;
                    // An enemy counts as on the line if its centre is within half the sword width
                    // plus half its own radius.
                    if (Bullets.DistanceToSegment(qp, from, line) > width * 0.5f + Players.Radius(q) * 0.5f) continue;
                    // The enemy with the smallest distance along the aim is taken as the first one
                    // hit.
                    float along = Vector2.Dot(qp - from, dir);
                    if (along < best) { best = along; target = q; }
                }

            Vector2 first;
            if (target != null)
                first = target.transform.position;
            else
            {
                float max = Mathf.Max(2f, FateCfg.GalRange.Value);
                float dist = Technique.CastTerrain(origin, dir, max, out _);
                // The sun lands 0.4 before the terrain hit, but never closer than 1. With no
                // terrain, it lands at 3/4 of the range. Example with a range of 10: terrain at 5
                // gives 4.6, terrain at 1.2 gives 1, no terrain gives 7.5.
                first = origin + dir * (dist < max ? Mathf.Max(1f, dist - 0.4f) : max * 0.75f);
            }

            // The delay is always kept within 0.05..3s.
            float delay = Mathf.Clamp(FateCfg.GalDelay.Value, 0.05f, 3f);
            // The sun is spawned locally first, then on the other clients, all at the same point
            // and delay.
            FateGalatineSun(player.playerID, first.x, first.y, delay);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(FateGalatineEffect), nameof(FateGalatineSun),
                new object[] { player.playerID, first.x, first.y, delay });
            FateLog.Once("galatine", "Excalibur Galatine: first sun (on " + (target != null ? "player " + target.playerID : "the terrain") + ").");
        }

        [UnboundRPC]
        public static void FateGalatineSun(int playerID, float x, float y, float delay)
        {
            var p = Players.ById(playerID);
            if (!p) return;
            FateGalatineSunFx.Spawn(p, new Vector2(x, y), delay);
        }
    }
}
