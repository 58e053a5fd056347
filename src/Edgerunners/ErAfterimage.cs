/*
 * Turns a block into a Mantis lunge and, when that block also gets a true result from the
 * Sandevistan's TryBurst, queues follow-up lunges that Update fires one at a time at the nearest
 * reachable enemy. OnBlock sets the shared chainsLeft and nextChain fields, and Update spends them
 * until the count runs out, the burst ends or the owner dies. Only the local owner drives lunges.
 * The static RPC plays the sound and visual cue, called directly for the local player and sent to
 * other clients when networked.
 */
using UnityEngine;
using OtherverseCards.Cards;
using OtherverseCards.Core;
using OtherverseCards.Util;

namespace OtherverseCards.Sections.Edgerunners
{
    /// <summary>Afterimage Blades. Blocking lunges on the Mantis reach, and when it starts a Sandevistan burst, follow-up lunges chain toward the nearest enemy while the burst lasts, bounded by the chain count and interval.</summary>
    public class ErAfterimage : Technique
    {
        internal const string CardName = "Afterimage Blades";

        /// <summary>
        /// Follow-up lunges still owed for the current burst. Zero means idle, and Update returns
        /// at once.
        /// </summary>
        private int chainsLeft;
        /// <summary>
        /// Time.time at which the next follow-up may fire: at least 0.15 s after the previous one,
        /// or 0.1 s later when no target was found.
        /// </summary>
        private float nextChain;

        internal void OnBlock(ErMantis mantis, Vector2 aim)
        {
            // Ignored unless a Mantis was passed and the owner is local and alive, so remote
            // copies never lunge on their own.
            if (mantis == null || !IsLocal || !Alive) { return; }
            ErSandevistan san = GetComponent<ErSandevistan>();
            bool burst = san != null && san.TryBurst();
            // The lunge fires whether or not the burst started. Reach is floored at 0.1 and damage
            // at 0, so negative config values cannot invert or heal.
            mantis.Lunge(aim, Mathf.Max(0.1f, ErConfig.AbLungeMult.Value), Mathf.Max(0f, ErConfig.AbDamageMult.Value), CardName);
            if (burst)
            {
                // The count is capped at 6 follow-ups: a config of 10 gives 6, and -2 gives 0,
                // which leaves Update idle.
                chainsLeft = Mathf.Clamp(ErConfig.AbFollowUps.Value, 0, 6);
                nextChain = Time.time + Mathf.Max(0.15f, ErConfig.AbFollowInterval.Value);
                // The cue runs locally first, then goes to other clients only when networked, so
                // offline play still shows it.
                RPCA_ErAfterimage(player.playerID, true);
                if (Players.Networked) { UnboundLib.NetworkingManager.RPC_Others(typeof(ErAfterimage), "RPCA_ErAfterimage", new object[] { player.playerID, true }); }
            }
            ErLog.First("afterimage", "Afterimage Blades merged lunge fired for the first time (burst " + burst + ").");
        }

        private void Update()
        {
            if (chainsLeft <= 0 || data == null || !IsLocal) { return; }
            ErSandevistan san = GetComponent<ErSandevistan>();
            ErMantis mantis = GetComponent<ErMantis>();
            // Losing the burst, the owner or either component drops the remaining chain instead of
            // pausing it, so a later burst starts from a fresh count.
            if (!Alive || san == null || !san.Active || mantis == null) { chainsLeft = 0; return; }
            // While waiting for the interval or during a dash, the count is kept and the check
            // repeats next frame.
            if (Time.time < nextChain || ErDash.IsDashing(data)) { return; }
            Player t = Nearest(Mathf.Max(1f, ErConfig.AbFollowRange.Value));
            // With no target in range, no chain is spent; it retries in 0.1 s.
            if (t == null) { nextChain = Time.time + 0.1f; return; }
            Vector2 dir = (Vector2)t.transform.position - (Vector2)transform.position;
            float dist = dir.magnitude;
            // Lunge length follows the distance plus 1.5, divided by the Mantis distance (floored
            // at 0.5). For example, distance 4.5 with MantisDistance 6 gives 1.0, and the result
            // is clamped to 0.3–2.5.
            float meter = (dist + 1.5f) / Mathf.Max(0.5f, ErConfig.MantisDistance.Value);
            // Follow-ups deal a share of the main lunge's damage: AbDamageMult 2 with
            // AbFollowShare 0.5 gives 1.0.
            float dmg = Mathf.Max(0f, ErConfig.AbDamageMult.Value) * Mathf.Clamp01(ErConfig.AbFollowShare.Value);
            // Dividing by the distance floored at 0.01 normalises the direction without dividing
            // by zero when the target overlaps.
            mantis.Lunge(dir / Mathf.Max(0.01f, dist), Mathf.Clamp(meter, 0.3f, 2.5f), dmg, "Afterimage Blades chain");
            chainsLeft--;
            nextChain = Time.time + Mathf.Max(0.15f, ErConfig.AbFollowInterval.Value);
            // start = false gives a lighter cue: no sound or rings, and 8 sparks instead of 14.
            RPCA_ErAfterimage(player.playerID, false);
            if (Players.Networked) { UnboundLib.NetworkingManager.RPC_Others(typeof(ErAfterimage), "RPCA_ErAfterimage", new object[] { player.playerID, false }); }
            ErLog.First("afterimagechain", "Afterimage Blades chained a lunge for the first time.");
        }

        /// <summary>
        /// Returns the closest hittable player strictly inside range with no wall between, or null.
        /// Because bestDist starts at range and equal distances are skipped, the first player found
        /// wins a tie.
        /// </summary>
        private Player Nearest(float range)
        {
            if (PlayerManager.instance == null) { return null; }
            Vector2 me = (Vector2)transform.position;
            Player best = null;
            float bestDist = range;
            foreach (Player p in PlayerManager.instance.players)
            {
                if (!ErNet.Hittable(player, p)) { continue; }
                Vector2 pp = (Vector2)p.transform.position;
                float d = Vector2.Distance(me, pp);
                if (d >= bestDist) { continue; }
                if (ErMelee.Wall(me, pp)) { continue; }
                best = p;
                bestDist = d;
            }
            return best;
        }

        /// <summary>
        /// Clearing the count here means a re-enabled component never resumes an old chain.
        /// </summary>
        private void OnDisable() { chainsLeft = 0; }

        [UnboundLib.Networking.UnboundRPC]
        public static void RPCA_ErAfterimage(int playerID, bool start)
        {
            Player owner = Players.ById(playerID);
            if (owner == null || !BodyVisibility.Visible(owner)) { return; }
            Vector2 center = (Vector2)owner.transform.position;
            float radius = Players.Radius(owner);
            if (start)
            {
                Sfx.Play("er_snap", 0.7f, 1.15f, 0f);
                Fx.Ring(center, radius, radius * 7f, ErColors.A(ErColors.Magenta, 0.9f), 0.3f);
                Fx.Ring(center, radius, radius * 5f, ErColors.A(ErColors.Cyan, 0.9f), 0.25f);
            }
            for (int i = 0; i < ErColors.Trail.Length; i++)
            {
                ErFx.Ghost(owner, ErColors.Trail[i], 0.3f + i * 0.06f, 0.5f);
            }
            Fx.Sparks(center, Vector2.up, 360f, start ? 14 : 8, 5f, 12f, ErColors.Magenta, 0.25f, 0.1f);
        }
    }

    /// <summary>Afterimage Blades: the combo card. Blocking fires one big lunge that can start a Sandevistan burst; bursts chain further lunges.</summary>
    public class ErAfterimageCard : ComponentCard<ErAfterimage>
    {
        protected override string Art { get { return "er_afterimage"; } }
        protected override string Section { get { return "EDGERUNNERS"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }

        protected override string GetTitle() { return "Afterimage Blades"; }
        protected override string GetDescription()
        {
            return "Combo. Block: one big lunge that starts Sandevistan; bursts chain it.";
        }
        /// <summary>
        /// The chain count is clamped to 0–6, the same as in OnBlock, so the card shows the number
        /// that actually fires.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Lunge", S.Pct(ErConfig.AbLungeMult.Value)),
                S.Good("Slice damage", S.Pct(ErConfig.AbDamageMult.Value)),
                S.Good("Chain lunges", Mathf.Clamp(ErConfig.AbFollowUps.Value, 0, 6).ToString()),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.EvilPurple; }
    }
}
