/*
 * Three card definitions built on the generic ComponentCard base. Each names an effect component,
 * an art key and the EDGERUNNERS section, and builds its title, description and stat lines from
 * ErConfig values each time they are asked for. Only Sandevistan overrides rarity, and only
 * Gorilla Arms changes base stats.
 */
using OtherverseCards.Cards;
using UnityEngine;

namespace OtherverseCards.Sections.Edgerunners
{
    // ====================================================================
    // BODY cards
    // ====================================================================

    public class ErSandevistanCard : ComponentCard<ErSandevistan>
    {
        protected override string Art => "er_sandevistan";
        protected override string Section => "EDGERUNNERS";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Sandevistan";
        protected override string GetDescription() => "Block: time slows around you while you move and shoot faster.";

        protected override CardInfoStat[] GetStats() => new[]
        {
            Cards.S.Good("Duration", ErText.Sec(ErConfig.SandyDuration.Value)),
            Cards.S.Good("Speed", Cards.S.Pct(ErConfig.SandyMoveSpeed.Value)),
            Cards.S.Good("Cooldown", ErText.Sec(ErConfig.SandyCooldown.Value)),
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    }

    public class ErMantisCard : ComponentCard<ErMantis>
    {
        protected override string Art => "er_mantis";
        protected override string Section => "EDGERUNNERS";
        protected override string GetTitle() => "Mantis Blades";
        protected override string GetDescription() => "Block: lunge along your aim, slicing every enemy you pass.";

        /// <summary>
        /// With OneArmCyberware on, the list gains a negative "Arm slot: Used" line after the same
        /// two stats.
        /// </summary>
        protected override CardInfoStat[] GetStats() => ErConfig.OneArmCyberware.Value
            ? new[]
            {
                Cards.S.Good("Slice", ErText.Num(ErConfig.MantisDamage.Value) + " dmg"),
                Cards.S.Good("Lunge", ErText.Num(ErConfig.MantisDistance.Value)),
                ErText.ArmSlot(),
            }
            : new[]
            {
                Cards.S.Good("Slice", ErText.Num(ErConfig.MantisDamage.Value) + " dmg"),
                Cards.S.Good("Lunge", ErText.Num(ErConfig.MantisDistance.Value)),
            };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
    }

    public class ErGorillaCard : ComponentCard<ErGorilla>
    {
        protected override string Art => "er_gorilla";
        protected override string Section => "EDGERUNNERS";

        /// <summary>
        /// Health is floored at 0.1. Knockback uses KnockbackStat, the same clamped 0.5–4 value the
        /// stat text shows, so a configured 6 both applies and displays as 4.
        /// </summary>
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Heavier fists: more health, and the card's own settings into the gun.
            stats.health = Mathf.Max(0.1f, ErConfig.GorillaHealth.Value);
            gun.knockback = KnockbackStat;
        }

        private static float KnockbackStat =>
            Mathf.Clamp(ErConfig.GorillaGunKnockback.Value, 0.5f, 4f);
        protected override string GetTitle() => "Gorilla Arms";

        /// <summary>
        /// With OneArmCyberware on, punch damage moves from the stats into this text, which makes
        /// room for the Arm slot line; both variants then show three stats.
        /// </summary>
        protected override string GetDescription() => ErConfig.OneArmCyberware.Value
            ? "Block: a chrome haymaker (" + ErText.Num(ErConfig.GorillaDamage.Value) + " dmg) launches the foes in front of you."
            : "Block: a chrome haymaker launches the enemies in front of you.";

        protected override CardInfoStat[] GetStats() => ErConfig.OneArmCyberware.Value
            ? new[]
            {
                Cards.S.Good("Health", Cards.S.Pct(ErConfig.GorillaHealth.Value)),
                Cards.S.Good("Knockback", Cards.S.Pct(KnockbackStat)),
                ErText.ArmSlot(),
            }
            : new[]
            {
                Cards.S.Good("Punch", ErText.Num(ErConfig.GorillaDamage.Value) + " dmg"),
                Cards.S.Good("Health", Cards.S.Pct(ErConfig.GorillaHealth.Value)),
                Cards.S.Good("Knockback", Cards.S.Pct(KnockbackStat)),
            };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }
}
