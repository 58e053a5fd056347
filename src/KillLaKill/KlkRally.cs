/*
 * Gives a player a rally power while their team trails the leading opposing team in rounds, with a
 * bonus at low health. RecountRounds stores the deficit and Power turns it into a value scaled by
 * capped copies. Update reads Power to play a start effect only on the frame the rally turns on,
 * then keeps a pulsing halo and rising embers on the body. The halo is created on first use,
 * hidden on disable and destroyed with the component.
 */
using OtherverseCards.Core;
using OtherverseCards.Util;
using UnboundLib.GameModes;
using UnityEngine;

namespace OtherverseCards.Sections.KillLaKill
{
    public class KlkRally : MonoBehaviour
    {
        private Player player; private CharacterData data;
        private int roundsBehind;
        private bool wasActive;
        private SpriteRenderer halo;
        private float emberTimer;

        private void Awake() { player = GetComponent<Player>(); data = GetComponent<CharacterData>(); }
        private void Start() { RecountRounds(); }

        internal int RoundsBehind => roundsBehind;
        /// <summary>
        /// Returns false when dead or when max health is not positive, so the division never sees a
        /// zero denominator.
        /// </summary>
        internal bool LowHealth
        {
            get { return data != null && !data.dead && data.maxHealth > 0f
                    && data.health / data.maxHealth < Mathf.Clamp01(KlkConfig.RallyLowBelow.Value); }
        }

        internal float Power
        {
            get
            {
                if (data == null || data.dead) return 0f;
                // The deficit is capped at RallyMaxRounds, and negative configs count as zero.
                // Example: 3 rounds behind with max 2 and 0.1 per round gives 0.2; the low-health
                // bonus of 0.15 raises it to 0.35; if Capped returns 2, Power is 0.7.
                float p = Mathf.Min(roundsBehind, Mathf.Max(0, KlkConfig.RallyMaxRounds.Value))
                          * Mathf.Max(0f, KlkConfig.RallyPerRound.Value);
                if (LowHealth) p += Mathf.Max(0f, KlkConfig.RallyLowBonus.Value);
                return p * Cards.Copies.Capped<KlkRally>(player, KlkConfig.RallyMaxCopies.Value);
            }
        }

        internal void RecountRounds()
        {
            // This resets first, so an early return or a caught exception leaves no rally.
            roundsBehind = 0;
            try
            {
                IGameModeHandler gm = GameModeManager.CurrentHandler;
                PlayerManager pm = PlayerManager.instance;
                if (gm == null || pm == null || player == null) return;

                int mine = gm.GetTeamScore(player.teamID).rounds;
                // Starting best at the player's own score, and skipping teammates, means only an
                // opposing team that leads produces a positive deficit.
                int best = mine;
                foreach (Player other in pm.players)
                {
                    if (other == null || other.teamID == player.teamID) continue;
                    best = Mathf.Max(best, gm.GetTeamScore(other.teamID).rounds);
                }
                roundsBehind = Mathf.Max(0, best - mine);
                if (roundsBehind > 0)
                    KlkLog.Once("rallyrounds", "Don't Lose Your Way: " + roundsBehind + " round(s) behind, rallying.");
            }
            catch (System.Exception e) { KlkLog.WarnOnce("rally", "Rally round count: " + e.Message); }
        }

        private void Update()
        {
            if (data == null) return;
            // Comparing against wasActive makes the sound and ring play once per switch from
            // inactive to active, not every frame.
            bool active = data.isPlaying && Power > 0f;
            if (active && !wasActive)
            {
                KlkLog.Once("rally", "Don't Lose Your Way rally active.");
                try
                {
                    if (BodyVisibility.Visible(player))
                    {
                        Sfx.Play("klk_rally", 0.8f, 1f);
                        Fx.Ring(transform.position, 0.4f, 3.6f, KlkColors.White, 0.35f);
                    }
                }
                catch (System.Exception e) { KlkLog.WarnOnce("rallyfx", "Rally visual: " + e.Message); }
            }
            wasActive = active;
            DrawHalo(active);
        }

        private void DrawHalo(bool active)
        {
            // The halo shows only while the rally is active and the body is visible. It is built
            // the first time it is needed and afterwards only toggled.
            bool show = active && BodyVisibility.Visible(player);
            if (show && halo == null)
            {
                halo = KlkFx.Make("RallyHalo", Visuals.GlowSprite, KlkColors.White, 2);
                BodyVisibility.SortWithBody(player, halo);
            }
            if (halo == null) return;
            halo.enabled = show;
            if (!show) return;

            float r = Players.Radius(player);
            float pulse = 0.5f + 0.5f * Mathf.Sin(Time.time * 6f);
            // Strength reaches full at Power 0.8. For example, Power 0.4 gives 0.5, and any Power
            // of 0.8 or more gives 1.
            float strength = Mathf.Clamp01(Power / 0.8f);
            halo.transform.position = transform.position;
            halo.transform.localScale = Vector3.one * r * (3.6f + 0.6f * pulse);
            // Alpha runs from 0.12 to 0.30 with strength, then is scaled by 0.7 to 1.0 with the
            // pulse.
            halo.color = new Color(1f, 0.85f, 0.85f, (0.12f + 0.18f * strength) * (0.7f + 0.3f * pulse));

            emberTimer -= Time.deltaTime;
            if (emberTimer <= 0f)
            {
                // The ember interval shrinks from 0.18 seconds at zero strength to 0.06 seconds at
                // full strength.
                emberTimer = Mathf.Lerp(0.18f, 0.06f, strength);
                Vector2 at = (Vector2)transform.position + new Vector2(Random.Range(-r, r), -r * 0.8f);
                Fx.Spark(at, new Vector2(Random.Range(-0.6f, 0.6f), Random.Range(2.5f, 4.5f)),
                    Random.Range(0.06f, 0.12f),
                    Random.value < 0.5f ? KlkColors.White : KlkColors.Crimson, 0.5f, 12);
            }
        }

        /// <summary>
        /// Clearing wasActive means that re-enabling while the rally is still active replays the
        /// start effect.
        /// </summary>
        private void OnDisable() { wasActive = false; if (halo != null) halo.enabled = false; }
        /// <summary>
        /// Destroying the halo's own GameObject keeps the sprite from staying in the scene after
        /// the component is gone.
        /// </summary>
        private void OnDestroy() { if (halo != null) Object.Destroy(halo.gameObject); }
    }
}
