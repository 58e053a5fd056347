using System;
using OtherverseCards.Core;
using OtherverseCards.Util;
using UnityEngine;

namespace OtherverseCards.Sections.Fate;

/// <summary>
/// Mana Burst: a jump pressed in the air with no jumps left dashes the player
/// a fixed distance in the held direction (or toward the aim when neutral),
/// damaging each enemy it passes once and arming an empowered shot. The dash
/// writes the player's velocity every physics tick from a PlayerVelocity
/// FixedUpdate prefix, and the player's gravity is suspended while it runs.
/// </summary>
public class FateManaBurstEffect : Technique, IFateGauge
{
    /// <summary>
    /// Maps a player's velocity component to its running dash; the physics and gravity patches look
    /// entries up here, and an empty map lets both return early.
    /// </summary>
    internal static readonly System.Collections.Generic.Dictionary<PlayerVelocity, FateManaBurstEffect> Dashing =
        new System.Collections.Generic.Dictionary<PlayerVelocity, FateManaBurstEffect>();
    /// <summary>
    /// Every live instance, so StopAll can end dashes and reset cooldowns between rounds.
    /// </summary>
    private static readonly System.Collections.Generic.List<FateManaBurstEffect> All = new System.Collections.Generic.List<FateManaBurstEffect>();

    internal float readyAt;
    private PlayerJump boundJump;

    private int lastJumpFrame = -1;
    private PlayerVelocity dashVel;
    private Vector2 dashDir, dashStart;
    private float dashLeft, dashTimeLeft, dashDamage;
    private int dashTicks;
    private bool dashLogged, dashWarned;
    private float dashStartedAt;
    private readonly System.Collections.Generic.HashSet<int> dashHits = new System.Collections.Generic.HashSet<int>();

    public int GaugeOrder { get { return 60; } }
    public int GaugeCount { get { return 1; } }
    public int GaugeLit { get { return Time.time >= readyAt ? 1 : 0; } }
    public Color GaugeColor { get { return FateColors.Sky; } }
    /// <summary>
    /// True only while a dash is bound and still has distance to cover.
    /// </summary>
    internal bool IsDashing { get { return dashVel != null && dashLeft > 0f; } }

    protected override void Awake()
    {
        base.Awake();
        All.Add(this);
    }

    private void Start()
    {
        FateHud.Ensure(player);
        BindJump();
    }

    internal static void StopAll()
    {
        foreach (var e in All)
        {
            if (e == null) continue;
            e.EndDash();
            e.readyAt = 0f;
        }
    }

    /// <summary>
    /// Tracks the frame of the player's own jumps, so the press that made a
    /// normal jump does not also start a dash; rebinds when the player's jump
    /// component is replaced.
    /// </summary>
    private void BindJump()
    {
        var j = data != null ? data.jump : null;
        if (j == boundJump) return;
        if (boundJump != null) boundJump.JumpAction -= OnJump;
        boundJump = j;
        if (boundJump != null) boundJump.JumpAction += OnJump;
    }

    private void OnJump()
    {
        lastJumpFrame = Time.frameCount;
    }

    private void Update()
    {
        // Rebinding is polled every 60 frames rather than every frame, since the jump component is
        // rarely swapped.
        if (Time.frameCount % 60 == 0) BindJump();
        // If no physics tick has run half a second after the start, the dash is dropped so the
        // player cannot stay stuck in the dash state.
        if (dashVel != null && dashTicks == 0 && Time.time - dashStartedAt > 0.5f)
        {
            if (!dashWarned)
            {
                dashWarned = true;
                Plugin.Log?.LogWarning("[FATE] Mana Burst dash started but PlayerVelocity.FixedUpdate never ticked it: FateManaBurstPatch is not running.");
            }
            EndDash();
        }
    }

    /// <summary>
    /// Starts a dash on a jump press that is airborne with no air jump left,
    /// not fresh off a wall grab and not right after a jump.
    /// </summary>
    private void LateUpdate()
    {
        if (!IsLocal || data == null || data.input == null) return;
        var input = data.input;
        // The same press that performed a normal jump this frame must not also dash.
        if (!input.jumpWasPressed || lastJumpFrame == Time.frameCount) return;
        if (!Alive || data.isStunned || input.stunnedInput || IsDashing || Time.time < readyAt) return;
        if (data.isGrounded || data.currentJumps > 0 || data.sinceWallGrab <= 0.1f || data.sinceJump < 0.1f) return;
        Vector2 raw = input.direction;
        // Below a stick length of 0.3 the input counts as neutral, and the aim is used instead.
        if (raw.sqrMagnitude < 0.09f) raw = AimOwner();
        if (raw.sqrMagnitude < 0.0001f) return;
        StartDash(raw.normalized);
    }

    private void StartDash(Vector2 dir)
    {
        var pv = data.playerVel;
        if (pv == null || FateNet.VelocityField == null) return;
        float dist = Mathf.Max(0.5f, FateCfg.MbDistance.Value);
        float speed = Mathf.Max(5f, FateCfg.MbSpeed.Value);
        readyAt = Time.time + Mathf.Max(0.1f, FateCfg.MbCooldown.Value);
        dashDir = dir;
        dashLeft = dist;
        // The time budget is 1.6x the ideal duration plus 0.05 s: 8 units at 40/s gives 0.2 s of
        // travel and a 0.37 s budget, so a blocked dash still ends.
        dashTimeLeft = (dist / speed) * 1.6f + 0.05f;
        dashVel = pv;
        dashStart = transform.position;
        dashStartedAt = Time.time;
        dashTicks = 0;
        dashHits.Clear();
        // Damage is fixed at dash start from the gun's scaling; later stat changes do not affect
        // it.
        dashDamage = Mathf.Max(0f, FateCfg.MbDamage.Value) * DamageScale(Gun);
        Dashing[pv] = this;
        // Sets the starting velocity now so the first frame already moves, before the first tick.
        FateNet.VelocityField.SetValue(pv, dir * speed);
        float seconds = dist / speed;
        FateLog.Once("manaburst_start", string.Format("Mana Burst dash started (dir {0:0.##},{1:0.##}).", dir.x, dir.y));
        FateEmpoweredShot.Arm(player, FateCfg.MbShotMult.Value, FateCfg.MbShotWindow.Value,
            new Color(0.45f, 0.75f, 1f, 1f), "Mana Burst");
        // Plays locally, then relays to others, who also start the cooldown on their copy.
        FateManaBurstFx(player.playerID, dir.x, dir.y, seconds);
        if (Players.Networked)
            UnboundLib.NetworkingManager.RPC_Others(typeof(FateManaBurstEffect), nameof(FateManaBurstFx), player.playerID, dir.x, dir.y, seconds);
    }

    /// <summary>
    /// Per physics tick, from PlayerVelocity.FixedUpdate's prefix. Stops when
    /// the distance or time is spent or the player can no longer act. On
    /// release the velocity along the dash is cut back to 30% of dash speed
    /// rather than to zero.
    /// </summary>
    internal void TickDash(PlayerVelocity pv)
    {
        if (pv == null || pv != dashVel || FateNet.VelocityField == null) { EndDash(); return; }
        float speed = Mathf.Max(5f, FateCfg.MbSpeed.Value);
        // Uses scaled physics time so slow-motion shortens each step, not the distance.
        float tick = Time.fixedDeltaTime * Mathf.Max(0f, TimeHandler.timeScale);
        bool wearer = data != null && !data.dead && data.isPlaying && !data.isStunned;
        if (dashLeft <= 0.001f || dashTimeLeft <= 0f || !wearer)
        {
            var v = (Vector2)FateNet.VelocityField.GetValue(pv);
            float comp = Vector2.Dot(v, dashDir);
            float floorv = speed * 0.3f;
            // Only speed along the dash above 30% is removed; sideways motion and slower speeds
            // are kept.
            if (comp > floorv)
                FateNet.VelocityField.SetValue(pv, v - dashDir * (comp - floorv));
            EndDash();
            return;
        }
        if (tick <= 0f) return; // time is stopped: hold the dash where it is.
        // The last step is shortened: with 0.3 units left at 40/s and a 0.02 s tick, the speed
        // becomes 15 so the dash ends exactly on distance.
        float vel = speed * tick > dashLeft ? dashLeft / tick : speed;  // exact remaining distance: snap, no curve
        FateNet.VelocityField.SetValue(pv, dashDir * vel);
        Vector2 a = transform.position;
        // Hits are checked along this tick's predicted path, not the path actually travelled.
        Contact(a, a + dashDir * vel * tick);
        dashLeft -= vel * tick;
        dashTimeLeft -= tick;
        dashTicks++;
    }

    /// <summary>
    /// Damage along the swept segment, once per enemy per dash, for every
    /// enemy within both players' radii + 0.2.
    /// </summary>
    private void Contact(Vector2 a, Vector2 b)
    {
        if (dashDamage <= 0f || PlayerManager.instance == null) return;
        float r = Players.Radius(player);
        foreach (var e in PlayerManager.instance.players)
        {
            if (!FateAim.IsEnemy(player, e) || dashHits.Contains(e.playerID)) continue;
            Vector2 pos = e.transform.position;
            if (Bullets.DistanceToSegment(pos, a, b) > r + Players.Radius(e) + 0.2f) continue;
            dashHits.Add(e.playerID);
            if (e.data.healthHandler != null)
                e.data.healthHandler.CallTakeDamage(dashDir * dashDamage, pos, null, player, true);
        }
    }

    internal void EndDash()
    {
        if (dashVel != null && dashTicks > 0 && !dashLogged)
        {
            dashLogged = true;
            float actual = ((Vector2)transform.position - dashStart).magnitude;
            FateLog.Once("manaburst", string.Format("Mana Burst dash OK: moved {0:0.00} units in {1} physics ticks (target {2:0.#}).",
                actual, dashTicks, FateCfg.MbDistance.Value));
        }
        // Only removes the entry if it still points to this dash, so a newer owner is left
        // untouched.
        if (dashVel != null && Dashing.TryGetValue(dashVel, out var d) && d == this) Dashing.Remove(dashVel);
        dashVel = null;
        dashLeft = dashTimeLeft = 0f;
    }

    private void OnDisable()
    {
        EndDash();
    }

    private void OnDestroy()
    {
        EndDash();
        if (boundJump != null) boundJump.JumpAction -= OnJump;
        All.Remove(this);
    }

    [UnboundLib.Networking.UnboundRPC]
    public static void FateManaBurstFx(int playerID, float dx, float dy, float seconds)
    {
        var p = Players.ById(playerID);
        if (p == null || p.data == null || p.data.dead) return;
        var effect = p.GetComponent<FateManaBurstEffect>();
        if (effect != null)
            effect.readyAt = Time.time + Mathf.Max(0.1f, FateCfg.MbCooldown.Value);
        // The trail lasts 0.08 s longer than the dash so it does not cut off early.
        FateManaTrail.Show(p, new Vector2(dx, dy), seconds + 0.08f);
        Sfx.Play("fate_burst", 0.8f, UnityEngine.Random.Range(0.95f, 1.08f));
    }
}

/// <summary>
/// Drives running Mana Burst dashes from the player's velocity physics tick.
/// </summary>
[HarmonyLib.HarmonyPatch(typeof(PlayerVelocity), "FixedUpdate")]
internal static class FateManaBurstPatch
{
    private static bool warned;

    private static void Prefix(PlayerVelocity __instance)
    {
        if (FateManaBurstEffect.Dashing.Count == 0 || __instance == null) return;
        try
        {
            if (!FateManaBurstEffect.Dashing.TryGetValue(__instance, out var effect)) return;
            if (effect == null)
            {
                FateManaBurstEffect.Dashing.Remove(__instance);
                return;
            }
            effect.TickDash(__instance);
        }
        catch (Exception ex)
        {
            // A throwing dash is ended and unbound so the next tick does not throw again; only
            // the first error is logged.
            if (FateManaBurstEffect.Dashing.TryGetValue(__instance, out var effect) && effect != null) effect.EndDash();
            FateManaBurstEffect.Dashing.Remove(__instance);
            if (warned) return;
            warned = true;
            FateLog.Warn("Mana Burst dash (further errors hidden)", ex);
        }
    }
}

/// <summary>
/// Suspends a player's gravity while their Mana Burst dash runs.
/// </summary>
[HarmonyLib.HarmonyPatch(typeof(Gravity), "FixedUpdate")]
internal static class FateManaBurstGravityPatch
{
    private static bool Prefix(Gravity __instance)
    {
        if (FateManaBurstEffect.Dashing.Count == 0 || __instance == null) return true;
        var effect = __instance.GetComponent<FateManaBurstEffect>();
        // Skips the game's gravity tick only for a dash in progress.
        return effect == null || !effect.IsDashing;
    }
}
