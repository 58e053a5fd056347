// Stand-in for the host game (ROUNDS): bullets — MoveTransform flies them, ProjectileHit finds what they hit.
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

/// <summary>
/// Moves its object by velocity x TimeHandler.deltaTime x simulationSpeed each frame (velocity
/// starts as localForce, in world units/s; no gravity), in steps of at most 0.25 units,
/// asking the object's ProjectileHit after each step. Lives 5 seconds at most.
/// </summary>
public class MoveTransform : MonoBehaviour
{
    public const float Lifetime = 5f;

    public Vector3 velocity;
    public Vector3 localForce;

    private float simulationSpeed = 1f;
    private float age;
    private ProjectileHit hit;

    private void Start()
    {
        velocity += localForce;
        hit = GetComponent<ProjectileHit>();
    }

    private void Update()
    {
        float dt = TimeHandler.deltaTime * simulationSpeed;
        age += TimeHandler.deltaTime;
        if (age > Lifetime || transform.position.sqrMagnitude > 300f * 300f)
        {
            Destroy(gameObject);
            return;
        }
        if (dt <= 0f) return;

        Vector2 from = transform.position;
        Vector2 move = (Vector2)velocity * dt;
        int steps = Mathf.Clamp(Mathf.CeilToInt(move.magnitude / 0.25f), 1, 200);
        for (int i = 0; i < steps; i++)
        {
            Vector2 to = from + move / steps;
            transform.position = new Vector3(to.x, to.y, transform.position.z);
            if (hit != null && hit.Sweep(from, to, age)) return;
            from = to;
        }
        if (velocity.sqrMagnitude > 1e-6f)
            transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(velocity.y, velocity.x) * Mathf.Rad2Deg);
    }
}

/// <summary>
/// A bullet's hit. A living player's body circle (not its owner in the first 0.25 s) or a solid map
/// collider ends the flight through RPCA_DoHit (viewID -1 for the map; wasBlocked when the player
/// blocks). RPCA_DoHit deals damage x dealDamageMultiplierr along the flight unless blocked, and
/// removes the bullet.
/// </summary>
public class ProjectileHit : MonoBehaviour
{
    public const float Radius = 0.1f;

    public float damage = 55f;
    public float dealDamageMultiplierr = 1f;
    public Player ownPlayer;
    public GameObject ownWeapon;

    internal float knockback = 1f;
    internal float slow;

    private bool hasControl = true;
    private bool done;

    internal void SetControl(bool control) => hasControl = control;

    /// <summary>Checks the path from -> to; true when the bullet hit something.</summary>
    internal bool Sweep(Vector2 from, Vector2 to, float age)
    {
        if (done) return true;
        Player target = null;
        float best = float.MaxValue;
        if (PlayerManager.instance != null)
        {
            foreach (var p in PlayerManager.instance.players)
            {
                if (p == null || p.data == null || p.data.dead || !p.gameObject.activeInHierarchy) continue;
                if (p == ownPlayer && age < 0.25f) continue;
                float r = Solids.BodyRadius(p) + Radius;
                float t = SegmentCircle(from, to, p.transform.position, r);
                if (t >= 0f && t < best)
                {
                    best = t;
                    target = p;
                }
            }
        }
        Vector2 vel = GetComponent<MoveTransform>() is MoveTransform m ? (Vector2)m.velocity : to - from;
        if (target != null)
        {
            Vector2 center = target.transform.position;
            Vector2 at = Vector2.Lerp(from, to, best);
            Vector2 normal = at - center;
            normal = normal.sqrMagnitude > 1e-8f ? normal.normalized : -vel.normalized;
            Vector2 point = center + normal * Solids.BodyRadius(target);
            int viewID = target.data.view != null ? target.data.view.ViewID : -1;
            var body = target.GetComponent<CircleCollider2D>();
            bool blocked = target.data.block != null && target.data.block.IsBlocking();
            transform.position = new Vector3(at.x, at.y, transform.position.z);
            RPCA_DoHit(point, normal, vel, viewID, body != null ? body.GetInstanceID() : -1, blocked);
            return true;
        }
        if (Solids.Overlap(to, Radius, out var solid, out var groundNormal))
        {
            RPCA_DoHit(to - groundNormal * Radius, groundNormal, vel, -1, solid.GetInstanceID(), false);
            return true;
        }
        return false;
    }

    /// <summary>First t in [0, 1] where the segment a-b comes within r of c; -1 if it never does.</summary>
    private static float SegmentCircle(Vector2 a, Vector2 b, Vector2 c, float r)
    {
        Vector2 d = b - a, f = a - c;
        if (f.sqrMagnitude <= r * r) return 0f;
        float A = Vector2.Dot(d, d);
        if (A < 1e-10f) return -1f;
        float B = 2f * Vector2.Dot(f, d), C = f.sqrMagnitude - r * r;
        float disc = B * B - 4f * A * C;
        if (disc < 0f) return -1f;
        float t = (-B - Mathf.Sqrt(disc)) / (2f * A);
        return t >= 0f && t <= 1f ? t : -1f;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_DoHit(Vector2 hitPoint, Vector2 hitNormal, Vector2 vel, int viewID = -1, int colliderID = -1, bool wasBlocked = false)
    {
        if (done) return;
        done = true;
        if (viewID != -1)
        {
            var view = PhotonView.Find(viewID);
            var target = view != null ? view.GetComponent<Player>() : null;
            if (target != null && target.data != null && !target.data.dead && !wasBlocked)
            {
                Vector2 dir = vel.sqrMagnitude > 1e-8f ? vel.normalized : -hitNormal;
                if (hasControl && target.data.healthHandler != null)
                    target.data.healthHandler.CallTakeDamage(dir * damage * dealDamageMultiplierr, hitPoint, ownWeapon, ownPlayer);
                if (target.data.playerVel != null) target.data.playerVel.Velocity += dir * (3f * knockback);
                if (target.data.stats != null) target.data.stats.AddSlow(slow);
            }
        }
        Destroy(gameObject);
    }
}
