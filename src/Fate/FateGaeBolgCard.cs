/*
 * Defines the stackable Gae Bolg card bound to its effect type, showing spear damage, cooldown and
 * the per-copy cooldown change from FateCfg.
 */
using OtherverseCards.Cards;

namespace OtherverseCards.Sections.Fate
{
    public class FateGaeBolgCard : ComponentCard<FateGaeBolgEffect>
    {
        protected override string Art => "fate_gaebolg";
        protected override string Section => "FATE";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override bool AllowMultiple => true;

        protected override string GetTitle() => "Gae Bolg";
        protected override string GetDescription() => "A shot every few seconds hurls a homing spear: no block, no healing.";
        /// <summary>
        /// Damage is rounded to a whole number; a cooldown under ten seconds keeps one decimal,
        /// e.g. 4.5 reads "4.5s".
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            S.Good("Spear Damage", FateFmt.Num(FateCfg.GaeDamage.Value)),
            S.Good("Cooldown", FateFmt.Secs(FateCfg.GaeCooldown.Value)),
            S.Good("Per Copy CD", S.Pct(FateCfg.GaeCooldownPerCopy.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }
}
