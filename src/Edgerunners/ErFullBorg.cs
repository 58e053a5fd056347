/*
 * Counts the owner's shots through the held gun's ShootPojectileAction and launches a missile
 * salvo every few counted shots. The handler is moved to a new gun at Start and on a check every
 * 30 frames, and removed on destroy. OnShoot acts only for the local, living owner and opens a
 * short window that absorbs the rest of a burst, so a burst counts as one shot. Salvo picks the
 * nearest hittable player within 40 units, reserves a block of missile ids and hands the salvo to
 * ErLauncher locally and on other clients. A Harmony prefix on HealthHandler.DoDamage scales
 * damage taken by any player holding this component.
 */
using System;
using OtherverseCards.Util;
using UnboundLib;
using UnityEngine;

namespace OtherverseCards.Sections.Edgerunners
{
    /// <summary>
    /// Full Borg: every few shots (a volley counts once) a shoulder missile salvo launches toward
    /// the owner's aim, seeking the nearest hittable enemy. The holder's damage taken is scaled.
    /// </summary>
    public class ErFullBorg : Core.Technique
    {
        internal const string CardName = "Full Borg";

        internal static int Shots
        {
            // Clamped to 2 to 8 whatever the config holds.
            get { return Mathf.Clamp(ErFinaleConfig.FbShots.Value, 2, 8); }
        }

        internal static int Missiles
        {
            get { return Mathf.Clamp(ErFinaleConfig.FbMissiles.Value, 1, 6); }
        }

        private Gun boundGun;
        private int shots;
        private float windowUntil;
        /// <summary>
        /// Shared by all instances; each salvo takes count consecutive ids starting here.
        /// </summary>
        private static int nextId = 1000000;

        internal static void ResetAll()
        {
            foreach (var t in FindObjectsOfType<ErFullBorg>()) t.shots = 0;
        }

        private void Start()
        {
            Bind();
        }

        private void Update()
        {
            // Checks every 30 frames whether the held gun changed.
            if (Time.frameCount % 30 == 0) Bind();
        }

        private void Bind()
        {
            Gun g = Gun;
            if (g == boundGun) return;
            // Detaches from the old gun before attaching, so the handler is never registered twice
            // or left on a dropped gun.
            Unbind();
            boundGun = g;
            if (boundGun != null) boundGun.ShootPojectileAction += OnShoot;
        }

        private void Unbind()
        {
            if (boundGun != null) boundGun.ShootPojectileAction -= OnShoot;
            boundGun = null;
        }

        private void OnDestroy()
        {
            Unbind();
        }

        private void OnShoot(GameObject bullet)
        {
            try
            {
                // Bullets inside the current window are not counted at all.
                if (!IsLocal || !Alive || boundGun == null || Time.time < windowUntil) return;

                // A volley (bursts over time) counts once; bullets fired inside its window belong
                // to that same volley.
                float tail = Mathf.Max(0, boundGun.bursts - 1) * Mathf.Max(0f, boundGun.timeBetweenBullets);
                // Example: 3 bursts 0.1 s apart give a window of 0.05 + 0.2 = 0.25 s from the
                // first bullet.
                windowUntil = Time.time + 0.05f + tail;

                // With Shots at 4, the fourth counted shot fires the salvo and resets the counter.
                if (++shots < Shots) return;
                shots = 0;
                Salvo();
            }
            catch (Exception e)
            {
                ErLog.Warn("borg", "Full Borg salvo failed: " + e.Message);
            }
        }

        private void Salvo()
        {
            int count = Missiles;
            Vector2 dir = AimOwner();
            Vector2 c = (Vector2)transform.position;
            Player target = null;
            // Only players closer than 40 units are candidates; with none the salvo has no target
            // and seekID is -1.
            float closest = 40f;
            if (PlayerManager.instance != null)
            {
                foreach (Player p in PlayerManager.instance.players)
                {
                    if (!ErNet.Hittable(player, p)) continue;
                    float d = Vector2.Distance(c, (Vector2)p.transform.position);
                    if (d < closest) { closest = d; target = p; }
                }
            }

            int first = nextId;
            nextId += count;
            int seekID = target != null ? target.playerID : -1;
            float radius = Players.Radius(player) * 0.9f;
            Vector2 hitNormal;
            float travel = Core.Technique.CastTerrain(c, Vector2.up, radius, out hitNormal);
            // The launch point is one body radius above the centre, or 0.06 short of a ceiling
            // found closer than that, so missiles do not start inside terrain.
            Vector2 launch = c + Vector2.up * (travel < radius ? Mathf.Max(0f, travel - 0.06f) : radius);
            // Called here first, then sent to others with the same ids, target and launch values.
            ErLauncher.RPCA_ErSalvo(player.playerID, first, count, seekID, launch.x, launch.y, dir.x, dir.y);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(ErLauncher), nameof(ErLauncher.RPCA_ErSalvo),
                    player.playerID, first, count, seekID, launch.x, launch.y, dir.x, dir.y);

            ErLog.First("borg", $"Full Borg fired its first shoulder salvo ({count} missiles, " +
                                $"target {(target != null ? target.playerID.ToString() : "none")}).");
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(HealthHandler), "DoDamage")]
    internal static class ErFullBorgArmorPatch
    {
        [HarmonyLib.HarmonyPriority(HarmonyLib.Priority.Normal)]
        private static void Prefix(CharacterData ___data, ref Vector2 damage, bool __runOriginal)
        {
            // Skipped when another prefix has cancelled the original call, or when the damage is
            // zero.
            if (!__runOriginal || ___data == null || damage == Vector2.zero) return;
            try
            {
                // The scale is clamped to 0.1 to 2; a value of 0.7 turns 100 damage into 70.
                if (___data.GetComponent<ErFullBorg>() != null)
                    damage = damage * Mathf.Clamp(ErFinaleConfig.FbTaken.Value, 0.1f, 2f);
            }
            catch (Exception e)
            {
                ErLog.Warn("borgarmor", "Full Borg armour: " + e.Message);
            }
        }
    }
}
