/*
 * Defines the Scissor Blade card. Its stat lines show the blade's damage, reach and cooldown,
 * taken from KlkConfig.
 */
using OtherverseCards.Cards;

namespace OtherverseCards.Sections.KillLaKill
{
    public class KlkScissorBladeCard : ComponentCard<KlkScissorBlade>
    {
        protected override string Art { get { return "klk_scissor_blade"; } }
        protected override string Section { get { return KillLaKillSection.Name; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }

        protected override string GetTitle() { return KillLaKillSection.ScissorBlade; }
        protected override string GetDescription() { return "Block: a wide scissor slash. Cuts bullets and thin platforms."; }

        /// <summary>
        /// The values are read from KlkConfig each time the stats are built. KlkText.Num shows at
        /// most one decimal, so a cooldown of 1.5 reads "1.5s" and 2 reads "2s".
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Slash damage", KlkText.Num(KlkConfig.BladeDamage.Value)),
                S.Good("Reach", KlkText.Num(KlkConfig.BladeReach.Value)),
                S.Good("Cooldown", KlkText.Num(KlkConfig.BladeCooldown.Value) + "s"),
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.DestructiveRed;
        }
    }
}
