/*
 * Runs jetpack-style flight driven by holding jump in midair. On the owning client only, TickOwner
 * starts and stops flight from input, burns fuel while flying unless KlkKamui is awake, and
 * refills fuel on the ground. SetFlying keeps the static Flying set current and sends KlkRpcJet,
 * which sets remoteFlying and plays the launch effect on each client. PrePhysics steers a velocity
 * passed by reference toward the input direction. DrawFx shows plumes from ownerFlying locally and
 * from remoteFlying for others, and DrawGauge shows the fuel bar to the owner.
 */
using System.Collections.Generic;
using OtherverseCards.Core;
using OtherverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace OtherverseCards.Sections.KillLaKill
{
    public partial class KlkShippu : MonoBehaviour
    {
        /// <summary>
        /// Holds the instances whose owner is currently flying; FlyingCount reports how many there
        /// are.
        /// </summary>
        private static readonly HashSet<KlkShippu> Flying = new HashSet<KlkShippu>();

        private Player player; private CharacterData data;
        /// <summary>
        /// A fuel of -1 marks it as not yet filled, and Update fills the tank on the first frame.
        /// ownerFlying is driven by input on the owning client, while remoteFlying is set through
        /// the RPC on every client.
        /// </summary>
        private float fuel = -1f; private float held; private bool ownerFlying; private bool remoteFlying;
        private SpriteRenderer plumeL; private SpriteRenderer plumeR; private SpriteRenderer glow;
        private SpriteRenderer gauge; private SpriteRenderer gaugeBack;
        /// <summary>
        /// These give a velocity estimate taken from transform movement, so plume direction also
        /// works for remote players whose input is not read here.
        /// </summary>
        private Vector2 lastPos; private Vector2 smoothVel;
        /// <summary>
        /// emptyUntil blocks a restart of flight for a short time after the tank runs dry.
        /// </summary>
        private float sparkTimer; private float emptyUntil;

        internal static int FlyingCount => Flying.Count;
        internal bool OwnerFlying => ownerFlying;
        private bool Local => Players.IsLocal(data);
        /// <summary>
        /// The velocity is read through the reflected KlkNet.VelocityField, and 0 is used when
        /// playerVel is missing.
        /// </summary>
        private float VelocityY() => data.playerVel != null ? ((Vector2)KlkNet.VelocityField.GetValue(data.playerVel)).y : 0f;
        /// <summary>
        /// The 0.1 floor keeps the recharge rate and the gauge fraction free of division by zero.
        /// </summary>
        private float MaxFuel => Mathf.Max(0.1f, KlkConfig.ShippuFuel.Value);

        private void Awake() { player = GetComponent<Player>(); data = GetComponent<CharacterData>(); }

        /// <summary>
        /// Flight is stopped through SetFlying, which also sends the RPC, before fuel is refilled.
        /// </summary>
        internal void ResetForBattle()
        {
            SetFlying(false);
            fuel = MaxFuel;
            held = 0f;
            remoteFlying = false;
        }

        private void Update()
        {
            if (data == null) return;
            if (fuel < 0f) fuel = MaxFuel;
            // Only the owning client reads input and spends fuel; the others only draw.
            if (Local) TickOwner();
            DrawFx();
        }

        private void TickOwner()
        {
            GeneralInput input = data.input;
            bool aliveInput = input != null && data.isPlaying && !data.dead && !data.isStunned && !input.stunnedInput;
            // Up to 0.05 seconds after leaving the ground still counts as grounded.
            bool grounded = data.isGrounded || data.sinceGrounded < 0.05f;
            bool free = KamuiAwake;
            float dt = TimeHandler.deltaTime;

            // A full tank refills in ShippuRecharge seconds. For example, max fuel 2 with recharge
            // 4 adds 0.5 fuel per second.
            if (grounded) fuel = Mathf.Min(MaxFuel, fuel + dt * MaxFuel / Mathf.Max(0.1f, KlkConfig.ShippuRecharge.Value));

            // held measures how long jump has been held without a break, and it resets on release
            // or loss of control.
            held = aliveInput && input.jumpIsPressed ? held + dt : 0f;

            if (!ownerFlying)
            {
                // Flight starts when the player is airborne, has held jump for more than 0.12
                // seconds, and is either falling, moving up slower than 3, or has held for more
                // than 0.3 seconds. It also needs fuel above 0.15 or an awake Kamui, and the empty
                // lockout must be over.
                bool falling = VelocityY() < 3f || held > 0.3f;
                if (aliveInput && !grounded && held > 0.12f && falling
                    && (fuel > 0.15f || free) && Time.time >= emptyUntil)
                    SetFlying(true);
            }
            else
            {
                // Releasing jump, losing control or landing ends flight at once.
                bool done = !aliveInput || !input.jumpIsPressed || grounded;
                if (done) { SetFlying(false); return; }
                if (!free)
                {
                    // Fuel drains one unit per second of scaled time.
                    fuel -= dt;
                    // Running dry clamps fuel to zero and blocks a relaunch for 0.4 seconds.
                    if (fuel <= 0f) { fuel = 0f; emptyUntil = Time.time + 0.4f; SetFlying(false); }
                }
            }
        }

        private bool KamuiAwake
        { get { var k = GetComponent<KlkKamui>(); return k != null && k.IsAwake; } }

        private void SetFlying(bool on)
        {
            // Repeated calls with the same value send no duplicate RPCs.
            if (ownerFlying == on) return;
            ownerFlying = on;
            if (on) Flying.Add(this); else Flying.Remove(this);
            if (player == null) return;
            if (on) KlkLog.Once("shippu", "Kamui Shippu flight started.");
            // Calling the RPC body locally keeps the owner's remoteFlying and launch effect in
            // step with the other clients.
            KlkRpcJet(player.playerID, on);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(KlkShippu), nameof(KlkRpcJet), player.playerID, on);
        }

        [UnboundRPC]
        public static void KlkRpcJet(int playerID, bool on)
        {
            Player p = Players.ById(playerID);
            var jet = p != null ? p.GetComponent<KlkShippu>() : null;
            if (jet == null) return;
            // The launch sound and ring play only when remoteFlying turns from false to true on
            // that client.
            bool was = jet.remoteFlying;
            jet.remoteFlying = on;
            if (on && !Players.IsLocal(p.data)) KlkLog.Once("jetrpc", "Received Kamui Shippu flight from another client.");
            if (on && !was)
            {
                Sfx.Play("klk_jet", 0.75f, UnityEngine.Random.Range(0.95f, 1.08f));
                if (BodyVisibility.Visible(p))
                    Fx.Ring(p.transform.position, 0.3f, 2.4f, KlkColors.Crimson, 0.22f);
            }
        }

        internal void PrePhysics(ref Vector2 v)
        {
            // This uses the fixed step scaled by TimeHandler.timeScale, so a zero time scale
            // leaves the velocity untouched.
            float dt = UnityEngine.Time.fixedDeltaTime * TimeHandler.timeScale;
            if (dt <= 0f) return;

            GeneralInput input = data.input;
            Vector2 dir = input != null ? input.direction : Vector2.zero;
            // Only vectors longer than 1 are normalized, so a partial stick tilt keeps a
            // proportionally lower target speed.
            if (dir.sqrMagnitude > 1f) dir.Normalize();

            float speed = Mathf.Max(1f, KlkConfig.ShippuSpeed.Value)
                          * (KamuiAwake ? Mathf.Max(0.1f, KlkConfig.ShippuKamuiBoost.Value) : 1f);

            // Input below 0.2 magnitude counts as none. The target then halves horizontal speed
            // and bobs vertically with an amplitude of 0.6.
            Vector2 target = dir.sqrMagnitude < 0.04f
                ? new Vector2(v.x * 0.5f, 0.6f * Mathf.Sin(Time.time * 4f))
                : dir * speed;

            float steer = Mathf.Clamp(KlkConfig.ShippuSteering.Value, 0.02f, 1f);
            // Steering is the fraction blended toward the target each physics step; at 1 the
            // velocity snaps to the target.
            v = Vector2.Lerp(v, target, steer);
            // After the blend, a fixed upward push of 20 per second of scaled time is added on
            // every step.
            v.y += 20f * dt;
        }

        private void DrawFx()
        {
            Vector2 pos = transform.position;
            float dt = Mathf.Max(0.0001f, Time.deltaTime);
            // The 0.0001 floor avoids dividing by a zero frame time, and the factor 0.25 smooths
            // out jitter between frames.
            smoothVel = Vector2.Lerp(smoothVel, (pos - lastPos) / dt, 0.25f);
            lastPos = pos;

            bool on = (Local ? ownerFlying : remoteFlying) && BodyVisibility.Visible(player);
            // All three renderers are built together the first time a visible flight happens, so
            // checking plumeL is enough.
            if (on && plumeL == null) Build();

            if (plumeL != null) plumeL.enabled = plumeR.enabled = glow.enabled = on;
            DrawGauge();
            if (!on) return;

            float r = Players.Radius(player);
            // The plume points opposite to the motion when speed exceeds 2, because 4 is the
            // squared threshold, and points down otherwise.
            Vector2 aft = smoothVel.sqrMagnitude > 4f ? -smoothVel.normalized : Vector2.down;
            // When the body is dropping faster than 2 while the plume would point up, the plume is
            // forced down. Velocity (0, -5) would give aft (0, 1) and becomes down.
            if (aft.y > 0.3f && smoothVel.y < -2f) aft = Vector2.down;
            float angle = Mathf.Atan2(aft.y, aft.x) * Mathf.Rad2Deg;
            Vector2 side = new Vector2(-aft.y, aft.x) * r * 0.55f;

            float pulse = 1f
                + 0.18f * Mathf.Sin(Time.time * 47f)
                + 0.1f * Mathf.Sin(Time.time * 31f);
            // The local owner's plume shrinks with fuel from full length down to half, so half a
            // tank gives 0.75. Remote players and an awake Kamui always get full length.
            float fuelScale = Local && !KamuiAwake ? Mathf.Clamp01(fuel / MaxFuel) * 0.5f + 0.5f : 1f;
            float len = r * 3.2f * pulse * fuelScale;

            foreach (SpriteRenderer s in new[] { plumeL, plumeR })
            {
                Vector2 at = pos + aft * r * 0.5f + (s == plumeL ? side : -side);
                s.transform.position = at;
                s.transform.rotation = Quaternion.Euler(0f, 0f, angle);
                s.transform.localScale = new Vector3(len, len, 1f);
            }

            glow.transform.position = pos + aft * r * 0.9f;
            glow.transform.localScale = Vector3.one * r * 3.2f * pulse;
            glow.color = KlkColors.A(KlkColors.Crimson, 0.35f);

            sparkTimer -= Time.deltaTime;
            if (sparkTimer <= 0f)
            {
                sparkTimer = 0.03f;
                Vector2 sp = pos + aft * r * (1.2f + Random.value);
                Fx.Spark(sp, aft * Random.Range(5f, 10f) + Random.insideUnitCircle * 2f,
                    Random.Range(0.06f, 0.13f), Random.value < 0.3f ? KlkColors.White : KlkColors.Crimson, 0.22f, 12);
            }
        }

        private void DrawGauge()
        {
            // The gauge shows only to the owner, only while the tank is short of full by more than
            // 0.01, and never while Kamui is awake.
            bool show = Local && fuel >= 0f && fuel < MaxFuel - 0.01f && !KamuiAwake
                        && BodyVisibility.Visible(player);
            if (show && gauge == null)
            {
                gaugeBack = KlkFx.Make("ShippuGaugeBack", Fx.BeamSprite, KlkColors.A(KlkColors.Ink, 0.6f), 20);
                gauge = KlkFx.Make("ShippuGauge", Fx.BeamSprite, KlkColors.Crimson, 21);
            }
            if (gauge == null) return;
            gauge.enabled = gaugeBack.enabled = show;
            if (!show) return;

            float r = Players.Radius(player);
            // The bar starts below and to the left of the body and spans 2.2 radii.
            Vector2 pos = (Vector2)transform.position + new Vector2(-r * 1.1f, -r * 1.7f);
            float width = r * 2.2f;
            Fx.Stretch(gaugeBack, pos, pos + Vector2.right * width, 0.14f);
            // A 0.02 minimum length keeps an empty bar visible as a sliver.
            Fx.Stretch(gauge, pos, pos + Vector2.right * Mathf.Max(0.02f, width * Mathf.Clamp01(fuel / MaxFuel)), 0.10f);
        }

        private void Build()
        {
            Sprite flame = Fx.Sprite("klk_jet", 0f, 0.5f);
            // If the klk_jet sprite is missing, the beam sprite tinted crimson is used instead of
            // the white-tinted flame sprite.
            plumeL = KlkFx.Make("ShippuPlumeL", flame ?? Fx.BeamSprite, flame != null ? Color.white : KlkColors.Crimson, 4);
            plumeR = KlkFx.Make("ShippuPlumeR", flame ?? Fx.BeamSprite, flame != null ? Color.white : KlkColors.Crimson, 4);
            glow = KlkFx.Make("ShippuGlow", Visuals.GlowSprite, KlkColors.Crimson, 3);
            BodyVisibility.SortWithBody(player, plumeL);
            BodyVisibility.SortWithBody(player, plumeR);
            BodyVisibility.SortWithBody(player, glow);
            // The glow is moved one step below the plumes after matching the body's sorting.
            glow.sortingOrder -= 1;
        }

        private void OnDisable()
        {
            // Stopping flight here removes the instance from Flying and tells the other clients,
            // then every built renderer is hidden.
            SetFlying(false);
            remoteFlying = false;
            foreach (var s in new[] { plumeL, plumeR, glow, gauge, gaugeBack })
                if (s != null) s.enabled = false;
        }

        private void OnDestroy()
        {
            // Removing the instance again here makes sure the static set never keeps a destroyed
            // instance.
            Flying.Remove(this);
            foreach (var s in new[] { plumeL, plumeR, glow, gauge, gaugeBack })
                if (s != null) Object.Destroy(s.gameObject);
        }
    }
}
