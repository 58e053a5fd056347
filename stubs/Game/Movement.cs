// Stand-in for the host game (ROUNDS): player physics — velocity, gravity, jumping, movement and game time.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>The game's time scale; deltaTime is Time.deltaTime x timeScale.</summary>
public static class TimeHandler
{
    public static float timeScale = 1f;

    public static float deltaTime => Time.deltaTime * timeScale;
}

/// <summary>
/// Integrates the private velocity each fixed step (unless not simulated or kinematic), in sub-steps
/// of at most 0.2 units, against the map's solid colliders; keeps isGrounded, sinceGrounded,
/// currentJumps and sinceWallGrab.
/// </summary>
public class PlayerVelocity : MonoBehaviour
{
    private const float MaxStep = 0.2f;

    private Vector2 velocity;
    private bool simulated = true;
    // Read by plug-in patches (___isKinematic); players here are never kinematic.
    private bool isKinematic = false;
    private CharacterData data;
    private PlayerJump jump;

    internal Vector2 Velocity
    {
        get => velocity;
        set => velocity = value;
    }

    private void Awake()
    {
        data = GetComponent<CharacterData>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void FixedUpdate()
    {
        if (data == null || !simulated || isKinematic || data.dead) return;
        float dt = Time.fixedDeltaTime * TimeHandler.timeScale;
        if (dt <= 0f) return;

        float radius = Solids.BodyRadius(data.player);
        Vector2 pos = transform.position;
        bool grounded = false, wall = false;
        int steps = Mathf.Clamp(Mathf.CeilToInt(velocity.magnitude * dt / MaxStep), 1, 64);
        for (int i = 0; i < steps; i++)
        {
            pos += velocity * (dt / steps);
            for (int k = 0; k < 4 && Solids.Push(ref pos, radius, out Vector2 normal); k++)
            {
                if (normal.y > 0.5f) grounded = true;
                else if (Mathf.Abs(normal.x) > 0.7f) wall = true;
                float into = Vector2.Dot(velocity, normal);
                if (into < 0f) velocity -= normal * into;
            }
        }
        transform.position = new Vector3(pos.x, pos.y, transform.position.z);

        data.isGrounded = grounded;
        if (grounded)
        {
            data.sinceGrounded = 0f;
            if (jump == null) jump = GetComponent<PlayerJump>();
            data.currentJumps = jump != null ? jump.jumps : 1;
        }
        else if (wall)
        {
            data.sinceWallGrab = 0f;
        }
    }
}

/// <summary>Pulls the player down at 40 u/s^2 (scaled by TimeHandler.timeScale).</summary>
public class Gravity : MonoBehaviour
{
    public float gravityForce = 40f;

    private CharacterData data;

    private void Awake()
    {
        data = GetComponent<CharacterData>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void FixedUpdate()
    {
        if (data == null || data.dead || data.playerVel == null) return;
        data.playerVel.Velocity += Vector2.down * (gravityForce * Time.fixedDeltaTime * TimeHandler.timeScale);
    }
}

/// <summary>Jump: upward speed 18 u/s when a jump is left (landing refills `jumps`); invokes JumpAction.</summary>
public class PlayerJump : MonoBehaviour
{
    public float upForce = 18f;
    public int jumps = 1;
    public Action JumpAction;

    private CharacterData data;

    private void Awake()
    {
        data = GetComponent<CharacterData>();
    }

    public void Jump()
    {
        if (data == null || data.dead || data.isStunned || data.currentJumps <= 0 || data.playerVel == null) return;
        data.currentJumps--;
        var v = data.playerVel.Velocity;
        v.y = Mathf.Max(v.y, upForce);
        data.playerVel.Velocity = v;
        data.isGrounded = false;
        data.sinceJump = 0f;
        JumpAction?.Invoke();
    }
}

/// <summary>
/// Horizontal movement: the velocity's x approaches direction.x x 10 u/s x movementSpeed (less any
/// slow), quickly on the ground, slower in the air, hardly at all while flyingFor runs.
/// </summary>
public class PlayerMovement : MonoBehaviour
{
    public const float Speed = 10f;

    private CharacterData data;

    private void Awake()
    {
        data = GetComponent<CharacterData>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Move(Vector2 direction)
    {
        if (data == null || data.playerVel == null) return;
        float dt = TimeHandler.deltaTime;
        if (dt <= 0f) return;
        var stats = data.stats;
        float speed = Speed * (stats != null ? stats.movementSpeed * (1f - stats.Slow) : 1f);
        bool flying = data.healthHandler != null && data.healthHandler.flyingFor > 0f;

        float accel;
        if (direction.x != 0f) accel = data.isGrounded ? 120f : 60f;
        else accel = data.isGrounded ? 80f : 8f;
        if (flying) accel *= 0.1f;

        var v = data.playerVel.Velocity;
        v.x = Mathf.MoveTowards(v.x, direction.x * speed, accel * dt);
        data.playerVel.Velocity = v;
    }
}
