/*
 * Combines the KILL LA KILL bonuses into damage, speed and cooldown multipliers from a player's
 * KlkKamui and KlkRally components. KlkNet sends launches and silences to every client through
 * RPCs. A launch is applied only on the client that owns the target, while a silence is applied on
 * every client that receives it.
 */
using UnityEngine;
using OtherverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using System.Reflection;
using HarmonyLib;

namespace OtherverseCards.Sections.KillLaKill
{
    internal static class KlkPower
    {
        /// <summary>
        /// A null player gets 1. An awake Kamui multiplies by KamuiDamage, and Rally multiplies by
        /// 1 + Power. For example, 1.5 with a Power of 0.4 gives 2.1.
        /// </summary>
        internal static float Damage(Player p)
        {
            if (p == null) return 1f;
            float s = 1f;
            KlkKamui k = p.GetComponent<KlkKamui>();
            if (k != null && k.IsAwake) s *= Mathf.Max(0f, KlkConfig.KamuiDamage.Value);
            KlkRally r = p.GetComponent<KlkRally>();
            if (r != null) s *= 1f + r.Power;
            return s;
        }

        internal static float Speed(Player p)
        {
            if (p == null) return 1f;
            float s = 1f;
            KlkKamui k = p.GetComponent<KlkKamui>();
            // The Kamui speed factor has a floor of 0.1, so an awake Kamui never stops movement
            // completely.
            if (k != null && k.IsAwake) s *= Mathf.Max(0.1f, KlkConfig.KamuiSpeed.Value);
            KlkRally r = p.GetComponent<KlkRally>();
            // Only a share of Rally power affects speed. For example, a Power of 0.4 with a share
            // of 0.5 gives ×1.2.
            if (r != null) s *= 1f + r.Power * Mathf.Max(0f, KlkConfig.RallySpeedShare.Value);
            return s;
        }

        internal static float Cooldown(Player p)
        {
            if (p == null) return 1f;
            KlkRally r = p.GetComponent<KlkRally>();
            if (r == null) return 1f;
            // Returns a factor that shrinks as power grows. For example, a Power of 0.4 with a
            // share of 0.5 gives 1/1.2, about 0.83, and a share of 0 gives 1.
            return 1f / (1f + r.Power * Mathf.Max(0f, KlkConfig.RallyFireRateShare.Value));
        }
    }

    // -------------------------------------------------------- Networked physics
    // Velocity and statuses live on the local authority, so other clients RPC this over.
    public static class KlkNet
    {
        /// <summary>
        /// Reads the private "velocity" field by reflection. A null result is checked at the point
        /// of use.
        /// </summary>
        internal static readonly FieldInfo VelocityField = AccessTools.Field(typeof(PlayerVelocity), "velocity");

        internal static void Launch(Player target, Vector2 v)
        {
            if (target == null) return;
            KlkRpcLaunch(target.playerID, v.x, v.y);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(KlkNet), nameof(KlkRpcLaunch), target.playerID, v.x, v.y);
        }

        [UnboundRPC]
        public static void KlkRpcLaunch(int playerID, float vx, float vy)
        {
            Player target = Players.ById(playerID);
            if (target == null || target.data == null || target.data.dead) return;
            // Only the client that owns the target writes its velocity. All other receivers return
            // here.
            if (!Players.IsLocal(target.data)) return;
            if (target.data.block != null && target.data.block.sinceBlock < 0.3f) return;
            try
            {
                if (VelocityField != null && target.data.playerVel != null)
                {
                    Vector2 current = (Vector2)VelocityField.GetValue(target.data.playerVel);
                    Vector2 push = new Vector2(vx, vy);
                    // The push replaces the current velocity, and up to 8 units of motion already
                    // heading along the push are added back. For example, with (6,0) pushed by
                    // (10,0) the result is (16,0), while (20,0) gives (18,0).
                    float into = Mathf.Max(0f, Vector2.Dot(current, push.normalized));
                    VelocityField.SetValue(target.data.playerVel, push + push.normalized * Mathf.Min(into, 8f));
                }
                // Airborne time is raised to at least 0.5s and is never shortened.
                if (target.data.healthHandler != null) target.data.healthHandler.flyingFor = Mathf.Max(target.data.healthHandler.flyingFor, 0.5f);
            }
            catch (System.Exception e) { KlkLog.WarnOnce("launch", "Launch failed: " + e.Message); }
        }

        internal static void Silence(Player target, float seconds)
        {
            if (target == null || seconds <= 0f) return;
            KlkRpcSilence(target.playerID, seconds);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(KlkNet), nameof(KlkRpcSilence), target.playerID, seconds);
        }

        [UnboundRPC]
        public static void KlkRpcSilence(int playerID, float seconds)
        {
            Player target = Players.ById(playerID);
            // Unlike a launch, the silence has no local-owner check, so every receiving client
            // applies it.
            if (target == null || target.data == null || target.data.dead || target.data.silenceHandler == null) return;
            try { target.data.silenceHandler.RPCA_AddSilence(seconds); }
            catch (System.Exception e) { KlkLog.WarnOnce("silence", "Silence failed: " + e.Message); }
        }
    }
}
