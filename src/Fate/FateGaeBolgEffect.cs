/*
 * Throws a homing spear at the nearest opponent when the local player fires, at most once per
 * cooldown, and mirrors the throw, hit and block to other clients through Unbound RPCs.
 * FateGaeBolgEffect hooks the gun's projectile event and picks a spawn point and target. It calls
 * FateGaeBolgThrow locally and then on the other clients, and each client spawns a FateSpear
 * there. Only the owner's spear resolves shields and hits, calling FateGaeBolgGone or
 * FateGaeBolgHit locally and then broadcasting them. Other clients' spears just hide and wait for
 * those RPCs to remove them.
 */
using System;
using System.Collections.Generic;
using OtherverseCards.Cards;
using OtherverseCards.Core;
using OtherverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace OtherverseCards.Sections.Fate
{
    // ---------------------------------------------------------------- gae bolg
    public class FateGaeBolgEffect : Technique, IFateGauge
    {
        /// <summary>
        /// Time.time at which the next throw is allowed; 0 means ready, which is what RearmAll
        /// restores.
        /// </summary>
        internal float readyAt;
        /// <summary>
        /// The gun that currently has OnShoot subscribed, kept so the handler can be removed from
        /// that same gun.
        /// </summary>
        private Gun boundGun;

        public int GaugeOrder => 40;
        public int GaugeCount => 1;
        /// <summary>
        /// A single pip that is lit once the cooldown has elapsed.
        /// </summary>
        public int GaugeLit => Time.time >= readyAt ? 1 : 0;
        public Color GaugeColor => new Color(0.85f, 0.05f, 0.12f);

        protected override void Awake()
        {
            base.Awake();
            // Registered so RearmAll can reach every instance; OnDestroy removes it again.
            FateRegistry<FateGaeBolgEffect>.All.Add(this);
        }

        internal static void RearmAll()
        {
            FateRegistry<FateGaeBolgEffect>.ForEach(g => g.readyAt = 0f);
        }

        /// <summary>
        /// Base cooldown times the per-copy factor (clamped to 0.1..1) raised to copies-1, floored
        /// at 0.5 s. For example, a base of 12 s with factor 0.8 and 3 copies gives 12 * 0.64 =
        /// 7.68 s, while one copy gives the base.
        /// </summary>
        internal static float Cooldown(Player p)
        {
            int copies = Copies.Capped<FateGaeBolgEffect>(p, FateCfg.GaeMaxCopies.Value);
            return Mathf.Max(0.5f, FateCfg.GaeCooldown.Value *
                Mathf.Pow(Mathf.Clamp(FateCfg.GaeCooldownPerCopy.Value, 0.1f, 1f), copies - 1));
        }

        private void Start()
        {
            FateHud.Ensure(player);
            // Binding here covers the gun present at spawn; Update catches later replacements.
            Bind();
        }

        private void Update()
        {
            // Rechecks every 30 frames so a swapped gun gets the handler; Bind returns at once
            // when the gun is unchanged.
            if (Time.frameCount % 30 == 0) Bind();
        }

        private void Bind()
        {
            Gun g = Gun;
            if (g == boundGun) return;
            // Detaching first keeps the handler off the old gun and prevents a double
            // subscription.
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
            // Unsubscribing stops the gun from calling into a destroyed effect.
            Unbind();
            FateRegistry<FateGaeBolgEffect>.All.Remove(this);
        }

        private void OnShoot(GameObject bullet)
        {
            try
            {
                // Only the owning client starts a throw; the other clients receive it through
                // FateGaeBolgThrow.
                if (!IsLocal || !Alive || Time.time < readyAt) return;
                // The cooldown starts here; the local FateGaeBolgThrow call below sets readyAt
                // again from the same formula.
                readyAt = Time.time + Cooldown(player);
                Vector2 d = AimOwner();
                // Spawns just outside the player's body, 0.3 units beyond its radius along the
                // aim.
                Vector2 from = (Vector2)transform.position + d * (Players.Radius(player) + 0.3f);
                Player target = FateAim.Nearest(player, from, Mathf.Max(3f, FateCfg.GaeRange.Value));
                // The seed serves as the spear id; together with the owner id it lets Hit and Gone
                // find the same spear on every client.
                int seed = FateBlades.NewSeed();
                // Passes -1 when no target was found; the spear picks a new target in its Update
                // anyway.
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
            // Remote copies of the effect also start the cooldown, so their gauge matches the
            // owner's.
            if (fx != null) fx.readyAt = Time.time + Cooldown(p);
            Vector2 d = new Vector2(dx, dy);
            // A near-zero direction cannot be normalized, so it falls back to pointing right.
            if (d.sqrMagnitude < 1e-4f) d = Vector2.right;
            FateSpear.Spawn(p, id, Players.ById(targetID), new Vector2(ox, oy), d.normalized);
        }

        [UnboundRPC]
        public static void FateGaeBolgHit(int playerID, int id, int targetID, float damage, float curseSeconds, float dx, float dy)
        {
            // The spear is removed on every client first, including a non-owner's hidden spear,
            // even if the target turns out to be gone.
            FateSpear.Remove(playerID, id);
            Player t = Players.ById(targetID);
            if (t == null || t.data == null || t.data.dead) return;
            Vector2 pos = t.transform.position;
            Vector2 d = new Vector2(dx, dy);
            if (d.sqrMagnitude < 1e-4f) d = Vector2.right;
            d.Normalize();
            try
            {
                // Damage is pushed along the spear's direction and attributed to the throwing
                // player.
                if (damage > 0 && t.data.healthHandler != null)
                    t.data.healthHandler.TakeDamage(d * damage, pos, null, Players.ById(playerID), true, true);
            }
            catch (Exception e) { FateLog.Warn("Gae Bolg damage", e); }
            // The curse is applied even when the damage is zero.
            FateState.Curse(t, curseSeconds);
            FateAura.Show(t, "curse", new Color(0.6f, 0.02f, 0.08f), curseSeconds, 2.2f);
            Sfx.Play("fate_curse", 0.9f, 1f, 0f);
            Fx.Flash(pos, 3.2f, new Color(1f, 0.15f, 0.2f, 0.95f), 0.2f);
            Fx.Ring(pos, 0.3f, 3.5f, FateColors.Crimson, 0.3f);
            // Ten sparks spaced 36 degrees apart, each jittered by up to 0.2 radians.
            for (int i = 0; i < 10; i++)
            {
                float ang = i * 36f * Mathf.Deg2Rad + UnityEngine.Random.Range(-0.2f, 0.2f);
                Fx.Spark(pos, new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * UnityEngine.Random.Range(9f, 15f), 0.16f, new Color(0.75f, 0.03f, 0.08f), 0.3f, 19);
            }
            Fx.Shake(d * 1.2f);
        }

        [UnboundRPC]
        public static void FateGaeBolgGone(int playerID, int id, float x, float y)
        {
            // The spear was blocked by a shield, so it is removed with a flash at the block point.
            FateSpear.Remove(playerID, id);
            Fx.Flash(new Vector2(x, y), 2f, FateColors.A(FateColors.Petal, 0.8f), 0.2f);
        }
    }

    // ---------------------------------------------------------------- spear
    public class FateSpear : MonoBehaviour
    {
        /// <summary>
        /// Seconds before the spear destroys itself.
        /// </summary>
        private const float Life = 3f;
        /// <summary>
        /// Scale of the body sprite, also used to size the glow trail and place the sparks.
        /// </summary>
        private const float Length = 2.6f;
        /// <summary>
        /// The live spears, looked up by owner id and id; entries leave in OnDestroy.
        /// </summary>
        private static readonly List<FateSpear> All = new List<FateSpear>();
        private Player owner;
        private Player target;
        private int ownerId;
        private int id;
        /// <summary>
        /// Only the owner's spear decides shield blocks and hits.
        /// </summary>
        private bool isOwner;
        /// <summary>
        /// Ensures the shield check runs at most once per spear.
        /// </summary>
        private bool shieldDone;
        /// <summary>
        /// Set on non-owner clients once the spear reaches its target, while they wait for the
        /// owner's RPC.
        /// </summary>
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

        /// <summary>
        /// Builds the spear with separate glow and body sprite objects, registers it and draws
        /// once, so it is visible on the frame it spawns.
        /// </summary>
        internal static void Spawn(Player owner, int id, Player target, Vector2 from, Vector2 dir)
        {
            var go = new GameObject("OV_FateSpear");
            var s = go.AddComponent<FateSpear>();
            s.owner = owner;
            s.ownerId = owner.playerID;
            s.id = id;
            s.target = target;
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
            // Iterates over a copy because OnDestroy removes entries from All; every spear with a
            // matching pair is destroyed.
            var all = All.ToArray();
            for (int i = 0; i < all.Length; i++)
                if (all[i] != null && all[i].ownerId == ownerId && all[i].id == id) Destroy(all[i].gameObject);
        }

        internal static void ClearAll()
        {
            foreach (var c in All.ToArray()) if (c != null) Destroy(c.gameObject);
            // Destroy is deferred, so the list is cleared here to empty it at once.
            All.Clear();
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            age += dt;
            // The spear expires after its lifetime or as soon as its owner is gone.
            if (owner == null || age >= Life)
            {
                Destroy(gameObject);
                return;
            }
            // A hidden spear lingers up to 0.6 s for a Hit or Gone RPC, then removes itself.
            if (hidden)
            {
                hiddenFor += dt;
                if (hiddenFor > 0.6f) Destroy(gameObject);
                return;
            }

            // Picks a new target when the current one is missing, dead or inactive.
            if (target == null || target.data == null || target.data.dead || !target.gameObject.activeInHierarchy)
                target = FateAim.Nearest(owner, pos, Mathf.Max(3f, FateCfg.GaeRange.Value));
            // Flies straight for the first 0.08 s before homing in.
            if (target != null && age > 0.08f)
            {
                Vector2 want = ((Vector2)target.transform.position - pos).normalized;
                float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
                float wantAngle = Mathf.Atan2(want.y, want.x) * Mathf.Rad2Deg;
                // The turn rate in degrees per second grows with age, so at 1 s it is three times
                // the base; MoveTowardsAngle turns the shorter way.
                float turned = Mathf.MoveTowardsAngle(angle, wantAngle, turn * (1f + age * 2f) * dt);
                dir = new Vector2(Mathf.Cos(turned * Mathf.Deg2Rad), Mathf.Sin(turned * Mathf.Deg2Rad));
            }

            // Speed ramps from 65% to 115% over the first half second; at speed 20 and age 0.25 s
            // this gives 0.9 * 20 = 18.
            float v = speed * Mathf.Lerp(0.65f, 1.15f, Mathf.Clamp01(age / 0.5f));
            Vector2 from = pos;
            Vector2 to = pos + dir * v * dt;

            if (target != null)
            {
                Vector2 tp = target.transform.position;
                // Measures against the whole segment moved this frame, so a fast spear cannot skip
                // past the target between frames.
                float closest = Bullets.DistanceToSegment(tp, from, to);

                if (isOwner && !shieldDone)
                {
                    FateRhoShield shield = FateRhoShield.ActiveOn(target);
                    if (shield != null && closest <= shield.Radius)
                    {
                        shieldDone = true;
                        var n = (from - tp).normalized;
                        // The impact point lies on the shield's edge, on the side the spear came
                        // from.
                        Vector2 at = tp + n * shield.Radius;
                        int need = Mathf.Max(1, FateCfg.GaePetalCost.Value);
                        // With enough petals the shield pays the cost and the spear is gone;
                        // otherwise every petal is drained and the spear goes on to the hit check.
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

                // A hit counts within the target's radius plus 0.35.
                if (closest <= Players.Radius(target) + 0.35f)
                {
                    if (isOwner) OwnerHit(target);
                    else
                    {
                        // Non-owners stop moving and drawing rather than guessing the outcome; the
                        // owner's RPC or the 0.6 s timeout ends the spear.
                        hidden = true;
                        if (body != null) body.enabled = false;
                        if (glow != null) glow.enabled = false;
                    }
                    return;
                }
            }

            // Moves to the new position only when nothing was hit; leaving the map bounds (margin
            // 10) destroys the spear.
            pos = to;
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
            // Damage is clamped to be non-negative and scaled by the owner's gun.
            float dmg = Mathf.Max(0f, FateCfg.GaeDamage.Value) * Technique.DamageScale(g);
            float curse = Mathf.Max(0f, FateCfg.GaeCurse.Value);
            // Runs the hit locally first and then broadcasts it; FateGaeBolgHit also removes this
            // spear.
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
            // The glow trail stretches 2.2 spear lengths behind the tip.
            Fx.Stretch(glow, pos - dir * Length * 2.2f, pos, 0.6f);
            glow.color = new Color(0.9f, 0.05f, 0.12f, 0.55f);
            sparkTimer -= Time.deltaTime;
            // Emits a spark every 0.025 s, swaying from side to side along a sine of the spear's
            // age.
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
            // The sprites are separate objects, so they must be destroyed along with the spear.
            if (body != null) Destroy(body.gameObject);
            if (glow != null) Destroy(glow.gameObject);
        }
    }
}
