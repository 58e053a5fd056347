/*
 * Burns a Command Seal when the local player's health drops below a configured fraction of max
 * health, then broadcasts the burn. Each peer then sets the seal count, heals, grants
 * invulnerability and starts a timed multiplier on gun damage and movement speed. Every instance
 * is kept in a static list so EndAllBuffs and RefillAll can reach them all. The buff remembers the
 * exact gun, stats and factors it changed so EndBuff can divide them back out. A separate flare
 * object draws a rising, fading sigil above the player for about a second.
 */
using System;
using System.Collections.Generic;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using OtherverseCards.Cards;
using OtherverseCards.Core;
using OtherverseCards.Util;

namespace OtherverseCards.Sections.Fate
{
    /// <summary>
    /// COMMAND SEALS. When your HP falls below the threshold, burn one seal to
    /// heal, gain invulnerability and push your own weapon past its limits for a
    /// short time (damage and move speed up). You can do it several times — you
    /// heal whenever you actually need it, provided a seal remains.
    ///
    /// Seal count lives on a per-player component so it is correct in
    /// multiplayer: each burn is sent to everyone else with an Unbound RPC and
    /// applied locally. The burst buff is applied to this card's own gun and stats.
    /// </summary>
    public class FateCommandSealEffect : Technique, IFateGauge
    {
        /// <summary>
        /// Seals remaining; FateSealBurn overwrites it on every peer with the count sent by the
        /// owner.
        /// </summary>
        internal int seals;
        /// <summary>
        /// Earliest Time.time at which another burn may fire; RefillAll resets it to 0.
        /// </summary>
        private float nextAllowed;
        /// <summary>
        /// Factors the active buff applied, kept so EndBuff can undo them exactly; both return to 1
        /// when no buff is active.
        /// </summary>
        private float dmgFactor = 1f;
        private float speedFactor = 1f;

        private bool buffActive;
        private float buffUntil;
        private Gun buffedGun;
        private CharacterStatModifiers buffedStats;

        /// <summary>
        /// Static registry of instances; OnDestroy removes each one again.
        /// </summary>
        private static readonly List<FateCommandSealEffect> All = new List<FateCommandSealEffect>();
        public int GaugeOrder { get { return 50; } }
        public int GaugeCount { get { return MaxSeals; } }
        internal int MaxSeals
        {
            get
            {
                // Example: CsSeals 2, CsSealsPerCopy 1 and three copies give 2 + 1 × 2 = 4; a
                // negative per-copy value counts as 0, and the total is clamped to 0..5.
                return Mathf.Clamp(FateCfg.CsSeals.Value + Mathf.Max(0, FateCfg.CsSealsPerCopy.Value) * (Copies.Of<FateCommandSealEffect>(player) - 1), 0, 5);
            }
        }
        public int GaugeLit { get { return seals; } }
        public Color GaugeColor { get { return new Color(1, 0.2f, 0.35f, 1); } }

        protected override void Awake()
        {
            base.Awake();
            seals = MaxSeals;
            All.Add(this);
        }

        private void Start()
        {
            FateHud.Ensure(player);
        }

        internal static void EndAllBuffs()
        {
            foreach (FateCommandSealEffect s in All)
                if (s != null) s.EndBuff();
        }

        internal static void RefillAll()
        {
            foreach (FateCommandSealEffect s in All)
            {
                if (s == null) continue;
                s.seals = s.MaxSeals;
                s.nextAllowed = 0f;
            }
        }

        private void Update()
        {
            if (data == null) return;
            // Expiry is checked before the local-only return below, so remote copies also end
            // their buffs on time.
            if (buffActive && Time.time >= buffUntil) EndBuff();

            // Only the owning client decides to burn; the other peers learn of it through the RPC.
            if (!IsLocal || seals <= 0 || !Alive || Time.time < nextAllowed) return;
            if (data.health <= 0f || data.maxHealth <= 0f) return;
            // Example: with maxHealth 100 and CsThreshold 0.3, a burn happens only once health is
            // below 30.
            if (data.health >= data.maxHealth * Mathf.Clamp01(FateCfg.CsThreshold.Value)) return;

            // The cooldown is set before the burn so one dip cannot spend several seals on
            // consecutive frames; it is never shorter than 0.5 s.
            nextAllowed = Time.time + Mathf.Max(0.5f, FateCfg.CsGap.Value);

            // The resulting count is sent rather than a decrement, so every peer lands on the same
            // value.
            int left = seals - 1;
            float heal = Mathf.Max(0f, FateCfg.CsHeal.Value);
            float dmg = Mathf.Max(0.1f, FateCfg.CsDamage.Value);
            float spd = Mathf.Max(0.1f, FateCfg.CsSpeed.Value);
            float seconds = Mathf.Max(0f, FateCfg.CsSeconds.Value);
            float inv = Mathf.Max(0f, FateCfg.CsInvuln.Value);

            // Applied locally first, then sent only to the others, so the sender does not apply it
            // twice.
            FateSealBurn(player.playerID, left, heal, dmg, spd, seconds, inv);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(FateCommandSealEffect), nameof(FateSealBurn),
                    player.playerID, left, heal, dmg, spd, seconds, inv);

            FateLog.Once("seal", $"Command Seal burned ({left} left): heal {heal:P0}, damage x{dmg:0.##}, speed x{spd:0.##} for {seconds:0.#}s.");
            if (FateCfg.CsReloads.Value) FateGunPass.Reload(player, "Command Seal");
        }

        /// <summary>
        /// Applies a seal burn for any player. Every peer runs this, including the
        /// sender, so the heal and the seal count stay in agreement on everyone.
        /// </summary>
        [UnboundRPC]
        public static void FateSealBurn(int playerID, int sealsLeft, float healFraction,
            float damageMul, float speedMul, float seconds, float invulnerable)
        {
            Player p = Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead) return;

            FateCommandSealEffect commander = p.GetComponent<FateCommandSealEffect>();
            if (commander != null) commander.seals = Mathf.Max(0, sealsLeft);

            // A failing heal is logged and skipped, and invulnerability and the buff still apply.
            try
            {
                // Example: healFraction 0.5 on 100 max health heals 50.
                if (p.data.healthHandler != null && healFraction > 0f)
                    p.data.healthHandler.Heal(p.data.maxHealth * healFraction);
            }
            catch (Exception ex) { FateLog.Warn("Command Seal heal", ex); }

            FateState.SetInvulnerable(p, invulnerable);

            if (commander != null) commander.StartBuff(damageMul, speedMul, seconds);

            FateAura.Show(p, "seal", new Color(1, 0.15f, 0.3f, 1f), seconds, 2.8f);
            FateSealFlare.Show(p);
            Sfx.Play("fate_seal", 0.9f, 1f, 0f);
        }

        private void StartBuff(float dmg, float spd, float seconds)
        {
            // Undoing any running buff first stops multipliers from compounding, so a second burn
            // replaces the first rather than stacking on it.
            EndBuff();
            // A duration of 0 gives the heal and invulnerability but no buff.
            if (seconds <= 0f) return;

            Gun g = Gun;
            CharacterStatModifiers stats = data != null ? data.stats : null;
            if (g != null) { g.damage *= dmg; buffedGun = g; dmgFactor = dmg; }
            if (stats != null) { stats.movementSpeed *= spd; buffedStats = stats; speedFactor = spd; }
            buffActive = true;
            buffUntil = Time.time + seconds;
        }

        private void EndBuff()
        {
            if (!buffActive) return;
            buffActive = false;
            // Dividing by the stored factor restores the original value; the burn clamps factors
            // to at least 0.1.
            if (buffedGun != null && dmgFactor > 0f) buffedGun.damage /= dmgFactor;
            if (buffedStats != null && speedFactor > 0f) buffedStats.movementSpeed /= speedFactor;
            buffedGun = null;
            buffedStats = null;
            dmgFactor = speedFactor = 1f;
        }

        /// <summary>
        /// Disabling the component removes the buff so stats are not left multiplied.
        /// </summary>
        private void OnDisable() { EndBuff(); }

        private void OnDestroy()
        {
            EndBuff();
            All.Remove(this);
        }
    }

    /// <summary>
    /// A harsh red flare above the player when Command Seals burn. We own the whole
    /// node and only toggle the renderers for body visibility.
    /// </summary>
    public class FateSealFlare : MonoBehaviour
    {
        private const float Life = 1.1f;

        private Player player;
        private float age;
        private SpriteRenderer seal, glow;

        internal static void Show(Player p)
        {
            // The flare lives on its own GameObject and is not parented to the player, so it
            // follows the player's position by hand in Update.
            FateSealFlare f = new GameObject("OV_FateSealFlare").AddComponent<FateSealFlare>();
            f.player = p;

            // Sprites start fully transparent and take their colour on the first Update; OnDestroy
            // removes them.
            f.glow = Fx.MakeSprite("OV_FateSealGlow", Visuals.GlowSprite, Color.clear, 26, null);
            f.seal = Fx.MakeSprite("OV_FateSealSigil", FateSprites.Seal, Color.clear, 27, null);

            Vector2 at = p.transform.position;
            Fx.Flash(at, 4f, new Color(1, 0.25f, 0.35f, 0.85f), 0.25f);
            Fx.Ring(at, 0.4f, 4.5f, new Color(1, 0.2f, 0.3f, 1), 0.35f);
        }

        private void Update()
        {
            age += Time.deltaTime;
            // The flare ends after Life seconds, or at once if the player is gone.
            if (player == null || age >= Life) { Destroy(gameObject); return; }

            bool visible = BodyVisibility.Visible(player);
            seal.enabled = glow.enabled = visible;

            // The scale follows the player's size but never drops below 0.8, so small players
            // still get a readable sigil.
            float sizeFactor = Mathf.Max(0.8f, Mathf.Abs(player.transform.lossyScale.x));
            float t = age / Life;
            // The sigil starts 2.2 × sizeFactor above the player and rises another 0.8 over its
            // life.
            Vector2 basePos = (Vector2)player.transform.position + Vector2.up * (2.2f * sizeFactor + t * 0.8f);
            float pop = Mathf.Clamp01(age / 0.12f);
            // Example with sizeFactor 1: at age 0 pop is 0, so s = 1.9 × 0.6 × 1.3 ≈ 1.48; from
            // 0.12 s on pop is 1, so s = 1.9.
            float s = 1.9f * sizeFactor * (0.6f + 0.4f * pop) * (1f + 0.3f * (1f - pop));

            seal.transform.position = new Vector3(basePos.x, basePos.y, 0f);
            seal.transform.localScale = new Vector3(s, s, 1f);
            // Alpha falls as 1 − t², staying near full early on and dropping quickly at the end.
            seal.color = new Color(1, 1, 1, 1 - t * t);

            glow.transform.position = seal.transform.position;
            glow.transform.localScale = new Vector3(s * 2f, s * 2f, 1f);
            glow.color = new Color(1, 0.2f, 0.3f, 0.5f * (1 - t));
        }

        private void OnDestroy()
        {
            if (seal != null) Destroy(seal.gameObject);
            if (glow != null) Destroy(glow.gameObject);
        }
    }
}
