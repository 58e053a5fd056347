/*
 * Defines two FATE-section cards, each a ComponentCard tied to its own effect type. They supply
 * art key, rarity, title, description, theme and stat rows, reading every number from FateCfg so
 * the card text follows the configured values.
 */
using OtherverseCards.Cards;

namespace OtherverseCards.Sections.Fate
{
    public class FateAvalonCard : ComponentCard<FateAvalonEffect>
    {
        protected override string Art => "fate_avalon";
        protected override string Section => "FATE";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

        /// <summary>
        /// Only Avalon changes base stats here: block healing and health are assigned straight from
        /// config.
        /// </summary>
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            block.healing = FateCfg.AvBlockHeal.Value;
            stats.health = FateCfg.AvHealth.Value;
        }

        protected override string GetTitle() => "Avalon";
        protected override string GetDescription() => "Charging Excalibur makes you invulnerable. Blocks heal you.";
        /// <summary>
        /// Invulnerability goes through FateFmt.Secs, so 2.5 shows "2.5s" and 12.4 shows "12s";
        /// block heal goes through FateFmt.Num, which rounds to a whole number.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            S.Good("Invulnerable", FateFmt.Secs(FateCfg.AvInvuln.Value)),
            S.Good("Block Heal", "+" + FateFmt.Num(FateCfg.AvBlockHeal.Value)),
            S.Good("Health", S.Pct(FateCfg.AvHealth.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;
    }

    public class FateGalatineCard : ComponentCard<FateGalatineEffect>
    {
        protected override string Art => "fate_galatine";
        protected override string Section => "FATE";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

        protected override string GetTitle() => "Excalibur Galatine";
        protected override string GetDescription() => "The sun sword: a sun bursts where your Excalibur beam strikes.";
        /// <summary>
        /// Sun radius keeps one decimal, e.g. 3.14 shows "3.1"; knockback is a fixed label, not a
        /// config value.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            S.Good("Sun Damage", FateFmt.Num(FateCfg.GalDamage.Value)),
            S.Good("Sun Radius", FateCfg.GalRadius.Value.ToString("0.#")),
            S.Good("Knockback", "Big"),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }
}
