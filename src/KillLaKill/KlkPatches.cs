using System;
using HarmonyLib;
using UnityEngine;

namespace OtherverseCards.Sections.KillLaKill;

/// <summary>
/// The set's shared hooks:
///
/// - damage: the dealer's damage multiplier times the target's Rending multiplier; a hit
///   that counts also adds Rending frays.
/// - movement and cooldown: speed and gun cooldown multipliers.
/// - flight: Shippu replaces the body's own velocity and gravity while flying.
/// </summary>
[HarmonyPatch(typeof(HealthHandler), nameof(HealthHandler.CallTakeDamage))]
internal static class KlkDamagePatch
{
    /// <summary>
    /// __state tells the Postfix whether this hit counted, so frays are only added for hits that
    /// went through.
    /// </summary>
    private static void Prefix(ref Vector2 damage, Player damagingPlayer, CharacterData ___data, out bool __state)
    {
        __state = false;
        try
        {
            // Self-damage and hits with no dealer get no multipliers.
            if (___data == null || damagingPlayer == null || damagingPlayer == ___data.player) return;
            if (damage == Vector2.zero) return;            // repairs and lifesteal are not damage
            // A target that blocked within the last 0.3 seconds is left alone.
            if (___data.block != null && ___data.block.sinceBlock < 0.3f) return; // invincibility frames
            // The two multipliers compound: a 1.6 dealer against a 1.4 target gives 2.24 times the
            // damage.
            var multiplier = KlkPower.Damage(damagingPlayer) * KlkRending.IncomingMultiplier(___data.player);
            if (multiplier != 1f) damage *= multiplier;
            __state = true;
        }
        catch (Exception e) { KlkLog.WarnOnce("dmg", "Damage patch: " + e.Message); }
    }

    private static void Postfix(Player damagingPlayer, CharacterData ___data, bool __state)
    {
        if (!__state) return;   // an invincible target's hit earns no frays either
        try { KlkRending.OnDealt(damagingPlayer, ___data.player); }
        catch (Exception e) { KlkLog.WarnOnce("rend", "Rending: " + e.Message); }
    }
}

[HarmonyPatch(typeof(PlayerMovement), nameof(PlayerMovement.Move))]
internal static class KlkMovePatch
{
    private static void Prefix(ref Vector2 direction, CharacterData ___data)
    {
        // Only horizontal input is scaled, so jumping and falling keep their vanilla speed.
        if (___data == null || direction.x == 0f) return;
        try
        {
            var speed = KlkPower.Speed(___data.player);
            if (speed != 1f) direction.x *= speed;
        }
        catch (Exception e) { KlkLog.WarnOnce("move", "Move patch: " + e.Message); }
    }
}

[HarmonyPatch(typeof(Gun), nameof(Gun.usedCooldown), MethodType.Getter)]
internal static class KlkCooldownPatch
{
    /// <summary>
    /// This runs on every read of the getter, so the multiplier is applied to the result and never
    /// stored back on the gun.
    /// </summary>
    private static void Postfix(Gun __instance, ref float __result)
    {
        if (__instance == null || __instance.player == null) return;
        try
        {
            var cooldown = KlkPower.Cooldown(__instance.player);
            // A multiplier below 1 shortens the cooldown, which means faster fire.
            if (cooldown != 1f) __result *= cooldown;
        }
        catch (Exception e) { KlkLog.WarnOnce("cd", "Cooldown patch: " + e.Message); }
    }
}

/// <summary>
/// While Shippu is flying, the player's velocity is the jet's: steered and held levitating
/// before the body's own movement runs.
/// </summary>
[HarmonyPatch(typeof(PlayerVelocity), "FixedUpdate")]
internal static class KlkFlightPatch
{
    private static void Prefix(ref Vector2 ___velocity, bool ___simulated, bool ___isKinematic, CharacterData ___data)
    {
        // FlyingCount is checked first so the per-tick GetComponent call is skipped whenever
        // nobody is flying.
        if (KlkShippu.FlyingCount == 0 || ___data == null) return;
        try
        {
            // Bodies that are dead, frozen or kinematic keep their own physics.
            if (!___data.isPlaying || !___simulated || ___isKinematic) return;
            var s = ___data.GetComponent<KlkShippu>();
            if (s != null && s.OwnerFlying) s.PrePhysics(ref ___velocity);
        }
        catch (Exception e) { KlkLog.WarnOnce("fly", "Flight patch: " + e.Message); }
    }
}

/// <summary>
/// While Shippu is flying, the body's own gravity steps aside.
/// </summary>
[HarmonyPatch(typeof(Gravity), "FixedUpdate")]
internal static class KlkGravityPatch
{
    /// <summary>
    /// Returning false skips the vanilla gravity step for this tick.
    /// </summary>
    private static bool Prefix(CharacterData ___data)
    {
        if (KlkShippu.FlyingCount == 0 || ___data == null) return true;
        var s = ___data.GetComponent<KlkShippu>();
        // Gravity only stands aside for a player who is flying.
        return s == null || !s.OwnerFlying;
    }
}
