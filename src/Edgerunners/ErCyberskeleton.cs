/*
 * Turns a landing by the local player into a slam when the fall was long and fast enough. Update
 * notes when the player left the ground and the vertical speed on each airborne frame. On the
 * landing frame it checks air time, fall speed, cooldown and life, then maps the fall speed above
 * the minimum to a power from 0 to 1. Slam uses that power to damage and launch every hittable,
 * non-blocking player in reach, can reload the gun, and calls RPCA_ErSlam locally and on the other
 * clients so each one plays the sound, shake and visuals.
 */
using System;
using System.Reflection;
using HarmonyLib;
using OtherverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace OtherverseCards.Sections.Edgerunners
{
    /// <summary>
    /// Cyberskeleton: a landing after enough air time and fall speed is a body slam whose power
    /// scales with the impact speed. It damages and launches nearby enemies, can reload the gun,
    /// and is shown to every client.
    /// </summary>
    public class ErCyberskeleton : Core.Technique
    {
        internal const string CardName = "Cyberskeleton";

        /// <summary>
        /// AccessTools.Field returns null when the field is not found; Reload then skips its
        /// full-magazine check.
        /// </summary>
        private static readonly FieldInfo CurrentAmmoField =
            AccessTools.Field(typeof(GunAmmo), "currentAmmo");

        /// <summary>
        /// Starts true so the first grounded frame is not taken as a landing.
        /// </summary>
        private bool wasGrounded = true;
        private float airborneSince;
        /// <summary>
        /// Overwritten on each airborne frame, so at landing it holds the speed of the last frame
        /// before touching down; negative while falling.
        /// </summary>
        private float lastAirVy;
        /// <summary>
        /// Slams are refused before this time; RearmAll sets it to 0 on every instance.
        /// </summary>
        private float readyAt;

        internal static void RearmAll()
        {
            foreach (var t in FindObjectsOfType<ErCyberskeleton>()) t.readyAt = 0;
        }

        private void OnDisable()
        {
            // Grounded on disable: re-enabling can never fire a phantom slam.
            wasGrounded = true;
        }

        private void Update()
        {
            // Only the owning client detects landings; other clients see the slam through
            // RPCA_ErSlam.
            if (data == null || !IsLocal) return;

            if (!data.isGrounded)
            {
                // Stamped only on the grounded-to-airborne change, so air time counts from
                // take-off.
                if (wasGrounded) airborneSince = Time.time;
                wasGrounded = false;
                lastAirVy = ErNet.Velocity(data).y;
                return;
            }

            // Still grounded from the previous frame, so this is not a landing.
            if (wasGrounded) return;
            wasGrounded = true;

            float air = Time.time - airborneSince;
            float fall = -lastAirVy;
            float minImpact = Mathf.Max(0f, ErFinaleConfig.SkMinImpact.Value);
            // The landing has already been consumed above, so a landing that fails these checks
            // can never fire later.
            if (!Alive || air < Mathf.Max(0f, ErFinaleConfig.SkMinAir.Value) || fall < minImpact || Time.time < readyAt) return;
            // Example: with a minimum impact of 10 and a fall speed of 22.5, power is (22.5 - 10)
            // / 25 = 0.5; 25 or more above the minimum gives full power.
            Slam(Mathf.Clamp01((fall - minImpact) / 25f));
        }

        private void Slam(float power)
        {
            readyAt = Time.time + Mathf.Max(0.5f, ErFinaleConfig.SkCooldown.Value);
            // At full power the radius grows 1.3 times and the damage 1.5 times; at power 0.5 a
            // radius of 4 becomes 4.6.
            float radius = Mathf.Max(0.5f, ErFinaleConfig.SkSlamRadius.Value) * (1f + 0.3f * power);
            float damage = ErMelee.Damage(player, ErFinaleConfig.SkSlamDamage.Value) * (1f + 0.5f * power);
            float launch = Mathf.Max(0f, ErFinaleConfig.SkSlamLaunch.Value);
            // The centre sits below the body, 0.8 of the player's radius down.
            Vector2 center = (Vector2)transform.position + Vector2.down * Players.Radius(player) * 0.8f;

            int hit = 0;
            if (PlayerManager.instance != null)
            {
                foreach (Player other in PlayerManager.instance.players)
                {
                    // Blocking players are skipped entirely, taking neither damage nor knockback.
                    if (!ErNet.Hittable(player, other) || ErNet.Blocking(other)) continue;
                    Vector2 delta = (Vector2)other.transform.position - center;
                    float dist = delta.magnitude;
                    // Reach adds the target's own radius, so a body whose edge is inside the
                    // circle is hit.
                    if (dist > radius + Players.Radius(other)) continue;
                    // Falloff runs from 1 at the centre to 0.6 at the rim; a target at half the
                    // radius gets 0.8 of damage and launch.
                    float falloff = Mathf.Lerp(1f, 0.6f, Mathf.Clamp01(dist / radius));
                    // A target almost on the centre has no usable direction, so it is pushed
                    // straight up.
                    Vector2 dir = dist > 0.05f ? delta / dist : Vector2.up;
                    HealthHandler h = other.data.healthHandler;
                    if (h != null)
                    {
                        h.CallTakeDamage(dir * damage * falloff, other.transform.position, null, player, true);
                    }
                    // The outward direction is mixed with a larger upward part before normalising,
                    // so hit players are thrown up and away.
                    ErNet.Knock(other, (dir * 0.6f + Vector2.up * 0.8f).normalized * launch * falloff, 0.45f);
                    hit++;
                }
            }

            if (ErFinaleConfig.SkReload.Value) Reload();

            // Runs here first, then on the other clients when networked, so every client shows the
            // slam once.
            RPCA_ErSlam(player.playerID, center.x, center.y, radius);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(ErCyberskeleton), nameof(RPCA_ErSlam), player.playerID, center.x, center.y, radius);

            ErLog.First("slam", $"Cyberskeleton slam fired for the first time (radius {radius:0.0}, {hit} enemies hit).");
        }

        private void Reload()
        {
            try
            {
                Gun g = Gun;
                GunAmmo ammo = g != null ? g.GetComponentInChildren<GunAmmo>() : null;
                if (ammo == null) return;
                // Returns only when the magazine is full and no reload is under way; in every
                // other case ReloadAmmo(true) is called.
                if (CurrentAmmoField != null && (int)CurrentAmmoField.GetValue(ammo) >= ammo.maxAmmo && !g.isReloading) return;
                ammo.ReloadAmmo(true);
            }
            catch (Exception e)
            {
                ErLog.Warn("slamreload", "Cyberskeleton reload failed: " + e.Message);
            }
        }

        [UnboundRPC]
        public static void RPCA_ErSlam(int ownerID, float x, float y, float radius)
        {
            Player owner = Players.ById(ownerID);
            Vector2 c = new Vector2(x, y);
            Sfx.Play("er_slam", 0.95f, UnityEngine.Random.Range(0.94f, 1.04f));
            Core.Fx.Shake(Vector2.down * 2.2f);
            // Sound and shake play even when the owner's body is hidden; only the visuals are
            // skipped. An unknown owner id still draws them.
            if (owner != null && !Core.BodyVisibility.Visible(owner)) return;

            Core.Fx.Flash(c, radius * 1.6f, ErColors.A(ErColors.Chrome, 0.85f), 0.16f);
            Core.Fx.Ring(c, 0.4f, radius * 2f, ErColors.A(ErColors.Cyan, 0.9f), 0.3f);
            Core.Fx.Ring(c, 0.2f, radius * 1.3f, ErColors.A(ErColors.Yellow, 0.8f), 0.22f);
            Core.Fx.Sparks(c, Vector2.right, 20f, 9, 8f, 18f, ErColors.Chrome, 0.32f, 0.13f);
            Core.Fx.Sparks(c, Vector2.left, 20f, 9, 8f, 18f, ErColors.Chrome, 0.32f, 0.13f);
            // Chrome sparks and a puff of dust.
            Core.Fx.Sparks(c, Vector2.up, 70f, 12, 3f, 9f, new Color(0.62f, 0.60f, 0.58f, 0.70f), 0.50f, 0.20f);

            Sprite shock = Core.Fx.Sprite("er_shock", 0.5f, 0.5f);
            if (shock != null)
            {
                Core.Fx.Spawn(shock, c + Vector2.right * 0.6f, 0f, 0.8f, radius * 0.9f,
                    ErColors.A(ErColors.Cyan, 0.9f), 0.25f, 15);
                Core.Fx.Spawn(shock, c + Vector2.left * 0.6f, 180f, 0.8f, radius * 0.9f,
                    ErColors.A(ErColors.Cyan, 0.9f), 0.25f, 15);
            }
            ErNet.PushBoxes(c, Vector2.up, radius * 1.4f, -1f, 20f);
        }
    }
}
