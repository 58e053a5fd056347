/*
 * Defines the stackable Trace On card. It assigns projectile speed from a clamped config value and
 * shows the sword limit, sword damage and that same speed.
 */
using OtherverseCards.Cards;
using UnityEngine;

namespace OtherverseCards.Sections.Fate
{
    public class FateTraceCard : ComponentCard<FateTraceEffect>
    {
        protected override string Art => "fate_trace";
        protected override string Section => "FATE";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override bool AllowMultiple => true;

        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
            => gun.projectileSpeed = BulletSpeed;
        /// <summary>
        /// Config is clamped to 0.5..3, so 5 becomes 3 and 0.2 becomes 0.5; Stats and GetStats both
        /// read this property, so the shown speed is the same clamped value that gets applied.
        /// </summary>
        private static float BulletSpeed => Mathf.Clamp(FateCfg.TrBulletSpeed.Value, 0.5f, 3f);

        protected override string GetTitle() => "Trace On";
        protected override string GetDescription() => "Keep tracing swords. Blocking fires them at your aim. Stacks.";
        /// <summary>
        /// Max swords reads as base plus per-copy, with a negative per-copy value shown as 0.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            S.Good("Max Swords", FateFmt.PerCopy(FateCfg.TrMax.Value, Mathf.Max(0, FateCfg.TrMaxPerCopy.Value))),
            S.Good("Sword Damage", FateFmt.Num(FateCfg.TrDamage.Value)),
            S.Good("Bullet Speed", S.Pct(BulletSpeed)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    }
}
