/*
 * Declares the set's tunables as static BepInEx config entries and creates them all in one Bind
 * call, with one section per card group. The fields stay null until Bind runs, so it has to be
 * called before anything reads a Value from them. Each cfg.Bind returns the value already saved
 * under that section and key in the config file, or the given default when none is saved. The type
 * of the default literal fixes the entry type, and that type has to match the field the entry is
 * assigned to.
 */
using BepInEx.Configuration;

namespace OtherverseCards.Sections.KillLaKill;

/// <summary>
/// Every tunable of the set as BepInEx config entries, one Kill la Kill category per card group.
/// </summary>
internal static class KlkConfig
{
    /// <summary>
    /// One-star through three-star uniform entries: every tier has health and damage, two-star adds
    /// speed, and three-star adds a block cooldown entry instead of speed.
    /// </summary>
    internal static ConfigEntry<float> OneStarHealth, OneStarDamage;
    internal static ConfigEntry<float> TwoStarHealth, TwoStarDamage, TwoStarSpeed;
    internal static ConfigEntry<float> ThreeStarHealth, ThreeStarDamage, ThreeStarBlockCooldown;

    /// <summary>
    /// Scissor Blade slash settings, all bound in the Scissor Blade section; the two bools in
    /// BladeCutPlatforms and BladeEraseBullets are plain on/off switches read from the file.
    /// </summary>
    internal static ConfigEntry<float> BladeDamage, BladeReach, BladeArc, BladeCooldown, BladeKnockback;
    internal static ConfigEntry<float> BladeCutThickness;
    internal static ConfigEntry<bool> BladeCutPlatforms, BladeEraseBullets;

    /// <summary>
    /// Decapitation Mode settings, kept apart from the base blade ones. DecapCutThickness is bound
    /// under the same key name, CutMaxThickness, as BladeCutThickness, but in a different section,
    /// so the two are separate entries with separate saved values.
    /// </summary>
    internal static ConfigEntry<float> DecapDamage, DecapReach, DecapExtraCooldown, DecapExecuteBelow,
        DecapCutThickness, DecapKnockback;

    /// <summary>
    /// Kamui section entries: duration, cooldown, two multipliers, and the pair covering blood cost
    /// and its floor.
    /// </summary>
    internal static ConfigEntry<float> KamuiSeconds, KamuiCooldown, KamuiDamage, KamuiSpeed,
        KamuiBlood, KamuiBloodFloor;

    /// <summary>
    /// Kamui Shippu flight settings; ShippuKamuiBoost sits here rather than with the Kamui entries
    /// because it is bound under the Shippu section.
    /// </summary>
    internal static ConfigEntry<float> ShippuSpeed, ShippuFuel, ShippuRecharge, ShippuKamuiBoost,
        ShippuSteering;

    /// <summary>
    /// Life Fiber Synchronizer entries; the base knit heal, its per-copy addition and its cap are
    /// three independent values, so each one can be edited in the file on its own.
    /// </summary>
    internal static ConfigEntry<float> FiberHealth, FiberLifeSteal, FiberKnitBelow, FiberKnitHeal,
        FiberKnitSeconds, FiberKnitPerCopy, FiberKnitMax;

    /// <summary>
    /// Rending float entries; the stack and copy counts are on the int line below because BepInEx
    /// types each entry by its default.
    /// </summary>
    internal static ConfigEntry<float> RendPerStack, RendStackSeconds, RendSeverSilence,
        RendSeverCooldown;
    /// <summary>
    /// These are int entries, so their defaults in Bind (5, 2 and 3) have to stay int literals. A
    /// float literal would make Bind return a ConfigEntry&lt;float&gt;, which cannot be assigned to
    /// these fields.
    /// </summary>
    internal static ConfigEntry<int> RendMaxStacks, RendStacksPerCopy, RendMaxCopies;

    /// <summary>
    /// Dont Lose Your Way section entries, split between float and int fields the same way as the
    /// Rending ones.
    /// </summary>
    internal static ConfigEntry<float> RallyPerRound, RallyLowBelow, RallyLowBonus,
        RallySpeedShare, RallyFireRateShare;
    /// <summary>
    /// RallyMaxCopies shares the key name MaxCopiesCounted with RendMaxCopies; the two different
    /// sections keep them as separate entries.
    /// </summary>
    internal static ConfigEntry<int> RallyMaxRounds, RallyMaxCopies;

    /// <summary>
    /// Entries bound under the Life Fiber Override section.
    /// </summary>
    internal static ConfigEntry<float> OvInterval, OvRange, OvDamage, OvPull, OvSilence, OvExtraSeconds;

    /// <summary>
    /// Entries bound under the Twin Scissor Blades section.
    /// </summary>
    internal static ConfigEntry<float> TwDamage, TwRange, TwSpeed, TwRadius, TwKnockback;

    /// <summary>
    /// Entries bound under the Kamui Scissor Blade section; the Wave entries form a second group
    /// for the wave within that same section.
    /// </summary>
    internal static ConfigEntry<float> KsReach, KsDamage, KsEchoDelay, KsBlood,
        KsWaveDamage, KsWaveRange, KsWaveSpeed, KsWaveRadius, KsWaveKnockback;

    /// <summary>
    /// Binds each entry once, section by section. Every key is unique within its section, which
    /// matters because binding the same section and key pair again would return the entry already
    /// made for it rather than a new one.
    /// </summary>
    internal static void Bind(ConfigFile cfg)
    {
        // Section names are the headings players see in the config file. Renaming a section or a
        // key leaves any value saved under the old name unread, and the entry starts again from
        // its default.
        const string u = "KILL LA KILL - Uniforms";
        // No entry gets an acceptable-value range, so whatever number a player writes in the file
        // comes back unchanged from Value. The description text only annotates the file and has no
        // effect on the value.
        OneStarHealth = cfg.Bind(u, "OneStarHealthMultiplier", 1.25f, "One-Star Uniform: max health multiplier.");
        OneStarDamage = cfg.Bind(u, "OneStarDamageMultiplier", 1.15f, "One-Star Uniform: gun damage multiplier.");
        TwoStarHealth = cfg.Bind(u, "TwoStarHealthMultiplier", 1.35f, "Two-Star Uniform: max health multiplier.");
        TwoStarDamage = cfg.Bind(u, "TwoStarDamageMultiplier", 1.25f, "Two-Star Uniform: gun damage multiplier.");
        TwoStarSpeed = cfg.Bind(u, "TwoStarSpeedMultiplier", 1.1f, "Two-Star Uniform: movement speed multiplier.");
        ThreeStarHealth = cfg.Bind(u, "ThreeStarHealthMultiplier", 1.5f, "Three-Star Uniform: max health multiplier.");
        ThreeStarDamage = cfg.Bind(u, "ThreeStarDamageMultiplier", 1.35f, "Three-Star Uniform: gun damage multiplier.");
        ThreeStarBlockCooldown = cfg.Bind(u, "ThreeStarBlockCooldownMultiplier", 0.75f,
            "Three-Star Uniform: block cooldown multiplier (lower is faster).");

        // Each section name is a local const, so every Bind in a group uses the exact same heading
        // string; a typo in one repeated literal would split the group into two sections.
        const string b = "KILL LA KILL - Scissor Blade";
        BladeDamage = cfg.Bind(b, "Damage", 45f, "Slash damage, scaled by your gun damage multiplier (a vanilla bullet deals 55).");
        BladeReach = cfg.Bind(b, "Reach", 4.6f, "Radius of the slash arc in world units (the player is about 1.3 wide).");
        BladeArc = cfg.Bind(b, "HalfArcDegrees", 75f, "Half the angle of the slash arc, around your aim.");
        BladeCooldown = cfg.Bind(b, "Cooldown", 1f, "Minimum seconds between slashes (the block cooldown limits them too).");
        BladeKnockback = cfg.Bind(b, "Knockback", 20f, "Speed an enemy is thrown at by a slash (units per second).");
        BladeCutPlatforms = cfg.Bind(b, "CutPlatforms", true, "Slashes cut through thin platforms along the blade's path.");
        BladeCutThickness = cfg.Bind(b, "CutMaxThickness", 1.3f, "Only pieces at most this thick are cut.");
        BladeEraseBullets = cfg.Bind(b, "CutBullets", true, "Slashes cut enemy bullets out of the air.");

        const string d = "KILL LA KILL - Decapitation Mode";
        DecapDamage = cfg.Bind(d, "DamageMultiplier", 2.2f, "Slash damage multiplier with Decapitation Mode.");
        DecapReach = cfg.Bind(d, "ReachMultiplier", 1.45f, "Slash reach multiplier with Decapitation Mode.");
        DecapExtraCooldown = cfg.Bind(d, "ExtraCooldown", 1f, "Seconds added to the slash cooldown.");
        DecapExecuteBelow = cfg.Bind(d, "ExecuteBelowHealth", 0.2f,
            "A slash that leaves a foe under this share of max health finishes them.");
        DecapCutThickness = cfg.Bind(d, "CutMaxThickness", 3f, "Decapitation slashes cut pieces up to this thick.");
        DecapKnockback = cfg.Bind(d, "KnockbackMultiplier", 1.4f, "Slash knockback multiplier with Decapitation Mode.");

        const string k = "KILL LA KILL - Kamui";
        KamuiSeconds = cfg.Bind(k, "Seconds", 3f, "How long Kamui stays awake after a block.");
        KamuiCooldown = cfg.Bind(k, "Cooldown", 4f, "Seconds from one awakening until the next is possible (never shorter than the awakening).");
        KamuiDamage = cfg.Bind(k, "DamageMultiplier", 1.6f, "Damage multiplier on everything you deal while awake.");
        KamuiSpeed = cfg.Bind(k, "SpeedMultiplier", 1.3f, "Movement speed multiplier while awake.");
        KamuiBlood = cfg.Bind(k, "BloodPerSecond", 0.05f, "Share of max health Kamui drinks each second while awake.");
        KamuiBloodFloor = cfg.Bind(k, "BloodFloor", 0.15f, "Kamui stops drinking at this share of max health (it never kills you).");

        const string sh = "KILL LA KILL - Kamui Shippu";
        ShippuSpeed = cfg.Bind(sh, "FlightSpeed", 17f, "Jet flight speed (units per second).");
        ShippuFuel = cfg.Bind(sh, "FlightSeconds", 2.5f, "Seconds of flight on a full tank.");
        ShippuRecharge = cfg.Bind(sh, "RechargeSeconds", 1.5f, "Seconds on the ground to refill an empty tank.");
        ShippuKamuiBoost = cfg.Bind(sh, "KamuiSpeedMultiplier", 1.25f, "Flight speed multiplier while Kamui is awake (flight is also endless then).");
        ShippuSteering = cfg.Bind(sh, "Steering", 0.3f, "How quickly flight velocity turns toward your input each physics tick (0..1).");

        const string f = "KILL LA KILL - Life Fiber Synchronizer";
        FiberHealth = cfg.Bind(f, "HealthMultiplier", 1.25f, "Max health multiplier.");
        FiberLifeSteal = cfg.Bind(f, "LifeSteal", 0.3f, "Life steal added (vanilla stat, share of damage dealt).");
        FiberKnitBelow = cfg.Bind(f, "KnitBelowHealth", 0.3f, "Dropping under this share of max health triggers the knit (once per point).");
        FiberKnitHeal = cfg.Bind(f, "KnitHeal", 0.4f, "Share of max health the knit restores.");
        FiberKnitSeconds = cfg.Bind(f, "KnitSeconds", 1.5f, "Seconds the knit takes to restore it.");
        FiberKnitPerCopy = cfg.Bind(f, "KnitHealPerExtraCopy", 0.15f,
            "Each extra copy adds this share of max health to the knit (health and life steal stack the vanilla way).");
        FiberKnitMax = cfg.Bind(f, "KnitHealMax", 0.7f, "Cap on the knit heal however many copies you own.");

        const string r = "KILL LA KILL - Rending";
        RendPerStack = cfg.Bind(r, "DamagePerStack", 0.08f, "Extra damage a frayed foe takes per stack.");
        RendMaxStacks = cfg.Bind(r, "MaxStacks", 5, "Most stacks one foe can carry.");
        RendStacksPerCopy = cfg.Bind(r, "MaxStacksPerExtraCopy", 2, "Each extra copy lets your hits pile this many more stacks on a foe.");
        RendMaxCopies = cfg.Bind(r, "MaxCopiesCounted", 3, "Copies past this add nothing more.");
        RendStackSeconds = cfg.Bind(r, "StackSeconds", 3f, "Stacks fall away this long after the last hit.");
        RendSeverSilence = cfg.Bind(r, "SeverSilenceSeconds", 1f, "Reaching max stacks severs the foe's gun (silence) for this long.");
        RendSeverCooldown = cfg.Bind(r, "SeverCooldown", 4f, "Seconds before the same foe can be severed again.");

        const string rl = "KILL LA KILL - Dont Lose Your Way";
        RallyPerRound = cfg.Bind(rl, "PowerPerRoundBehind", 0.2f, "Damage bonus for each round you trail the leading foe by.");
        RallyMaxRounds = cfg.Bind(rl, "MaxRoundsCounted", 3, "Most rounds behind that count.");
        RallyLowBelow = cfg.Bind(rl, "LowHealthBelow", 0.4f, "Under this share of max health you rally too.");
        RallyLowBonus = cfg.Bind(rl, "LowHealthPower", 0.3f, "Damage bonus while under that health.");
        RallySpeedShare = cfg.Bind(rl, "SpeedShare", 0.5f, "Share of the damage bonus given as movement speed.");
        RallyFireRateShare = cfg.Bind(rl, "FireRateShare", 0.5f, "Share of the damage bonus given as fire rate.");
        RallyMaxCopies = cfg.Bind(rl, "MaxCopiesCounted", 3, "Each copy adds the full bonus again, up to this many copies.");

        const string ov = "KILL LA KILL - Life Fiber Override";
        OvInterval = cfg.Bind(ov, "LashInterval", 1f, "While Kamui is awake, Life Fibers lash the nearest enemy this often (seconds).");
        OvRange = cfg.Bind(ov, "LashRange", 9f, "How far the fibers reach (they need a clear line).");
        OvDamage = cfg.Bind(ov, "LashDamage", 14f, "Damage of each lash (Kamui's damage bonus applies on top).");
        OvPull = cfg.Bind(ov, "LashPullSpeed", 14f, "Speed a lashed enemy is yanked toward you.");
        OvSilence = cfg.Bind(ov, "LashBindSeconds", 0.4f, "Seconds a lashed enemy can't shoot (bound by the fibers).");
        OvExtraSeconds = cfg.Bind(ov, "ExtraKamuiSeconds", 0.5f, "Seconds added to every Kamui awakening.");

        const string tw = "KILL LA KILL - Twin Scissor Blades";
        TwDamage = cfg.Bind(tw, "Damage", 22f, "Damage of the thrown half-blade per pass (out and back), scaled by your gun damage multiplier.");
        TwRange = cfg.Bind(tw, "Range", 12f, "How far the half-blade flies before it comes back (walls turn it around sooner).");
        TwSpeed = cfg.Bind(tw, "Speed", 30f, "Flight speed of the half-blade.");
        TwRadius = cfg.Bind(tw, "HitRadius", 0.9f, "Cutting radius of the spinning half-blade.");
        TwKnockback = cfg.Bind(tw, "Knockback", 12f, "Speed an enemy is thrown at when the half-blade cuts them.");

        const string ks = "KILL LA KILL - Kamui Scissor Blade";
        KsReach = cfg.Bind(ks, "ReachMultiplier", 1.3f, "Reach multiplier of the merged slash.");
        KsDamage = cfg.Bind(ks, "DamageMultiplier", 1.4f, "Damage multiplier of the merged slash (Kamui's own bonus applies on top while awake).");
        KsEchoDelay = cfg.Bind(ks, "AwakeEchoSwingDelay", 0.22f,
            "While Kamui is awake, a second mirrored swing follows each block this many seconds later (0 = off).");
        KsBlood = cfg.Bind(ks, "BloodMultiplier", 0.5f, "Kamui's blood cost multiplier with the combo.");
        // The Wave entries are the last ones bound; any new entry needs a key that is unique
        // within whichever section it joins.
        KsWaveDamage = cfg.Bind(ks, "WaveDamage", 30f,
            "Damage of the crimson wave every awake slash hurls, scaled by your gun damage multiplier.");
        KsWaveRange = cfg.Bind(ks, "WaveRange", 13f, "How far the wave flies (it stops at walls).");
        KsWaveSpeed = cfg.Bind(ks, "WaveSpeed", 36f, "Wave speed.");
        KsWaveRadius = cfg.Bind(ks, "WaveHitRadius", 1.2f, "Cutting radius of the wave.");
        KsWaveKnockback = cfg.Bind(ks, "WaveKnockback", 16f, "Speed an enemy is thrown at by the wave.");
    }
}
