/*
 * Defines the stackable card that grants FateZabaniyaEffect; AllowMultiple lets a player hold
 * several copies. The description and stats read FateNpCfg each time they are built. Crush damage
 * is shown as a base value plus a per-copy value, each rounded to whole numbers.
 */
using UnityEngine;
using OtherverseCards.Cards;

namespace OtherverseCards.Sections.Fate
{
    // Zabaniya. Enough hits within a short window curse the target's heart,
    // then crush it; weak foes are executed. Stacks per copy.
    public class FateZabaniyaCard : ComponentCard<FateZabaniyaEffect>
    {
        protected override string Art => "fate_zabaniya";
        protected override string Section => "FATE";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override bool AllowMultiple => true;
        protected override string GetTitle() => "Zabaniya";
        protected override string GetDescription()
            => $"{FateZabaniyaEffect.Hits} hits within {FateFmt.Secs(FateNpCfg.ZabWindow.Value)} curse the heart, then crush it. Executes weak foes.";
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Crush Damage", FateFmt.PerCopy(Mathf.RoundToInt(FateNpCfg.ZabDamage.Value), Mathf.RoundToInt(FateNpCfg.ZabDamagePerCopy.Value))),
            S.Good("Max HP Damage", Mathf.RoundToInt(Mathf.Clamp01(FateNpCfg.ZabMaxHpShare.Value) * 100f) + "%"),
            S.Good("Execute", "<" + Mathf.RoundToInt(Mathf.Clamp01(FateNpCfg.ZabExecute.Value) * 100f) + "%")
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
    }
}
