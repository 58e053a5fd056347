/*
 * Plays a timed blade field fixed at the cast point. Spawn creates all sprites up front: a sky
 * glow, two rims, gears above the map top, and blades planted on the ground found by raycasts. It
 * also registers the field in a static list so ClearAll can remove every field at once. Each
 * Update fades the visuals in over half a second, keeps them animated for the set lifetime, then
 * fades them out before self-destructing. Only the local owner's instance tracks enemy velocities
 * and rains lead-aimed blades through FateBlades.Volley, one target at a time in rotation.
 * OnDestroy unregisters the field and destroys every sprite it created.
 */
using System.Collections.Generic;
using OtherverseCards.Core;
using OtherverseCards.Util;
using UnityEngine;

namespace OtherverseCards.Sections.Fate
{
    // Unlimited Blade Works, the one-use card. A clearing-and-storm field over the
    // caster's position for a few seconds: a rain of falling blades threading the
    // enemies, gear silhouettes turning above, already-fallen broken blades ringing
    // the clearing, and embers drifting up. The owner's instance is the rainer, it
    // tracks the enemies too while it lasts. The field does not follow the caster:
    // it plays where the card was cast.
    public class FateUbwField : MonoBehaviour
    {
        /// <summary>
        /// This half-width sets how far planted blades and embers scatter around the origin and
        /// scales the sky and rim sprites.
        /// </summary>
        private const float Radius = 14f;
        private const float Fade = 0.6f;

        private Player owner;
        private bool isOwner;
        private Vector2 origin;
        private float life;
        private float age;
        private float rainTimer;
        private float emberTimer;
        /// <summary>
        /// Counter used round-robin so successive rain blades cycle through the enemies.
        /// </summary>
        private int rainIndex;
        /// <summary>
        /// Every live field, so ClearAll can destroy them together.
        /// </summary>
        private static readonly List<FateUbwField> All = new List<FateUbwField>();
        private SpriteRenderer sky;
        private SpriteRenderer rim;
        private SpriteRenderer rim2;
        private readonly List<SpriteRenderer> gears = new List<SpriteRenderer>();
        private readonly List<SpriteRenderer> planted = new List<SpriteRenderer>();
        /// <summary>
        /// Per-blade flare delay in seconds, kept index-aligned with planted because both are added
        /// in the same step.
        /// </summary>
        private readonly List<float> plantedAt = new List<float>();
        /// <summary>
        /// Each enemy's position on the previous frame, keyed by player ID and used to derive
        /// velocity.
        /// </summary>
        private readonly Dictionary<int, Vector2> lastPos = new Dictionary<int, Vector2>();
        private readonly Dictionary<int, Vector2> vel = new Dictionary<int, Vector2>();

        internal static void Spawn(Player p, Vector2 origin, float seconds)
        {
            var go = new GameObject("OV_FateUbwField");
            var f = go.AddComponent<FateUbwField>();
            f.owner = p;
            // Only the instance on the caster's own client rains blades; the others are purely
            // visual.
            f.isOwner = Players.IsLocal(p.data);
            f.origin = origin;
            f.life = seconds;

            f.sky = Fx.MakeSprite("OV_FateUbwSky", Visuals.GlowSprite, Color.clear, 1);
            f.rim = Fx.MakeSprite("OV_FateUbwRim", Fx.RingSprite, Color.clear, 2);
            f.rim2 = Fx.MakeSprite("OV_FateUbwRim2", Fx.RingSprite, Color.clear, 2);

            // Gear silhouettes drifting high above.
            float top = MapBounds.Top;
            for (int i = 0; i < 3; i++)
            {
                var g = Fx.MakeSprite("OV_FateUbwGear", FateSprites.Gear, Color.clear, 1);
                // The gears spread about 9 units apart around the origin, even indices at top
                // minus 3.5 and odd at top minus 6; odd ones are also larger, 7.5 instead of 5.
                g.transform.position = new Vector3(
                    origin.x + (i - 1) * 9f + Random.Range(-1.5f, 1.5f),
                    top - 3.5f - (i % 2) * 2.5f, 0f);
                float gs = 5f + (i % 2) * 2.5f;
                g.transform.localScale = new Vector3(gs, gs, 1f);
                f.gears.Add(g);
            }
            // Already-fallen blades where the field was cast: the old broken graveyard.
            for (int i = 0; i < 16; i++)
            {
                float bx = origin.x + Random.Range(-Radius, Radius);
                // Each attempt casts down 20 units from 8 above the origin, so ground outside that
                // band is missed and the attempt is dropped, which can leave fewer than 16 blades.
                if (!Technique.CastTerrainHit(new Vector2(bx, origin.y + 8f), Vector2.down, 20f,
                    out Vector2 ground, out _)) continue;
                var sr = Fx.MakeSprite("OV_FateUbwPlanted", FateSprites.Blade(Random.Range(0, 3)),
                    Color.clear, 3);
                // About -90 degrees with up to 22 degrees of tilt, so blades stick out of the
                // ground at uneven angles.
                float rot = -90f + Random.Range(-22f, 22f);
                float sc = Random.Range(1.4f, 2.3f);
                sr.transform.position = new Vector3(ground.x, ground.y - 0.25f, 0f);
                sr.transform.rotation = Quaternion.Euler(0f, 0f, rot);
                sr.transform.localScale = new Vector3(sc, sc, 1f);
                f.planted.Add(sr);
                f.plantedAt.Add(Random.Range(0f, 0.5f));
            }

            All.Add(f);
            Sfx.Play("fate_ubw");
            Fx.Shake(Vector2.up * 1.5f);
            Fx.Flash(origin, 10f, new Color(1f, 0.75f, 0.45f, 0.8f), 0.35f);
            Fx.Ring(origin, 1f, 28f, new Color(1f, 0.6f, 0.3f), 0.6f);
            Fx.Ring(origin, 0.5f, 33.6f, new Color(1f, 1f, 1f, 0.5f), 0.45f);
        }

        internal static void ClearAll()
        {
            // Loops over a copy because each destroyed field removes itself from All in OnDestroy.
            foreach (var f in All.ToArray())
                if (f != null) Destroy(f.gameObject);
            All.Clear();
        }


        private void Update()
        {
            float dt = Time.deltaTime;
            age += dt;
            // Own lifetime, so the field ends even if the projectile object is odd.
            if (owner == null || age >= life + Fade)
            {
                Destroy(gameObject);
                return;
            }
            // Rain and embers stop once the lifetime passes or the owner dies, while the visuals
            // keep fading.
            bool live = age < life && owner.data != null && !owner.data.dead;
            // Fades in over the first 0.5 seconds and out over Fade afterwards; with a life of 4,
            // age 4.3 gives 1 - 0.3/0.6 = 0.5.
            float appear = age < life ? Mathf.Clamp01(age / 0.5f)
                : Mathf.Clamp01(1f - (age - life) / Fade);

            // Sky and rims.
            sky.transform.position = new Vector3(origin.x, origin.y, 0f);
            // The sky grows from 30% to its full size of 44.8 over 0.4 seconds.
            float skyS = Radius * 3.2f * Mathf.Lerp(0.3f, 1f, Mathf.Clamp01(age / 0.4f));
            sky.transform.localScale = new Vector3(skyS, skyS, 1f);
            sky.color = new Color(1f, 0.45f, 0.18f, 0.2f * appear);
            rim.transform.position = sky.transform.position;
            // At full size the rim is 28 units across, matching the ring burst fired in Spawn;
            // rim2 sits slightly smaller and turns the other way.
            float rs = Radius * 2f * Mathf.Lerp(0.2f, 1f, Mathf.Clamp01(age / 0.35f));
            rim.transform.localScale = new Vector3(rs, rs, 1f);
            rim.transform.rotation = Quaternion.Euler(0f, 0f, age * 12f);
            rim.color = new Color(1f, 0.7f, 0.35f, 0.5f * appear);
            rim2.transform.position = sky.transform.position;
            rim2.transform.localScale = new Vector3(rs * 0.96f, rs * 0.96f, 1f);
            rim2.transform.rotation = Quaternion.Euler(0f, 0f, -age * 20f);
            rim2.color = new Color(1f, 0.3f, 0.2f, 0.35f * appear);

            // Gears turning; planted blades flaring then settling.
            for (int i = 0; i < gears.Count; i++)
            {
                var g = gears[i];
                g.transform.rotation = Quaternion.Euler(0f,
                    0f, ((i % 2 == 0) ? 1f : -1f) * age * 25f);
                g.color = new Color(0.95f, 0.6f, 0.3f, 0.45f * appear);
            }
            for (int i = 0; i < planted.Count; i++)
            {
                // Each planted blade shifts from clear pale blue to white over 0.3 seconds,
                // starting at its own delay.
                float k = Mathf.Clamp01((age - plantedAt[i]) / 0.3f);
                var c = Color.Lerp(new Color(0.5f, 0.85f, 1f, 0f), Color.white, k);
                c.a *= appear;
                planted[i].color = c;
            }

            // Embers drifting up while the field lives.
            emberTimer -= dt;
            if (live && emberTimer <= 0f)
            {
                emberTimer = 0.05f;
                Fx.Spark(origin + new Vector2(Random.Range(-Radius, Radius), Random.Range(-6f, 2f)),
                    new Vector2(Random.Range(-1f, 1f), Random.Range(2f, 5f)), 0.1f,
                    new Color(1f, 0.55f, 0.2f, 0.8f), 0.9f, 4);
            }

            // Owner: track enemies, drop blades among them.
            if (isOwner && live) TrackAndRain(dt);
        }


        /// <summary>
        /// Runs every frame while the field is live on the owner's client, and updates velocities
        /// even between blade drops so the estimates stay current.
        /// </summary>
        private void TrackAndRain(float dt)
        {
            if (PlayerManager.instance == null) return;
            // Velocity smoothing for lead-aiming the rain.
            var enemies = new List<Player>();
            foreach (var pl in PlayerManager.instance.players)
            {
                if (!FateAim.IsEnemy(owner, pl)) continue;
                enemies.Add(pl);
                Vector2 pos = pl.transform.position;
                // A player's first frame only stores a position. Later frames blend in 25% of the
                // newest velocity: moving 0.1 units in 0.02 seconds from rest gives a raw 5, which
                // smooths to 1.25.
                if (lastPos.TryGetValue(pl.playerID, out var prev) && dt > 0f)
                    vel[pl.playerID] = Vector2.Lerp(
                        vel.TryGetValue(pl.playerID, out var v) ? v : Vector2.zero,
                        (pos - prev) / dt, 0.25f);
                lastPos[pl.playerID] = pos;
            }
            if (enemies.Count == 0) return;
            rainTimer -= dt;
            if (rainTimer > 0f) return;
            // The interval is floored at 0.05 seconds.
            rainTimer = Mathf.Max(0.05f, FateCfg.UbwRainInterval.Value);
            var target = enemies[rainIndex++ % enemies.Count];
            Vector2 tp = target.transform.position;
            // Estimated flight time: the drop from at least 9 units above the target, or from
            // above the map top if higher, divided by 48, plus 0.12. A target at y = 0 with the
            // top at 15 gives 15.5/48 + 0.12 ≈ 0.44.
            float flight = (Mathf.Max(tp.y + 9f, MapBounds.Top + 0.5f) - tp.y) / 48f + 0.12f;
            var tv = vel.TryGetValue(target.playerID, out var tracked) ? tracked : Vector2.zero;
            // Lead uses velocity capped at 25 and time capped at 0.8, applying 60% horizontally
            // and 30% vertically; a velocity of (10,0) with a flight of 0.44 shifts the aim about
            // 2.6 units.
            Vector2 cv = Vector2.ClampMagnitude(tv, 25f);
            Vector2 aim = tp + new Vector2(cv.x * Mathf.Min(flight, 0.8f) * 0.6f,
                cv.y * Mathf.Min(flight, 0.8f) * 0.3f);
            // One blade per tick, at the lead-aimed point.
            FateBlades.Volley(owner, FateBlades.Rain, aim, aim, 1, FateBlades.NewSeed());
        }

        private void OnDestroy()
        {
            // Unregisters the field, then destroys every sprite it created, since those sprites
            // are not destroyed along with the field object here.
            All.Remove(this);
            foreach (var s in new[] { sky, rim, rim2 })
                if (s != null) Destroy(s.gameObject);
            foreach (var g in gears) if (g != null) Destroy(g.gameObject);
            foreach (var sr in planted)
                if (sr != null) Destroy(sr.gameObject);
        }
    }

}
