/*
 * Runs the Sandevistan block technique: a block by the local owner starts a timed burst, and it is
 * mirrored to every client through RPCA_ErSandy. Activate stamps the burst and cooldown timers,
 * grants the owner a speed and fire-rate boost and resets the Time Snap tally. While the burst
 * lasts, Update on each client spawns a ghost trail, re-marks enemy bullets inside the radius
 * through ErSlowedBullet.Hold and gives enemy players inside it a brief slow. Once the burst
 * lapses, End clears the boost and hands off to Time Snap. ErSlowedBullet writes MoveTransform's
 * private simulationSpeed by reflection and puts it back when the marks stop arriving.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using OtherverseCards.Core;
using OtherverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace OtherverseCards.Sections.Edgerunners
{
    // "Sandevistan". Block to start a time burst: the owner gets a speed and fire-rate boost,
    // enemy bullets inside the radius slow down and enemy players inside it move slower.
    public class ErSandevistan : BlockTechnique
    {
        internal const string CardName = "Sandevistan";

        // Local-only timers: Time.time differs per client.
        private float readyAt;
        private float activeUntil;
        /// <summary>
        /// Set by Activate and cleared by End, so Update calls End once per burst, on the first
        /// frame the burst is no longer active, and not on every idle frame.
        /// </summary>
        private bool wasActive;
        /// <summary>
        /// Time.time at which the next trail ghost may spawn; Activate sets it to 0 so the first
        /// ghost appears on the first active frame.
        /// </summary>
        private float nextGhost;
        /// <summary>
        /// Steps through ErColors.Trail by modulo, so the ghosts cycle through its colours in
        /// order.
        /// </summary>
        private int ghostIndex;

        /// <summary>
        /// Created on first use by ShowField and ShowChip, and destroyed in OnDestroy.
        /// </summary>
        private SpriteRenderer field, fieldGlow, chip;

        /// <summary>
        /// Every instance adds itself in Awake and removes itself in OnDestroy, which lets RearmAll
        /// reach all of them.
        /// </summary>
        private static readonly List<ErSandevistan> All = new List<ErSandevistan>();

        internal bool Active => Time.time < activeUntil;
        private bool Overdrive => GetComponent<ErOverdrive>() != null;

        /// <summary>
        /// Example: SandyDuration 2 and OdExtraDuration 1 give 3 s with Overdrive held and 2 s
        /// without; a negative extra adds nothing, and the result is never below 0.2 s.
        /// </summary>
        private float Duration => Mathf.Max(0.2f, ErConfig.SandyDuration.Value
            + (Overdrive ? Mathf.Max(0f, ErConfig.OdExtraDuration.Value) : 0f));
        /// <summary>
        /// Example: SandyCooldown 8 with OdCooldownMult 0.5 gives 4 s under Overdrive; the
        /// multiplier is clamped to 0.05..5 and the result is floored at 0.5 s.
        /// </summary>
        private float Cooldown =>
            Mathf.Max(0.5f, ErConfig.SandyCooldown.Value
                * (Overdrive ? Mathf.Clamp(ErConfig.OdCooldownMult.Value, 0.05f, 5f) : 1f));
        /// <summary>
        /// Under Overdrive the smaller of the two fractions wins, which means the slower bullets;
        /// clamped to 0.02..1, where 1 leaves bullets at full speed.
        /// </summary>
        private float BulletTime => Mathf.Clamp(
            Overdrive
                ? Mathf.Min(ErConfig.SandyBulletTime.Value, ErConfig.OdBulletTime.Value)
                : ErConfig.SandyBulletTime.Value,
            0.02f, 1f);
        private float Radius => Mathf.Max(0.5f, ErConfig.SandyRadius.Value);

        protected override void Awake()
        {
            base.Awake();
            All.Add(this);
        }

        /// <summary>
        /// Zeroing both timers makes the burst ready at once and ends any running burst, because
        /// wasActive stays set and the next Update runs End.
        /// </summary>
        internal static void RearmAll()
        {
            foreach (var s in All)
                if (s != null)
                {
                    s.readyAt = 0f;
                    s.activeUntil = 0f;
                }
        }

        protected override void OnBlock()
        {
            // Block does nothing here while both Afterimage and Mantis Blades are held.
            if (GetComponent<ErAfterimage>() != null && GetComponent<ErMantis>() != null)
                return;
            // The Overdrive dash only follows a burst that actually started, so it shares the
            // burst's cooldown.
            if (!TryBurst())
                return;
            if (Overdrive)
                OverdriveDash(AimOwner());
        }

        // Starts the burst if it is ready; returns false otherwise.
        internal bool TryBurst()
        {
            // Only the owner's client may start a burst; the other clients learn of it through the
            // RPC below.
            if (!IsLocal || !Alive || Time.time < readyAt)
                return false;

            // Duration is read once and passed along, so every client activates with the owner's
            // value.
            float d = Duration;
            // The local client runs the handler directly and RPC_Others covers the remote clients,
            // so the owner does not get the burst twice.
            RPCA_ErSandy(player.playerID, d);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(ErSandevistan), nameof(RPCA_ErSandy), player.playerID, d);
            ErLog.First("sandy", $"Sandevistan fired for the first time ({d:0.0}s, cooldown {Cooldown:0.0}s, overdrive {Overdrive}).");
            return true;
        }

        // Overdrive: dash along the aim. On the ground a downward aim is flattened, so it
        // does not stamp into the ground.
        private void OverdriveDash(Vector2 aim)
        {
            float dist = ErConfig.OdDashDistance.Value;
            if (dist <= 0.05f)
                return;

            // Example: a grounded aim of (0.2, -0.98) flattens to (0.2, 0); its squared length of
            // 0.04 is under 0.09, so it is replaced by (1, 0).
            Vector2 dir = aim;
            if (data.isGrounded && dir.y < 0f)
                dir.y = 0f;
            if (dir.sqrMagnitude < 0.09f)
                dir = new Vector2(Mathf.Sign(aim.x == 0f ? 1f : aim.x), 0f);

            if (ErDash.Begin(player, dir.normalized, dist, Mathf.Max(5f, ErConfig.OdDashSpeed.Value),
                0.25f, "Sandevistan Overdrive"))
                ErLog.First("overdrive", "Sandevistan Overdrive dash started for the first time.");
        }

        [UnboundRPC]
        public static void RPCA_ErSandy(int playerID, float duration)
        {
            // An unknown player ID, or a player without this component, makes the RPC do nothing.
            var p = Players.ById(playerID);
            var s = p != null ? p.GetComponent<ErSandevistan>() : null;
            if (s != null)
                s.Activate(duration);
        }

        private void Activate(float duration)
        {
            activeUntil = Time.time + duration;
            // Taking the larger value keeps the burst from being re-fired while it is still
            // running; example: cooldown 0.5 s and duration 3 s make it ready again exactly when
            // it ends.
            readyAt = Time.time + Mathf.Max(Cooldown, duration);
            wasActive = true;
            nextGhost = 0f;

            // The boost is stored under the key "sandy" with the burst's own duration; End and
            // OnDestroy clear that same key.
            ErBoosts.Set(player, "sandy", ErConfig.SandyMoveSpeed.Value,
                ErConfig.SandyFireRate.Value, duration);
            // Resets Time Snap so that only hits dealt during this burst are tallied.
            var snap = GetComponent<ErTimeSnap>();
            if (snap != null)
                snap.Clear();
            Sfx.Play("er_sandy_on", 0.9f, 1f);

            // Timers and boosts are already set at this point, so a hidden body loses only the
            // visuals.
            if (!BodyVisibility.Visible(player))
                return;
            Vector2 pos = transform.position;
            float pr = Players.Radius(player);
            Fx.Flash(pos, pr * 5f, ErColors.A(ErColors.Cyan, 0.8f), 0.2f);
            Fx.Ring(pos, pr, Radius * 2f, ErColors.A(ErColors.Cyan, 0.9f), 0.35f);
            Fx.Ring(pos, pr, Radius * 1.6f, ErColors.A(ErColors.Magenta, 0.7f), 0.45f);
            Fx.Shake(Vector2.up * 0.5f);
        }

        private void Update()
        {
            if (data == null)
                return;

            // When the player is dead or the burst is over, this branch runs End once and then
            // only keeps the ready chip up to date.
            if (!Active || !Alive)
            {
                if (wasActive)
                    End();
                ShowField(false);
                // The chip signals that a burst can be fired, so it shows only while alive, off
                // cooldown and visible.
                ShowChip(Alive && Time.time >= readyAt && BodyVisibility.Visible(player));
                return;
            }
            ShowChip(false);

            // Afterimage trail (more often while dashing).
            float every = ErDash.IsDashing(data) ? 0.02f : 0.055f;
            if (Time.time >= nextGhost)
            {
                nextGhost = Time.time + every;
                ErFx.Ghost(player, ErColors.Trail[ghostIndex++ % ErColors.Trail.Length], 0.35f, 0.42f);
            }

            // Client-local area manipulation.
            Vector2 center = transform.position;
            float r = Radius;
            float r2 = r * r;
            float btime = BulletTime;
            // Every bullet is re-marked on every frame; ErSlowedBullet restores a bullet's speed
            // when the marks stop, for example when the bullet leaves the radius or the burst
            // ends.
            foreach (var b in Bullets.AllNoCopy())
            {
                if (b.Go == null || b.Move == null || !Bullets.IsEnemyOf(b, player))
                    continue;
                // Squared distances avoid a square root; with r = 5, a bullet 6 units away fails
                // 36 > 25.
                if (((Vector2)b.Go.transform.position - center).sqrMagnitude > r2)
                    continue;
                ErSlowedBullet.Hold(b, btime);
            }

            // A value of 0.999 or above is treated as no slow, and the player loop is skipped.
            float enemyMove = Mathf.Clamp(ErConfig.SandyEnemyMove.Value, 0.05f, 1f);
            if (enemyMove < 0.999f && PlayerManager.instance != null)
            {
                foreach (var other in PlayerManager.instance.players)
                {
                    if (!IsEnemy(other))
                        continue;
                    // The enemy's own radius is added so that touching the edge counts; example: r
                    // 5 and enemy radius 0.5 give a reach of 5.5.
                    float reach = r + Players.Radius(other);
                    if (((Vector2)other.transform.position - center).sqrMagnitude > reach * reach)
                        continue;
                    // A 0.15 s boost refreshed every frame runs out soon after the enemy leaves
                    // the field or the burst ends.
                    ErBoosts.Set(other, "sandyfield", enemyMove, 1f, 0.15f);
                }
            }

            ShowField(BodyVisibility.Visible(player));
        }

        private void End()
        {
            wasActive = false;
            ErBoosts.Clear(player, "sandy");
            // A dead owner gets the boost cleared but no Time Snap, sound or ring.
            if (!Alive)
                return;
            var snap = GetComponent<ErTimeSnap>();
            if (snap != null)
                snap.OnBurstEnd();
            Sfx.Play("er_sandy_off", 0.7f, 1f);
            if (BodyVisibility.Visible(player))
                Fx.Ring(transform.position, Radius * 1.8f, Players.Radius(player),
                    ErColors.A(ErColors.Cyan, 0.6f), 0.25f);
        }

        private void ShowField(bool on)
        {
            if (!on)
            {
                if (field != null)
                    field.enabled = false;
                if (fieldGlow != null)
                    fieldGlow.enabled = false;
                return;
            }

            // Created lazily, on the first burst that shows the field.
            if (field == null)
            {
                field = Fx.MakeSprite("OV_ErSandyField", Fx.RingSprite,
                    ErColors.A(ErColors.Cyan, 0.5f), 12);
                fieldGlow = Fx.MakeSprite("OV_ErSandyGlow", Visuals.GlowSprite,
                    ErColors.A(ErColors.Cyan, 0.07f), 11);
            }

            field.enabled = fieldGlow.enabled = true;
            Vector3 c = transform.position;
            // The field fades over the last 0.4 s; with 0.2 s left the alpha factor is 0.5.
            float fade = Mathf.Clamp01((activeUntil - Time.time) / 0.4f);
            // The diameter pulses by ±1.5% around twice the radius.
            float size = Radius * 2f * (1f + 0.015f * Mathf.Sin(Time.time * 9f));
            field.transform.position = c;
            field.transform.localScale = new Vector3(size, size, 1f);
            Color tint = Color.Lerp(ErColors.Cyan, ErColors.Magenta, 0.5f + 0.5f * Mathf.Sin(Time.time * 5f));
            field.color = ErColors.A(tint, 0.45f * fade);
            fieldGlow.transform.position = c;
            fieldGlow.transform.localScale = new Vector3(size * 1.1f, size * 1.1f, 1f);
            fieldGlow.color = ErColors.A(ErColors.Cyan, 0.08f * fade);
        }

        private void ShowChip(bool on)
        {
            if (!on)
            {
                if (chip != null)
                    chip.enabled = false;
                return;
            }

            // Lazy too; falls back to the star sprite when the chip art is missing.
            if (chip == null)
                chip = Fx.MakeSprite("OV_ErSandyChip", Fx.Sprite("er_chip") ?? Visuals.StarSprite,
                    Color.white, 28);

            chip.enabled = true;
            // Offsets and size follow the player's world scale, so the chip keeps its place on
            // larger or smaller bodies.
            float lossy = Mathf.Abs(transform.lossyScale.x);
            chip.transform.position = transform.position
                + new Vector3(0.75f * lossy, 1.05f * lossy + 0.06f * Mathf.Sin(Time.time * 3f), 0f);
            float s = 0.42f * lossy;
            chip.transform.localScale = new Vector3(s, s, 1f);
            chip.color = ErColors.A(Color.white, 0.75f + 0.25f * Mathf.Sin(Time.time * 6f));
        }

        /// <summary>
        /// Zeroing activeUntil makes the burst inactive after re-enable, and the sprites are
        /// hidden.
        /// </summary>
        private void OnDisable()
        {
            wasActive = false;
            activeUntil = 0f;
            ShowField(false);
            ShowChip(false);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            All.Remove(this);
            if (player != null)
                ErBoosts.Clear(player, "sandy");
            if (field != null)
                Destroy(field.gameObject);
            if (fieldGlow != null)
                Destroy(fieldGlow.gameObject);
            if (chip != null)
                Destroy(chip.gameObject);
        }
    }

    // Marker component: the player holds Sandevistan Overdrive.
    public class ErOverdrive : MonoBehaviour { }

    // Bullet time for one enemy bullet: its MoveTransform is held at a fraction of its own
    // simulationSpeed for as long as Sandevistan keeps refreshing it each frame. It restores
    // its own base speed when marks stop arriving (a little slack so a missed frame or two
    // does not pop the bullet back up).
    public class ErSlowedBullet : MonoBehaviour
    {
        private MoveTransform move;
        /// <summary>
        /// Captured on the first Hold, before any slowing, so that Restore returns the bullet's own
        /// speed and not a slowed one.
        /// </summary>
        private float baseSpeed = 1f;
        private float factor = 1f;
        /// <summary>
        /// Time of the latest Mark; Update compares it against the 0.08 s slack.
        /// </summary>
        private float lastMark;
        private float nextTrail;
        /// <summary>
        /// Frame of the latest Mark; it starts at -1 so the first Mark always counts as the start
        /// of a new frame.
        /// </summary>
        private int markFrame = -1;
        /// <summary>
        /// Records that a slowed speed was written, so Restore only writes back when there is
        /// something to undo.
        /// </summary>
        private bool applied;

        /// <summary>
        /// simulationSpeed is not public, so it is reached by reflection; if the lookup finds
        /// nothing, Hold ignores every call.
        /// </summary>
        private static readonly FieldInfo SimSpeedField =
            AccessTools.Field(typeof(MoveTransform), "simulationSpeed");

        // Marks a bullet, raising the component on first touch. When several slow-field
        // sources cover a bullet in the same frame the deepest factor wins.
        internal static void Hold(Bullets.Entry e, float f)
        {
            if (e == null || e.Go == null || e.Move == null || SimSpeedField == null)
                return;
            var sb = e.Go.GetComponent<ErSlowedBullet>();
            if (sb == null)
            {
                sb = e.Go.AddComponent<ErSlowedBullet>();
                sb.move = e.Move;
                sb.baseSpeed = (float)SimSpeedField.GetValue(e.Move);
                ErLog.First("dilate", "Sandevistan field slowed an enemy bullet for the first time.");
            }
            sb.Mark(f);
        }

        private void Mark(float f)
        {
            // The first mark in a frame replaces the factor and later marks in the same frame keep
            // the minimum; example: 0.3 then 0.1 in one frame gives 0.1, and a lone 0.3 on the
            // next frame gives 0.3.
            if (markFrame != Time.frameCount)
            {
                markFrame = Time.frameCount;
                factor = f;
            }
            else
                factor = Mathf.Min(factor, f);
            lastMark = Time.time;
            if (move != null)
            {
                // The speed is set from baseSpeed and not from the current value, so marking every
                // frame does not compound the slow.
                SimSpeedField.SetValue(move, baseSpeed * factor);
                applied = true;
            }
        }

        private void Update()
        {
            if (Time.time - lastMark > 0.08f)
            {
                Restore();
                // Destroy also triggers OnDestroy, whose Restore then does nothing because applied
                // is already false.
                Destroy(this);
                return;
            }
            if (Time.time >= nextTrail)
            {
                nextTrail = Time.time + 0.07f;
                Fx.Spawn(Visuals.GlowSprite, transform.position, 0f, 0.5f, 0.3f,
                    ErColors.A(ErColors.Cyan, 0.35f), 0.3f, 12);
            }
        }

        private void Restore()
        {
            if (!applied || move == null)
                return;
            SimSpeedField.SetValue(move, baseSpeed);
            applied = false;
        }

        private void OnDisable() => Restore();
        private void OnDestroy() => Restore();
    }
}
