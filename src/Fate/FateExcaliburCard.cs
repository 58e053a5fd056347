/*
 * Defines the stackable Excalibur card bound to its effect type; it supplies only presentation and
 * stat rows read from FateCfg.
 */
using OtherverseCards.Cards;
using UnityEngine;

namespace OtherverseCards.Sections.Fate
{
    public class FateExcaliburCard : ComponentCard<FateExcaliburEffect>
    {
        protected override string Art => "fate_excalibur";
        protected override string Section => "FATE";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override bool AllowMultiple => true;

        protected override string GetTitle() => "Excalibur";
        protected override string GetDescription() => "Block: charge, then a golden beam cleaves the terrain. Stacks.";
        /// <summary>
        /// The per-copy bonus is a fraction shown as a rounded percent, so 0.25 reads "+25%";
        /// cooldown uses Secs, so 8 reads "8s".
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            S.Good("Beam Damage", FateFmt.Num(FateCfg.ExDamage.Value)),
            S.Good("Per Copy", "+" + Mathf.RoundToInt(FateCfg.ExDamagePerCopy.Value * 100f) + "%"),
            S.Good("Cooldown", FateFmt.Secs(FateCfg.ExCooldown.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }
}
