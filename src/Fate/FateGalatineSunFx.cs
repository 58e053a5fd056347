/*
 * Plays a delayed sun burst at a fixed point and hits enemies once. Spawn builds a GameObject with
 * three transparent sprites and registers it in a static list. Update grows the sprites over the
 * delay, calls Burst once the delay is reached, fades them for 0.35 seconds and then destroys the
 * object. Burst shows its effects on any client holding the object, but it damages and launches
 * enemies only for a local owner, and both weaken with distance from the centre.
 */
using System.Collections.Generic;
using UnityEngine;
using OtherverseCards.Core;
using OtherverseCards.Util;

namespace OtherverseCards.Sections.Fate
{
    // Excalibur Galatine — the sacred blade releases its final light:
    // a deadly sun of fire erupts at the spot after a beat, burning every hostile
    // (with knockback).
    public class FateGalatineSunFx : MonoBehaviour
    {
        static readonly List<FateGalatineSunFx> All = new List<FateGalatineSunFx>();
        private Player owner; private Vector2 at; private float delay, age;
        private bool burst;
        private SpriteRenderer core, halo, rays;

        internal static void Spawn(Player p, Vector2 at, float delay)
        {
            var go = new GameObject("OV_FateGalatineSun"); go.transform.position = new Vector3(at.x, at.y, 0f);
            var fx = go.AddComponent<FateGalatineSunFx>();
            fx.owner = p; fx.at = at; fx.delay = delay;
            // All three sprites start at zero alpha because Update sets their colour every frame.
            // Orders 17, 18 and 19 stack the halo under the rays and the rays under the core.
            fx.halo = Fx.MakeSprite("OV_FateSunHalo", Visuals.GlowSprite, new Color(1f, 0.55f, 0.1f, 0f), 17, go.transform);
            fx.rays = Fx.MakeSprite("OV_FateSunRays", Fx.Sprite("fate_sun") ?? Visuals.StarSprite, new Color(1f, 1f, 1f, 0f), 18, go.transform);
            fx.core = Fx.MakeSprite("OV_FateSunCore", Visuals.GlowSprite, new Color(1f, 0.95f, 0.75f, 0f), 19, go.transform);
            All.Add(fx);
            Sfx.Play("fate_galatine_charge", 0.8f, 1f, 0f);
        }

        internal static void ClearAll()
        {
            // The loop works on a snapshot and skips destroyed entries. Clear empties the list at
            // once because Destroy is deferred, and the later OnDestroy removals then find
            // nothing.
            foreach (var fx in All.ToArray()) if (fx != null) Destroy(fx.gameObject);
            All.Clear();
        }

        void Update()
        {
            age += Time.deltaTime;
            // Charge → burst.
            if (!burst && age >= delay) { burst = true; Burst(); }
            if (age >= delay + 0.35f || owner == null) { Destroy(gameObject); return; }

            // The 0.05 floor keeps a zero delay from dividing by zero. t is charge progress
            // clamped to 0 to 1.
            float t = Mathf.Clamp01(age / Mathf.Max(0.05f, delay));
            float R = Mathf.Max(0.5f, FateCfg.GalRadius.Value);
            float fade = burst ? Mathf.Clamp01(1f - (age - delay) / 0.35f) : 1f;
            // The charge eases in by t squared: with R 2 and t 0.5, size is Lerp(0.4, 1.6, 0.25) =
            // 0.7. After the burst the size starts at 4.8 and keeps growing, reaching 4.8 × 1.2 =
            // 5.76 at 0.1 s.
            float size = burst ? R * 2.4f * (1f + (age - delay) * 2f) : Mathf.Lerp(0.4f, R * 0.8f, t * t);
            halo.transform.localScale = Vector3.one * size * 2.2f;
            halo.color = new Color(1f, 0.55f, 0.1f, 0.55f * fade);
            rays.transform.localScale = Vector3.one * size * 1.5f;
            rays.transform.localRotation = Quaternion.Euler(0, 0, age * 140f);
            rays.color = new Color(1f, 1f, 1f, 0.9f * fade);
            core.transform.localScale = Vector3.one * size;
            core.color = new Color(1f, 0.95f, 0.75f, 0.95f * fade);
        }

        void Burst()
        {
            float R = Mathf.Max(0.5f, FateCfg.GalRadius.Value);
            Sfx.Play("fate_galatine", 1f, UnityEngine.Random.Range(0.96f, 1.04f));
            Fx.Flash(at, R * 3.2f, new Color(1f, 0.7f, 0.25f, 0.95f), 0.30f);
            Fx.Flash(at, R * 1.6f, new Color(1f, 1f, 0.9f, 1f), 0.18f);
            Fx.Ring(at, 0.5f, R * 2.4f, FateColors.Gold, 0.4f);
            Fx.Ring(at, 0.3f, R * 1.7f, new Color(1f, 0.45f, 0.1f, 0.9f), 0.3f);
            // Sunbeams.
            for (int i = 0; i < 12; i++)
            {
                float a = i * 30f * Mathf.Deg2Rad + UnityEngine.Random.Range(-0.1f, 0.1f);
                Vector2 d = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                Fx.Beam(at + d * R * 0.3f, at + d * R * 1.25f, 0.14f, new Color(1f, 0.85f, 0.4f, 0.9f), 0.22f);
            }
            Fx.Sparks(at, Vector2.up, 360f, 26, 7f, 18f, new Color(1f, 0.75f, 0.25f, 1f), 0.45f);
            Fx.Shake(Vector2.up * 2.4f);

            // Damage is decided on the local player only, then sent to peers.
            if (owner == null || owner.data == null || !Players.IsLocal(owner.data) || PlayerManager.instance == null) return;
            var gun = owner.data.weaponHandler != null ? owner.data.weaponHandler.gun : null;
            // A negative configured damage becomes zero, which skips CallTakeDamage below but
            // still applies the launch.
            float dmg = Mathf.Max(0f, FateCfg.GalDamage.Value) * Technique.DamageScale(gun);
            int hits = 0;
            foreach (var who in PlayerManager.instance.players)
            {
                if (!FateAim.IsEnemy(owner, who)) continue;
                Vector2 off = (Vector2)who.transform.position - at;
                float d = off.magnitude;
                if (d > R + Players.Radius(who)) continue;
                // Falloff is 1 at the centre and 0.5 at R: with R 4 and d 2, mul is 0.75. Beyond R
                // it stays at 0.5.
                float mul = Mathf.Lerp(1f, 0.5f, Mathf.Clamp01(d / R));
                Vector2 nrm = d > 0.05f ? off / d : Vector2.up;
                var hh = who.data.healthHandler;
                if (hh != null && dmg > 0f)
                    hh.CallTakeDamage(nrm * dmg * mul, who.transform.position, null, owner, true);
                // The push is outward plus 0.4 upward, normalised, so a target straight to the
                // right is pushed about 22 degrees above horizontal.
                FateNet.Launch(who, ((nrm + Vector2.up * 0.4f).normalized) * Mathf.Max(0f, FateCfg.GalLaunch.Value) * mul, 0.5f, false);
                hits++;
            }
            if (hits > 0) FateLog.Once("galatinehit", "Excalibur Galatine: the sun hit an enemy for the first time.");
        }

        void OnDestroy() { All.Remove(this); }
    }
}
