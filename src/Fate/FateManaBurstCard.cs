/*
 * Defines the Mana Burst card. It assigns movement speed from config, and chooses its description
 * and one stat row by whether the next-shot multiplier exceeds 1.
 */
using OtherverseCards.Cards;

namespace OtherverseCards.Sections.Fate
{
    public class FateManaBurstCard : ComponentCard<FateManaBurstEffect>
    {
        protected override string Art => "fate_manaburst";
        protected override string Section => "FATE";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
            => stats.movementSpeed = FateCfg.MbMove.Value;

        protected override string GetTitle() => "Mana Burst";
        /// <summary>
        /// A multiplier of 1 or less means no next-shot bonus, so the text drops that sentence.
        /// </summary>
        protected override string GetDescription()
            => FateCfg.MbShotMult.Value > 1f
                ? "Jump in mid-air with no jumps left: mana dash. Next shot hits harder."
                : "Jump in mid-air with no jumps left to dash in a burst of mana.";
        /// <summary>
        /// The second row swaps: a multiplier of 1.5 reads "x1.5", otherwise the dash cooldown is
        /// shown in its place.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            S.Good("Dash", FateCfg.MbDistance.Value.ToString("0.#")),
            FateCfg.MbShotMult.Value > 1f
                ? S.Good("Next Shot", "x" + FateCfg.MbShotMult.Value.ToString("0.##"))
                : S.Good("Cooldown", FateFmt.Secs(FateCfg.MbCooldown.Value)),
            S.Good("Move Speed", S.Pct(FateCfg.MbMove.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    }
}
