using System;
using System.Collections.Generic;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using OtherverseCards.Cards;
using OtherverseCards.Core;
using OtherverseCards.Util;

namespace OtherverseCards.Sections.Edgerunners
{
    /// <summary>
    /// Kiroshi Optics — critical hits. Each copy on you adds to the chance
    /// that a bullet you fire hits harder and sparks gold; the chance is capped.
    /// </summary>
    public class ErKiroshi : MonoBehaviour
    {
        internal const string CardName = "Kiroshi Optics";

        internal static float Chance(Player owner)
        {
            int copies = Copies.Of<ErKiroshi>(owner);
            if (copies <= 0) return 0f;
            // Per-copy chance times copies, capped by the max, then kept within 0..1. For example,
            // a per-copy chance of 0.1 with 4 copies and a max of 0.3 gives 0.3.
            return Mathf.Clamp01(Mathf.Min(Mathf.Max(0f, ErConfig.KiroshiCritChance.Value) * copies, Mathf.Clamp01(ErConfig.KiroshiCritMax.Value)));
        }

        /// <summary>A 0..1 roll hashed from a bullet's synced seed and a salt, the same on every client.</summary>
        internal static float Roll(float seed, uint salt)
        {
            unchecked
            {
                // The float's bit pattern is hashed instead of its value, so equal seeds give
                // equal rolls on every client. unchecked lets the multiplies wrap modulo 2^32.
                uint h = (uint)BitConverter.ToInt32(BitConverter.GetBytes(seed), 0) ^ salt * 0x9E3779B9u;
                h = (h ^ (h >> 16)) * 0x7FEB352Du;
                h = (h ^ (h >> 15)) * 0x846CA68Bu;
                // Keeps the low 24 bits and divides by 2^24, giving a value in [0, 1) that never
                // reaches 1, so a chance of 1 always crits.
                return ((h ^ (h >> 16)) & 0xFFFFFFu) / 16777216f;
            }
        }
    }

    /// <summary>A bullet the Kiroshi crit roll promoted — it hits harder and sparks.</summary>
    public class ErCritBullet : MonoBehaviour
    {
        private SpriteRenderer glow;

        internal void Init()
        {
            glow = Fx.MakeSprite("OV_ErCritGlow", Visuals.GlowSprite, ErColors.A(ErColors.Yellow, 0.85f), 16, transform);
            glow.transform.localPosition = Vector3.zero;
        }

        private void Update()
        {
            if (glow == null) return;
            float pulse = 0.9f + Mathf.Sin(Time.time * 30f) * 0.2f;
            Vector3 worldScale = transform.lossyScale;
            // The glow is a child of the bullet, so dividing by the bullet's world scale keeps its
            // size steady whatever the bullet's own scale. The guard avoids dividing by a
            // near-zero scale.
            float inv = Mathf.Abs(worldScale.x) > 0.001f ? 1f / Mathf.Abs(worldScale.x) : 1f;
            glow.transform.localScale = new Vector3(pulse * inv, pulse * inv, 1f);
        }
    }

    /// <summary>
    /// Smart Gun Link — marks the bullets you fire with a homing pursuer. The
    /// only thing it does is attach <see cref="ErSmartBullet"/> in the
    /// bullet-setup patch.
    /// </summary>
    public class ErSmartLink : MonoBehaviour
    {
        internal const string CardName = "Smart Gun Link";
    }

    /// <summary>A Smart Gun Link bullet — it bends toward the nearest enemy ahead while it flies.</summary>
    public class ErSmartBullet : MonoBehaviour
    {
        private MoveTransform move;
        private Player owner;
        private Player target;
        private float turnMult = 1f;
        private float retarget;

        internal void Init(Player shooter)
        {
            owner = shooter;
            move = GetComponent<MoveTransform>();

            int copies = Copies.Capped<ErSmartLink>(shooter, ErConfig.SmartMaxCopies.Value);
            // The first copy sets the base turn rate and each extra counted copy adds
            // SmartTurnPerCopy. For example, 3 copies at 0.5 per copy turn twice as fast.
            turnMult = 1f + Mathf.Max(0f, ErConfig.SmartTurnPerCopy.Value) * (copies - 1);
        }

        private void Update()
        {
            if (move == null || owner == null) return;
            float dt = TimeHandler.deltaTime;
            if (dt <= 0f) return;

            Vector2 v = move.velocity;
            float speed = v.magnitude;
            // Below this speed the heading is too unreliable to steer by, so a near-stopped bullet
            // is left alone.
            if (speed < 1f) return;

            retarget -= dt;
            if (retarget <= 0f || target == null || target.data == null || target.data.dead)
            {
                // Retargeting is throttled to every 0.1 s, or happens at once when the current
                // target dies or vanishes.
                retarget = 0.1f;
                target = Find(v / speed);
            }
            if (target == null) return;

            Vector2 want = (Vector2)target.transform.position - (Vector2)transform.position;
            // Skipped when the bullet is practically on the target, where the angle would be
            // meaningless.
            if (want.sqrMagnitude < 0.01f) return;

            // Rotate the velocity toward the target, capped per second; rotating
            // keeps the bullet's speed.
            float angle = Vector2.SignedAngle(v, want);
            // SmartTurnRate is in degrees per second, so it is scaled by frame time. For example,
            // 360 at 1x over 0.016 s turns at most 5.76 degrees.
            float limit = Mathf.Max(0f, ErConfig.SmartTurnRate.Value) * turnMult * dt;
            float step = Mathf.Clamp(angle, -limit, limit) * Mathf.Deg2Rad;

            float c = Mathf.Cos(step), s = Mathf.Sin(step);
            Vector2 turned = new Vector2(v.x * c - v.y * s, v.x * s + v.y * c);
            move.velocity = new Vector3(turned.x, turned.y, move.velocity.z);
        }

        /// <summary>The nearest enemy inside the range and cone of the bullet's own flight.</summary>
        private Player Find(Vector2 heading)
        {
            if (PlayerManager.instance == null) return null;

            float range = Mathf.Max(0f, ErConfig.SmartRange.Value);
            // Cone is the half-angle in degrees, clamped to 1..180. At 180 the minimum dot is -1,
            // so every direction qualifies.
            float minDot = Mathf.Cos(Mathf.Clamp(ErConfig.SmartCone.Value, 1f, 180f) * Mathf.Deg2Rad);
            Vector2 from = transform.position;

            Player best = null;
            // Starting at range squared means only enemies inside the range can win, and each
            // later pick must be closer than the last.
            float bestSq = range * range;

            foreach (Player p in PlayerManager.instance.players)
            {
                if (p == null || p == owner || p.data == null || p.data.dead) continue;
                if (p.teamID == owner.teamID) continue;
                if (!p.gameObject.activeInHierarchy) continue;

                Vector2 to = (Vector2)p.transform.position - from;
                float sq = to.sqrMagnitude;
                // An enemy at the bullet's own position is skipped because its direction cannot be
                // normalised.
                if (sq > bestSq || sq < 0.0001f) continue;

                // The cone is centred on the bullet's own flight.
                float dot = Vector2.Dot(to / Mathf.Sqrt(sq), heading);
                if (dot < minDot) continue;

                best = p;
                bestSq = sq;
            }

            return best;
        }
    }

    /// <summary>
    /// Short Circuit — a bullet hit zaps the enemy, locks out their block for
    /// a while and jams their gun; each target has its own cooldown.
    /// </summary>
    public class ErShortCircuit : MonoBehaviour
    {
        internal const string CardName = "Short Circuit";

        // playerID -> when they're open to another charge.
        private readonly Dictionary<int, float> nextAllowed = new Dictionary<int, float>();

        /// <summary>Runs on the client that controls the bullet. The block lock and jam are
        /// applied here and sent to the other clients as one RPC.</summary>
        internal void OnHit(Player owner, Player target)
        {
            if (target == null || target.data == null || target.data.dead) return;

            // Cooldown is per target, so hitting a different enemy is not held up by a recent
            // charge on another one.
            if (nextAllowed.TryGetValue(target.playerID, out float ready) && Time.time < ready) return;
            // The cooldown is never shorter than 0.2 s, even if the config is set lower.
            nextAllowed[target.playerID] = Time.time + Mathf.Max(0.2f, ErConfig.ShortCooldown.Value);

            float damage = Mathf.Max(0f, ErConfig.ShortDamage.Value);
            var hh = target.data.healthHandler;
            if (damage > 0f && hh != null)
                hh.CallTakeDamage(Vector2.up * damage, target.transform.position, null, owner);

            float lockSeconds = Mathf.Max(0f, ErConfig.ShortBlockLock.Value);
            float jamSeconds = Mathf.Max(0f, ErConfig.ShortSilence.Value);
            // Applied locally first, then sent to everyone else, so the controlling client does
            // not depend on receiving its own RPC.
            RPCA_ErShort(target.playerID, lockSeconds, jamSeconds);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(ErShortCircuit), nameof(RPCA_ErShort), target.playerID, lockSeconds, jamSeconds);

            ErLog.First("short", string.Format("Short Circuit fired for the first time (block locked {0:0.0}s, jam {1:0.0}s).", lockSeconds, jamSeconds));
        }

        internal static void ClearAll()
        {
            foreach (var c in UnityEngine.Object.FindObjectsOfType<ErShortCircuit>()) c.nextAllowed.Clear();
        }

        /// <summary>Runs on every client: punch through the target's block and jam their gun.</summary>
        [UnboundRPC]
        public static void RPCA_ErShort(int targetID, float lockSeconds, float jamSeconds)
        {
            Player target = Players.ById(targetID);
            if (target == null || target.data == null || target.data.dead) return;

            try
            {
                // Lock the block out by making it read as not ready.
                var block = target.data.block;
                if (block != null && lockSeconds > 0f)
                    block.counter = Mathf.Min(block.counter, block.Cooldown() - lockSeconds);

                if (jamSeconds > 0f && target.data.silenceHandler != null)
                    target.data.silenceHandler.RPCA_AddSilence(jamSeconds);
            }
            catch (Exception e)
            {
                ErLog.Warn("short", "Short Circuit failed: " + e.Message);
            }

            Sfx.Play("er_zap", 0.8f, UnityEngine.Random.Range(0.95f, 1.1f));
            // Reuses the existing effect on the target so repeated zaps extend one effect rather
            // than stacking several.
            var fx = target.GetComponent<ErShortedFx>() ?? target.gameObject.AddComponent<ErShortedFx>();
            fx.Refresh(lockSeconds);
        }
    }

    /// <summary>Electric discharge while Short Circuit has an enemy open.</summary>
    public class ErShortedFx : MonoBehaviour
    {
        private Player player;
        private float until;
        private float next;

        internal void Refresh(float seconds)
        {
            player = GetComponent<Player>();
            // Max extends an effect that is already running and never shortens it. The effect
            // lasts at least 0.3 s.
            until = Mathf.Max(until, Time.time + Mathf.Max(0.3f, seconds));
            next = 0f;

            // The initial zap is purely visual, so it runs on every client from
            // the same RPC — but only where this player's body actually renders.
            if (player != null && BodyVisibility.Visible(player))
            {
                Vector2 at = player.transform.position;
                Fx.Flash(at, 2.4f, ErColors.A(ErColors.Cyan, 0.85f), 0.15f);
                Fx.Sparks(at, Vector2.up, 360f, 14, 4f, 10f, ErColors.Yellow, 0.3f, 0.1f);
            }
        }

        private void Update()
        {
            if (Time.time >= until || player == null)
            {
                // Only the component is destroyed, not the player object it sits on.
                Destroy(this);
                return;
            }

            if (Time.time < next || !BodyVisibility.Visible(player)) return;
            // Arcs are drawn roughly every 0.09 s rather than every frame.
            next = Time.time + 0.09f;

            float radius = Players.Radius(player);
            Vector2 at = player.transform.position;

            float angle = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
            float far = angle + UnityEngine.Random.Range(1f, 2.5f);
            Vector2 from = at + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius * 1.1f;
            Vector2 to = at + new Vector2(Mathf.Cos(far), Mathf.Sin(far)) * radius * 1.1f;

            ErFx.Arc(from, to, UnityEngine.Random.value < 0.5f ? ErColors.Cyan : ErColors.Yellow, 0.09f, 0.1f, 3);
        }
    }
}
