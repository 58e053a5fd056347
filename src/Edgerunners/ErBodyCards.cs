/*
 * Defines the Edgerunners card entries. Each is a ComponentCard bound to its own component and
 * supplies art, section, rarity, whether copies stack, a theme colour, and text and stat lines
 * built from ErConfig values. Some cards override Stats to write gun or character values, clamping
 * the config first so that an extreme setting cannot give zero or negative values. Where Stats and
 * a stat line share a helper or the same clamp, as with SlowStat and the Cyberpsychosis fire rate,
 * changing one without the other makes the card text disagree with what is applied. Cards that do
 * not override NormalRarity or AllowMultiple keep the base class defaults.
 */
using UnityEngine;
using OtherverseCards.Cards;
using OtherverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;

namespace OtherverseCards.Sections.Edgerunners
{
    /// <summary>Monowire: blocking cracks a monowire that slices enemies and yanks them in. Your bullets slow what they hit.</summary>
    public class ErMonowireCard : ComponentCard<ErMonowire>
    {
        protected override string Art { get { return "er_monowire"; } }
        protected override string Section { get { return "EDGERUNNERS"; } }
        /// <summary>
        /// Writes only the gun's slow value. The rest of Monowire's effect is not set here.
        /// </summary>
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            gun.slow = SlowStat;
        }
        /// <summary>
        /// Clamped to 0–0.9, so a config of 1.5 applies and shows 0.9. Stats and GetStats both read
        /// it, so the shown percentage matches the applied value.
        /// </summary>
        private static float SlowStat { get { return Mathf.Clamp(ErConfig.WireHitSlow.Value, 0f, 0.9f); } }

        protected override string GetTitle() { return "Monowire"; }
        protected override string GetDescription()
        {
            return "Block: crack a monowire that slices enemies and yanks them in.";
        }
        protected override CardInfoStat[] GetStats()
        {
            // With one-arm cyberware on, the Reach line is replaced by the arm-slot line, and the
            // list stays at three entries.
            if (ErConfig.OneArmCyberware.Value)
            {
                return new CardInfoStat[]
                {
                    S.Good("Lash", ErText.Num(ErConfig.WireDamage.Value) + " dmg"),
                    S.Good("Bullets slow", ErText.Pct01(SlowStat)),
                    ErText.ArmSlot(),
                };
            }
            return new CardInfoStat[]
            {
                S.Good("Lash", ErText.Num(ErConfig.WireDamage.Value) + " dmg"),
                S.Good("Reach", ErText.Num(ErConfig.WireReach.Value)),
                S.Good("Bullets slow", ErText.Pct01(SlowStat)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.PoisonGreen; }
    }

    /// <summary>Kiroshi optics: your bullets crit. Crit chance adds per copy up to a cap.</summary>
    public class ErKiroshiCard : ComponentCard<ErKiroshi>
    {
        protected override string Art { get { return "er_kiroshi"; } }
        protected override string Section { get { return "EDGERUNNERS"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Common; } }
        /// <summary>
        /// Copies can be taken again. The description names the crit cap, clamped to 0–1.
        /// </summary>
        protected override bool AllowMultiple { get { return true; } }
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Bullet speed is floored at 0.1 so a zero or negative config cannot stop projectiles.
            gun.projectileSpeed = Mathf.Max(0.1f, ErConfig.KiroshiBulletSpeed.Value);
        }

        protected override string GetTitle() { return "Kiroshi Optics"; }
        protected override string GetDescription()
        {
            // The cap comes from KiroshiCritMax while the per-copy line uses KiroshiCritChance.
            // Both are clamped to 0–1 before formatting.
            return "Optics tag weak spots: bullets crit. Stacks up to "
                + ErText.Pct01(Mathf.Clamp01(ErConfig.KiroshiCritMax.Value)) + " crit chance.";
        }
        protected override CardInfoStat[] GetStats()
        {
            // The crit multiplier uses the "0.##" format, so 1.5 shows as "x1.5" and 2 shows as
            // "x2".
            return new CardInfoStat[]
            {
                S.Good("Bullet speed", S.Pct(ErConfig.KiroshiBulletSpeed.Value)),
                S.Good("Crit per copy", "+" + ErText.Pct01(Mathf.Clamp01(ErConfig.KiroshiCritChance.Value))),
                S.Good("Crit damage", "x" + ErConfig.KiroshiCritMult.Value.ToString("0.##")),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DefensiveBlue; }
    }

    /// <summary>Subdermal armor: every hit reduces what you take, never below the floor. Stacks.</summary>
    public class ErSubdermalCard : ComponentCard<ErSubdermal>
    {
        protected override string Art { get { return "er_subdermal"; } }
        protected override string Section { get { return "EDGERUNNERS"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Common; } }
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Health is floored at 0.1 so the card can never zero out the player's health value.
            stats.health = Mathf.Max(0.1f, ErConfig.ArmorHealth.Value);
        }
        protected override bool AllowMultiple { get { return true; } }
        protected override string GetTitle() { return "Subdermal Armor"; }
        protected override string GetDescription()
        {
            // The floor in the description is clamped to 0–1, while the per-copy line shows the
            // raw ArmorDamageTaken value.
            return "Chrome plating softens every hit. Stacks, down to "
                + S.Pct(Mathf.Clamp01(ErConfig.ArmorDamageTakenFloor.Value)) + " damage taken.";
        }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Health", S.Pct(ErConfig.ArmorHealth.Value)),
                S.Good("Taken per copy", S.Pct(ErConfig.ArmorDamageTaken.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.TechWhite; }
    }

    /// <summary>Overdrive cooler. Sandevistan bursts run longer, come back sooner and dash you forward.</summary>
    public class ErOverdriveCard : ComponentCard<ErOverdrive>
    {
        protected override string Art { get { return "er_overdrive"; } }
        protected override string Section { get { return "EDGERUNNERS"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }

        /// <summary>
        /// GetTitle returns this constant, so the title and any code that names the card through
        /// CardName stay in step.
        /// </summary>
        internal const string CardName = "Sandevistan Overdrive";
        protected override string GetTitle() { return CardName; }
        protected override string GetDescription()
        {
            return "Sandevistan lasts longer, recharges faster and opens with a dash.";
        }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Duration", "+" + ErText.Sec(ErConfig.OdExtraDuration.Value)),
                S.Good("Cooldown", S.Pct(ErConfig.OdCooldownMult.Value)),
                S.Good("Dash", ErText.Num(ErConfig.OdDashDistance.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.MagicPink; }
    }

    /// <summary>Smart Gun module. Your bullets curve toward the nearest enemy; more copies turn harder.</summary>
    public class ErSmartLinkCard : ComponentCard<ErSmartLink>
    {
        protected override string Art { get { return "er_smartlink"; } }
        protected override string Section { get { return "EDGERUNNERS"; } }
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Damage is floored at 0.1, the same floor as Cyberpsychosis uses.
            gun.damage = Mathf.Max(0.1f, ErConfig.SmartDamage.Value);
        }
        protected override bool AllowMultiple { get { return true; } }
        protected override string GetTitle() { return "Smart Gun Link"; }
        protected override string GetDescription()
        {
            return "Bullets curve toward the nearest enemy. More copies turn harder.";
        }
        protected override CardInfoStat[] GetStats()
        {
            // The homing line is a fixed label. The turn value per copy is floored at 0 before
            // formatting.
            return new CardInfoStat[]
            {
                S.Good("Homing", "Smart"),
                S.Good("Turn per copy", "+" + ErText.Pct01(Mathf.Max(0f, ErConfig.SmartTurnPerCopy.Value))),
                S.Good("Damage", S.Pct(ErConfig.SmartDamage.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DestructiveRed; }
    }

    /// <summary>Short Circuit quickhack: your hits lock enemy blocks and jam their gun for a beat, with a per-target cooldown.</summary>
    public class ErShortCircuitCard : ComponentCard<ErShortCircuit>
    {
        /// <summary>
        /// Short Circuit has no Stats override and keeps the default rarity; its three lines only
        /// display config durations.
        /// </summary>
        protected override string Art { get { return "er_shortcircuit"; } }
        protected override string Section { get { return "EDGERUNNERS"; } }
        protected override string GetTitle() { return "Short Circuit"; }
        protected override string GetDescription()
        {
            return "Quickhack: your hits fry enemy blocks and jam their gun.";
        }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Block lock", ErText.Sec(ErConfig.ShortBlockLock.Value)),
                S.Good("Gun jam", ErText.Sec(ErConfig.ShortSilence.Value)),
                S.Good("Per target", ErText.Sec(ErConfig.ShortCooldown.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.ColdBlue; }
    }

    /// <summary>Second Heart. Once per point, a killing blow starts your backup heart instead.</summary>
    public class ErSecondHeartCard : ComponentCard<ErSecondHeart>
    {
        /// <summary>
        /// A rare card. The stat lines clamp the revive fraction to 0–1 and floor the charge count
        /// at 0 for display.
        /// </summary>
        protected override string Art { get { return "er_secondheart"; } }
        protected override string Section { get { return "EDGERUNNERS"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Rare; } }
        protected override string GetTitle() { return "Second Heart"; }
        protected override string GetDescription()
        {
            return "Once per point, a killing blow starts your backup heart instead.";
        }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Revive HP", ErText.Pct01(Mathf.Clamp01(ErConfig.HeartReviveFraction.Value))),
                S.Good("Invulnerable", ErText.Sec(ErConfig.HeartInvulnerable.Value)),
                S.Good("Per point", Mathf.Max(0, ErConfig.HeartCharges.Value).ToString()),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.MagicPink; }
    }

    /// <summary>Cyberpsychosis. A strong glass cannon that worsens every point you fight: more damage taken from then on.</summary>
    public class ErPsychoCard : ComponentCard<ErPsycho>
    {
        protected override string Art { get { return "er_cyberpsychosis"; } }
        protected override string Section { get { return "EDGERUNNERS"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Rare; } }
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Damage and move speed are floored at 0.1, and the attack cooldown is clamped to
            // 0.05–5.
            gun.damage = Mathf.Max(0.1f, ErConfig.PsychoDamage.Value);
            gun.attackSpeed = Mathf.Clamp(ErConfig.PsychoAttackCooldown.Value, 0.05f, 5f);
            stats.movementSpeed = Mathf.Max(0.1f, ErConfig.PsychoMoveSpeed.Value);
        }
        protected override string GetTitle() { return "Cyberpsychosis"; }
        protected override string GetDescription()
        {
            return "Huge stats. Every point you fight, you take more damage.";
        }
        /// <summary>
        /// The fire-rate line shows the reciprocal of the same clamped cooldown: a cooldown of 0.5
        /// displays as S.Pct(2), and the floor of 0.05 caps it at S.Pct(20). The per-point penalty
        /// is floored at 0 and marked bad.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Damage", S.Pct(ErConfig.PsychoDamage.Value)),
                S.Good("Fire rate", S.Pct(1f / Mathf.Clamp(ErConfig.PsychoAttackCooldown.Value, 0.05f, 5f))),
                S.Bad("Taken/point", "+" + ErText.Pct01(Mathf.Max(0f, ErConfig.PsychoTakenPerBattle.Value))),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DestructiveRed; }
    }

    /// <summary>Time Snap. When your Sandevistan burst ends, every hit you landed strikes again for a share of its damage plus a flat bonus.</summary>
    public class ErTimeSnapCard : ComponentCard<ErTimeSnap>
    {
        /// <summary>
        /// Time Snap sets no stats. Its Launch line is a fixed "Yes", and the echo share is floored
        /// at 0 for display.
        /// </summary>
        protected override string Art { get { return "er_timesnap"; } }
        protected override string Section { get { return "EDGERUNNERS"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string GetTitle() { return "Time Snap"; }
        protected override string GetDescription()
        {
            return "When a Sandevistan burst ends, every hit you landed strikes again.";
        }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Echo damage", ErText.Pct01(Mathf.Max(0f, ErConfig.SnapShare.Value))),
                S.Good("Bonus", "+" + ErText.Num(ErConfig.SnapFlat.Value)),
                S.Good("Launch", "Yes"),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.EvilPurple; }
    }

    /// <summary>Projectile Launcher arm upgrade. Blocking fires homing micro-missiles; copies add more.</summary>
    public class ErLauncherCard : ComponentCard<ErLauncher>
    {
        protected override string Art { get { return "er_launcher"; } }
        protected override string Section { get { return "EDGERUNNERS"; } }
        /// <summary>
        /// Copies can be taken again; the description ties extra missiles to extra copies.
        /// </summary>
        protected override bool AllowMultiple { get { return true; } }
        protected override string GetTitle() { return "Projectile Launcher"; }
        protected override string GetDescription()
        {
            return "Arm upgrade: blocking fires homing micro-missiles. Copies add more.";
        }
        /// <summary>
        /// The missile line shows the base count clamped to 1–6 and the per-copy bonus floored at
        /// 0, so configs of 3 and 1 read "3 +1". The cooldown is listed as a drawback.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Missiles", Mathf.Clamp(ErConfig.PlsMissiles.Value, 1, 6) + " +" + Mathf.Max(0, ErConfig.PlsMissilesPerCopy.Value)),
                S.Good("Blast", ErText.Num(ErConfig.PlsDamage.Value) + " dmg"),
                S.Bad("Cooldown", ErText.Sec(ErConfig.PlsCooldown.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
    }
}
