using System;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using OtherverseCards.Core;
using OtherverseCards.Util;

namespace OtherverseCards.Sections.Edgerunners
{
    /// <summary>
    /// Gun.ApplyProjectileStats runs once per projectile — for pellets, once
    /// per pellet — right as it is stamped with its stats. That is the one
    /// place that sees both the shooter (gun.player) and the randomSeed: the
    /// authority's seed is synced to every client, so a crit rolled here
    /// lines up on all screens.
    /// </summary>
    [HarmonyPatch(typeof(Gun), nameof(Gun.ApplyProjectileStats))]
    internal static class ErBulletSetupPatch
    {
        private static void Postfix(Gun __instance, GameObject obj, float randomSeed)
        {
            if (obj == null || __instance == null) return;
            Player owner = __instance.player;
            if (owner == null) return;

            try
            {
                // Kiroshi Optics: one roll against the stacked crit chance.
                if (owner.GetComponent<ErKiroshi>() != null)
                {
                    float chance = ErKiroshi.Chance(owner);
                    if (chance > 0f && ErKiroshi.Roll(randomSeed, 51223u) < chance)
                    {
                        var hit = obj.GetComponent<ProjectileHit>();
                        // The multiplier is floored at 0 so a negative config value cannot turn
                        // the hit into a heal.
                        if (hit != null) hit.damage *= Mathf.Max(0f, ErConfig.KiroshiCritMult.Value);
                        // The check guards against adding a second glow if the projectile is set
                        // up more than once.
                        if (obj.GetComponent<ErCritBullet>() == null) obj.AddComponent<ErCritBullet>().Init();
                        ErLog.First("crit", "Kiroshi Optics rolled a crit for the first time.");
                    }
                }

                // Smart Gun Link: the bullet picks its target from its own flight.
                if (owner.GetComponent<ErSmartLink>() != null && obj.GetComponent<ErSmartBullet>() == null)
                {
                    obj.AddComponent<ErSmartBullet>().Init(owner);
                    ErLog.First("smart", "Smart Gun Link homing attached to a bullet for the first time.");
                }
            }
            catch (Exception e)
            {
                ErLog.Warn("bulletsetup", "Bullet setup: " + e.Message);
            }
        }
    }

    /// <summary>
    /// RPCA_DoHit runs on every client when a bullet hits, and it carries who
    /// was hit, at what velocity, and whether the shot was blocked. Crit
    /// feedback plays everywhere; Short Circuit only on the client that
    /// controls the bullet.
    /// </summary>
    [HarmonyPatch(typeof(ProjectileHit), nameof(ProjectileHit.RPCA_DoHit))]
    internal static class ErBulletHitPatch
    {
        private static void Postfix(ProjectileHit __instance, bool ___hasControl,
            Vector2 hitPoint, Vector2 vel, int viewID, bool wasBlocked)
        {
            // Runs on every client; a blocked hit gets no crit cue and no zap.
            if (__instance == null || viewID == -1 || wasBlocked) return;

            try
            {
                Player owner = __instance.ownPlayer;
                if (owner == null) return;

                bool critBullet = __instance.GetComponent<ErCritBullet>() != null;
                // Short Circuit is looked up only on the controlling client, so its damage and RPC
                // fire once per hit.
                var shortCircuit = ___hasControl ? owner.GetComponent<ErShortCircuit>() : null;
                if (!critBullet && shortCircuit == null) return;

                var target = PhotonView.Find(viewID)?.GetComponent<Player>();
                if (target == null || target == owner || target.teamID == owner.teamID) return;

                // Crit feedback: damage is already boosted, add the cue.
                if (critBullet)
                {
                    Vector2 dir = vel.sqrMagnitude > 0.01f ? vel.normalized : Vector2.right;
                    var pop = Fx.Sprite("er_crit");
                    if (pop != null) Fx.Spawn(pop, hitPoint + Vector2.up * 0.8f, 0f, 0.8f, 1.4f, Color.white, 0.4f);
                    Fx.Star(hitPoint, 1.4f, ErColors.Yellow, 0.25f);
                    Fx.Sparks(hitPoint, dir, 80f, 8, 6f, 14f, ErColors.Yellow, 0.25f, 0.12f);
                    Sfx.Play("er_crit", 0.6f, UnityEngine.Random.Range(0.95f, 1.1f));
                }

                // A target already blocking shrugs off the zap, the same rule Blackwall Gateway
                // uses.
                if (shortCircuit != null && !ErNet.Blocking(target))
                {
                    shortCircuit.OnHit(owner, target);
                }
            }
            catch (Exception e)
            {
                ErLog.Warn("bullethit", "Bullet hit: " + e.Message);
            }
        }
    }
}
