/*
 * Defines three stackable cards, Command Seal, Gate of Babylon and Rider Class, each bound to its
 * effect type. Their text and stat rows read FateCfg each time they are built. Command Seal's
 * description also switches on a reload flag, and only Rider assigns base stats.
 */
using OtherverseCards.Cards;
using UnityEngine;

namespace OtherverseCards.Sections.Fate
{
    public class FateCommandSealCard : ComponentCard<FateCommandSealEffect>
    {
        protected override string Art => "fate_seal";
        protected override string Section => "FATE";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override bool AllowMultiple => true;

        protected override string GetTitle() => "Command Seal";
        /// <summary>
        /// The seal count is clamped to 0..5 for display, so a config of 7 reads "5 seals a point";
        /// the per-copy count shows at least 0, and the reload clause appears only when CsReloads
        /// is true.
        /// </summary>
        protected override string GetDescription()
            => FateCfg.CsReloads.Value
                ? Mathf.Clamp(FateCfg.CsSeals.Value, 0, 5) + " seals a point (+"
                  + Mathf.Max(0, FateCfg.CsSealsPerCopy.Value) + "/copy). Low HP burns one: heal, surge, reload."
                : Mathf.Clamp(FateCfg.CsSeals.Value, 0, 5) + " seals a point (+"
                  + Mathf.Max(0, FateCfg.CsSealsPerCopy.Value) + "/copy). Low HP burns one: heal, surge.";
        /// <summary>
        /// Heal is a fraction turned into a rounded percent, so 0.35 reads "35%".
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            S.Good("Heal", Mathf.RoundToInt(FateCfg.CsHeal.Value * 100f) + "%"),
            S.Good("Damage", S.Pct(FateCfg.CsDamage.Value)),
            S.Good("Speed", S.Pct(FateCfg.CsSpeed.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
    }

    public class FateBabylonCard : ComponentCard<FateBabylonEffect>
    {
        protected override string Art => "fate_babylon";
        protected override string Section => "FATE";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override bool AllowMultiple => true;

        protected override string GetTitle() => "Gate of Babylon";
        protected override string GetDescription() => "Shooting opens golden portals behind you that fire blades. Stacks.";
        /// <summary>
        /// The blade count uses PerCopy with the per-copy value floored at 0; the interval uses
        /// Secs, so 1.5 reads "1.5s".
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            S.Good("Blades", FateFmt.PerCopy(FateCfg.GbBlades.Value, Mathf.Max(0, FateCfg.GbBladesPerCopy.Value))),
            S.Good("Blade Damage", FateFmt.Num(FateCfg.GbDamage.Value)),
            S.Good("Volley Every", FateFmt.Secs(FateCfg.GbInterval.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }

    public class FateRiderCard : ComponentCard<FateRiderEffect>
    {
        protected override string Art => "fate_rider";
        protected override string Section => "FATE";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override bool AllowMultiple => true;
        /// <summary>
        /// Assigns health and movement speed from config; the description embeds the same health
        /// value, so the text and the stat agree.
        /// </summary>
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            stats.health = FateCfg.RdHealth.Value;
            stats.movementSpeed = FateCfg.RdMove.Value;
        }
        protected override string GetTitle() => "Rider Class";
        protected override string GetDescription()
            => "Faster and " + S.Pct(FateCfg.RdHealth.Value) + " HP. At speed you trample foes you touch. Stacks.";
        /// <summary>
        /// Trample damage rounds to a whole number; the per-copy fraction becomes a percent, e.g.
        /// 0.2 reads "+20%".
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            S.Good("Move Speed", S.Pct(FateCfg.RdMove.Value)),
            S.Good("Trample", FateFmt.Num(FateCfg.RdDamage.Value)),
            S.Good("Per Copy", "+" + Mathf.RoundToInt(FateCfg.RdDamagePerCopy.Value * 100f) + "%"),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.NatureBrown;
    }
}
