/*
 * Defines the stackable Rho Aias card bound to its effect type; it shows petal count, duration and
 * cooldown from FateCfg.
 */
using OtherverseCards.Cards;
using UnityEngine;

namespace OtherverseCards.Sections.Fate
{
    public class FateRhoAiasCard : ComponentCard<FateRhoAiasEffect>
    {
        protected override string Art => "fate_rhoaias";
        protected override string Section => "FATE";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override bool AllowMultiple => true;

        protected override string GetTitle() => "Rho Aias";
        protected override string GetDescription() => "Block: raise a petal shield; each petal stops one projectile. Stacks.";
        /// <summary>
        /// Base petals plus per-copy petals, with a negative per-copy value shown as 0: 6 and 2
        /// read "6 +2".
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            S.Good("Petals", FateFmt.PerCopy(FateCfg.RhoPetals.Value, Mathf.Max(0, FateCfg.RhoPetalsPerCopy.Value))),
            S.Good("Duration", FateFmt.Secs(FateCfg.RhoSeconds.Value)),
            S.Good("Cooldown", FateFmt.Secs(FateCfg.RhoCooldown.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;
    }
}
