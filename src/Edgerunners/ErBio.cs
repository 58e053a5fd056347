/*
 * Three defensive passives share one damage path: Subdermal Armor and Cyberpsychosis scale
 * incoming damage, and Second Heart cancels a hit that would kill. Two Harmony prefixes on
 * HealthHandler.DoDamage do this work. The scaling prefix has Normal priority and the heart prefix
 * VeryLow, so Harmony runs the scaling first and the heart judges lethality on the scaled damage.
 * Second Heart and Cyberpsychosis each keep a static list of live instances, filled in Awake and
 * emptied in OnDestroy, so RearmAll and OnBattleStart can reach every copy. Their Update methods
 * only drive sprites and never change damage.
 */
using System.Collections.Generic;
using HarmonyLib;
using OtherverseCards.Core;
using OtherverseCards.Util;
using UnityEngine;

namespace OtherverseCards.Sections.Edgerunners
{
    /// <summary>Passive: everything the player takes is reduced, before block.</summary>
    public class ErSubdermal : MonoBehaviour
    {
        internal const string CardName = "Subdermal Armor";

        /// <summary>
        /// Returns 1 for a player with no copies. Otherwise the per-copy factor is clamped to 0–5
        /// and raised to the copy count, and only a reduction (factor below 1) is held up by the
        /// floor. For example, 0.8 with two copies gives 0.64, which a floor of 0.7 lifts to 0.7;
        /// 1.2 with two copies gives 1.44.
        /// </summary>
        internal static float TakenMultiplier(Player p)
        {
            int n = Cards.Copies.Of<ErSubdermal>(p);
            if (n <= 0) return 1f;
            // Each copy applies the factor once more; a reduction never drops below the floor.
            float per = Mathf.Clamp(ErConfig.ArmorDamageTaken.Value, 0f, 5f);
            float mult = Mathf.Pow(per, n);
            if (per < 1f)
                mult = Mathf.Max(Mathf.Clamp01(ErConfig.ArmorDamageTakenFloor.Value), mult);
            return mult;
        }
    }

    /// <summary>
    /// Passive: lethal damage cancels into a brief invulnerability instead of a kill.
    /// Block still comes first - a blocked hit lands idle and the heart stays put.
    /// </summary>
    public class ErSecondHeart : MonoBehaviour
    {
        internal const string CardName = "Second Heart";

        CharacterData data;
        Player player;

        /// <summary>
        /// Lethal hits this heart can still cancel; it is set from config in Awake, refilled by
        /// RearmAll, and never below zero.
        /// </summary>
        internal int Charges;
        /// <summary>
        /// Time.time at which the post-save invulnerability ends; 0 means none.
        /// </summary>
        float invulnerableUntil;

        /// <summary>
        /// Extra icon swell after a save: OnSave sets it to 1 and Update eases it to 0 at 1.5 per
        /// second, so it lasts about 0.67 s.
        /// </summary>
        float beat;
        SpriteRenderer icon;

        static readonly List<ErSecondHeart> All = new List<ErSecondHeart>();

        internal bool Invulnerable => Time.time < invulnerableUntil;

        void Awake()
        {
            data = GetComponent<CharacterData>();
            player = GetComponent<Player>();
            Charges = Mathf.Max(0, ErConfig.HeartCharges.Value);
            All.Add(this);
        }

        /// <summary>Refills every heart's charges and clears any invulnerability.</summary>
        internal static void RearmAll()
        {
            foreach (ErSecondHeart h in All)
            {
                if (h == null) continue;
                h.Charges = Mathf.Max(0, ErConfig.HeartCharges.Value);
                h.invulnerableUntil = 0f;
            }
        }

        /// <returns>False to swallow the hit.</returns>
        internal bool Intercept(ref Vector2 damage, bool lethal, bool ignoreBlock)
        {
            // Checks run in this order: invulnerability swallows any non-zero hit, lethal or not.
            // Next, a hit passes through if it is non-lethal or zero, if the character is dead or
            // not playing, if it is blocked without ignoreBlock, if health survives it, or if no
            // charges remain.
            if (data == null) return true;

            // While invulnerable every non-zero hit is swallowed.
            if (Invulnerable && damage != Vector2.zero) return false;

            if (!lethal || data.dead || !data.isPlaying || damage == Vector2.zero) return true;
            if (data.block != null && data.block.IsBlocking() && !ignoreBlock) return true;
            // Health 30 against a 40-point hit gets cancelled; against a 20-point hit it passes.
            if (data.health - damage.magnitude > 0f) return true;
            if (Charges <= 0) return true;

            // Health is set directly to the clamped fraction of max health, at least 1: max 100 at
            // fraction 0.25 gives 25. Returning false skips the original DoDamage, so the hit
            // never lands.
            Charges--;
            invulnerableUntil = Time.time + Mathf.Max(0f, ErConfig.HeartInvulnerable.Value);
            data.health = Mathf.Max(1f, data.maxHealth * Mathf.Clamp(ErConfig.HeartReviveFraction.Value, 0.01f, 1f));
            OnSave();
            return false;
        }

        /// <summary>
        /// The sound always plays; the flash, rings, heart sprite and shake are skipped when the
        /// player is missing or hidden.
        /// </summary>
        void OnSave()
        {
            beat = 1f;
            ErLog.First("heart", "Second Heart cancelled a lethal hit for the first time.");
            Sfx.Play("er_heart", 1f, 1f, 0f);

            if (player == null || !BodyVisibility.Visible(player)) return;

            Vector2 at = transform.position;
            float radius = Players.Radius(player);
            Fx.Flash(at,                 radius * 6f, ErColors.A(ErColors.Red, 0.85f), 0.25f);
            Fx.Ring (at, radius,         radius * 6f, ErColors.A(ErColors.Red,  0.95f), 0.40f);
            Fx.Ring (at, radius,         radius * 4f, ErColors.A(Color.white,   0.80f), 0.30f);

            Sprite heart = Fx.Sprite("er_heart", 0.5f, 0.5f);
            if (heart != null)
                Fx.Spawn(heart, at + Vector2.up * radius * 2f, 0f, 0.8f, 2.2f, Color.white, 0.6f, 21);

            Fx.Shake(Vector2.up * 1.2f);
        }

        /// <summary>
        /// The icon shows while a charge is ready, and it stays, flickering, during invulnerability
        /// even after the last charge. Otherwise it is hidden. It is created the first time it is
        /// needed.
        /// </summary>
        void Update()
        {
            if (data == null) return;
            beat = Mathf.MoveTowards(beat, 0f, Time.deltaTime * 1.5f);

            bool charged = Charges > 0 && !data.dead && data.isPlaying && player != null && BodyVisibility.Visible(player);
            bool spent   = Invulnerable && player != null && BodyVisibility.Visible(player);

            if (!charged && !spent)
            {
                if (icon != null) icon.enabled = false;
                return;
            }

            if (icon == null)
                icon = Fx.MakeSprite("OV_ErHeartIcon", Fx.Sprite("er_heart", 0.5f, 0.5f) ?? Visuals.DotSprite,
                    Color.white, 28);

            icon.enabled = true;

            float s = Mathf.Abs(transform.lossyScale.x);
            // Two beats then a pause - a heartbeat, not a strobe.
            float phase = Mathf.Repeat(Time.time, 0.9f);
            // There are two spikes per 0.9 s cycle, at phase 0 and a weaker one at 0.18 s. At
            // phase 0 the pulse is about 1.01, which grows the icon by about 18 percent, and a
            // fresh save adds up to 80 percent more.
            float pulse = Mathf.Exp(-phase * 18f) + 0.6f * Mathf.Exp(-Mathf.Abs(phase - 0.18f) * 22f);
            float size = 0.36f * s * (1f + 0.18f * pulse + beat * 0.8f);

            // The offset and size follow the absolute x scale, so the icon tracks the body when it
            // is resized or flipped.
            icon.transform.position = transform.position + new Vector3(-0.75f * s, 1.05f * s, 0f);
            icon.transform.localScale = new Vector3(size, size, 1f);
            // Flicker while invulnerable.
            icon.color = spent
                ? new Color(1f, 1f, 1f, 0.5f + 0.5f * Mathf.Sin(Time.time * 30f))
                : new Color(1f, 1f, 1f, 0.85f);
        }

        void OnDisable()
        {
            if (icon != null) icon.enabled = false;
        }

        /// <summary>
        /// The icon is its own GameObject, so it is destroyed here along with the list entry.
        /// </summary>
        void OnDestroy()
        {
            All.Remove(this);
            if (icon != null) Destroy(icon.gameObject);
        }
    }

    /// <summary>Passive: per battle a flicker of red and cyan; damage taken ramps up.</summary>
    public class ErPsycho : MonoBehaviour
    {
        internal const string CardName = "Cyberpsychosis";

        static readonly List<ErPsycho> All = new List<ErPsycho>();

        internal int Battles;

        Player player;
        CharacterData data;

        SpriteRenderer red, cyan;
        float nextGlitch;

        /// <summary>
        /// The increase is the per-battle amount times Battles, clamped to 0 through the cap. For
        /// example, 0.1 per battle with a cap of 0.5 gives 1.3 after three battles and 1.5 from
        /// five battles on.
        /// </summary>
        internal float TakenMultiplier =>
            1f + Mathf.Clamp(Mathf.Max(0f, ErConfig.PsychoTakenPerBattle.Value) * Battles, 0f, Mathf.Max(0f, ErConfig.PsychoTakenMax.Value));

        /// <summary>
        /// This runs from 0.35 to 1 as the increase nears its cap: at 0.3 of 0.5, it is 0.35 + 0.65
        /// × 0.6 = 0.74. The 0.001 floor keeps the division defined when the cap is 0.
        /// </summary>
        float Intensity
        {
            get
            {
                float ceiling = Mathf.Max(0.001f, ErConfig.PsychoTakenMax.Value);
                // A small but visible flicker from battle one.
                return 0.35f + 0.65f * Mathf.Clamp01((TakenMultiplier - 1f) / ceiling);
            }
        }

        void Awake()
        {
            player = GetComponent<Player>();
            data = GetComponent<CharacterData>();
            All.Add(this);
        }

        internal static void OnBattleStart()
        {
            foreach (ErPsycho p in All)
            {
                if (p == null) continue;
                p.Battles++;
                ErLog.First("psycho", "Cyberpsychosis battle counter running (" + p.Battles + " battle(s), damage taken x"
                    + p.TakenMultiplier.ToString("0.00") + ").");
            }
        }

        void Update()
        {
            if (data == null || data.dead || !data.isPlaying || !BodyVisibility.Visible(player))
            {
                // red and cyan are created together below, so a non-null red means cyan exists.
                if (red != null) red.enabled = cyan.enabled = false;
                return;
            }

            if (red == null)
            {
                red  = Fx.MakeSprite("OV_ErPsychoR", Visuals.GlowSprite, ErColors.A(ErColors.Red,  0.3f), 11);
                cyan = Fx.MakeSprite("OV_ErPsychoC", Visuals.GlowSprite, ErColors.A(ErColors.Cyan, 0.2f), 11);
                BodyVisibility.SortWithBody(player, red, true);
                BodyVisibility.SortWithBody(player, cyan, true);
            }
            red.enabled = cyan.enabled = true;

            float intensity = Intensity;
            float r = Players.Radius(player);
            Vector3 at = transform.position;

            // The two glows separate a little, and pop in - "glitching out" without
            // ever leaving the player.
            float sep = 0.08f + 0.12f * intensity;
            // The noise crosses 0.72 in short bursts that widen the horizontal split 2.5 times.
            // Red and cyan sit at mirrored offsets, so their midpoint stays on the player.
            bool glitch = Mathf.PerlinNoise(Time.time * 7f, 0.3f) > 0.72f;
            float glitchMul = glitch ? 2.5f : 1f;
            Vector3 offset = new Vector3(Mathf.Sin(Time.time * 23f) * sep * glitchMul,
                                         Mathf.Cos(Time.time * 17f) * sep * 0.5f, 0f);

            float size = r * (3f + 0.6f * intensity);

            red.transform.position  = at + offset;
            cyan.transform.position = at - offset;
            red.transform.localScale = cyan.transform.localScale = new Vector3(size, size, 1f);

            red.color  = ErColors.A(ErColors.Red,  (0.18f + 0.22f * intensity) * (0.85f + 0.15f * Mathf.Sin(Time.time * 11f)));
            cyan.color = ErColors.A(ErColors.Cyan, 0.10f + 0.12f * intensity);

            // Short-lived glitch slashes.
            if (Time.time >= nextGlitch)
            {
                // The delay shrinks as intensity rises: 0.15–0.5 s divided by 0.85 at intensity
                // 0.35 (about 0.18–0.59 s), or by 1.5 at full (0.1–0.33 s).
                nextGlitch = Time.time + Random.Range(0.15f, 0.5f) / (0.5f + intensity);
                float dy = Random.Range(-r, r);
                float reach = r * Random.Range(1.4f, 2.6f);
                Vector2 c = (Vector2)at + new Vector2(-reach, dy);
                Vector2 d = (Vector2)at + new Vector2(reach, dy);
                Fx.Beam(c, d, Random.Range(0.05f, 0.14f), ErColors.A(Random.value < 0.5f ? ErColors.Red : ErColors.Cyan, 0.8f), 0.08f);
            }
        }

        void OnDisable()
        {
            if (red != null) red.enabled = false;
            if (cyan != null) cyan.enabled = false;
        }

        void OnDestroy()
        {
            All.Remove(this);
            if (red != null) Destroy(red.gameObject);
            if (cyan != null) Destroy(cyan.gameObject);
        }
    }

    /// <summary>Applies the Subdermal Armor and Cyberpsychosis damage multipliers in
    /// one place (HealthHandler.DoDamage), so neither passive fights the other over
    /// who reads CharacterData.TakeDamageMultiplier last.</summary>
    [HarmonyPatch(typeof(HealthHandler), nameof(HealthHandler.DoDamage))]
    static class ErDamageScalePatch
    {
        /// <summary>
        /// Nothing is done when an earlier prefix has already cancelled the original, when data is
        /// missing, or for zero damage. Both factors multiply: 0.7 and 1.3 give 0.91. An exception
        /// leaves the damage unscaled and is only logged.
        /// </summary>
        [HarmonyPriority(Priority.Normal)]
        static void Prefix(CharacterData ___data, ref Vector2 damage, bool __runOriginal)
        {
            if (!__runOriginal || ___data == null || damage == Vector2.zero) return;
            try
            {
                float mult = 1f;
                if (___data.GetComponent<ErSubdermal>() != null) mult *= ErSubdermal.TakenMultiplier(___data.player);
                var psycho = ___data.GetComponent<ErPsycho>();
                if (psycho != null) mult *= psycho.TakenMultiplier;

                if (mult != 1f) damage *= mult;
            }
            catch (System.Exception e) { ErLog.Warn("dmgscale", "Damage scaling: " + e.Message); }
        }
    }

    /// <summary>
    /// Second Heart is a prefix on HealthHandler.DoDamage, which is the natural home
    /// for "cancel lethal damage". Higher-priority prefixes (Block's lethal protection,
    /// block reduction) run first, so a blocked hit blocks and the heart stays put.
    /// </summary>
    [HarmonyPatch(typeof(HealthHandler), nameof(HealthHandler.DoDamage))]
    static class ErSecondHeartPatch
    {
        /// <summary>
        /// A player without a heart, a respawning handler or an exception returns true, so the hit
        /// proceeds; only Intercept can skip DoDamage.
        /// </summary>
        [HarmonyPriority(Priority.VeryLow)]
        static bool Prefix(HealthHandler __instance, CharacterData ___data, ref Vector2 damage, bool lethal,
            bool ignoreBlock, bool __runOriginal)
        {
            if (!__runOriginal || ___data == null || __instance == null || __instance.isRespawning)
                return true;

            try
            {
                var heart = ___data.GetComponent<ErSecondHeart>();
                return heart == null || heart.Intercept(ref damage, lethal, ignoreBlock);
            }
            catch (System.Exception e) { ErLog.Warn("heart", "Second Heart: " + e.Message); return true; }
        }
    }
}
