/*
 * Declares the tunable values of Senketsu Kisaragi (Ks), Shinra-Koketsu (Sh) and Scourge Regalia
 * (Sc) as BepInEx config entries, filled in by Bind. The static fields stay null until Bind runs,
 * so reading any Value earlier throws a NullReferenceException. No entry has an acceptable-value
 * range attached, so limits such as the 1 to 7 needles in the description are left to the code
 * that reads them (for example, the hit patch clamps HealShare to 0..1).
 */
using BepInEx.Configuration;

namespace OtherverseCards.Sections.KillLaKill
{
    internal static class KlkFinaleConfig
    {
        internal static ConfigEntry<float> KsHealth, KsSpread, KsDamage, KsSpeed, KsRange, KsMinInterval;
        internal static ConfigEntry<int> KsNeedles;

        internal static ConfigEntry<float> ShWindow, ShDamage, ShDamagePerCopy, ShHeal, ShHealCap;
        internal static ConfigEntry<int> ShMaxCopies;

        internal static ConfigEntry<float> ScCharge, ScDamage, ScPerCopy, ScRadius, ScLaunch, ScCooldown;
        internal static ConfigEntry<int> ScMaxCopies;

        /// <summary>
        /// Each section and key pair names the stored setting. Renaming one makes BepInEx treat it
        /// as a new entry with its default, and any value a user saved under the old name is
        /// ignored.
        /// </summary>
        internal static void Bind(ConfigFile cfg)
        {
            KsHealth = cfg.Bind("KILL LA KILL - Senketsu Kisaragi", "HealthMultiplier", 1.3f, "Max health multiplier of the card.");
            // This is the only integer entry for Kisaragi; its 1 to 7 range is stated in the text
            // only.
            KsNeedles = cfg.Bind("KILL LA KILL - Senketsu Kisaragi", "NeedlesPerShot", 3, "Life Fiber needles fired with every attack while Kamui is awake (1 to 7).");
            KsSpread = cfg.Bind("KILL LA KILL - Senketsu Kisaragi", "SpreadDegrees", 24f, "Total width of the needle fan in degrees.");
            // The default of 10 is a base amount; the description says gun and Kamui multipliers
            // scale it.
            KsDamage = cfg.Bind("KILL LA KILL - Senketsu Kisaragi", "NeedleDamage", 10f, "Damage of each needle, times your gun damage multiplier (and Kamui's own damage boost).");
            KsSpeed = cfg.Bind("KILL LA KILL - Senketsu Kisaragi", "NeedleSpeed", 40f, "Needle speed in units per second.");
            KsRange = cfg.Bind("KILL LA KILL - Senketsu Kisaragi", "NeedleRange", 16f, "How far a needle flies before it unravels (walls stop it).");
            // Limits how often a fan can fire for guns that shoot faster than this interval.
            KsMinInterval = cfg.Bind("KILL LA KILL - Senketsu Kisaragi", "MinSecondsBetweenFans", 0.35f, "Fast guns fire at most one fan this often.");

            ShWindow = cfg.Bind("KILL LA KILL - Shinra-Koketsu", "SyncSeconds", 1.2f, "Seconds after each block during which your shots are synchronized.");
            // 0.5 means +50%, so a 20-damage bullet fired while synced does 30 at the default,
            // before any per-copy bonus.
            ShDamage = cfg.Bind("KILL LA KILL - Shinra-Koketsu", "SyncedDamageBonus", 0.5f, "Extra bullet damage of synchronized shots (0.5 = +50%).");
            ShDamagePerCopy = cfg.Bind("KILL LA KILL - Shinra-Koketsu", "BonusPerExtraCopy", 0.15f, "Extra bullet damage added by each extra copy.");
            // Copies beyond this number add nothing more.
            ShMaxCopies = cfg.Bind("KILL LA KILL - Shinra-Koketsu", "MaxCopiesCounted", 3, "Copies past this add nothing more.");
            ShHeal = cfg.Bind("KILL LA KILL - Shinra-Koketsu", "HealShare", 0.3f, "A synchronized bullet that hits an enemy heals you this share of its damage.");
            // The hit patch floors this cap at 0, so a negative value turns healing off.
            ShHealCap = cfg.Bind("KILL LA KILL - Shinra-Koketsu", "HealCapPerHit", 40f, "Most one synchronized hit can heal.");

            ScCharge = cfg.Bind("KILL LA KILL - Scourge Regalia", "ChargeNeeded", 45f, "Damage you must take to fill the shackles.");
            // Flat damage: the description says it is not scaled by gun stats.
            ScDamage = cfg.Bind("KILL LA KILL - Scourge Regalia", "WhipDamage", 60f, "Damage the full shackles' whips deal to each enemy in reach (flat).");
            ScPerCopy = cfg.Bind("KILL LA KILL - Scourge Regalia", "DamagePerExtraCopy", 0.3f, "Each extra copy adds this share of the whip damage.");
            // Copies beyond this number add nothing more.
            ScMaxCopies = cfg.Bind("KILL LA KILL - Scourge Regalia", "MaxCopiesCounted", 3, "Copies past this add nothing more.");
            ScRadius = cfg.Bind("KILL LA KILL - Scourge Regalia", "Reach", 7f, "Reach of the whips around you.");
            ScLaunch = cfg.Bind("KILL LA KILL - Scourge Regalia", "LaunchSpeed", 24f, "Speed the whips throw enemies at.");
            // The shackles keep charging during this cooldown.
            ScCooldown = cfg.Bind("KILL LA KILL - Scourge Regalia", "Cooldown", 2f, "Seconds between two whip bursts (the shackles keep charging meanwhile).");
        }
    }
}
