/*
 * Holds the tunable numbers for the three Noble Phantasm cards as BepInEx config entries, which
 * Bind fills in once. Every reader goes through .Value at the moment of use, usually with its own
 * clamp, so an edited value takes effect on the next read. Bind must run before any card or effect
 * reads a field; until then the entries are null.
 */
using BepInEx.Configuration;

namespace OtherverseCards.Sections.Fate
{
    internal static class FateNpCfg
    {
        /// <summary>
        /// Knight of Owner values apply per copy through the card's Stats override.
        /// </summary>
        internal static ConfigEntry<float> OwnFireCooldown;
        internal static ConfigEntry<float> OwnDamage;
        internal static ConfigEntry<int> OwnAmmo;

        internal static ConfigEntry<float> CalCooldown;
        internal static ConfigEntry<float> CalDamage;
        internal static ConfigEntry<float> CalSpeed;
        internal static ConfigEntry<float> CalBurstDamage;
        internal static ConfigEntry<float> CalBurstRadius;
        internal static ConfigEntry<float> CalLaunch;
        internal static ConfigEntry<float> CalCrater;

        /// <summary>
        /// Read through FateZabaniyaEffect.Hits, which clamps it to 2..6, so a value of 1 or 10
        /// still behaves as 2 or 6.
        /// </summary>
        internal static ConfigEntry<int> ZabHits;
        internal static ConfigEntry<int> ZabMaxCopies;
        internal static ConfigEntry<float> ZabWindow;
        internal static ConfigEntry<float> ZabDamage;
        internal static ConfigEntry<float> ZabDamagePerCopy;
        internal static ConfigEntry<float> ZabMaxHpShare;
        internal static ConfigEntry<float> ZabExecute;
        internal static ConfigEntry<float> ZabCooldown;

        /// <summary>
        /// Each section and key pair names one entry in the config file. The default is used when
        /// the key is not there yet.
        /// </summary>
        internal static void Bind(ConfigFile c)
        {
            OwnFireCooldown = c.Bind("FATE - Knight of Owner", "AttackCooldownMultiplier", 0.8f,
                "Gun cooldown multiplier per copy (0.8 = fire 25% faster).");
            OwnAmmo = c.Bind("FATE - Knight of Owner", "ExtraAmmo", 3,
                "Extra ammo per copy.");
            OwnDamage = c.Bind("FATE - Knight of Owner", "DamageMultiplier", 1.15f,
                "Gun damage multiplier per copy.");

            CalCooldown = c.Bind("FATE - Caladbolg II", "Cooldown", 4f,
                "Seconds before your next shot becomes a Caladbolg arrow again.");
            CalDamage = c.Bind("FATE - Caladbolg II", "ArrowDamageMultiplier", 1.5f,
                "Bullet damage multiplier of the arrow itself.");
            CalSpeed = c.Bind("FATE - Caladbolg II", "ArrowSpeedMultiplier", 1.8f,
                "Bullet speed multiplier of the arrow.");
            // Worked example: 40 split over a two-bullet shot gives 20 per bullet. At the edge of
            // the radius the linear falloff halves that to 10, before the gun damage scale
            // (clamped 0.5..3) is applied.
            CalBurstDamage = c.Bind("FATE - Caladbolg II", "BurstDamage", 40f,
                "Damage of the Broken Phantasm burst where the arrow lands (centre; half at the edge; shared between the bullets of one shot).");
            // Floored at 0.3 on read. A target is caught while its centre is within this radius
            // plus its own body radius.
            CalBurstRadius = c.Bind("FATE - Caladbolg II", "BurstRadius", 3.2f,
                "Radius of the burst (player is ~1.3 wide).");
            CalLaunch = c.Bind("FATE - Caladbolg II", "LaunchSpeed", 20f,
                "Speed the burst throws enemies at.");
            CalCrater = c.Bind("FATE - Caladbolg II", "CraterRadius", 1.1f,
                "Radius of the crater the burst carves into the map (0 = no carving).");

            ZabHits = c.Bind("FATE - Zabaniya", "HitsToCrush", 3,
                "Bullet hits on the same enemy (each within Window of the last) that crush their heart (2 to 6).");
            ZabWindow = c.Bind("FATE - Zabaniya", "Window", 3f,
                "Seconds a heartbeat mark lasts; another hit in time refreshes it.");
            // Worked example with two copies on a 100 max-HP target: 30 + 10*(2-1) + 0.12*100 = 52
            // damage.
            ZabDamage = c.Bind("FATE - Zabaniya", "CrushDamage", 30f,
                "Flat damage of the crush.");
            ZabDamagePerCopy = c.Bind("FATE - Zabaniya", "CrushDamagePerExtraCopy", 10f,
                "Flat crush damage added by each extra copy.");
            // Passed as the cap to Copies.Capped when the crush counts the owner's copies.
            ZabMaxCopies = c.Bind("FATE - Zabaniya", "MaxCopiesCounted", 3,
                "Copies past this add nothing more.");
            ZabMaxHpShare = c.Bind("FATE - Zabaniya", "MaxHealthShare", 0.12f,
                "The crush also deals this share of the target's MAX health.");
            // Clamped to 0..1. With the 52-damage crush above on a 100 max-HP target, any health
            // under 67 falls below 15 after the hit, so damage is raised to at least health + 10.
            ZabExecute = c.Bind("FATE - Zabaniya", "ExecuteBelow", 0.15f,
                "If the crush would leave the target under this share of max health, it kills instead.");
            // Stored per target on the shooter's component. Hits during the lock are ignored and
            // add no stack.
            ZabCooldown = c.Bind("FATE - Zabaniya", "PerTargetCooldown", 3f,
                "Seconds after a crush before the same enemy can be marked again.");
        }
    }
}
