/*
 * Boosts the damage of bullets fired while a Shinra-Koketsu holder is synced, and turns their
 * enemy hits into a heal. Bullets are handled in two steps. When a bullet gets its stats, a Gun
 * postfix multiplies its ProjectileHit damage by KlkShinra.DamageMult and tags it with
 * KlkSyncBullet. When a tagged bullet hits an enemy, a ProjectileHit postfix computes a capped
 * heal and runs KlkShinra.RPCA_KlkSyncHeal locally and on the other clients. KlkFinale holds the
 * card names, binds the config, builds the three cards and clears shared state at battle start and
 * point end.
 */
using HarmonyLib;
using OtherverseCards.Util;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;

namespace OtherverseCards.Sections.KillLaKill
{
    [HarmonyPatch(typeof(Gun), "ApplyProjectileStats")]
    internal static class KlkFinaleBulletPatch
    {
        private static void Postfix(Gun __instance, GameObject obj)
        {
            if (obj == null || __instance == null || __instance.player == null) return;
            try
            {
                KlkShinra shinra = __instance.player.GetComponent<KlkShinra>();
                if (shinra == null || !shinra.Synced) return;

                // The tag check means the damage multiplier is applied at most once to a given
                // projectile object, even if this postfix runs on it again.
                if (obj.GetComponent<KlkSyncBullet>() != null) return;

                ProjectileHit ph = obj.GetComponent<ProjectileHit>();
                if (ph != null) ph.damage *= KlkShinra.DamageMult(__instance.player);
                obj.AddComponent<KlkSyncBullet>();
            }
            catch (System.Exception e) { KlkLog.WarnOnce("syncbullet", "Shinra-Koketsu bullet: " + e.Message); }
        }
    }

    [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    internal static class KlkFinaleHitPatch
    {
        [HarmonyPriority(Priority.Last)]
        private static void Prefix(bool __runOriginal, out bool __state) { __state = __runOriginal; }

        private static void Postfix(ProjectileHit __instance, bool ___hasControl, Vector2 hitPoint, int viewID, bool wasBlocked, bool __state)
        {
            // Only the client with control of the bullet goes on, so the heal is computed once and
            // then broadcast. Skipped hits, a viewID of -1 (no view to look up) and blocked hits
            // give nothing.
            if (!__state || !___hasControl || __instance == null || viewID == -1 || wasBlocked) return;
            try
            {
                if (__instance.GetComponent<KlkSyncBullet>() == null) return;

                Player shooter = __instance.ownPlayer;
                PhotonView view = PhotonView.Find(viewID);
                Player hit = view != null ? view.GetComponent<Player>() : null;
                // Self-hits and teammates give no heal.
                if (shooter == null || hit == null || hit == shooter || hit.teamID == shooter.teamID) return;

                // A target that blocked less than 0.3 s ago also gives no heal.
                if (hit.data != null && hit.data.block != null && hit.data.block.sinceBlock < 0.3f) return;

                float dealt = __instance.damage * Mathf.Max(0f, __instance.dealDamageMultiplierr);
                // Example: damage 55 with multiplier 1 gives dealt 55; a share of 0.3 gives 16.5,
                // which is under the cap of 40. Damage 200 gives 60, which is cut to 40. A
                // negative share or cap becomes 0.
                float heal = Mathf.Min(Mathf.Max(0f, KlkFinaleConfig.ShHealCap.Value), dealt * Mathf.Clamp01(KlkFinaleConfig.ShHeal.Value));
                KlkShinra.RPCA_KlkSyncHeal(shooter.playerID, heal, hitPoint.x, hitPoint.y);
                // The other clients get the same shooter ID, amount and position, so they run the
                // call with the same values as this client.
                if (Players.Networked) NetworkingManager.RPC_Others(typeof(KlkShinra), nameof(KlkShinra.RPCA_KlkSyncHeal),
                    shooter.playerID, heal, hitPoint.x, hitPoint.y);
                KlkLog.Once("syncheal", "Shinra-Koketsu synchronized hit healed for the first time (" + heal.ToString("0") + ").");
            }
            catch (System.Exception e) { KlkLog.WarnOnce("synchit", "Shinra-Koketsu hit: " + e.Message); }
        }
    }

    /* naming, configuration and lifecycle of the three cards */
    internal static class KlkFinale
    {
        internal const string Kisaragi = "Senketsu Kisaragi";
        internal const string Shinra = "Shinra-Koketsu";
        internal const string Scourge = "Scourge Regalia";

        internal static void BindConfig(BepInEx.Configuration.ConfigFile cfg)
        {
            KlkFinaleConfig.Bind(cfg);
            OtherverseCards.Core.CardGate.RequireAny(Kisaragi, "Kamui");
        }

        internal static void Build()
        {
            CustomCard.BuildCard<KlkKisaragiCard>();
            CustomCard.BuildCard<KlkShinraCard>();
            CustomCard.BuildCard<KlkScourgeCard>();
        }

        internal static void OnBattleStart() { Reset(); }
        internal static void OnPointEnd() { Reset(); }

        /// <summary>
        /// Reset runs at both battle start and point end, so needle, Shinra and Scourge state never
        /// carries into the next point.
        /// </summary>
        private static void Reset()
        {
            KlkNeedle.ClearAll();
            KlkShinra.ResetAll();
            KlkScourge.ResetAll();
        }
    }
}
