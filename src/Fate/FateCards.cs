/*
 * Holds FateFmt, the number formatting shared by the FATE stat cards, and the stackable Saber
 * Class card, which sets damage, health and block cooldown from config and shows those same values
 * as stat rows.
 */
using OtherverseCards.Cards;

namespace OtherverseCards.Sections.Fate
{
    // Number formatting for stat cards.
    internal static class FateFmt
    {
        /// <summary>
        /// One decimal below ten seconds, whole seconds from ten up: 2.5 gives "2.5s", 12.4 gives
        /// "12s".
        /// </summary>
        internal static string Secs(float v) => v.ToString(v < 10f ? "0.#" : "0") + "s";
        /// <summary>
        /// Rounds to a whole number, e.g. 37.6 gives "38".
        /// </summary>
        internal static string Num(float v) => v.ToString("0");
        /// <summary>
        /// Base count plus per-copy count, e.g. 6 and 2 give "6 +2".
        /// </summary>
        internal static string PerCopy(int baseN, int perCopy)
            => baseN.ToString() + " +" + perCopy.ToString();
    }

    public class FateSaberCard : StatCard
    {
        protected override string Art => "fate_saber";
        protected override string Section => "FATE";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Common;
        /// <summary>
        /// Assigns all three values straight from config, matching the rows GetStats shows.
        /// </summary>
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            gun.damage = FateCfg.SbDamage.Value;
            stats.health = FateCfg.SbHealth.Value;
            block.cdMultiplier = FateCfg.SbBlockCd.Value;
        }
        protected override bool AllowMultiple => true;
        protected override string GetTitle() => "Saber Class";
        protected override string GetDescription() => "Knight of the sword: sturdier, stronger, quicker to guard. Stacks.";
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            S.Good("Damage", S.Pct(FateCfg.SbDamage.Value)),
            S.Good("Health", S.Pct(FateCfg.SbHealth.Value)),
            S.Good("Block Cooldown", S.Pct(FateCfg.SbBlockCd.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;
    }
}
