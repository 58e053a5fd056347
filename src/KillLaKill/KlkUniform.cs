/*
 * Defines the three uniform rank cards. Each one assigns KlkConfig values onto the gun, character
 * stat and block modifiers, and shows the same values as percentages through S.Pct, so the text
 * and the effect come from the same entries. All three allow multiple picks, and KillLaKillSection
 * gates them in a chain: Two-Star needs One-Star, and Three-Star needs Two-Star.
 */
using OtherverseCards.Cards;

namespace OtherverseCards.Sections.KillLaKill
{
    /// <summary>
    /// This is the entry rank and the only Common one. It sets health and damage only.
    /// </summary>
    public class KlkOneStarCard : StatCard
    {
        protected override string Art { get { return "klk_one_star"; } }
        protected override string Section { get { return KillLaKillSection.Name; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Common; } }
        protected override bool AllowMultiple { get { return true; } }

        /// <summary>
        /// The values are assigned, not added. They are the configured modifier values.
        /// </summary>
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            stats.health = KlkConfig.OneStarHealth.Value;
            gun.damage = KlkConfig.OneStarDamage.Value;
        }

        protected override string GetTitle() { return KillLaKillSection.OneStar; }
        protected override string GetDescription() { return "A one-star uniform. Earn your rank, then climb higher. Stacks."; }

        /// <summary>
        /// Each stat line reads the same config entry that Stats assigns.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Health", S.Pct(KlkConfig.OneStarHealth.Value)),
                S.Good("Damage", S.Pct(KlkConfig.OneStarDamage.Value)),
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.TechWhite;
        }
    }

    /// <summary>
    /// Two-Star adds a movement speed modifier on top of health and damage.
    /// </summary>
    public class KlkTwoStarCard : StatCard
    {
        protected override string Art { get { return "klk_two_star"; } }
        protected override string Section { get { return KillLaKillSection.Name; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override bool AllowMultiple { get { return true; } }

        /// <summary>
        /// The speed value goes into stats.movementSpeed next to the two shared modifiers.
        /// </summary>
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            stats.health = KlkConfig.TwoStarHealth.Value;
            gun.damage = KlkConfig.TwoStarDamage.Value;
            stats.movementSpeed = KlkConfig.TwoStarSpeed.Value;
        }

        protected override string GetTitle() { return KillLaKillSection.TwoStar; }
        protected override string GetDescription() { return "Two stars on the badge. One rank left to climb. Stacks."; }

        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Health", S.Pct(KlkConfig.TwoStarHealth.Value)),
                S.Good("Damage", S.Pct(KlkConfig.TwoStarDamage.Value)),
                S.Good("Speed", S.Pct(KlkConfig.TwoStarSpeed.Value)),
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.TechWhite;
        }
    }

    /// <summary>
    /// Three-Star has the same Uncommon rarity as Two-Star. It replaces the speed modifier with a
    /// block cooldown multiplier.
    /// </summary>
    public class KlkThreeStarCard : StatCard
    {
        protected override string Art { get { return "klk_three_star"; } }
        protected override string Section { get { return KillLaKillSection.Name; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override bool AllowMultiple { get { return true; } }

        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            stats.health = KlkConfig.ThreeStarHealth.Value;
            gun.damage = KlkConfig.ThreeStarDamage.Value;
            // This is the only uniform that touches the Block.
            block.cdMultiplier = KlkConfig.ThreeStarBlockCooldown.Value;
        }

        protected override string GetTitle() { return KillLaKillSection.ThreeStar; }
        protected override string GetDescription() { return "Three stars: the top rank. Few ever wear it. Stacks."; }

        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Health", S.Pct(KlkConfig.ThreeStarHealth.Value)),
                S.Good("Damage", S.Pct(KlkConfig.ThreeStarDamage.Value)),
                S.Good("Block cooldown", S.Pct(KlkConfig.ThreeStarBlockCooldown.Value)),
            };
        }

        /// <summary>
        /// All three uniforms share the TechWhite theme.
        /// </summary>
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.TechWhite;
        }
    }
}
