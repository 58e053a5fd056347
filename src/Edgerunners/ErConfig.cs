/*
 * Declares one BepInEx config entry per tunable value of the section's cyberware cards, grouped by
 * card, and fills them all in a single Bind call against the plugin's ConfigFile. Each entry lives
 * under a section named after its card plus a key, with a default and a description shown to the
 * player. Most values are floats. Counts such as copies, charges, missiles and chain lunges are
 * ints because Bind takes its type from the default literal. Every field stays null until Bind has
 * run, so the effects that read these entries depend on Bind coming first.
 */
using BepInEx.Configuration;

namespace OtherverseCards.Sections.Edgerunners;

/// <summary>
/// EDGERUNNERS - CYBERPUNK 2077. Config entries of the cyberware cards: Sandevistan and its
/// Overdrive, Mantis Blades, Gorilla Arms, Monowire, Kiroshi Optics, Smart Gun Link, Short Circuit,
/// Subdermal Armor, Second Heart, Cyberpsychosis, Time Snap, Projectile Launcher and the merged
/// Afterimage Blades.
/// </summary>
internal static class ErConfig
{
    /// <summary>
    /// The one toggle not tied to a single card, so it is bound under the shared General section.
    /// </summary>
    internal static ConfigEntry<bool> OneArmCyberware;

    // Sandevistan
    internal static ConfigEntry<float> SandyCooldown, SandyDuration, SandyRadius, SandyBulletTime,
        SandyEnemyMove, SandyMoveSpeed, SandyFireRate;

    // Sandevistan Overdrive
    internal static ConfigEntry<float> OdExtraDuration, OdCooldownMult, OdBulletTime, OdDashDistance,
        OdDashSpeed;

    // Mantis Blades
    internal static ConfigEntry<float> MantisDamage, MantisDistance, MantisSpeed, MantisKnockback,
        MantisReach;

    // Gorilla Arms
    internal static ConfigEntry<float> GorillaDamage, GorillaRange, GorillaCone, GorillaLaunch,
        GorillaHealth, GorillaBoxForce;

    // Monowire
    internal static ConfigEntry<float> WireDamage, WireReach, WireWidth, WirePull;

    // Gorilla Arms Smart Arms (own stat on the shared updateStats)
    internal static ConfigEntry<float> GorillaGunKnockback;

    // Monowire Cutting Wire (own stat on the shared updateStats)
    internal static ConfigEntry<float> WireHitSlow;

    // Kiroshi Optics
    internal static ConfigEntry<float> KiroshiBulletSpeed, KiroshiCritChance, KiroshiCritMult, KiroshiCritMax;

    // Smart Gun Link
    internal static ConfigEntry<float> SmartTurnRate, SmartRange, SmartCone, SmartDamage,
        SmartTurnPerCopy;
    /// <summary>
    /// An int entry because it counts copies, unlike the float Smart Gun Link values above it.
    /// </summary>
    internal static ConfigEntry<int> SmartMaxCopies;

    // Short Circuit
    internal static ConfigEntry<float> ShortBlockLock, ShortSilence, ShortDamage, ShortCooldown;

    // Subdermal Armor
    internal static ConfigEntry<float> ArmorHealth, ArmorDamageTaken, ArmorDamageTakenFloor;

    // Second Heart
    internal static ConfigEntry<float> HeartReviveFraction, HeartInvulnerable;
    /// <summary>
    /// Charges are whole saves, so this is an int entry while the other Second Heart values are
    /// floats.
    /// </summary>
    internal static ConfigEntry<int> HeartCharges;

    // Cyberpsychosis
    internal static ConfigEntry<float> PsychoDamage, PsychoMoveSpeed, PsychoAttackCooldown,
        PsychoTakenPerBattle, PsychoTakenMax;

    // Time Snap
    internal static ConfigEntry<float> SnapShare, SnapFlat, SnapLaunch, SnapRange;

    // Projectile Launcher
    internal static ConfigEntry<int> PlsMissiles, PlsMissilesPerCopy;
    /// <summary>
    /// The count entries above are ints and the rest of the launcher's values are floats, so their
    /// defaults must keep those literal types.
    /// </summary>
    internal static ConfigEntry<float> PlsCooldown, PlsDamage, PlsRadius, PlsSpeed, PlsTurn,
        PlsLife, PlsKnockback;

    // Afterimage Blades
    internal static ConfigEntry<float> AbLungeMult, AbDamageMult, AbFollowInterval, AbFollowRange, AbFollowShare;
    /// <summary>
    /// Chained lunges are counted, so this is the one int entry among the Afterimage Blades values.
    /// </summary>
    internal static ConfigEntry<int> AbFollowUps;

    /// <summary>
    /// Assigns every field exactly once from cfg. Each call returns the entry for its section and
    /// key, creating it with the default and description when the file lacks it, and giving back
    /// the saved value when it has one. Reading any field's Value before this runs throws, because
    /// the field is still null.
    /// </summary>
    internal static void Bind(ConfigFile cfg)
    {
        // Together, the section and key name the saved setting. Renaming either makes BepInEx
        // start a new entry at its default, and the old saved value is no longer read.
        OneArmCyberware = cfg.Bind("EDGERUNNERS - General", "OneArmCyberware", true,
            "Mantis Blades, Gorilla Arms and Monowire share the arm slot: owning one keeps the others " +
            "out of your hands.");

        // The default is a float literal, so the entry is ConfigEntry<float>. An int literal here
        // would make Bind return ConfigEntry<int>, which cannot be assigned to this float field.
        SandyCooldown = cfg.Bind("EDGERUNNERS - Sandevistan", "Cooldown", 4f,
            "Seconds from one Sandevistan burst to the next (block still works in between). At or " +
            "under the block cooldown it fires on every block.");
        SandyDuration = cfg.Bind("EDGERUNNERS - Sandevistan", "Duration", 2f,
            "Seconds the burst lasts.");
        SandyRadius = cfg.Bind("EDGERUNNERS - Sandevistan", "Radius", 8f,
            "Radius of the slowed-time field around you (player is ~1.3 wide).");
        // This reuses the key BulletTimeScale, as the Overdrive entry does, but in a different
        // section, so the two stay separate settings.
        SandyBulletTime = cfg.Bind("EDGERUNNERS - Sandevistan", "BulletTimeScale", 0.2f,
            "Speed of enemy bullets inside the field (0.2 = one fifth).");
        SandyEnemyMove = cfg.Bind("EDGERUNNERS - Sandevistan", "EnemyMoveMultiplier", 0.6f,
            "Movement speed of enemies inside the field (1 = unaffected).");
        SandyMoveSpeed = cfg.Bind("EDGERUNNERS - Sandevistan", "MoveSpeedMultiplier", 1.5f,
            "Your movement speed during the burst.");
        SandyFireRate = cfg.Bind("EDGERUNNERS - Sandevistan", "FireRateMultiplier", 1.6f,
            "Your fire rate during the burst (divides the gun cooldown).");

        // Overdrive has its own section, so its keys may repeat the base Sandevistan names without
        // clashing.
        OdExtraDuration = cfg.Bind("EDGERUNNERS - Sandevistan Overdrive", "ExtraDuration", 0.6f,
            "Seconds added to every Sandevistan burst.");
        OdCooldownMult = cfg.Bind("EDGERUNNERS - Sandevistan Overdrive", "CooldownMultiplier", 0.85f,
            "Sandevistan cooldown multiplier.");
        OdBulletTime = cfg.Bind("EDGERUNNERS - Sandevistan Overdrive", "BulletTimeScale", 0.12f,
            "Enemy bullet speed inside the field (replaces the Sandevistan value when lower).");
        OdDashDistance = cfg.Bind("EDGERUNNERS - Sandevistan Overdrive", "DashDistance", 8f,
            "Length of the dash that opens each burst (0 = no dash).");
        OdDashSpeed = cfg.Bind("EDGERUNNERS - Sandevistan Overdrive", "DashSpeed", 70f,
            "Dash speed in units per second.");

        // A flat damage number, unlike the multiplier entries of Smart Gun Link and
        // Cyberpsychosis. Changing it does not scale with other gun stats in this config.
        MantisDamage = cfg.Bind("EDGERUNNERS - Mantis Blades", "Damage", 60f,
            "Damage to each enemy the lunge slices (flat, not your gun damage; vanilla bullet = 55).");
        MantisDistance = cfg.Bind("EDGERUNNERS - Mantis Blades", "LungeDistance", 7f, "Length of the lunge.");
        MantisSpeed = cfg.Bind("EDGERUNNERS - Mantis Blades", "LungeSpeed", 60f,
            "Lunge speed in units per second.");
        MantisKnockback = cfg.Bind("EDGERUNNERS - Mantis Blades", "Knockback", 22f,
            "Speed an enemy is thrown along the lunge when sliced.");
        // The key is BladeReach while the field is MantisReach, so saved files and the code use
        // different names for the same value.
        MantisReach = cfg.Bind("EDGERUNNERS - Mantis Blades", "BladeReach", 0.6f,
            "How far past your body the blades cut (added to both radii).");

        GorillaDamage = cfg.Bind("EDGERUNNERS - Gorilla Arms", "Damage", 35f,
            "Damage to each enemy in the punch cone.");
        GorillaRange = cfg.Bind("EDGERUNNERS - Gorilla Arms", "Range", 5.5f, "Reach of the punch shockwave.");
        GorillaCone = cfg.Bind("EDGERUNNERS - Gorilla Arms", "ConeDegrees", 90f,
            "Width of the punch cone in degrees.");
        // The key LaunchSpeed also appears under Time Snap and Projectile Launcher. Each sits in
        // its own section, so they do not collide.
        GorillaLaunch = cfg.Bind("EDGERUNNERS - Gorilla Arms", "LaunchSpeed", 45f,
            "Speed enemies are launched at (set on their own client, ignores mass).");
        GorillaHealth = cfg.Bind("EDGERUNNERS - Gorilla Arms", "HealthMultiplier", 1.2f,
            "Max health multiplier of the card.");
        GorillaBoxForce = cfg.Bind("EDGERUNNERS - Gorilla Arms", "BoxForce", 40f,
            "Velocity kick given to map boxes in the cone.");
        // This is declared in its own field group but bound under the Gorilla Arms section, so it
        // sits beside the card's other settings in the file.
        GorillaGunKnockback = cfg.Bind("EDGERUNNERS - Gorilla Arms", "BulletKnockbackMultiplier", 1.3f,
            "Gun effect: your bullets' knockback x this (a normal stat: 1.3 = +30%).");

        WireDamage = cfg.Bind("EDGERUNNERS - Monowire", "Damage", 40f,
            "Damage to each enemy the wire touches.");
        WireReach = cfg.Bind("EDGERUNNERS - Monowire", "Reach", 11f,
            "Length of the lash (it stops at walls).");
        WireWidth = cfg.Bind("EDGERUNNERS - Monowire", "HitWidth", 0.5f,
            "Extra hit radius around the wire (added to the player radius).");
        WirePull = cfg.Bind("EDGERUNNERS - Monowire", "PullSpeed", 30f,
            "Speed enemies are yanked toward you.");
        // Like the Gorilla Arms gun stat, this field is declared apart but bound under the card's
        // own Monowire section.
        WireHitSlow = cfg.Bind("EDGERUNNERS - Monowire", "BulletHitSlow", 0.25f,
            "Gun effect: your bullet hits snag the enemy in wire: vanilla slow stat (0.25 = 25%, " +
            "fading over about a second).");

        // The field is KiroshiBulletSpeed, while the saved key is BulletSpeedMultiplier.
        KiroshiBulletSpeed = cfg.Bind("EDGERUNNERS - Kiroshi Optics", "BulletSpeedMultiplier", 1.25f,
            "Bullet speed multiplier (per copy, vanilla stat stacking).");
        KiroshiCritChance = cfg.Bind("EDGERUNNERS - Kiroshi Optics", "CritChance", 0.2f,
            "Crit chance per copy owned (0..1, rolled from the synced bullet seed).");
        // This is bound before CritMultiplier although its field is declared after it. Each field
        // is assigned by name, so declaration order and bind order do not need to match.
        KiroshiCritMax = cfg.Bind("EDGERUNNERS - Kiroshi Optics", "CritChanceMax", 0.6f,
            "Cap on the crit chance however many copies you own.");
        KiroshiCritMult = cfg.Bind("EDGERUNNERS - Kiroshi Optics", "CritMultiplier", 1.8f,
            "Damage multiplier of a crit.");

        // The first of five Smart Gun Link entries. All are floats except MaxCopiesCounted below.
        SmartTurnRate = cfg.Bind("EDGERUNNERS - Smart Gun Link", "TurnRate", 160f,
            "Degrees per second a bullet can turn toward its target.");
        SmartRange = cfg.Bind("EDGERUNNERS - Smart Gun Link", "SeekRange", 14f,
            "Farthest an enemy can be for a bullet to lock on.");
        SmartCone = cfg.Bind("EDGERUNNERS - Smart Gun Link", "SeekConeDegrees", 75f,
            "Enemies must be within this angle of the bullet's heading (either side).");
        SmartDamage = cfg.Bind("EDGERUNNERS - Smart Gun Link", "DamageMultiplier", 1.1f,
            "Gun damage multiplier of the card (per copy).");
        SmartTurnPerCopy = cfg.Bind("EDGERUNNERS - Smart Gun Link", "TurnRatePerExtraCopy", 0.5f,
            "Each extra copy adds this share of the turn rate (0.5 = +50%).");
        // The int default 3 makes this ConfigEntry<int>, matching SmartMaxCopies. A float literal
        // here would not compile.
        SmartMaxCopies = cfg.Bind("EDGERUNNERS - Smart Gun Link", "MaxCopiesCounted", 3,
            "Copies past this add nothing more to the homing.");

        // The four Short Circuit entries are all float seconds or damage, keyed independently of
        // their field names such as ShortSilence under JamSeconds.
        ShortBlockLock = cfg.Bind("EDGERUNNERS - Short Circuit", "BlockLockSeconds", 1.5f,
            "Seconds a short-circuited enemy cannot block.");
        ShortSilence = cfg.Bind("EDGERUNNERS - Short Circuit", "JamSeconds", 0.5f,
            "Seconds a short-circuited enemy cannot shoot (vanilla silence).");
        ShortDamage = cfg.Bind("EDGERUNNERS - Short Circuit", "ShockDamage", 12f,
            "Extra damage of the shock.");
        ShortCooldown = cfg.Bind("EDGERUNNERS - Short Circuit", "PerTargetCooldown", 3f,
            "Seconds before the same enemy can be short-circuited again.");

        // The Subdermal Armor entries are all floats. The per-copy multiplier and its floor are
        // two separate settings, so changing one leaves the other as saved.
        ArmorHealth = cfg.Bind("EDGERUNNERS - Subdermal Armor", "HealthMultiplier", 1.3f,
            "Max health multiplier.");
        ArmorDamageTaken = cfg.Bind("EDGERUNNERS - Subdermal Armor", "DamageTakenMultiplier", 0.85f,
            "Damage taken from every hit, per copy (0.85 = 15% less; two copies 0.72).");
        ArmorDamageTakenFloor = cfg.Bind("EDGERUNNERS - Subdermal Armor", "DamageTakenFloor", 0.5f,
            "However many copies, hits are never scaled below this.");

        HeartReviveFraction = cfg.Bind("EDGERUNNERS - Second Heart", "ReviveHealthFraction", 0.5f,
            "Share of max health you are left with after the backup heart kicks in.");
        HeartInvulnerable = cfg.Bind("EDGERUNNERS - Second Heart", "InvulnerableSeconds", 1.2f,
            "Seconds of invulnerability after the save.");
        // The int default 1 makes this ConfigEntry<int>, matching HeartCharges.
        HeartCharges = cfg.Bind("EDGERUNNERS - Second Heart", "SavesPerBattle", 1,
            "Lethal hits it can cancel per point (refilled at every battle start).");

        // The field names use a Psycho prefix, while the section is spelled Cyberpsychosis.
        PsychoDamage = cfg.Bind("EDGERUNNERS - Cyberpsychosis", "DamageMultiplier", 1.5f,
            "Gun damage multiplier.");
        PsychoMoveSpeed = cfg.Bind("EDGERUNNERS - Cyberpsychosis", "MoveSpeedMultiplier", 1.25f,
            "Movement speed multiplier.");
        PsychoAttackCooldown = cfg.Bind("EDGERUNNERS - Cyberpsychosis", "AttackCooldownMultiplier", 0.75f,
            "Gun cooldown multiplier (0.75 = fire a third faster).");
        PsychoTakenPerBattle = cfg.Bind("EDGERUNNERS - Cyberpsychosis", "DamageTakenPerBattle", 0.1f,
            "Extra damage you take for every point (battle) fought with the card (0.1 = +10% each).");
        PsychoTakenMax = cfg.Bind("EDGERUNNERS - Cyberpsychosis", "DamageTakenMax", 1f,
            "Cap on that extra damage (1 = at most double damage).");

        // Time Snap settings use the Snap prefix and a section of their own, although the
        // description ties them to Sandevistan bursts.
        SnapShare = cfg.Bind("EDGERUNNERS - Time Snap", "DamageShare", 0.5f,
            "When a Sandevistan burst ends, each enemy you hurt during it takes this share of that damage again.");
        SnapFlat = cfg.Bind("EDGERUNNERS - Time Snap", "FlatDamage", 25f,
            "Flat damage added to each Time Snap hit.");
        SnapLaunch = cfg.Bind("EDGERUNNERS - Time Snap", "LaunchSpeed", 28f,
            "Speed each snapped enemy is thrown away from you.");
        SnapRange = cfg.Bind("EDGERUNNERS - Time Snap", "Range", 40f,
            "Enemies farther than this when the burst ends are spared.");

        // This is bound without an acceptable-value range, so the config itself does not enforce
        // the 1 to 6 bound stated in the description.
        PlsMissiles = cfg.Bind("EDGERUNNERS - Projectile Launcher", "Missiles", 2,
            "Micro-missiles per salvo (1 to 6).");
        // An int entry like Missiles, so the two can be added without conversion.
        PlsMissilesPerCopy = cfg.Bind("EDGERUNNERS - Projectile Launcher", "MissilesPerExtraCopy", 1,
            "Extra missiles per salvo for each extra copy (total capped at 6).");
        PlsCooldown = cfg.Bind("EDGERUNNERS - Projectile Launcher", "Cooldown", 3f,
            "Seconds between salvos (a block fires one when it's ready).");
        PlsDamage = cfg.Bind("EDGERUNNERS - Projectile Launcher", "Damage", 22f,
            "Blast damage of each missile (centre; half at the edge).");
        PlsRadius = cfg.Bind("EDGERUNNERS - Projectile Launcher", "BlastRadius", 2.8f,
            "Blast radius of each missile.");
        PlsSpeed = cfg.Bind("EDGERUNNERS - Projectile Launcher", "Speed", 26f, "Missile speed.");
        PlsTurn = cfg.Bind("EDGERUNNERS - Projectile Launcher", "TurnDegreesPerSecond", 260f,
            "How hard the missiles home in.");
        PlsLife = cfg.Bind("EDGERUNNERS - Projectile Launcher", "Lifetime", 2.2f,
            "Seconds before a missile blows up on its own.");
        // The field is PlsKnockback but the saved key is LaunchSpeed, so searching the config file
        // by field name will not find it.
        PlsKnockback = cfg.Bind("EDGERUNNERS - Projectile Launcher", "LaunchSpeed", 16f,
            "Speed the blast throws enemies at.");

        // The Afterimage Blades entries are multipliers and shares of the Mantis Blades values,
        // not absolute numbers, except for the interval and range.
        AbLungeMult = cfg.Bind("EDGERUNNERS - Afterimage Blades", "LungeDistanceMultiplier", 1.4f,
            "The merged lunge is this much longer than a Mantis Blades lunge.");
        AbDamageMult = cfg.Bind("EDGERUNNERS - Afterimage Blades", "DamageMultiplier", 1.3f,
            "Slice damage multiplier of the merged lunge.");
        // The int default 2 makes this ConfigEntry<int>, matching AbFollowUps.
        AbFollowUps = cfg.Bind("EDGERUNNERS - Afterimage Blades", "ChainLunges", 2,
            "Extra lunges the blades chain at the nearest enemy while the Sandevistan burst the " +
            "block started runs.");
        AbFollowInterval = cfg.Bind("EDGERUNNERS - Afterimage Blades", "ChainInterval", 0.5f,
            "Seconds between chained lunges.");
        AbFollowRange = cfg.Bind("EDGERUNNERS - Afterimage Blades", "ChainRange", 9f,
            "Chained lunges only go for an enemy this close with a clear line.");
        AbFollowShare = cfg.Bind("EDGERUNNERS - Afterimage Blades", "ChainDamageShare", 0.6f,
            "Chained lunges deal this share of the merged lunge's damage.");
    }
}
