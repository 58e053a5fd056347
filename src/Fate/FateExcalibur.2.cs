using System;
using System.Collections.Generic;
using OtherverseCards.Cards;
using OtherverseCards.Core;
using OtherverseCards.Util;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.GameModes;
using UnboundLib.Networking;
using UnityEngine;

namespace OtherverseCards.Sections.Fate
{
    // ---------------------------------------------------------------- cast
    public class FateExcaliburChargeFx : MonoBehaviour
    {
        /// <summary>
        /// Live instances, so a new charge for a player can replace the old one and every charge
        /// can be cleared at once. Entries leave the list in OnDestroy.
        /// </summary>
        private static readonly List<FateExcaliburChargeFx> All = new List<FateExcaliburChargeFx>();
        private Player player;
        private float life;
        private float age;
        private float moteTimer;
        private SpriteRenderer sword;
        private SpriteRenderer halo;
        private SpriteRenderer ring;

        internal static void Spawn(Player p, float seconds)
        {
            // At most one charge per player: a second cast before the first ends takes the place
            // of the old visual instead of stacking.
            End(p);
            var go = new GameObject("OV_FateExCharge");
            var a = go.AddComponent<FateExcaliburChargeFx>();
            a.player = p;
            // The extra 0.4s keeps the sword visible briefly after the charge ends. Update
            // subtracts it again so that buildup reaches 1 exactly at the end of the charge time.
            a.life = seconds + 0.4f;
            a.halo = Fx.MakeSprite("OV_FateExHalo", Visuals.GlowSprite, FateColors.A(FateColors.Gold, 0f), 17);
            a.sword = Fx.MakeSprite("OV_FateExSword", FateSprites.Blade(0), Color.white, 18);
            a.ring = Fx.MakeSprite("OV_FateExRing", Fx.RingSprite, FateColors.A(FateColors.Gold, 0f), 17);
            All.Add(a);
        }

        internal static void End(Player p)
        {
            // Iterate a copy because Destroy ends in OnDestroy, which removes entries from All.
            var all = All.ToArray();
            for (int i = 0; i < all.Length; i++)
                if (all[i] != null && all[i].player == p) Destroy(all[i].gameObject);
        }

        internal static void ClearAll()
        {
            foreach (var c in All.ToArray()) if (c != null) Destroy(c.gameObject);
            All.Clear();
        }

        private void Update()
        {
            age += Time.deltaTime;
            // Ends itself when the player is gone or dead, so the visual never outlives the
            // caster.
            if (player == null || player.data == null || player.data.dead || age >= life)
            {
                Destroy(gameObject);
                return;
            }
            bool visible = BodyVisibility.Visible(player);
            // Hidden players hide the charge too, but age still advances, so the timing stays the
            // same.
            halo.enabled = ring.enabled = sword.enabled = visible;
            if (!visible) return;

            // Clamped to at least 0.8 so that a very small player still gets a readable sword.
            float s = Mathf.Max(0.8f, Mathf.Abs(player.transform.lossyScale.x));
            // Fraction of the charge done, from 0 to 1. The 0.05 floor keeps the divisor above
            // zero for very short charges. With seconds = 1, life = 1.4, so buildup = age / 1.0.
            float buildup = Mathf.Clamp01(age / Mathf.Max(0.05f, life - 0.4f));
            Vector2 mid = (Vector2)player.transform.position + Vector2.up * (2.9f * s + 0.15f * Mathf.Sin(age * 8f));
            // Grows from 60% to full size over the first 0.12s, giving a pop-in.
            float size = 2.3f * s * Mathf.Lerp(0.6f, 1f, Mathf.Clamp01(age / 0.12f));
            sword.transform.position = new Vector3(mid.x, mid.y, 0f);
            sword.transform.rotation = Quaternion.Euler(0f, 0f, 90f);
            sword.transform.localScale = new Vector3(size, size, 1f);
            sword.color = Color.Lerp(Color.white, new Color(1f, 0.95f, 0.75f), buildup);

            // Bottom edge of the sword, which is where the halo and the motes converge.
            Vector2 centre = mid - Vector2.up * size * 0.5f;
            halo.transform.position = new Vector3(centre.x, centre.y, 0f);
            float haloSize = s * (1.6f + 2.4f * buildup) * (1f + 0.1f * Mathf.Sin(age * 30f));
            halo.transform.localScale = new Vector3(haloSize, haloSize, 1f);
            this.halo.color = FateColors.A(FateColors.Gold, 0.25f + 0.5f * buildup);

            ring.transform.position = player.transform.position;
            // The ring closes in from 6 to 1.6 player scales as the charge fills.
            float ringSize = s * Mathf.Lerp(6f, 1.6f, buildup);
            ring.transform.localScale = new Vector3(ringSize, ringSize, 1f);
            ring.color = FateColors.A(FateColors.PaleGold, 0.3f + 0.5f * buildup);

            moteTimer -= Time.deltaTime;
            if (moteTimer <= 0f)
            {
                moteTimer = 0.025f;
                // Motes start 2.2 to 3.4 units out and move toward the centre. At speed 5 times
                // the offset with a 0.1s life, each one covers about half of the gap.
                var from = centre + UnityEngine.Random.insideUnitCircle.normalized * s * UnityEngine.Random.Range(2.2f, 3.4f);
                Fx.Spark(from, (centre - from) * 5f, 0.1f, new Color(1f, 0.9f, 0.5f, 0.95f), 0.2f, 18);
            }
        }

        private void OnDestroy()
        {
            All.Remove(this);
            // The sprites are separate GameObjects, not children, so they have to be destroyed by
            // hand.
            if (sword != null) Destroy(sword.gameObject);
            if (halo != null) Destroy(halo.gameObject);
            if (ring != null) Destroy(ring.gameObject);
        }
    }

    // ---------------------------------------------------------------- beam
    public class FateExcaliburBeam : MonoBehaviour
    {
        /// <summary>
        /// Seconds of visual fade after the damaging phase. Total life is duration + Fade.
        /// </summary>
        private const float Fade = 0.25f;
        private static readonly List<FateExcaliburBeam> All = new List<FateExcaliburBeam>();
        /// <summary>
        /// Player IDs already knocked back by this beam, so each enemy is launched once even though
        /// it takes damage on every tick.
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
        private bool isOwner;
        private SpriteRenderer glow;
        private SpriteRenderer core;
        private SpriteRenderer hot;
        private SpriteRenderer flare;

        internal static void Spawn(Player p, Vector2 origin, Vector2 dir, float mult = 1f, float widthMult = 1f)
        {
            var go = new GameObject("OV_FateExcaliburBeam");
            var a = go.AddComponent<FateExcaliburBeam>();
            a.owner = p;
            a.origin = origin;
            a.dir = dir;
            a.width = Mathf.Max(0.2f, FateCfg.ExWidth.Value) * Mathf.Clamp(widthMult, 0.5f, 3f);
            a.duration = Mathf.Max(0.1f, FateCfg.ExSeconds.Value);
            // Starts a little in front of the caster, at 60% of its radius, so the beam does not
            // begin inside the body.
            a.start = origin + dir * (Players.Radius(p) * 0.6f);
            a.end = origin + dir * Mathf.Max(2f, FateCfg.ExLength.Value);
            // Only the caster's client computes damage and knockback. Other clients get only
            // visuals and bullet erasing, which keeps hits from being applied once per client.
            a.isOwner = Players.IsLocal(p.data);
            a.ticks = Mathf.Clamp(FateCfg.ExTicks.Value, 1, 20);
            if (a.isOwner)
            {
                Gun g = p.data.weaponHandler != null ? p.data.weaponHandler.gun : null;
                // Total damage is split evenly over the ticks. For example, damage 100 with 5
                // ticks gives 20 per tick before scaling. mult is clamped to 0..10.
                a.dmgPerTick = Mathf.Max(0f, FateCfg.ExDamage.Value) * Technique.DamageScale(g) * Mathf.Clamp(mult, 0f, 10f) / a.ticks;
                a.launchSpeed = Mathf.Max(0f, FateCfg.ExLaunch.Value);
            }
            a.glow = Fx.MakeSprite("OV_FateExGlow", Fx.BeamSprite, Color.clear, 15);
            a.core = Fx.MakeSprite("OV_FateExCore", Fx.BeamSprite, Color.clear, 16);
            a.hot = Fx.MakeSprite("OV_FateExHot", Fx.BeamSprite, Color.clear, 17);
            a.flare = Fx.MakeSprite("OV_FateExFlare", Visuals.GlowSprite, Color.clear, 18);
            All.Add(a);
            // Lays out the sprites right away so the first rendered frame does not show them at
            // their defaults.
            a.Apply();

            Sfx.Play("fate_excalibur", 1f, 1f, 0f);
            Fx.Shake(dir * 2.5f);
            Fx.Flash(a.start, 5f + a.width * 2f, new Color(1f, 0.97f, 0.8f), Fade);
            Fx.Ring(a.start, 0.5f, 4f + a.width * 2f, FateColors.Gold, 0.35f);
            Fx.Ring(a.start, 0.3f, 7f, new Color(1f, 1f, 1f, 0.5f), Fade);
        }

        internal static void ClearAll()
        {
            foreach (var c in All.ToArray()) if (c != null) Destroy(c.gameObject);
            All.Clear();
        }

        private void Update()
        {
            age += Time.deltaTime;
            // owner null covers a Unity-destroyed player, which compares equal to null.
            if (age >= duration + Fade || owner == null)
            {
                Destroy(gameObject);
                return;
            }
            // Bullets are erased and damage is dealt only during the active phase, never during
            // the fade.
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
            // t stays 1 while active, then falls from 1 to 0 over Fade. The smoothstep on the next
            // line eases the width shrink.
            float t = active ? 1f : Mathf.Clamp01(1f - (age - duration) / Fade);
            float fade = t * t * (3f - 2f * t);
            // The beam widens from 35% to full width in its first 0.06s.
            float grow = Mathf.Clamp01(age / 0.06f);
            float flick = 1f + 0.05f * Mathf.Sin(age * 80f) + 0.03f * Mathf.Sin(age * 173f);
            float w = width * Mathf.Lerp(0.35f, 1f, grow) * fade;
            Fx.Stretch(glow, start, end, Mathf.Max(0.001f, w * 1.35f * flick));
            glow.color = new Color(1f, 0.78f, 0.25f, 0.28f * t);
            Fx.Stretch(core, start, end, Mathf.Max(0.001f, w));
            core.color = new Color(1f, 0.88f, 0.45f, 0.95f * t);
            // (2 - flick) runs against the glow's flicker, so the hot centre narrows as the glow
            // widens.
            Fx.Stretch(hot, start, end, Mathf.Max(0.001f, w * 0.38f * (2f - flick)));
            hot.color = new Color(1f, 1f, 0.95f, 0.95f * t);
            float flare = (width * 2.6f + 1f) * flick * Mathf.Lerp(0.6f, 1f, grow);
            this.flare.transform.position = new Vector3(start.x, start.y, 0f);
            this.flare.transform.localScale = new Vector3(flare, flare, 1f);
            this.flare.color = new Color(1f, 0.95f, 0.75f, 0.9f * t);
            sparkTimer -= Time.deltaTime;
            if (active && sparkTimer <= 0f)
            {
                sparkTimer = 0.02f;
                // Sparks appear only along the first 60% of the beam, near the caster.
                var at = Vector2.Lerp(start, end, UnityEngine.Random.value * 0.6f);
                var side = new Vector2(-dir.y, dir.x);
                float s = UnityEngine.Random.value < 0.5f ? -1f : 1f;
                Fx.Spark(at + side * s * w * 0.45f, side * s * UnityEngine.Random.Range(3f, 9f) + dir * 6f, 0.12f, new Color(1f, 0.92f, 0.55f), 0.3f, 18);
            }
        }

        private void DoTicks()
        {
            float interval = duration / ticks;
            // Catches up on every tick whose time has passed, so a long frame can apply several
            // ticks. Tick 0 fires on the first owner frame, and the last tick fires at duration
            // minus interval.
            while (ticksDone < ticks && age >= ticksDone * interval)
            {
                ticksDone++;
                if (PlayerManager.instance == null) continue;
                foreach (var pl in PlayerManager.instance.players)
                {
                    if (!FateAim.IsEnemy(owner, pl)) continue;
                    // The hit test allows half the beam width plus half the target's radius, so a
                    // player clipping the edge still counts.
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
            foreach (var s in new[] { glow, core, hot, flare })
                if (s != null) Destroy(s.gameObject);
        }
    }

    // ---------------------------------------------------------------- gae bolg
    public class FateGaeBolgEffect : Technique, IFateGauge
    {
        internal float readyAt;
        private Gun boundGun;

        public int GaugeOrder => 40;
        public int GaugeCount => 1;
        /// <summary>
        /// Lit once the cooldown has run out. readyAt = 0 means ready.
        /// </summary>
        public int GaugeLit => Time.time >= readyAt ? 1 : 0;
        public Color GaugeColor => new Color(0.85f, 0.05f, 0.12f);

        protected override void Awake()
        {
            base.Awake();
            FateRegistry<FateGaeBolgEffect>.All.Add(this);
        }

        internal static void RearmAll()
        {
            // Resets every cooldown, so each spear is ready again at once.
            FateRegistry<FateGaeBolgEffect>.ForEach(g => g.readyAt = 0f);
        }

        internal static float Cooldown(Player p)
        {
            // Each extra copy, up to the cap, multiplies the cooldown by the per-copy factor. For
            // example, a 6s cooldown with factor 0.8 and 3 copies gives 6 × 0.64 = 3.84s. The
            // result is never below 0.5s.
            int c = Copies.Capped<FateGaeBolgEffect>(p, FateCfg.GaeMaxCopies.Value);
            return Mathf.Max(0.5f, FateCfg.GaeCooldown.Value *
                Mathf.Pow(Mathf.Clamp(FateCfg.GaeCooldownPerCopy.Value, 0.1f, 1f), c - 1));
        }

        private void Start()
        {
            FateHud.Ensure(player);
            Bind();
        }

        private void Update()
        {
            // Re-checks every 30 frames because the player's gun can be swapped after Start.
            if (Time.frameCount % 30 == 0) Bind();
        }

        private void Bind()
        {
            Gun g = Gun;
            // Leaves the handler alone if it is already on this gun, so OnShoot is never
            // subscribed twice.
            if (g == boundGun) return;
            Unbind();
            boundGun = g;
            if (boundGun != null) boundGun.ShootPojectileAction += OnShoot;
        }

        private void Unbind()
        {
            if (boundGun != null) boundGun.ShootPojectileAction -= OnShoot;
            boundGun = null;
        }

        private void OnDestroy()
        {
            Unbind();
            FateRegistry<FateGaeBolgEffect>.All.Remove(this);
        }

        private void OnShoot(GameObject bullet)
        {
            try
            {
                // Only the shooter's client decides to throw, so every throw starts on exactly one
                // client.
                if (!IsLocal || !Alive || Time.time < readyAt) return;
                // Set before the throw, so further shots in the same frame are blocked.
                readyAt = Time.time + Cooldown(player);
                Vector2 d = AimOwner();
                Vector2 from = (Vector2)transform.position + d * (Players.Radius(player) + 0.3f);
                Player target = FateAim.Nearest(player, from, Mathf.Max(3f, FateCfg.GaeRange.Value));
                int seed = FateBlades.NewSeed();
                // Called locally and then sent to the others. RPC_Others leaves out the sender, so
                // every client spawns the spear exactly once.
                FateGaeBolgThrow(player.playerID, seed, target != null ? target.playerID : -1, from.x, from.y, d.x, d.y);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(FateGaeBolgEffect), nameof(FateGaeBolgThrow), player.playerID, seed, target != null ? target.playerID : -1, from.x, from.y, d.x, d.y);
                FateLog.Once("gaebolg", "Gae Bolg thrown (target " + (target != null ? target.playerID.ToString() : "none") + ").");
            }
            catch (Exception e) { FateLog.Warn("Gae Bolg", e); }
        }

        [UnboundRPC]
        public static void FateGaeBolgThrow(int playerID, int id, int targetID, float ox, float oy, float dx, float dy)
        {
            Player p = Players.ById(playerID);
            if (p == null || p.data == null) return;
            var fx = p.GetComponent<FateGaeBolgEffect>();
            // Remote copies sync readyAt too, so every client's gauge shows the same state.
            if (fx != null) fx.readyAt = Time.time + Cooldown(p);
            Vector2 d = new Vector2(dx, dy);
            // Guards against a zero aim vector, which cannot be normalized.
            if (d.sqrMagnitude < 1e-4f) d = Vector2.right;
            FateSpear.Spawn(p, id, Players.ById(targetID), new Vector2(ox, oy), d.normalized);
        }

        [UnboundRPC]
        public static void FateGaeBolgHit(int playerID, int id, int targetID, float damage, float curseSeconds, float dx, float dy)
        {
            // The owner's own spear stopped itself. This removes the hidden copies on other
            // clients.
            FateSpear.Remove(playerID, id);
            Player t = Players.ById(targetID);
            if (t == null || t.data == null || t.data.dead) return;
            Vector2 pos = t.transform.position;
            Vector2 d = new Vector2(dx, dy);
            if (d.sqrMagnitude < 1e-4f) d = Vector2.right;
            d.Normalize();
            try
            {
                // Damage is applied on every client that receives the hit, and each client's
                // handler then decides what takes effect.
                if (damage > 0 && t.data.healthHandler != null)
                    t.data.healthHandler.TakeDamage(d * damage, pos, null, Players.ById(playerID), true, true);
            }
            catch (Exception e) { FateLog.Warn("Gae Bolg damage", e); }
            FateState.Curse(t, curseSeconds);
            FateAura.Show(t, "curse", new Color(0.6f, 0.02f, 0.08f), curseSeconds, 2.2f);
            Sfx.Play("fate_curse", 0.9f, 1f, 0f);
            Fx.Flash(pos, 3.2f, new Color(1f, 0.15f, 0.2f, 0.95f), 0.2f);
            Fx.Ring(pos, 0.3f, 3.5f, FateColors.Crimson, 0.3f);
            for (int i = 0; i < 10; i++)
            {
                // Ten sparks spread roughly evenly, 36° apart, each with a little jitter.
                float ang = i * 36f * Mathf.Deg2Rad + UnityEngine.Random.Range(-0.2f, 0.2f);
                Fx.Spark(pos, new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * UnityEngine.Random.Range(9f, 15f), 0.16f, new Color(0.75f, 0.03f, 0.08f), 0.3f, 19);
            }
            Fx.Shake(d * 1.2f);
        }

        [UnboundRPC]
        public static void FateGaeBolgGone(int playerID, int id, float x, float y)
        {
            FateSpear.Remove(playerID, id);
            Fx.Flash(new Vector2(x, y), 2f, FateColors.A(FateColors.Petal, 0.8f), 0.2f);
        }
    }

    // ---------------------------------------------------------------- spear
    public class FateSpear : MonoBehaviour
    {
        private const float Life = 3f;
        private const float Length = 2.6f;
        private static readonly List<FateSpear> All = new List<FateSpear>();
        private Player owner;
        private Player target;
        private int ownerId;
        private int id;
        private bool isOwner;
        private bool shieldDone;
        private bool hidden;
        private Vector2 pos;
        private Vector2 dir;
        private float speed;
        private float turn;
        private float age;
        private float sparkTimer;
        private float hiddenFor;
        private SpriteRenderer body;
        private SpriteRenderer glow;

        internal static void Spawn(Player owner, int id, Player target, Vector2 from, Vector2 dir)
        {
            var go = new GameObject("OV_FateSpear");
            var s = go.AddComponent<FateSpear>();
            s.owner = owner;
            s.ownerId = owner.playerID;
            s.id = id;
            s.target = target;
            // Only the owner's copy resolves shields and hits. Other copies are visual and wait
            // for RPCs.
            s.isOwner = Players.IsLocal(owner.data);
            s.pos = from;
            s.dir = dir;
            s.speed = Mathf.Max(5f, FateCfg.GaeSpeed.Value);
            s.turn = Mathf.Max(0f, FateCfg.GaeTurn.Value);
            s.glow = Fx.MakeSprite("OV_FateSpearGlow", Fx.BeamSprite, Color.clear, 16);
            s.body = Fx.MakeSprite("OV_FateSpearBody", FateSprites.Spear, Color.white, 17);
            All.Add(s);
            Sfx.Play("fate_spear", 0.9f, 1f, 0f);
            Fx.Flash(from, 2.2f, new Color(1f, 0.2f, 0.25f, 0.9f), 0.18f);
            s.Draw();
        }

        internal static void Remove(int ownerId, int id)
        {
            var all = All.ToArray();
            for (int i = 0; i < all.Length; i++)
                if (all[i] != null && all[i].ownerId == ownerId && all[i].id == id) Destroy(all[i].gameObject);
        }

        internal static void ClearAll()
        {
            foreach (var c in All.ToArray()) if (c != null) Destroy(c.gameObject);
            All.Clear();
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            age += dt;
            if (owner == null || age >= Life)
            {
                Destroy(gameObject);
                return;
            }
            // A non-owner copy hides itself on contact and waits up to 0.6s for the owner's hit
            // RPC before removing itself.
            if (hidden)
            {
                hiddenFor += dt;
                if (hiddenFor > 0.6f) Destroy(gameObject);
                return;
            }

            // Finds a new target when the current one dies or drops out.
            if (target == null || target.data == null || target.data.dead || !target.gameObject.activeInHierarchy)
                target = FateAim.Nearest(owner, pos, Mathf.Max(3f, FateCfg.GaeRange.Value));
            // Flies straight for the first 0.08s. Turn rate is in degrees per second and grows
            // with age, so homing tightens over time.
            if (target != null && age > 0.08f)
            {
                Vector2 want = ((Vector2)target.transform.position - pos).normalized;
                float a = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
                float b = Mathf.Atan2(want.y, want.x) * Mathf.Rad2Deg;
                float n = Mathf.MoveTowardsAngle(a, b, turn * (1f + age * 2f) * dt);
                dir = new Vector2(Mathf.Cos(n * Mathf.Deg2Rad), Mathf.Sin(n * Mathf.Deg2Rad));
            }

            // Accelerates from 65% to 115% of base speed over the first half second.
            float v = speed * Mathf.Lerp(0.65f, 1.15f, Mathf.Clamp01(age / 0.5f));
            Vector2 from = pos;
            Vector2 to = pos + dir * v * dt;

            if (target != null)
            {
                Vector2 tp = (Vector2)target.transform.position;
                // Tests the whole segment moved this frame, so a fast spear cannot pass through a
                // target between frames.
                float closest = Bullets.DistanceToSegment(tp, from, to);

                if (isOwner && !shieldDone)
                {
                    FateRhoShield shield = FateRhoShield.ActiveOn(target);
                    if (shield != null && closest <= shield.Radius)
                    {
                        // A shield is checked only once per spear, so a spear that is only partly
                        // blocked keeps flying.
                        shieldDone = true;
                        var n = (from - tp).normalized;
                        Vector2 at = tp + n * shield.Radius;
                        int need = Mathf.Max(1, FateCfg.GaePetalCost.Value);
                        // With enough petals the shield stops the spear. With fewer, it spends all
                        // of its petals and the spear flies on.
                        if (shield.Petals >= need)
                        {
                            FateRhoShield.OwnerAbsorb(target, at, need, false);
                            FateGaeBolgEffect.FateGaeBolgGone(ownerId, id, at.x, at.y);
                            if (Players.Networked)
                                NetworkingManager.RPC_Others(typeof(FateGaeBolgEffect), nameof(FateGaeBolgEffect.FateGaeBolgGone), ownerId, id, at.x, at.y);
                            return;
                        }
                        FateRhoShield.OwnerAbsorb(target, at, shield.Petals, false);
                    }
                }

                if (closest <= Players.Radius(target) + 0.35f)
                {
                    if (isOwner) OwnerHit(target);
                    else
                    {
                        hidden = true;
                        if (body != null) body.enabled = false;
                        if (glow != null) glow.enabled = false;
                    }
                    return;
                }
            }

            pos = to;
            // Removed once it is more than 10 units beyond the map bounds.
            if (!MapBounds.Contains(pos, 10f))
            {
                Destroy(gameObject);
                return;
            }
            Draw();
        }

        private void OwnerHit(Player t)
        {
            Gun g = owner.data.weaponHandler != null ? owner.data.weaponHandler.gun : null;
            float dmg = Mathf.Max(0f, FateCfg.GaeDamage.Value) * Technique.DamageScale(g);
            float curse = Mathf.Max(0f, FateCfg.GaeCurse.Value);
            // Hit is applied locally and then sent to the others, so every client removes the
            // spear and plays the hit effects.
            FateGaeBolgEffect.FateGaeBolgHit(ownerId, id, t.playerID, dmg, curse, dir.x, dir.y);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(FateGaeBolgEffect), nameof(FateGaeBolgEffect.FateGaeBolgHit), ownerId, id, t.playerID, dmg, curse, dir.x, dir.y);
            FateLog.Once("gaebolg_hit", string.Format("Gae Bolg hit player {0} for {1:0} (curse {2:0.#}s).", t.playerID, dmg, curse));
        }

        private void Draw()
        {
            float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            body.transform.position = new Vector3(pos.x, pos.y, 0f);
            body.transform.rotation = Quaternion.Euler(0f, 0f, angle);
            body.transform.localScale = new Vector3(Length, Length, 1f);
            Fx.Stretch(glow, pos - dir * Length * 2.2f, pos, 0.6f);
            glow.color = new Color(0.9f, 0.05f, 0.12f, 0.55f);
            sparkTimer -= Time.deltaTime;
            if (sparkTimer <= 0f)
            {
                sparkTimer = 0.025f;
                var off = new Vector2(-dir.y, dir.x) * Mathf.Sin(age * 45f) * 0.35f;
                Fx.Spark(pos - dir * Length * 0.8f + off, -dir * 4f + off * 6f, 0.1f,
                    new Color(0.95f, 0.1f, 0.15f, 0.9f), 0.25f, 16);
            }
        }

        private void OnDestroy()
        {
            All.Remove(this);
            if (body != null) Destroy(body.gameObject);
            if (glow != null) Destroy(glow.gameObject);
        }
    }
}
