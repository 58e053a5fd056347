/*
 * Defines the card that grants FateCaladbolgEffect, with its art key, section, uncommon rarity and
 * cold-blue theme. Its description and stat lines read the cooldown, burst damage and arrow damage
 * from FateNpCfg each time they are built.
 */
using OtherverseCards.Cards;

namespace OtherverseCards.Sections.Fate
{
    // Caladbolg II. Once per cooldown, your next shot is a sword-arrow that
    // detonates on impact.
    public class FateCaladbolgCard : ComponentCard<FateCaladbolgEffect>
    {
        protected override string Art => "fate_caladbolg";
        protected override string Section => "FATE";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Caladbolg II";
        protected override string GetDescription()
            => "Every " + FateFmt.Secs(FateNpCfg.CalCooldown.Value) + " your next shot is a sword-arrow that detonates on impact.";
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Burst Damage", FateFmt.Num(FateNpCfg.CalBurstDamage.Value)),
            S.Good("Arrow Damage", S.Pct(FateNpCfg.CalDamage.Value)),
            S.Good("Cooldown", FateFmt.Secs(FateNpCfg.CalCooldown.Value))
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    }
}
