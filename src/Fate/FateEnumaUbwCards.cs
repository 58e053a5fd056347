/*
 * Defines the Enuma Elish and Unlimited Blade Works cards, each bound to its effect type. They
 * provide text, art, rarity and theme and format config values for their stat rows without setting
 * base stats.
 */
using OtherverseCards.Cards;

namespace OtherverseCards.Sections.Fate
{
    public class FateEnumaCard : ComponentCard<FateEnumaEffect>
    {
        protected override string Art => "fate_enuma";
        protected override string Section => "FATE";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

        protected override string GetTitle() => "Enuma Elish";
        protected override string GetDescription() => "Block: loose a spinning rupture that drills through walls and bursts.";
        /// <summary>
        /// Damage rounds to a whole number, radius keeps one decimal (3.14 shows "3.1"), and
        /// cooldown is shown in seconds through Secs.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            S.Good("Burst Damage", FateFmt.Num(FateCfg.EeDamage.Value)),
            S.Good("Burst Radius", FateCfg.EeBurstRadius.Value.ToString("0.#")),
            S.Good("Cooldown", FateFmt.Secs(FateCfg.EeCooldown.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }

    public class FateUbwCard : ComponentCard<FateUbwEffect>
    {
        protected override string Art => "fate_ubw";
        protected override string Section => "FATE";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

        protected override string GetTitle() => "Unlimited Blade Works";
        protected override string GetDescription() => "A full set of traced swords unfolds the marble: swords rain on foes.";
        /// <summary>
        /// The extra sword count is rounded to a whole number by Num before the plus sign is added;
        /// trace speed and rain time come from their own config entries.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            S.Good("Max Swords", "+" + FateFmt.Num(FateCfg.UbwExtraMax.Value)),
            S.Good("Trace Speed", S.Pct(FateCfg.UbwTraceSpeed.Value)),
            S.Good("Sword Rain", FateFmt.Secs(FateCfg.UbwSeconds.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }
}
