/*
 * Draws a sword charge-up over a player and then a timed straight beam that hits enemies. The
 * charge component follows its player and grows over a set time, and Spawn first ends any earlier
 * charge of that player. The beam builds a capsule from start to end. Each frame while active, it
 * erases bullets in the capsule and, on the owner's client only, deals damage in evenly spaced
 * ticks and launches each enemy once. It then fades for Fade seconds and destroys itself. Both
 * types keep their live instances in a static All list so ClearAll can remove every one, and each
 * OnDestroy drops itself from the list and destroys the sprite objects it made.
 */
using System.Collections.Generic;
using OtherverseCards.Core;
using OtherverseCards.Util;
using UnityEngine;

namespace OtherverseCards.Sections.Fate
{
    // ---------------------------------------------------------------- cast
    public class FateExcaliburChargeFx : MonoBehaviour
    {
        /// <summary>
        /// Live charges; entries leave through OnDestroy or ClearAll.
        /// </summary>
        private static readonly List<FateExcaliburChargeFx> All = new List<FateExcaliburChargeFx>();
        private Player player;
        private float life;
        private float age;
        private float moteTimer;
        private SpriteRenderer sword;
        private SpriteRenderer halo;
        private SpriteRenderer ring;

        /// <summary>
        /// life adds 0.4 s beyond the charge time so the full glow lingers: seconds = 1 gives life
        /// 1.4, with buildup at 1 from age 1.
        /// </summary>
        internal static void Spawn(Player p, float seconds)
        {
            End(p);
            var go = new GameObject("OV_FateExCharge");
            var charge = go.AddComponent<FateExcaliburChargeFx>();
            charge.player = p;
            charge.life = seconds + 0.4f;
            charge.halo = Fx.MakeSprite("OV_FateExHalo", Visuals.GlowSprite, FateColors.A(FateColors.Gold, 0f), 17);
            charge.sword = Fx.MakeSprite("OV_FateExSword", FateSprites.Blade(0), Color.white, 18);
            charge.ring = Fx.MakeSprite("OV_FateExRing", Fx.RingSprite, FateColors.A(FateColors.Gold, 0f), 17);
            All.Add(charge);
        }

        internal static void End(Player p)
        {
            // A snapshot, so the list can change while the loop destroys matches.
            var all = All.ToArray();
            for (int i = 0; i < all.Length; i++)
                if (all[i] != null && all[i].player == p) Destroy(all[i].gameObject);
        }

        internal static void ClearAll()
        {
            foreach (var c in All.ToArray()) if (c != null) Destroy(c.gameObject);
            // Cleared at once because the destroyed objects' OnDestroy calls run later.
            All.Clear();
        }

        private void Update()
        {
            age += Time.deltaTime;
            // Ends on age, on a missing or dead player, or on missing player data.
            if (player == null || player.data == null || player.data.dead || age >= life)
            {
                Destroy(gameObject);
                return;
            }
            bool visible = BodyVisibility.Visible(player);
            halo.enabled = ring.enabled = sword.enabled = visible;
            // While hidden, age still advances but no motes are spawned.
            if (!visible) return;

            // Scales with the player's size but never below 0.8.
            float s = Mathf.Max(0.8f, Mathf.Abs(player.transform.lossyScale.x));
            // Rises from 0 to 1 over life minus the 0.4 s tail, at least 0.05 s.
            float buildup = Mathf.Clamp01(age / Mathf.Max(0.05f, life - 0.4f));
            Vector2 mid = (Vector2)player.transform.position + Vector2.up * (2.9f * s + 0.15f * Mathf.Sin(age * 8f));
            // Grows from 60% to full size in 0.12 s; with s = 1 at age 0.06 the sword is 1.84.
            float size = 2.3f * s * Mathf.Lerp(0.6f, 1f, Mathf.Clamp01(age / 0.12f));
            sword.transform.position = new Vector3(mid.x, mid.y, 0f);
            sword.transform.rotation = Quaternion.Euler(0f, 0f, 90f);
            sword.transform.localScale = new Vector3(size, size, 1f);
            sword.color = Color.Lerp(Color.white, new Color(1f, 0.95f, 0.75f), buildup);

            // Half the sword's size below its midpoint; the halo and motes centre here.
            Vector2 centre = mid - Vector2.up * size * 0.5f;
            halo.transform.position = new Vector3(centre.x, centre.y, 0f);
            // Swells from 1.6s to 4s with buildup, pulsing by up to 10%.
            float haloSize = s * (1.6f + 2.4f * buildup) * (1f + 0.1f * Mathf.Sin(age * 30f));
            halo.transform.localScale = new Vector3(haloSize, haloSize, 1f);
            halo.color = FateColors.A(FateColors.Gold, 0.25f + 0.5f * buildup);

            ring.transform.position = player.transform.position;
            // Closes in on the player from 6s to 1.6s as buildup rises.
            float ringSize = s * Mathf.Lerp(6f, 1.6f, buildup);
            ring.transform.localScale = new Vector3(ringSize, ringSize, 1f);
            ring.color = FateColors.A(FateColors.PaleGold, 0.3f + 0.5f * buildup);

            moteTimer -= Time.deltaTime;
            if (moteTimer <= 0f)
            {
                // At most one mote per frame, so long frames spawn fewer.
                moteTimer = 0.025f;
                var from = centre + UnityEngine.Random.insideUnitCircle.normalized * s * UnityEngine.Random.Range(2.2f, 3.4f);
                // The velocity is five times the offset to the centre, so a mote covers the gap in
                // 0.2 s.
                Fx.Spark(from, (centre - from) * 5f, 0.1f, new Color(1f, 0.9f, 0.5f, 0.95f), 0.2f, 18);
            }
        }

        private void OnDestroy()
        {
            All.Remove(this);
            if (sword != null) Destroy(sword.gameObject);
            if (halo != null) Destroy(halo.gameObject);
            if (ring != null) Destroy(ring.gameObject);
        }
    }

    // ---------------------------------------------------------------- beam
    public class FateExcaliburBeam : MonoBehaviour
    {
        /// <summary>
        /// Fade-out time after the beam ends; also the flash and outer ring time at spawn.
        /// </summary>
        private const float Fade = 0.25f;
        private static readonly List<FateExcaliburBeam> All = new List<FateExcaliburBeam>();
        /// <summary>
        /// Player ids already launched, so each enemy is launched at most once per beam.
        /// </summary>
        private readonly HashSet<int> launched = new HashSet<int>();
        private Player owner;
        private Vector2 origin;
        private Vector2 dir;
        private Vector2 start;
        private Vector2 end;
        private float width;
        private float duration;
        private float age;
        private float dmgPerTick;
        private float launchSpeed;
        private float sparkTimer;
        private int ticks;
        private int ticksDone;
        /// <summary>
        /// Only the owner's client deals damage and launches; every client draws the beam and
        /// erases bullets.
        /// </summary>
        private bool isOwner;
        private SpriteRenderer glow;
        private SpriteRenderer core;
        private SpriteRenderer hot;
        private SpriteRenderer flare;

        internal static void Spawn(Player p, Vector2 origin, Vector2 dir, float mult = 1f, float widthMult = 1f)
        {
            var go = new GameObject("OV_FateExcaliburBeam");
            var beam = go.AddComponent<FateExcaliburBeam>();
            beam.owner = p;
            beam.origin = origin;
            beam.dir = dir;
            // Config width of at least 0.2, scaled by widthMult held to 0.5–3.
            beam.width = Mathf.Max(0.2f, FateCfg.ExWidth.Value) * Mathf.Clamp(widthMult, 0.5f, 3f);
            beam.duration = Mathf.Max(0.1f, FateCfg.ExSeconds.Value);
            // Starts 0.6 of the owner's radius ahead of origin; end is measured from origin, at
            // least 2 away.
            beam.start = origin + dir * (Players.Radius(p) * 0.6f);
            beam.end = origin + dir * Mathf.Max(2f, FateCfg.ExLength.Value);
            beam.isOwner = Players.IsLocal(p.data);
            beam.ticks = Mathf.Clamp(FateCfg.ExTicks.Value, 1, 20);
            if (beam.isOwner)
            {
                Gun g = p.data.weaponHandler != null ? p.data.weaponHandler.gun : null;
                // Total damage is split over the ticks: 60 damage, scale 1, mult 1 and 5 ticks
                // give 12 per tick.
                beam.dmgPerTick = Mathf.Max(0f, FateCfg.ExDamage.Value) * Technique.DamageScale(g) * Mathf.Clamp(mult, 0f, 10f) / beam.ticks;
                beam.launchSpeed = Mathf.Max(0f, FateCfg.ExLaunch.Value);
            }
            beam.glow = Fx.MakeSprite("OV_FateExGlow", Fx.BeamSprite, Color.clear, 15);
            beam.core = Fx.MakeSprite("OV_FateExCore", Fx.BeamSprite, Color.clear, 16);
            beam.hot = Fx.MakeSprite("OV_FateExHot", Fx.BeamSprite, Color.clear, 17);
            beam.flare = Fx.MakeSprite("OV_FateExFlare", Visuals.GlowSprite, Color.clear, 18);
            All.Add(beam);
            // Sized and coloured before its first frame.
            beam.Apply();

            Sfx.Play("fate_excalibur", 1f, 1f, 0f);
            Fx.Shake(dir * 2.5f);
            Fx.Flash(beam.start, 5f + beam.width * 2f, new Color(1f, 0.97f, 0.8f), Fade);
            Fx.Ring(beam.start, 0.5f, 4f + beam.width * 2f, FateColors.Gold, 0.35f);
            Fx.Ring(beam.start, 0.3f, 7f, new Color(1f, 1f, 1f, 0.5f), Fade);
        }

        internal static void ClearAll()
        {
            foreach (var c in All.ToArray()) if (c != null) Destroy(c.gameObject);
            All.Clear();
        }

        private void Update()
        {
            age += Time.deltaTime;
            // Also ends early when its owner is gone.
            if (age >= duration + Fade || owner == null)
            {
                Destroy(gameObject);
                return;
            }
            // Bullets are erased only while active, within half the width plus 0.1.
            if (age <= duration)
            {
                Bullets.EraseInCapsule(start, end, width * 0.5f + 0.1f, owner, FateColors.A(FateColors.Gold, 0.8f));
                if (isOwner) DoTicks();
            }
            Apply();
        }

        private void Apply()
        {
            bool active = age <= duration;
            // t stays 1 while active, then falls to 0 over Fade; smoothstep gives t = 0.75 a fade
            // of about 0.84.
            float t = active ? 1f : Mathf.Clamp01(1f - (age - duration) / Fade);
            float fade = t * t * (3f - 2f * t);
            // The width ramps from 35% to full over the first 0.06 s.
            float grow = Mathf.Clamp01(age / 0.06f);
            float flick = 1f + 0.05f * Mathf.Sin(age * 80f) + 0.03f * Mathf.Sin(age * 173f);
            float w = width * Mathf.Lerp(0.35f, 1f, grow) * fade;
            Fx.Stretch(glow, start, end, Mathf.Max(0.001f, w * 1.35f * flick));
            glow.color = new Color(1f, 0.78f, 0.25f, 0.28f * t);
            Fx.Stretch(core, start, end, Mathf.Max(0.001f, w));
            core.color = new Color(1f, 0.88f, 0.45f, 0.95f * t);
            // The hot core narrows as flick widens the glow, and the reverse.
            Fx.Stretch(hot, start, end, Mathf.Max(0.001f, w * 0.38f * (2f - flick)));
            hot.color = new Color(1f, 1f, 0.95f, 0.95f * t);
            float flareSize = (width * 2.6f + 1f) * flick * Mathf.Lerp(0.6f, 1f, grow);
            flare.transform.position = new Vector3(start.x, start.y, 0f);
            flare.transform.localScale = new Vector3(flareSize, flareSize, 1f);
            flare.color = new Color(1f, 0.95f, 0.75f, 0.9f * t);
            sparkTimer -= Time.deltaTime;
            // Sparks come every 0.02 s at most, only while active, and along the first 60% of the
            // beam.
            if (active && sparkTimer <= 0f)
            {
                sparkTimer = 0.02f;
                var at = Vector2.Lerp(start, end, UnityEngine.Random.value * 0.6f);
                var side = new Vector2(-dir.y, dir.x);
                float s = UnityEngine.Random.value < 0.5f ? -1f : 1f;
                Fx.Spark(at + side * s * w * 0.45f, side * s * UnityEngine.Random.Range(3f, 9f) + dir * 6f, 0.12f, new Color(1f, 0.92f, 0.55f), 0.3f, 18);
            }
        }

        private void DoTicks()
        {
            // Tick k fires once age reaches k times the interval, so the first fires on the first
            // update and a long frame fires several at once. With duration 1 and 5 ticks, they
            // land at 0, 0.2, 0.4, 0.6 and 0.8.
            float interval = duration / ticks;
            while (ticksDone < ticks && age >= ticksDone * interval)
            {
                ticksDone++;
                // The tick still counts when there is no player manager, so it is not replayed
                // later.
                if (PlayerManager.instance == null) continue;
                foreach (var pl in PlayerManager.instance.players)
                {
                    if (!FateAim.IsEnemy(owner, pl)) continue;
                    // A player is hit when its centre lies within half the beam width plus half
                    // its radius of the segment.
                    if (Bullets.DistanceToSegment(pl.transform.position, start, end) > width * 0.5f + Players.Radius(pl) * 0.5f) continue;
                    HealthHandler hp = pl.data.healthHandler;
                    if (hp != null && dmgPerTick > 0f)
                        hp.CallTakeDamage(dir * dmgPerTick, pl.transform.position, null, owner, true);
                    if (launchSpeed > 0f && launched.Add(pl.playerID))
                        FateNet.Launch(pl, dir * launchSpeed + Vector2.up * launchSpeed * 0.15f, 0.5f, false);
                }
            }
        }

        private void OnDestroy()
        {
            All.Remove(this);
            // These four sprite objects were made by Spawn, so the beam destroys them with itself.
            foreach (var s in new[] { glow, core, hot, flare })
                if (s != null) Destroy(s.gameObject);
        }
    }
}
