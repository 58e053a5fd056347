using HarmonyLib;
using OtherverseCards.Util;
using System;
using System.Reflection;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace OtherverseCards.Sections.Fate
{
    /// <summary>
    /// Fate's networked helpers: knockback, healing and block-ignoring damage.
    /// The caller always applies locally and sends to everyone else; knockback
    /// is only applied by the client that owns the target (`IsLocal`).
    /// </summary>
    public static class FateNet
    {
        #region Knockback
        internal static readonly FieldInfo VelocityField =
            AccessTools.Field(typeof(PlayerVelocity), "velocity");

        /// <summary>Set the target's velocity to the push plus up to 8 units of
        /// the speed it already had along the push. With `add`, the push is
        /// added to the current velocity instead.</summary>
        internal static void Launch(Player target, Vector2 velocity, float flying, bool add)
        {
            // A null target is dropped before anything is sent, so no client receives an RPC for
            // it.
            if (target == null) return;
            // The caller applies the launch itself first; RPC_Others never echoes back to the
            // sender.
            FateLaunch(target.playerID, velocity.x, velocity.y, flying, add);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(FateNet), nameof(FateLaunch),
                    target.playerID, velocity.x, velocity.y, flying, add);
        }

        [UnboundRPC]
        public static void FateLaunch(int playerID, float vx, float vy, float flying, bool add)
        {
            Player target = Players.ById(playerID);
            // Velocity is written only by the client that owns the target, so a remote copy cannot
            // overwrite the owner's physics.
            if (target == null || target.data == null || target.data.dead || !Players.IsLocal(target.data))
                return;
            if (target.data.block != null && target.data.block.IsBlocking())
                return; // blocking cancels displacement, like a normal Block
            try
            {
                if (VelocityField != null && target.data.playerVel != null)
                {
                    Vector2 current = (Vector2)VelocityField.GetValue(target.data.playerVel);
                    Vector2 delta = new Vector2(vx, vy);
                    Vector2 next;
                    if (add)
                    {
                        next = current + delta;
                    }
                    else
                    {
                        // Keeps only the part of the current velocity that already points along
                        // the push, floored at 0. Example: push (10,0) while moving at (12,5)
                        // gives existing 12, capped to 8, so next is (18,0).
                        float existing = delta.sqrMagnitude > 1e-4f
                            ? Mathf.Max(0f, Vector2.Dot(current, delta.normalized)) : 0f;
                        // A push shorter than 0.01 units skips normalizing and replaces the
                        // velocity outright.
                        next = delta + (delta.sqrMagnitude > 1e-4f
                            ? delta.normalized * Mathf.Min(existing, 8f) : Vector2.zero);
                    }
                    VelocityField.SetValue(target.data.playerVel, next);
                }
                // flyingFor only grows, so a shorter launch never cuts an active flying window.
                if (flying > 0f && target.data.healthHandler != null)
                    target.data.healthHandler.flyingFor = Mathf.Max(
                        target.data.healthHandler.flyingFor, flying);
            }
            catch (Exception e) { FateLog.Warn("Launch", e); }
        }
        #endregion

        #region Healing
        internal static void Heal(Player target, float amount)
        {
            // Zero or negative amounts are ignored so this can never turn into damage.
            if (target == null || amount <= 0f) return;
            FateHeal(target.playerID, amount);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(FateNet), nameof(FateHeal),
                    target.playerID, amount);
        }

        [UnboundRPC]
        public static void FateHeal(int playerID, float amount)
        {
            Player target = Players.ById(playerID);
            if (target == null || target.data == null || target.data.dead
                || target.data.healthHandler == null)
                return;
            // Goes through HealthHandler.Heal, so Curse can still block it on each client.
            target.data.healthHandler.Heal(amount);
        }
        #endregion

        #region Unblockable damage
        /// <summary>
        /// Damage that a held Block cannot absorb. The damage vector points along
        /// `dir` (up if `dir` is zero) and is applied on every client with
        /// `ignoreBlock` set.
        /// </summary>
        internal static void DamageNoBlock(Player target, Player dealer, Vector2 dir, float damage)
        {
            if (target == null || damage <= 0f) return;
            // The damage vector carries the damage as its length. Example: dir (3,4) with damage
            // 20 gives (12,16).
            Vector2 d = dir.sqrMagnitude > 1e-4f ? dir.normalized : Vector2.up;
            // -1 stands for no dealer; Players.ById then resolves it on the receiving side.
            int dealerID = dealer != null ? dealer.playerID : -1;
            FateUnblockable(target.playerID, dealerID, d.x * damage, d.y * damage);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(FateNet), nameof(FateUnblockable),
                    target.playerID, dealerID, d.x * damage, d.y * damage);
        }

        [UnboundRPC]
        public static void FateUnblockable(int playerID, int dealerID, float dx, float dy)
        {
            Player target = Players.ById(playerID);
            if (target == null || target.data == null || target.data.dead
                || target.data.healthHandler == null)
                return;
            try
            {
                // Each client applies the hit itself from the same vector, at the target's current
                // position.
                target.data.healthHandler.TakeDamage(new Vector2(dx, dy), target.transform.position,
                    null, Players.ById(dealerID), true, true);
            }
            catch (Exception e) { FateLog.Warn("Unblockable damage", e); }
        }
        #endregion
    }
}
