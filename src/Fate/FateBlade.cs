/*
 * Simulates and draws thrown spectral blades. Spawn creates one, registers it in a static list and
 * poses it; each Update then charges it in place, flies it, and either sticks it in terrain or
 * poofs it on a hit. Every client moves its copy the same way, but only the instance created with
 * isOwner checks enemies and deals damage. Remove lets a hit found elsewhere retire the matching
 * blade by owner id and blade id. ClearAll wipes the registry, and OnDestroy keeps the list and
 * the sprite objects in step with the blade's life.
 */
using System.Collections.Generic;
using OtherverseCards.Core;
using OtherverseCards.Util;
using UnityEngine;

namespace OtherverseCards.Sections.Fate
{
    // One spectral blade. Everyone renders the same blade in the same spot; only the blade's
    // owner checks its hits.
    public class FateBlade : MonoBehaviour
    {
        /// <summary>
        /// Seconds a stuck blade stays visible while fading out.
        /// </summary>
        private const float StuckLife = 1.1f;
        // Collision leeway past a player's radius.
        private const float HitPad = 0.25f;
        /// <summary>
        /// Registry of live blades that Remove and ClearAll search; OnDestroy takes entries out.
        /// </summary>
        private static readonly List<FateBlade> All = new List<FateBlade>();
        /// <summary>
        /// Time of the last impact sound, shared by all blades to limit how often it plays.
        /// </summary>
        private static float lastClink;

        private Player owner;
        /// <summary>
        /// Cached at spawn so Remove can match blades by player id.
        /// </summary>
        private int ownerId;
        /// <summary>
        /// Blade id within its owner; together with ownerId it names one blade.
        /// </summary>
        private int id;
        private int kind;
        /// <summary>
        /// Only the instance with this set runs OwnerHits and can deal damage.
        /// </summary>
        private bool isOwner;
        private bool launched;
        private bool stuck;
        private Vector2 from;
        private Vector2 pos;
        private Vector2 dir;
        private float speed;
        /// <summary>
        /// Charge-up time before launch, at least 0.01 so age / delay never divides by zero.
        /// </summary>
        private float delay;
        private float age;
        private float damage;
        private float length;
        private float stuckAge;
        /// <summary>
        /// Distance the blade must fly before terrain can stop it.
        /// </summary>
        private float ghostFor;
        /// <summary>
        /// Total distance flown; compared with ghostFor and with the 70-unit range limit.
        /// </summary>
        private float travelled;
        private SpriteRenderer body;
        private SpriteRenderer glow;
        private Color glowColor;

        /// <summary>
        /// Builds a blade at `from` aimed at `target`. Both sprites start fully transparent and the
        /// blade is posed at 30% length, so the charge-up in Update fades and grows it in.
        /// </summary>
        internal static void Spawn(Player owner, bool isOwner, int id, int kind, Vector2 from, Vector2 target,
            float delay, float speed, float length, int variant, Color glowColor, float damage, float ghostDistance = 0f)
        {
            var blade = new GameObject("OV_FateBlade").AddComponent<FateBlade>();
            blade.owner = owner;
            blade.ownerId = owner.playerID;
            blade.isOwner = isOwner;
            blade.id = id;
            blade.kind = kind;
            blade.from = from;
            Vector2 d = target - from;
            // A target on top of the firing point gives no direction, so the blade falls back to
            // pointing right.
            blade.dir = d.sqrMagnitude > 0.0001f ? d.normalized : Vector2.right;
            blade.pos = from;
            blade.speed = speed;
            blade.delay = Mathf.Max(0.01f, delay);
            blade.length = length;
            blade.damage = damage;
            blade.glowColor = glowColor;
            blade.ghostFor = ghostDistance;
            blade.glow = Fx.MakeSprite("OV_FateBladeGlow", Fx.BeamSprite, FateColors.A(glowColor, 0f), 15);
            blade.body = Fx.MakeSprite("OV_FateBladeBody", FateSprites.Blade(variant), new Color(1f, 1f, 1f, 0f), 16);
            All.Add(blade);
            blade.Place(from, 0f, 0.3f);
        }

        /// <summary>
        /// Poofs the first blade with this owner and id weakly at `at`; an unknown id does nothing.
        /// </summary>
        internal static void Remove(int ownerId, int id, Vector2 at)
        {
            foreach (FateBlade b in All.ToArray())
            {
                if (b == null) continue;
                if (b.ownerId == ownerId && b.id == id)
                {
                    b.Poof(at, false);
                    return;
                }
            }
        }

        /// <summary>
        /// Unity runs Destroy at the end of the frame, so the list is cleared right away to leave
        /// no stale entries in the meantime.
        /// </summary>
        internal static void ClearAll()
        {
            foreach (FateBlade b in All.ToArray())
            {
                if (b != null) Destroy(b.gameObject);
            }
            All.Clear();
        }

        // Pose the blade with its tip at `tip`. grow scales the length (the charge-up).
        private void Place(Vector2 tip, float alpha, float grow)
        {
            // The sprite is turned to the flight direction in degrees; its scale is length * grow,
            // so length 1.5 at grow 0.3 gives 0.45.
            float ang = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            if (body != null)
            {
                body.transform.position = new Vector3(tip.x, tip.y, 0f);
                body.transform.rotation = Quaternion.Euler(0f, 0f, ang);
                float s = length * grow;
                body.transform.localScale = new Vector3(s, s, 1f);
                body.color = new Color(1f, 1f, 1f, alpha);
            }
            if (glow != null)
            {
                // The glow trail hangs off behind the tip, stretched further once moving.
                Vector2 tail = tip - dir * length * grow * (launched ? 1.6f : 1f);
                // Glow width is half of length / 1.7 but never below 0.3: length 3.4 gives 1,
                // length 0.5 gives 0.3.
                Fx.Stretch(glow, tail, tip, 0.5f * Mathf.Max(0.6f, length / 1.7f));
                glow.color = FateColors.A(glowColor, 0.45f * alpha);
            }
        }

        /// <summary>
        /// Runs one of three states per frame: stuck (fade, then destroy), charging (grow in place
        /// until delay), or flying (hit test, terrain test, move).
        /// </summary>
        private void Update()
        {
            float dt = Time.deltaTime;
            age += dt;
            // A blade whose owner is gone is removed at once.
            if (owner == null) { Destroy(gameObject); return; }

            if (stuck)
            {
                stuckAge += dt;
                // Alpha falls linearly over StuckLife, e.g. 0.5 at 0.55s.
                float fade = Mathf.Clamp01(1f - stuckAge / StuckLife);
                if (body != null) body.color = new Color(1f, 1f, 1f, fade);
                if (glow != null) glow.enabled = false;
                if (stuckAge >= StuckLife) Destroy(gameObject);
                return;
            }

            if (!launched)
            {
                // Charging: grow in at the firing point, pointing at the target.
                float t = Mathf.Clamp01(age / delay);
                Place(from - dir * length * 0.5f * (1f - t), t, 0.5f + 0.5f * t);
                if (age >= delay) launched = true;
                return;
            }

            float move = speed * dt;
            Vector2 next = pos + dir * move;

            // Enemies are tested on this step's segment before terrain, so a foe in front of a
            // wall is struck first; after a hit the blade is already poofed and must not move.
            if (isOwner && OwnerHits(pos, next)) return;

            // Only once clear of the owner's close-range ghost does terrain stop a blade.
            if (travelled >= ghostFor)
            {
                float hit = Technique.CastTerrain(pos, dir, move, out _);
                // hit < move means terrain lies within this step; the tip is pushed 0.3 past the
                // contact so the blade looks embedded.
                if (hit < move)
                {
                    pos = pos + dir * (hit + 0.3f);
                    Stick();
                    return;
                }
            }

            pos = next;
            travelled += move;
            Place(pos, 1f, 1f);
            // Flight ends after 70 units or once MapBounds.Contains with margin 8 rejects the
            // position.
            if (travelled > 70f || !MapBounds.Contains(pos, 8f)) Destroy(gameObject);
        }

        // True if the owner's move swept a blade across an enemy, spending a shield if so.
        private bool OwnerHits(Vector2 a, Vector2 b)
        {
            if (PlayerManager.instance == null) return false;
            foreach (Player p in PlayerManager.instance.players)
            {
                if (!FateAim.IsEnemy(owner, p)) continue;
                Vector2 c = p.transform.position;
                float dist = Bullets.DistanceToSegment(c, a, b);
                FateRhoShield rho = FateRhoShield.ActiveOn(p);
                if (rho != null && dist <= rho.Radius)
                {
                    Vector2 hit = c + (a - c).normalized * rho.Radius;
                    FateRhoShield.OwnerAbsorb(p, hit, 1, false);
                    FateBlades.Gone(owner, id, hit);
                    Poof(hit, true);
                    return true;
                }
                if (dist <= Players.Radius(p) + HitPad)
                {
                    HealthHandler h = p.data.healthHandler;
                    // With zero damage or no health handler the blade is still used up.
                    if (h != null && damage > 0f)
                    {
                        h.CallTakeDamage(dir * damage, c, null, owner, true);
                    }
                    FateBlades.Gone(owner, id, c);
                    Poof(c, true);
                    return true;
                }
            }
            return false;
        }

        private void Stick()
        {
            // Freezes the blade at its embedded position so Update only runs the fade from now on.
            stuck = true;
            stuckAge = 0f;
            Place(pos, 1f, 1f);
            // Sparks fly back along -dir, away from the surface struck.
            Fx.Sparks(pos, -dir, 120f, 5, 4f, 10f, FateColors.A(glowColor, 1f), 0.25f, 0.1f);
            // Sound is skipped if any blade clinked in the last 0.07s, so a volley sticking
            // together plays it once.
            if (Time.time - lastClink > 0.07f)
            {
                lastClink = Time.time;
                Sfx.Play("fate_impact", 0.35f, Random.Range(0.9f, 1.15f));
            }
        }

        private void Poof(Vector2 at, bool strong)
        {
            // Enemy and shield hits flash at 1.3 scale; the weak poof from Remove flashes at 0.9.
            Fx.Flash(at, strong ? 1.3f : 0.9f, FateColors.A(glowColor, 0.85f), 0.14f);
            Fx.Sparks(at, dir, 90f, 6, 5f, 12f, FateColors.PaleGold, 0.25f, 0.1f);
            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            // Drops the registry entry and destroys the body and glow sprite objects along with
            // the blade.
            All.Remove(this);
            if (body != null) Destroy(body.gameObject);
            if (glow != null) Destroy(glow.gameObject);
        }
    }
}
