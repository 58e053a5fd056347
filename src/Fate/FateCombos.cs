/*
 * Declares two combo cards and their effect types. The effect classes are empty MonoBehaviours.
 * The cards carry only text, art, rarity and theme, reading their shown numbers from FateCfg, and
 * neither one sets base stats.
 */
using OtherverseCards.Cards;
using UnityEngine;

namespace OtherverseCards.Sections.Fate
{
    // No behavior of its own.
    public class FateCamelotEffect : MonoBehaviour
    {
    }

    // No behavior of its own.
    public class FateSwordBarrelEffect : MonoBehaviour
    {
    }

    public class FateCamelotCard : ComponentCard<FateCamelotEffect>
    {
        protected override string Art => "fate_camelot";
        protected override string Section => "FATE";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Lord Camelot";
        protected override string GetDescription() => "Combo. Block: shield up, Excalibur charges; broken petals add power.";
        /// <summary>
        /// A negative extra-petal count displays as "+0"; the per-petal fraction becomes a whole
        /// percent, so 0.15 shows "+15%".
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            S.Good("Petals", "+" + Mathf.Max(0, FateCfg.CamExtraPetals.Value)),
            S.Good("Per Petal", "+" + Mathf.RoundToInt(FateCfg.CamPerPetal.Value * 100f) + "%"),
            S.Good("Charge", FateFmt.Secs(FateCfg.CamCharge.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }

    public class FateSwordBarrelCard : ComponentCard<FateSwordBarrelEffect>
    {
        protected override string Art => "fate_barrel";
        protected override string Section => "FATE";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Sword Barrel";
        protected override string GetDescription() => "Combo. Babylon volleys trace swords; blocking fires them via portals.";
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            S.Good("Per Volley", "+" + Mathf.Max(0, FateCfg.SbTracePerVolley.Value)),
            S.Good("Sword Damage", S.Pct(FateCfg.SbTracedDamage.Value)),
            S.Good("Blades Fired", "x2"),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    }
}
