/*
 * Holds the shared tuning and bookkeeping for the Fate cards. FateCfg binds every balance number
 * to a BepInEx config file. FateColors is a fixed colour palette, and FateRegistry<T> is a static
 * list of live components for callers to walk. FateLog writes keyed messages at most once each and
 * prints exception warnings. FateState keeps per-player deadlines for invulnerability and a
 * no-healing curse, measured in Time.time. FateCfg.Bind must run before any entry is read, and all
 * the lists and maps here are static, so they are shared across the whole process.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace OtherverseCards.Sections.Fate
{
    // Every parameter below is a BepInEx config value under the "FATE - ..." sections.
    internal static class FateCfg
    {
        /// <summary>
        /// Each ConfigEntry field stays null until Bind runs, so reading .Value any earlier throws
        /// a NullReferenceException. The prefix of each field name matches the section it is bound
        /// under in Bind, for example Ex under "FATE - Excalibur" and Cs under "FATE - Command
        /// Seal".
        /// </summary>
        internal static ConfigEntry<float> ExCooldown, ExCharge, ExDamage, ExWidth, ExLength, ExSeconds, ExLaunch, ExCarveRadius, ExDamagePerCopy;
        internal static ConfigEntry<int> ExTicks, ExMaxCopies;
        internal static ConfigEntry<bool> ExCarve;
        internal static ConfigEntry<float> AvInvuln, AvBlockHeal, AvHealth;
        internal static ConfigEntry<int> GbBlades, GbBladesPerCopy;
        internal static ConfigEntry<float> GbInterval, GbDamage, GbSpeed, GbRange;
        internal static ConfigEntry<float> EeCooldown, EeCharge, EeSpeed, EeRange, EeHitRadius, EeBurstRadius, EeDamage, EeEdge, EeLaunch;
        internal static ConfigEntry<float> EeCarveRadius, EeCraterRadius;
        internal static ConfigEntry<bool> EeCarve;
        internal static ConfigEntry<float> GaeCooldown, GaeDamage, GaeCurse, GaeSpeed, GaeTurn, GaeRange, GaeCooldownPerCopy;
        internal static ConfigEntry<int> GaePetalCost, GaeMaxCopies;
        internal static ConfigEntry<int> RhoPetals, RhoPetalsPerCopy;
        internal static ConfigEntry<float> RhoCooldown, RhoSeconds, RhoRadius;
        internal static ConfigEntry<int> TrMax, TrMaxPerCopy;
        internal static ConfigEntry<float> TrInterval, TrDamage, TrSpeed, TrSpeedPerCopy;
        internal static ConfigEntry<int> UbwExtraMax;
        internal static ConfigEntry<float> UbwTraceSpeed, UbwSeconds, UbwRainInterval, UbwRainDamage, UbwAutoCooldown;
        internal static ConfigEntry<bool> UbwAuto;
        internal static ConfigEntry<int> CsSeals, CsSealsPerCopy;
        internal static ConfigEntry<float> CsThreshold, CsHeal, CsDamage, CsSpeed, CsSeconds, CsInvuln, CsGap;
        internal static ConfigEntry<float> MbCooldown, MbDistance, MbSpeed, MbDamage, MbMove, TrBulletSpeed, MbShotMult, MbShotWindow;
        internal static ConfigEntry<bool> CsReloads;
        internal static ConfigEntry<float> SbDamage, SbHealth, SbBlockCd;
        internal static ConfigEntry<float> GalDelay, GalDamage, GalRadius, GalLaunch, GalRange;
        internal static ConfigEntry<float> RdHealth, RdMove, RdSpeed, RdDamage, RdLaunch, RdCooldown, RdDamagePerCopy;
        internal static ConfigEntry<bool> RdExclusive;
        internal static ConfigEntry<int> CamExtraPetals;
        internal static ConfigEntry<float> CamCharge, CamHold, CamPerPetal, CamWidthPerPetal;
        internal static ConfigEntry<int> SbTracePerVolley;
        internal static ConfigEntry<float> SbTracedDamage;

        /// <summary>
        /// Registers every entry with the given ConfigFile, passing a section, a key, a default and
        /// a description. If the file already holds a value for a section and key, BepInEx loads it
        /// in place of the default. Keys such as "Cooldown" can repeat because each section is
        /// separate.
        /// </summary>
        internal static void Bind(ConfigFile c)
        {
            // BepInEx writes the description strings into the config file next to each setting, so
            // players read them there. Renaming a section or key string makes it a new setting,
            // and any value saved under the old name is no longer read.
            ExCooldown = c.Bind("FATE - Excalibur", "Cooldown", 4f, "Seconds before Excalibur can be used again (starts when the charge starts). At or under the block cooldown it fires on every block.");
            ExCharge = c.Bind("FATE - Excalibur", "ChargeSeconds", 0.5f, "Charge time between the block and the beam. Aim during it; the beam fires where you aim at the end.");
            // By its description this is the total over ExTicks ticks before the gun damage
            // multiplier: 90 across 5 ticks with the defaults.
            ExDamage = c.Bind("FATE - Excalibur", "Damage", 90f, "Total damage if every tick hits, times your gun damage multiplier (vanilla bullet = 55).");
            ExTicks = c.Bind("FATE - Excalibur", "Ticks", 5, "Damage ticks spread over the beam's life.");
            ExWidth = c.Bind("FATE - Excalibur", "BeamWidth", 2.2f, "Beam thickness in world units (the drawn core is exactly this wide).");
            ExLength = c.Bind("FATE - Excalibur", "BeamLength", 50f, "Beam length. The beam goes through walls.");
            ExSeconds = c.Bind("FATE - Excalibur", "BeamSeconds", 0.55f, "How long the beam lasts.");
            ExLaunch = c.Bind("FATE - Excalibur", "LaunchSpeed", 26f, "Speed enemies are thrown along the beam on its first hit.");
            ExCarve = c.Bind("FATE - Excalibur", "CarveTerrain", true, "The beam cuts a tunnel through the map. Every player must use the same setting.");
            ExCarveRadius = c.Bind("FATE - Excalibur", "CarveRadius", 0.95f, "Half-height of the tunnel the beam cuts.");
            // Worked from the descriptions, with three copies and MaxCopiesCounted at 3, two
            // copies count as extra, adding +60%, so 90 becomes 144. A fourth copy adds nothing.
            ExDamagePerCopy = c.Bind("FATE - Excalibur", "DamagePerExtraCopy", 0.3f, "Each extra Excalibur copy adds this share of beam damage (0.3 = +30%).");
            ExMaxCopies = c.Bind("FATE - Excalibur", "MaxCopiesCounted", 3, "Copies past this add nothing more.");
            AvInvuln = c.Bind("FATE - Avalon", "InvulnerableSeconds", 1f, "Invulnerability from the moment Excalibur starts charging.");
            AvBlockHeal = c.Bind("FATE - Avalon", "BlockHeal", 25f, "Health restored by every block.");
            AvHealth = c.Bind("FATE - Avalon", "HealthMultiplier", 1.25f, "Max health multiplier.");
            GbBlades = c.Bind("FATE - Gate of Babylon", "BladesPerVolley", 3, "Portals (one blade each) opened per volley.");
            // By the descriptions, a volley has 3 portals plus 2 for each extra copy, capped at
            // 12. Four copies give 3 + 6 = 9, and six copies would give 13, which is held to 12.
            GbBladesPerCopy = c.Bind("FATE - Gate of Babylon", "BladesPerExtraCopy", 2, "Extra portals per volley for each extra copy (total capped at 12).");
            GbInterval = c.Bind("FATE - Gate of Babylon", "SecondsBetweenVolleys", 0.6f, "At most one volley per this many seconds, however fast you shoot.");
            GbDamage = c.Bind("FATE - Gate of Babylon", "BladeDamage", 15f, "Damage per blade, times your gun damage multiplier.");
            GbSpeed = c.Bind("FATE - Gate of Babylon", "BladeSpeed", 55f, "Blade flight speed.");
            GbRange = c.Bind("FATE - Gate of Babylon", "AimRange", 28f, "Blades converge on your aim point (the first wall along your aim, at most this far).");
            EeCooldown = c.Bind("FATE - Enuma Elish", "Cooldown", 4f, "Seconds before Enuma Elish can be used again.");
            EeCharge = c.Bind("FATE - Enuma Elish", "ChargeSeconds", 0.7f, "Wind-up between the block and the release (aim during it).");
            EeSpeed = c.Bind("FATE - Enuma Elish", "Speed", 26f, "Speed of the spinning rupture.");
            EeRange = c.Bind("FATE - Enuma Elish", "Range", 45f, "Farthest it travels before bursting on its own.");
            EeHitRadius = c.Bind("FATE - Enuma Elish", "HitRadius", 1.8f, "It bursts when an enemy comes this close to its centre.");
            EeBurstRadius = c.Bind("FATE - Enuma Elish", "BurstRadius", 5.5f, "Radius of the burst.");
            EeDamage = c.Bind("FATE - Enuma Elish", "BurstDamage", 60f, "Burst damage at the centre, times your gun damage multiplier.");
            // With the defaults, the burst deals 60 at the centre and 0.5 × 60 = 30 at the edge,
            // before the gun damage multiplier. The same share applies to LaunchSpeed, so throws
            // range from 40 down to 20.
            EeEdge = c.Bind("FATE - Enuma Elish", "EdgeFraction", 0.5f, "Share of damage and launch left at the edge of the burst.");
            EeLaunch = c.Bind("FATE - Enuma Elish", "LaunchSpeed", 40f, "Speed enemies are thrown out of the burst (centre).");
            EeCarve = c.Bind("FATE - Enuma Elish", "CarveTerrain", true, "The rupture drills a tunnel and blows a crater. Every player must use the same setting.");
            EeCarveRadius = c.Bind("FATE - Enuma Elish", "TunnelRadius", 1.3f, "Radius of the tunnel it drills.");
            EeCraterRadius = c.Bind("FATE - Enuma Elish", "CraterRadius", 3.2f, "Radius of the crater it blows where it bursts.");
            GaeCooldown = c.Bind("FATE - Gae Bolg", "Cooldown", 3.5f, "Seconds between spears. The first shot after it recharges throws one.");
            GaeDamage = c.Bind("FATE - Gae Bolg", "Damage", 38f, "Spear damage (ignores blocks), times your gun damage multiplier.");
            GaeCurse = c.Bind("FATE - Gae Bolg", "NoHealingSeconds", 2.5f, "Seconds the wound stops all healing and regeneration.");
            GaeSpeed = c.Bind("FATE - Gae Bolg", "Speed", 42f, "Spear speed.");
            GaeTurn = c.Bind("FATE - Gae Bolg", "TurnDegreesPerSecond", 600f, "How hard the spear homes.");
            GaeRange = c.Bind("FATE - Gae Bolg", "TargetRange", 45f, "It seeks the nearest enemy within this range (otherwise it flies along your aim).");
            GaePetalCost = c.Bind("FATE - Gae Bolg", "RhoAiasPetalCost", 3, "Rho Aias petals one spear breaks. With fewer petals left it breaks through.");
            // The description says the multiplier is applied once per extra copy, and at most 3
            // copies are counted. So 3.5 s becomes 2.625 s with two copies and about 1.97 s with
            // three.
            GaeCooldownPerCopy = c.Bind("FATE - Gae Bolg", "CooldownMultiplierPerExtraCopy", 0.75f, "Each extra copy multiplies the spear cooldown by this.");
            GaeMaxCopies = c.Bind("FATE - Gae Bolg", "MaxCopiesCounted", 3, "Copies past this add nothing more.");
            RhoPetals = c.Bind("FATE - Rho Aias", "Petals", 7, "Petals per shield; each stops one enemy projectile.");
            RhoPetalsPerCopy = c.Bind("FATE - Rho Aias", "PetalsPerExtraCopy", 2, "Extra petals for each extra copy (total capped at 12).");
            RhoCooldown = c.Bind("FATE - Rho Aias", "Cooldown", 4f, "Seconds before the shield can be raised again.");
            RhoSeconds = c.Bind("FATE - Rho Aias", "Seconds", 3f, "How long the shield lasts.");
            RhoRadius = c.Bind("FATE - Rho Aias", "Radius", 1.9f, "Shield radius (for a normal-sized player).");
            TrMax = c.Bind("FATE - Trace On", "MaxSwords", 5, "Most traced swords you can hold.");
            TrInterval = c.Bind("FATE - Trace On", "SecondsPerSword", 0.6f, "Seconds (in battle) to trace one sword (a full set of 5 in 3s).");
            TrDamage = c.Bind("FATE - Trace On", "SwordDamage", 22f, "Damage per sword, times your gun damage multiplier.");
            TrSpeed = c.Bind("FATE - Trace On", "SwordSpeed", 50f, "Sword flight speed.");
            TrMaxPerCopy = c.Bind("FATE - Trace On", "MaxSwordsPerExtraCopy", 2, "Extra swords you can hold for each extra copy (total capped at 12).");
            TrSpeedPerCopy = c.Bind("FATE - Trace On", "TraceSpeedPerExtraCopy", 0.3f, "Each extra copy traces this much faster (0.3 = +30%).");
            TrBulletSpeed = c.Bind("FATE - Trace On", "BulletSpeedMultiplier", 1.2f, "Gun effect: your bullets fly like an archer's arrows: bullet speed x this per copy (a normal stat: 1.2 = +20%).");
            UbwExtraMax = c.Bind("FATE - Unlimited Blade Works", "ExtraMaxSwords", 2, "Extra traced swords you can hold.");
            UbwTraceSpeed = c.Bind("FATE - Unlimited Blade Works", "TraceSpeedMultiplier", 1.5f, "Tracing speed multiplier.");
            UbwSeconds = c.Bind("FATE - Unlimited Blade Works", "Seconds", 3f, "How long swords rain after the marble unfolds.");
            UbwRainInterval = c.Bind("FATE - Unlimited Blade Works", "SecondsPerSword", 0.25f, "Seconds between falling swords (each at an enemy).");
            UbwRainDamage = c.Bind("FATE - Unlimited Blade Works", "RainDamage", 14f, "Damage per falling sword, times your gun damage multiplier.");
            UbwAuto = c.Bind("FATE - Unlimited Blade Works", "AutoUnfold", true, "0.3.1: a full set of traced swords unfolds the marble on its own (no block needed). Blocking with a full set still does too.");
            UbwAutoCooldown = c.Bind("FATE - Unlimited Blade Works", "AutoUnfoldCooldown", 2f, "Seconds after a marble ends before the next one can unfold (automatic or by block).");
            CsSeals = c.Bind("FATE - Command Seal", "SealsPerPoint", 2, "Seals you have each point (they refill at every battle start).");
            CsSealsPerCopy = c.Bind("FATE - Command Seal", "SealsPerExtraCopy", 1, "Extra seals per point for each extra copy (total capped at 5).");
            // With 100 max health, a seal burns once health falls below 35, and HealFraction then
            // restores another 35.
            CsThreshold = c.Bind("FATE - Command Seal", "HealthThreshold", 0.35f, "A seal burns when your health drops below this share of max health.");
            CsHeal = c.Bind("FATE - Command Seal", "HealFraction", 0.35f, "Share of max health a seal restores.");
            CsDamage = c.Bind("FATE - Command Seal", "DamageMultiplier", 1.35f, "Gun damage multiplier while the seal burns.");
            CsSpeed = c.Bind("FATE - Command Seal", "SpeedMultiplier", 1.25f, "Movement speed multiplier while the seal burns.");
            CsSeconds = c.Bind("FATE - Command Seal", "BuffSeconds", 3f, "How long the boost lasts.");
            CsInvuln = c.Bind("FATE - Command Seal", "InvulnerableSeconds", 0.6f, "Invulnerability when a seal burns.");
            CsGap = c.Bind("FATE - Command Seal", "MinSecondsBetweenSeals", 3f, "Seconds after a seal before another can burn.");
            CsReloads = c.Bind("FATE - Command Seal", "SealReloads", true, "Gun effect: a burning seal also refills your ammo at once.");
            MbCooldown = c.Bind("FATE - Mana Burst", "Cooldown", 2f, "Seconds between dashes.");
            MbDistance = c.Bind("FATE - Mana Burst", "Distance", 7f, "Dash length.");
            MbSpeed = c.Bind("FATE - Mana Burst", "Speed", 60f, "Dash speed.");
            MbDamage = c.Bind("FATE - Mana Burst", "Damage", 15f, "Damage to enemies you dash through, times your gun damage multiplier.");
            MbMove = c.Bind("FATE - Mana Burst", "MovementSpeedMultiplier", 1.1f, "Movement speed multiplier.");
            MbShotMult = c.Bind("FATE - Mana Burst", "NextShotDamageMultiplier", 1.25f, "Gun effect: after a dash, your next shot (the whole volley) carries the mana: this much damage. 1 = off.");
            MbShotWindow = c.Bind("FATE - Mana Burst", "NextShotWindow", 2.5f, "Seconds after the dash starts that the empowered shot waits for you to fire.");
            SbDamage = c.Bind("FATE - Saber Class", "DamageMultiplier", 1.2f, "Gun damage multiplier.");
            SbHealth = c.Bind("FATE - Saber Class", "HealthMultiplier", 1.25f, "Max health multiplier.");
            SbBlockCd = c.Bind("FATE - Saber Class", "BlockCooldownMultiplier", 0.85f, "Block cooldown multiplier.");
            GalDelay = c.Bind("FATE - Excalibur Galatine", "SunSeconds", 0.45f, "Seconds the sun gathers after the Excalibur beam fires, before it detonates.");
            GalDamage = c.Bind("FATE - Excalibur Galatine", "SunDamage", 45f, "Sun blast damage at the centre (half at the edge), times your gun damage multiplier.");
            GalRadius = c.Bind("FATE - Excalibur Galatine", "SunRadius", 4.5f, "Sun blast radius.");
            GalLaunch = c.Bind("FATE - Excalibur Galatine", "LaunchSpeed", 30f, "Speed the blast throws enemies at (centre).");
            GalRange = c.Bind("FATE - Excalibur Galatine", "Range", 22f, "The sun forms on the first enemy the beam hits, else on the first wall along your aim within this range.");
            RdHealth = c.Bind("FATE - Rider Class", "HealthMultiplier", 1.2f, "Max health multiplier.");
            RdMove = c.Bind("FATE - Rider Class", "MovementSpeedMultiplier", 1.25f, "Movement speed multiplier.");
            RdSpeed = c.Bind("FATE - Rider Class", "TrampleSpeed", 7f, "You trample enemies you touch while moving at least this fast (units per second).");
            RdDamage = c.Bind("FATE - Rider Class", "TrampleDamage", 25f, "Trample damage (flat).");
            RdLaunch = c.Bind("FATE - Rider Class", "TrampleLaunchSpeed", 24f, "Speed a trampled enemy is thrown at.");
            RdCooldown = c.Bind("FATE - Rider Class", "TramplePerEnemyCooldown", 1.2f, "Seconds before the same enemy can be trampled again.");
            RdExclusive = c.Bind("FATE - Rider Class", "ExclusiveWithSaberClass", true, "A servant has one class: Rider Class and Saber Class keep each other out of your picks.");
            RdDamagePerCopy = c.Bind("FATE - Rider Class", "TrampleDamagePerExtraCopy", 0.5f, "Each extra copy adds this share of trample damage (the stats stack the vanilla way).");
            // The description says these petals are added to Rho Aias's own count, so with the
            // defaults the merged shield holds 7 + 3 = 10 petals.
            CamExtraPetals = c.Bind("FATE - Lord Camelot", "ExtraPetals", 3, "Petals added to the Rho Aias shield the merged block raises.");
            CamCharge = c.Bind("FATE - Lord Camelot", "ChargeSeconds", 0.8f, "Excalibur charge behind the shield (replaces Excalibur's own charge time).");
            CamHold = c.Bind("FATE - Lord Camelot", "ShieldSecondsAfterBeam", 2f, "The shield stays up this long after the beam fires.");
            CamPerPetal = c.Bind("FATE - Lord Camelot", "BeamDamagePerPetal", 0.15f, "Each petal broken during the charge adds this share of beam damage.");
            CamWidthPerPetal = c.Bind("FATE - Lord Camelot", "BeamWidthPerPetal", 0.04f, "Each petal broken during the charge widens the beam by this share (drawn and hit width alike).");
            SbTracePerVolley = c.Bind("FATE - Sword Barrel", "SwordsTracedPerVolley", 1, "Every Gate of Babylon volley also traces this many swords at once.");
            SbTracedDamage = c.Bind("FATE - Sword Barrel", "TracedSwordDamageMultiplier", 1.25f, "Traced sword damage multiplier (each fired sword is also joined by a portal blade).");
        }
    }

    /// <summary>
    /// Fixed opaque colours with every channel in the 0 to 1 range that UnityEngine.Color uses.
    /// </summary>
    internal static class FateColors
    {
        /// <summary>
        /// Color is a struct, so c is a copy and the caller's colour keeps its alpha. This is how
        /// callers get translucent versions of the opaque palette colours below, for example
        /// A(Gold, 0.4f).
        /// </summary>
        internal static Color A(Color c, float a) { c.a = a; return c; }
        internal static readonly Color Gold = new Color(1f, 0.80f, 0.28f, 1f);
        internal static readonly Color PaleGold = new Color(1f, 0.95f, 0.72f, 1f);
        internal static readonly Color Royal = new Color(0.22f, 0.38f, 1f, 1f);
        internal static readonly Color Sky = new Color(0.55f, 0.78f, 1f, 1f);
        internal static readonly Color Crimson = new Color(0.92f, 0.10f, 0.16f, 1f);
        internal static readonly Color DeepCrimson = new Color(0.45f, 0.02f, 0.06f, 1f);
        internal static readonly Color Petal = new Color(1f, 0.62f, 0.82f, 1f);
        internal static readonly Color TraceBlue = new Color(0.45f, 0.82f, 1f, 1f);
    }

    // Component registry; iteration works on a snapshot and skips destroyed entries.
    internal static class FateRegistry<T> where T : Component
    {
        /// <summary>
        /// A static field in a generic class exists once per closed type, so FateRegistry&lt;A&gt;
        /// and FateRegistry&lt;B&gt; keep separate lists. The class itself never adds to or removes
        /// from All.
        /// </summary>
        internal static readonly List<T> All = new List<T>();
        internal static void ForEach(Action<T> a)
        {
            // ToArray copies the list first, so the action can add to or remove from All during
            // the loop without a collection-modified exception. Unity's overloaded == makes
            // destroyed components compare equal to null. Those entries are passed over but stay
            // in All.
            foreach (var item in All.ToArray())
                if (item != null) a(item);
        }
    }

    /// <summary>
    /// Log helpers that add a "[FATE] " prefix and route through Plugin.Log when it is set.
    /// </summary>
    internal static class FateLog
    {
        /// <summary>
        /// Keys are added here and never removed in this class, so the set grows by one entry for
        /// each distinct key.
        /// </summary>
        private static readonly HashSet<string> Seen = new HashSet<string>();
        /// <summary>
        /// HashSet.Add returns false for a key it already holds, so each key logs at most once per
        /// process. Because the key is separate from the message, messages whose text varies can
        /// still share one key. The key is recorded even when Plugin.Log is null, and in that case
        /// nothing is written.
        /// </summary>
        internal static void Once(string key, string message)
        {
            if (Seen.Add(key)) Plugin.Log?.LogInfo("[FATE] " + message);
        }
        /// <summary>
        /// Writes a one-line warning with a caller-supplied label in front of the exception
        /// message.
        /// </summary>
        internal static void Warn(string where, Exception e)
        {
            // Prefers the inner exception's message, which is the useful one when a reflection
            // call wraps the real error in a TargetInvocationException. Only one level is
            // unwrapped, and the stack trace is not written.
            Plugin.Log?.LogWarning("[FATE] " + where + ": " + (e.InnerException ?? e).Message);
        }
    }

    // Per-player state: invulnerability (time based, renewable) and curses that stop healing.
    internal static class FateState
    {
        /// <summary>
        /// Maps playerID to the Time.time at which the state ends. Expired entries are left in
        /// place and simply read as false, until Clear empties both maps.
        /// </summary>
        private static readonly Dictionary<int, float> InvulnerableUntil = new Dictionary<int, float>();
        private static readonly Dictionary<int, float> CursedUntil = new Dictionary<int, float>();

        /// <summary>
        /// Only ever extends a deadline; a shorter grant never cuts a longer one. For example, a 1
        /// s grant at time 10 sets 11. A 0.6 s grant at 10.2 gives 10.8, so 11 is kept, while a 1 s
        /// grant at 10.5 moves it to 11.5.
        /// </summary>
        internal static void SetInvulnerable(Player p, float seconds)
        {
            // A null player, zero seconds or negative seconds leave every deadline unchanged.
            if (p == null || seconds <= 0) return;
            float until = Time.time + seconds;
            float current;
            // TryGetValue fails for a player with no entry yet, so their first grant is always
            // stored.
            if (!InvulnerableUntil.TryGetValue(p.playerID, out current) || current < until)
                InvulnerableUntil[p.playerID] = until;
        }

        /// <summary>
        /// True only while Time.time is still before the stored deadline. Time.time is scaled game
        /// time, so with Time.timeScale at 0 the deadline does not run out.
        /// </summary>
        internal static bool IsInvulnerable(Player p)
        {
            float u;
            // The comparison is strict, so at exactly the deadline the player is no longer
            // invulnerable. A null player or one with no entry reads as false.
            return p != null && InvulnerableUntil.TryGetValue(p.playerID, out u) && Time.time < u;
        }

        /// <summary>
        /// Follows the same extend-only rule as SetInvulnerable on its own map, so overlapping
        /// curses last until the latest deadline.
        /// </summary>
        internal static void Curse(Player p, float seconds)
        {
            if (p == null || seconds <= 0) return;
            float until = Time.time + seconds;
            float current;
            if (!CursedUntil.TryGetValue(p.playerID, out current) || current < until)
                CursedUntil[p.playerID] = until;
        }

        /// <summary>
        /// True while Time.time is before the curse deadline, and false for a null player or one
        /// who was never cursed.
        /// </summary>
        internal static bool IsCursed(Player p)
        {
            float u;
            return p != null && CursedUntil.TryGetValue(p.playerID, out u) && Time.time < u;
        }

        /// <summary>
        /// Wipes every deadline in both maps at once. Without it, a deadline set in one stretch of
        /// play would still apply afterwards to any player with the same playerID.
        /// </summary>
        internal static void Clear()
        {
            InvulnerableUntil.Clear();
            CursedUntil.Clear();
        }
    }
}
