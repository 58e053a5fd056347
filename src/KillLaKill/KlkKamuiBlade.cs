/*
 * Creates and simulates the crimson slash waves of the Kamui Scissor Blade. Wave runs only on the
 * owner's local client: it assigns an id, runs KlkRpcWave locally and sends it to the other
 * clients, so every client builds its own KlkSlashWave. Each wave moves, clips against terrain and
 * its range, and erases bullets on every client. Only the owner's client runs Cut, which deals
 * damage and knockback and then plays and broadcasts the hit effect through KlkRpcWaveHit. Live
 * waves are tracked in a static list so ClearAll can remove them all at once.
 */
using System.Collections.Generic;
using OtherverseCards.Cards;
using OtherverseCards.Core;
using OtherverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace OtherverseCards.Sections.KillLaKill
{
    public class KlkKamuiBlade : MonoBehaviour
    {
        internal const string CardName = "Kamui Scissor Blade";
        /// <summary>
        /// This counter is per client and is pre-incremented, so the first wave a client sends gets
        /// id 1.
        /// </summary>
        private static int nextId;

        // ---------------------------------------------- Combo wave RPCs
        internal static void Wave(Player owner, Vector2 origin, Vector2 aim, bool decap, bool opening)
        {
            // Only the owning local client starts a wave; the other clients learn of it through
            // the RPC.
            if (owner == null || owner.data == null || !Players.IsLocal(owner.data)) return;
            int id = ++nextId;
            // RPC_Others reaches the other clients only, so the local handler is called directly
            // first.
            KlkRpcWave(owner.playerID, id, origin.x, origin.y, aim.x, aim.y, decap, opening);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(KlkKamuiBlade), nameof(KlkRpcWave), owner.playerID, id, origin.x, origin.y, aim.x, aim.y, decap, opening);
            KlkLog.Once("kamuiblade", "Kamui Scissor Blade: first crimson wave (opening " + opening + ").");
        }

        [UnboundRPC]
        public static void KlkRpcWave(int ownerID, int id, float ox, float oy, float ax, float ay, bool decap, bool opening)
        {
            Player owner = Players.ById(ownerID);
            if (owner == null || owner.data == null || owner.data.dead) return;
            Vector2 aim = new Vector2(ax, ay);
            // A near-zero aim, shorter than 0.01 in length, falls back to pointing right so that
            // normalizing cannot produce a zero direction.
            if (aim.sqrMagnitude < 0.0001f) aim = Vector2.right;
            GameObject wave = new GameObject("OV_KlkKamuiWave");
            wave.transform.position = new Vector3(ox, oy, 0f);
            wave.AddComponent<KlkSlashWave>().Init(owner, id, aim.normalized, decap);

            // The opening burst of flash, ring and threads plays only when it is flagged and the
            // owner's body is visible.
            if (opening && BodyVisibility.Visible(owner))
            {
                Vector2 c = owner.transform.position;
                Fx.Flash(c, 5f, KlkColors.A(KlkColors.Hot, 0.9f), 0.20f);
                Fx.Ring(c, 0.4f, 6f, KlkColors.Crimson, 0.35f);
                KlkFx.Threads(c, 12, 12f, 0.9f, 0.4f);
            }
        }

        /// <summary>
        /// Plays effects only. A blocked hit shows sparks pointing back toward the attacker and
        /// returns before the sound, flash, threads and shake.
        /// </summary>
        [UnboundRPC]
        public static void KlkRpcWaveHit(float x, float y, float dx, float dy, bool blocked)
        {
            Vector2 p = new Vector2(x, y);
            Vector2 d = new Vector2(dx, dy);
            if (blocked)
            {
                Fx.Sparks(p, -d, 90f, 6, 5f, 10f, KlkColors.White, 0.25f, 0.12f);
                return;
            }
            Sfx.Play("klk_sever", 0.75f, UnityEngine.Random.Range(1.05f, 1.20f));
            Fx.Flash(p, 2.4f, KlkColors.A(KlkColors.Hot, 0.9f), 0.15f);
            KlkFx.Threads(p, 8, 11f, 0.8f, 0.35f);
            Fx.Shake(d * 0.8f);
        }
    }

    /// <summary>
    /// A single travelling wave. It moves each frame, erases bullets along its swept capsule, cuts
    /// enemies on the owner's client, and fades out over 0.15s after reaching its range or terrain.
    /// </summary>
    public class KlkSlashWave : MonoBehaviour
    {
        /// <summary>
        /// Holds the playerIDs this wave has already cut, so each enemy is struck at most once per
        /// wave.
        /// </summary>
        private readonly HashSet<int> hit = new HashSet<int>();
        private static readonly List<KlkSlashWave> All = new List<KlkSlashWave>();

        private Player owner;
        private int id;
        private Vector2 dir;
        private bool decap;
        private bool ending;
        private float travelled;
        private float age;
        private float endAge;
        private float spark;
        private SpriteRenderer arc;
        private SpriteRenderer glow;
        /// <summary>
        /// Decapitation waves are 1.35 times larger. The arc sprite, the glow and the hit radius
        /// all scale by this factor.
        /// </summary>
        private float Scale { get { return decap ? 1.35f : 1f; } }

        internal void Init(Player p, int waveId, Vector2 aim, bool isDecap)
        {
            owner = p;
            id = waveId;
            dir = aim;
            decap = isDecap;
            float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;

            glow = KlkFx.Make("WaveGlow", Visuals.GlowSprite, KlkColors.A(KlkColors.Crimson, 0.55f), 15, transform);
            Sprite bitmap = Fx.Sprite("klk_slash", 0.5f, 0.5f);
            // When the "klk_slash" bitmap is missing, the ring sprite is used instead, tinted
            // crimson. The bitmap itself is drawn white so that its own colours show.
            arc = KlkFx.Make("WaveArc", bitmap ?? Fx.RingSprite, bitmap != null ? Color.white : KlkColors.Crimson, 16, transform);
            float s = 2.6f * Scale;
            arc.transform.localScale = new Vector3(s, s, 1f);
            arc.transform.localRotation = Quaternion.Euler(0f, 0f, angle);
            // The arc is set back along the aim by 0.46 times its scale, which is about 1.2 units
            // at the normal scale of 2.6.
            arc.transform.localPosition = -(Vector3)dir * 0.46f * s;
            glow.transform.localScale = new Vector3(s * 1.1f, s * 1.1f, 1f);

            All.Add(this);
            Sfx.Play("klk_snip", 0.9f, 0.8f);
        }

        internal static void ClearAll()
        {
            // The loop walks a copy of the list because each destroyed wave removes itself from
            // All in OnDestroy.
            foreach (KlkSlashWave w in All.ToArray()) if (w != null) Destroy(w.gameObject);
            All.Clear();
        }

        private void OnDestroy() { All.Remove(this); }

        private void Update()
        {
            float dt = TimeHandler.deltaTime;
            // A zero or negative deltaTime freezes the wave completely, including its age.
            if (dt <= 0f) return;
            age += dt;
            // Any wave lives no longer than 2 seconds, and a wave whose owner is gone is removed
            // at once.
            if (owner == null || age > 2f)
            {
                Destroy(gameObject);
                return;
            }
            if (ending)
            {
                endAge += dt;
                // The fade runs k from 1 down to 0 over 0.15s. For example, at an endAge of 0.075
                // the arc and glow are at half their alpha.
                float k = Mathf.Clamp01(1f - endAge / 0.15f);
                if (arc != null) arc.color = new Color(1f, 1f, 1f, k);
                if (glow != null) glow.color = KlkColors.A(KlkColors.Crimson, 0.55f * k);
                if (endAge >= 0.15f) Destroy(gameObject);
                return;
            }

            // Speed has a floor of 2 and range a floor of 1, so a bad config cannot leave a wave
            // stalled or with no reach.
            float speed = Mathf.Max(2f, KlkConfig.KsWaveSpeed.Value);
            float range = Mathf.Max(1f, KlkConfig.KsWaveRange.Value);
            Vector2 from = transform.position;
            // The step is clipped to the remaining range. For example, with range 10, 9.5 already
            // travelled and speed*dt of 1, the step is 0.5.
            float step = Mathf.Min(speed * dt, range - travelled);

            // The cast probes 0.2 beyond the step. On a hit the wave stops 0.2 short of the
            // surface, floored at 0. For example, with a step of 0.5 and a hit at t 0.4, the wave
            // moves 0.2.
            float t = Technique.CastTerrain(from, dir, step + 0.2f, out _);
            bool hitTerrain = t < step + 0.2f;
            Vector2 to = from + dir * (hitTerrain ? Mathf.Max(0f, t - 0.2f) : step);
            travelled += step;

            transform.position = new Vector3(to.x, to.y, 0f);
            // The glow pulses by ±12% at a fast sine rate over the base 2.8 scale.
            if (glow != null) glow.transform.localScale = Vector3.one * 2.8f * Scale * (1f + 0.12f * Mathf.Sin(age * 40f));

            float radius = Mathf.Max(0.2f, KlkConfig.KsWaveRadius.Value) * Scale;
            // Bullet erasing runs on every client. Any exception is logged once and swallowed, so
            // the wave keeps moving.
            try { if (KlkConfig.BladeEraseBullets.Value) Bullets.EraseInCapsule(from, to, radius, owner, KlkColors.Hot); }
            catch (System.Exception e) { KlkLog.WarnOnce("wavebullets", "Wave bullet cut: " + e.Message); }

            // Damage is dealt only on the owner's client, which keeps each hit from being applied
            // once per client.
            if (owner.data != null && Players.IsLocal(owner.data)) Cut(from, to, radius);

            spark -= dt;
            if (spark <= 0f)
            {
                // The spark timer limits the trail to at most one spark per frame, and no more
                // often than every 0.025s.
                spark = 0.025f;
                Vector2 along = new Vector2(-dir.y, dir.x) * UnityEngine.Random.Range(-1f, 1f) * radius;
                Fx.Spark(from + along, -dir * UnityEngine.Random.Range(2f, 6f), 0.12f, UnityEngine.Random.value < 0.35f ? KlkColors.White : KlkColors.Crimson, 0.25f, 14);
            }

            // This check comes after Cut, so the final segment of travel still cuts before the
            // fade begins.
            if (hitTerrain || travelled >= range - 0.01f)
            {
                ending = true;
                if (hitTerrain) Fx.Sparks(to, -dir, 110f, 8, 4f, 10f, KlkColors.Hot, 0.25f, 0.12f);
            }
        }

        /// <summary>
        /// Sweeps the segment from this frame's start to its end against every enemy, and applies
        /// damage, knockback and hit effects.
        /// </summary>
        private void Cut(Vector2 from, Vector2 to, float radius)
        {
            PlayerManager manager = PlayerManager.instance;
            if (manager == null) return;
            // The loop iterates a copy of manager.players, so the list can change during damage
            // without breaking the loop.
            foreach (Player other in new List<Player>(manager.players))
            {
                if (other == null || other == owner || other.data == null || other.data.dead) continue;
                if (other.teamID == owner.teamID) continue;
                if (!other.gameObject.activeInHierarchy) continue;
                if (hit.Contains(other.playerID)) continue;

                Vector2 body = other.transform.position;
                // An enemy is hit when its centre lies within the wave radius plus its own body
                // radius of the swept segment.
                if (Bullets.DistanceToSegment(body, from, to) > radius + Players.Radius(other)) continue;
                // An enemy is recorded as hit even when blocked, so a block uses up this wave's
                // one strike on that player.
                hit.Add(other.playerID);

                // An enemy counts as blocking if it blocked within the last 0.3s, the same window
                // KlkRpcLaunch uses to ignore a launch.
                bool blocked = other.data.block != null && other.data.block.sinceBlock < 0.3f;
                if (!blocked)
                {
                    Gun gun = owner.data.weaponHandler != null ? owner.data.weaponHandler.gun : null;
                    // The configured damage is floored at 0 and scaled by Technique.DamageScale of
                    // the owner's gun, then by 1.5 for decapitation. For example, 20 with a scale
                    // of 1 gives 30 on a decap wave.
                    float dmg = Mathf.Max(0f, KlkConfig.KsWaveDamage.Value) * Technique.DamageScale(gun) * (decap ? 1.5f : 1f);
                    HealthHandler health = other.data.healthHandler;
                    if (health != null && dmg > 0f) health.CallTakeDamage(dir * dmg, other.transform.position, null, owner);

                    float push = Mathf.Max(0f, KlkConfig.KsWaveKnockback.Value);
                    // The push is tilted upward by 0.3 before normalizing: a rightward wave sends
                    // along about (0.96, 0.29) times the push. Pushes of 0.1 or less are skipped.
                    if (push > 0.1f) KlkNet.Launch(other, (dir + Vector2.up * 0.3f).normalized * push);
                    KlkLog.Once("kamuibladehit", "Kamui Scissor Blade wave cut an enemy for the first time.");
                }
                Vector2 at = other.transform.position;
                // The hit effect plays locally and is then sent to the other clients, because Cut
                // runs only on the owner's client.
                KlkKamuiBlade.KlkRpcWaveHit(at.x, at.y, dir.x, dir.y, blocked);
                if (Players.Networked) NetworkingManager.RPC_Others(typeof(KlkKamuiBlade), nameof(KlkKamuiBlade.KlkRpcWaveHit), at.x, at.y, dir.x, dir.y, blocked);
            }
        }
    }

    /// <summary>
    /// This card does not set AllowMultiple, and its stat lines show the slash damage, the wave
    /// damage and the blood cost from config.
    /// </summary>
    public class KlkKamuiBladeCard : ComponentCard<KlkKamuiBlade>
    {
        protected override string Art => "klk_kamui_blade";
        protected override string Section => "KILL LA KILL";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() { return "Kamui Scissor Blade"; }
        protected override string GetDescription() { return "Combo. Slash awakens Kamui; awake, it swings twice and hurls waves."; }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Slash", S.Pct(KlkConfig.KsDamage.Value)),
                S.Good("Wave damage", KlkText.Num(KlkConfig.KsWaveDamage.Value)),
                S.Good("Blood cost", S.Pct(KlkConfig.KsBlood.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DestructiveRed; }
    }
}
