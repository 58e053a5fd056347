/*
 * Time Snap adds a delayed counter-hit to Sandevistan. A Harmony postfix on
 * HealthHandler.CallTakeDamage reports each hit to the damaging player's ErTimeSnap, which sums
 * damage per victim on the owner's client while the burst is active. ErSandevistan clears the
 * tally in Activate and calls OnBurstEnd from End. For each victim in range that is not blocking,
 * OnBurstEnd deals a share of the sum plus a flat amount and a knock-back, then broadcasts
 * RPCA_ErTimeSnap for effects. ErLauncher fires missile salvos on block: the owner picks the
 * nearest enemy and reserves missile IDs, RPCA_ErSalvo spawns ErMissile objects on every client,
 * and RPCA_ErMissileBoom applies effects everywhere but damage only on the owner's client.
 */
using System.Collections.Generic;
using HarmonyLib;
using OtherverseCards.Core;
using OtherverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace OtherverseCards.Sections.Edgerunners
{
    // "Time Snap". During Sandevistan, every hit you deal is tallied per victim.
    // When the burst winds down, each victim in range gets dealt share × what you dealt it
    // (+ a flat floor) as a snap back, plus a knock-back.
    // Runs on the owner's client.
    public class ErTimeSnap : MonoBehaviour
    {
        internal const string CardName = "Time Snap";

        private Player player;
        private CharacterData data;
        /// <summary>
        /// Maps a victim's playerID to the total damage magnitude dealt to them during the current
        /// burst.
        /// </summary>
        private readonly Dictionary<int, float> tally = new Dictionary<int, float>();
        private static readonly List<ErTimeSnap> All = new List<ErTimeSnap>();

        private void Awake()
        {
            player = GetComponent<Player>();
            data = GetComponent<CharacterData>();
            All.Add(this);
        }

        /// <summary>
        /// Called by ErSandevistan.Activate so that each burst starts from an empty tally.
        /// </summary>
        internal void Clear()
        {
            tally.Clear();
        }

        internal static void ClearAll()
        {
            foreach (var snap in All)
                if (snap != null)
                    snap.tally.Clear();
        }

        // Called from the CallTakeDamage patch for every dealt hit; counts only on the owner's client.
        internal void Record(Player victim, float amount)
        {
            // Every client runs the damage postfix, so this local check keeps each hit from being
            // counted more than once per owner.
            if (victim == null || amount <= 0f || !Players.IsLocal(data))
                return;
            var s = GetComponent<ErSandevistan>();
            // Hits dealt outside an active burst are not tallied.
            if (s == null || !s.Active)
                return;
            if (!ErNet.Hittable(player, victim) || ErNet.Blocking(victim))
                return;
            // A victim without an entry yet starts from 0; example: hits of 12 and 8 leave 20.
            tally.TryGetValue(victim.playerID, out float sum);
            tally[victim.playerID] = sum + amount;
        }

        internal void OnBurstEnd()
        {
            // In every early exit the tally is still cleared, so stale totals never carry over
            // into the next burst.
            if (!Players.IsLocal(data) || data == null || data.dead || tally.Count == 0)
            {
                tally.Clear();
                return;
            }

            Vector2 pos = transform.position;
            // Victims farther than the range, floored at 1 unit, keep their tally but are skipped.
            float range = Mathf.Max(1f, ErConfig.SnapRange.Value);
            int hits = 0;
            // The loop runs over a copy because the CallTakeDamage call below passes through the
            // postfix into Record, and that must not change the dictionary being enumerated.
            foreach (var kv in new List<KeyValuePair<int, float>>(tally))
            {
                var target = Players.ById(kv.Key);
                if (!ErNet.Hittable(player, target))
                    continue;
                Vector2 dir = (Vector2)target.transform.position - pos;
                if (dir.magnitude > range)
                    continue;

                // Example: a tally of 20, SnapShare 0.5 and SnapFlat 5 give 15 damage; negative
                // settings count as 0.
                float dmg = kv.Value * Mathf.Max(0f, ErConfig.SnapShare.Value)
                    + Mathf.Max(0f, ErConfig.SnapFlat.Value);
                // When the two players overlap the direction is undefined, so the hit goes
                // straight up.
                Vector2 d = dir.sqrMagnitude > 0.01f ? dir.normalized : Vector2.up;
                // A blocking target takes no damage or knock-back, but the RPC still runs so
                // clients can show the blocked effect.
                bool blocked = ErNet.Blocking(target);
                if (!blocked)
                {
                    HealthHandler hh = target.data.healthHandler;
                    if (hh != null && dmg > 0f)
                        hh.CallTakeDamage(d * dmg, target.transform.position, null, player, true);
                    // The added upward 0.35 lifts the launch; the launch speed comes from
                    // SnapLaunch, floored at 0.
                    ErNet.Knock(target, (d + Vector2.up * 0.35f).normalized * Mathf.Max(0f, ErConfig.SnapLaunch.Value), 0.5f);
                    hits++;
                }
                // Called locally and sent to the other clients, so the owner's effects do not play
                // twice.
                RPCA_ErTimeSnap(player.playerID, target.playerID, blocked);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(ErTimeSnap), nameof(RPCA_ErTimeSnap), player.playerID, target.playerID, blocked);
            }
            tally.Clear();
            ErLog.First("timesnap", $"Time Snap fired for the first time ({hits} enemies hit).");
        }

        [UnboundRPC]
        public static void RPCA_ErTimeSnap(int ownerID, int targetID, bool blocked)
        {
            var owner = Players.ById(ownerID);
            var target = Players.ById(targetID);
            if (target == null)
                return;
            // The sound plays even when the target's body is hidden; only the visuals depend on
            // visibility.
            Sfx.Play("er_snap", 0.9f, Random.Range(0.96f, 1.05f));
            if (!BodyVisibility.Visible(target))
                return;
            Vector2 pos = target.transform.position;
            if (owner != null && BodyVisibility.Visible(owner))
            {
                Vector2 far = owner.transform.position;
                Fx.Beam(far, pos, 0.1f, ErColors.A(ErColors.Magenta, 0.7f), 0.25f);
                Fx.Beam(far, pos, 0.04f, ErColors.A(Color.white, 0.9f), 0.18f);
            }
            if (blocked)
            {
                Fx.Sparks(pos, Vector2.up, 360f, 10, 5f, 11f, ErColors.Chrome, 0.25f, 0.12f);
                return;
            }
            // Without the slash sprite the loop spawns nothing, while the flash, ring and sparks
            // still play.
            var slash = Fx.Sprite("er_slash");
            for (int i = 0; i < 6; i++)
            {
                Color c = ErColors.Trail[i % ErColors.Trail.Length];
                Vector2 at = pos + Random.insideUnitCircle * 0.6f;
                if (slash != null)
                    Fx.Spawn(slash, at, Random.Range(0f, 360f), 1.2f, 2.3f,
                        ErColors.A(c, 0.95f), 0.25f + i * 0.02f, 18);
            }
            Fx.Flash(pos, 3f, ErColors.A(ErColors.Cyan, 0.85f), 0.18f);
            Fx.Ring(pos, 0.3f, 3.6f, ErColors.Magenta, 0.3f);
            Fx.Sparks(pos, Vector2.up, 360f, 16, 6f, 15f, ErColors.Yellow, 0.3f, 0.12f);
            Fx.Shake(Vector2.right * 1.5f);
        }

        private void OnDestroy()
        {
            All.Remove(this);
        }
    }

    [HarmonyPatch(typeof(HealthHandler), nameof(HealthHandler.CallTakeDamage))]
    internal static class ErTimeSnapPatch
    {
        /// <summary>
        /// ___data is Harmony's injection of HealthHandler's private data field, which identifies
        /// the player who was hit.
        /// </summary>
        private static void Postfix(Vector2 damage, Player damagingPlayer, CharacterData ___data)
        {
            if (damagingPlayer == null || ___data == null || damage == Vector2.zero)
                return;
            // Errors while tallying are logged and swallowed so they never propagate out of the
            // damage call being patched.
            try
            {
                var snap = damagingPlayer.GetComponent<ErTimeSnap>();
                if (snap != null)
                    snap.Record(___data.player, damage.magnitude);
            }
            catch (System.Exception e)
            {
                ErLog.Warn("snaprecord", "Time Snap tally: " + e.Message);
            }
        }
    }

    // Projectile Launcher: block fires a salvo of missiles toward the nearest enemy.
    public class ErLauncher : BlockTechnique
    {
        internal const string CardName = "Projectile Launcher";
        private float readyAt;
        /// <summary>
        /// Shared counter for missile IDs; each salvo reserves a run of count IDs on the owner's
        /// client.
        /// </summary>
        private static int nextId;

        internal static void RearmAll()
        {
            foreach (var l in FindObjectsOfType<ErLauncher>())
                l.readyAt = 0f;
        }

        /// <summary>
        /// Each copy beyond the first adds PlsMissilesPerCopy; example: 2 base, 1 per copy and 3
        /// copies give 4; the result is clamped to 1..6.
        /// </summary>
        internal static int Missiles(Player p)
        {
            return Mathf.Clamp(ErConfig.PlsMissiles.Value
                + Mathf.Max(0, ErConfig.PlsMissilesPerCopy.Value) * (Cards.Copies.Of<ErLauncher>(p) - 1),
                1, 6);
        }

        protected override void OnBlock()
        {
            if (!IsLocal || !Alive || Time.time < readyAt)
                return;
            readyAt = Time.time + Mathf.Max(0.3f, ErConfig.PlsCooldown.Value);

            int count = Missiles(player);
            Vector2 aim = AimOwner();
            Vector2 origin = transform.position;

            // Nearest hittable enemy within 40 units.
            Player target = null;
            // Starting at 40 means enemies 40 or more units away are never chosen, and with no
            // match target stays null.
            float best = 40f;
            if (PlayerManager.instance != null)
            {
                foreach (var p in PlayerManager.instance.players)
                {
                    if (!ErNet.Hittable(player, p))
                        continue;
                    float dist = Vector2.Distance(origin, p.transform.position);
                    if (dist < best)
                    {
                        best = dist;
                        target = p;
                    }
                }
            }
            // Example: nextId 7 and count 3 give IDs 8, 9 and 10 and leave nextId at 10.
            int first = nextId + 1;
            nextId += count;
            // -1 stands for no target; receivers pass it to Players.ById like any other ID.
            int targetId = target != null ? target.playerID : -1;

            // Launch a little above the body, stopping short of any ceiling.
            float rise = Players.Radius(player) * 0.6f;
            float cap = Technique.CastTerrain(origin, Vector2.up, rise, out _);
            // Example: rise 0.6 with a ceiling 0.3 above gives a start 0.24 above the origin,
            // which leaves 0.06 of clearance.
            Vector2 start = origin + Vector2.up * (cap < rise ? Mathf.Max(0f, cap - 0.06f) : rise);
            // The start point and aim go out as raw floats, so every client spawns from the same
            // position.
            RPCA_ErSalvo(player.playerID, first, count, targetId, start.x, start.y, aim.x, aim.y);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(ErLauncher), nameof(RPCA_ErSalvo), player.playerID, first, count, targetId, start.x, start.y, aim.x, aim.y);
            ErLog.First("pls", $"Projectile Launcher fired its first salvo ({count} missiles, target {(target != null ? target.playerID.ToString() : "none")}).");
        }

        [UnboundRPC]
        public static void RPCA_ErSalvo(int ownerID, int firstId, int count,
            int targetID, float ox, float oy, float ax, float ay)
        {
            var owner = Players.ById(ownerID);
            if (owner == null || owner.data == null || owner.data.dead)
                return;
            var target = Players.ById(targetID);
            Vector2 aim = new Vector2(ax, ay);
            if (aim.sqrMagnitude < 0.0001f)
                aim = Vector2.right;
            aim.Normalize();
            // A perpendicular to the aim, flipped to point upward so that the lean spreads
            // missiles the same way whichever way the owner faces.
            Vector2 side = new Vector2(-aim.y, aim.x);
            if (side.y < 0f)
                side = -side;
            Sfx.Play("er_launch", 0.85f, Random.Range(0.96f, 1.05f));
            for (int i = 0; i < count; i++)
            {
                // 2 missiles splay left/right; 3 splay left/center/right.
                float lean = count == 1 ? 0f : (i / (float)(count - 1)) * 2f - 1f;
                Vector2 dir = (aim * 0.55f + Vector2.up * 0.6f + side * lean * 0.7f).normalized;
                var go = new GameObject("OV_ErMissile");
                go.transform.position = new Vector3(ox, oy, 0f);
                // Each missile gets its own ID from the reserved run, which RPCA_ErMissileBoom
                // later uses to find and remove it.
                go.AddComponent<ErMissile>().Init(owner, firstId + i, target, dir);
            }
            if (BodyVisibility.Visible(owner))
            {
                Vector2 pos = new Vector2(ox, oy);
                Fx.Flash(pos, 1.6f, ErColors.A(ErColors.Yellow, 0.8f), 0.12f);
                Fx.Sparks(pos, Vector2.up, 120f, 8, 4f, 10f, ErColors.Yellow, 0.25f, 0.1f);
            }
        }

        [UnboundRPC]
        public static void RPCA_ErMissileBoom(int ownerID, int id, float x, float y)
        {
            var owner = Players.ById(ownerID);
            // Runs on every client, so each one removes its own copy of the exploding missile.
            ErMissile.Remove(owner, id);
            Vector2 pos = new Vector2(x, y);
            float radius = Mathf.Max(0.3f, ErConfig.PlsRadius.Value);
            Sfx.Play("er_boom", 0.8f, Random.Range(0.92f, 1.1f));
            Fx.Flash(pos, radius * 2.2f, ErColors.A(ErColors.Yellow, 0.9f), 0.18f);
            Fx.Flash(pos, radius * 1.1f, ErColors.A(Color.white, 0.9f), 0.1f);
            Fx.Ring(pos, 0.3f, radius * 2f, ErColors.A(ErColors.Magenta, 0.9f), 0.28f);
            Fx.Sparks(pos, Vector2.up, 360f, 14, 5f, 14f, ErColors.Yellow, 0.3f, 0.13f);
            Fx.Shake(Vector2.up * 0.8f);
            // Effects and box pushes run on every client; only the damage loop below is limited to
            // the owner's client.
            ErNet.PushBoxes(pos, Vector2.up, radius * 1.5f, -1f, 18f);
            if (owner == null || owner.data == null || !Players.IsLocal(owner.data)
                || PlayerManager.instance == null)
                return;
            foreach (var p in PlayerManager.instance.players)
            {
                if (!ErNet.Hittable(owner, p))
                    continue;
                Vector2 dir = ((Vector2)p.transform.position - pos);
                float dist = dir.magnitude;
                // The body radius is added to the blast radius, and blocking players are skipped
                // completely.
                if (dist > radius + Players.Radius(p) || ErNet.Blocking(p))
                    continue;
                // Example: an enemy at half the radius gets 0.75 of the damage and knock-back; at
                // the edge or beyond it gets 0.5.
                float falloff = Mathf.Lerp(1f, 0.5f, Mathf.Clamp01(dist / radius));
                Vector2 d = dist > 0.05f ? dir / dist : Vector2.up;
                HealthHandler hh = p.data.healthHandler;
                if (hh != null)
                    hh.CallTakeDamage(d * ErMelee.Damage(owner, ErConfig.PlsDamage.Value) * falloff,
                        p.transform.position, null, owner, true);
                ErNet.Knock(p, (d + Vector2.up * 0.3f).normalized * Mathf.Max(0f, ErConfig.PlsKnockback.Value) * falloff, 0.35f);
                ErLog.First("plshit", "Projectile Launcher missile hit an enemy for the first time.");
            }
        }
    }
}
