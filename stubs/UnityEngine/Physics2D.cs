// Stand-in for the Unity engine (UnityEngine): 2D colliders, Rigidbody2D and Physics2D queries, computed from geometry.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A collider's shape in world space: a circle, or a closed polygon (boxes are four-point polygons).</summary>
    internal struct Shape2D
    {
        internal bool isCircle;
        internal Vector2 c;
        internal float r;
        internal Vector2[] p;
        internal Vector2 min;
        internal Vector2 max;

        internal static Shape2D Circle(Vector2 center, float radius) =>
            new Shape2D
            {
                isCircle = true,
                c = center,
                r = radius,
                min = center - new Vector2(radius, radius),
                max = center + new Vector2(radius, radius)
            };

        internal static Shape2D Poly(Vector2[] points)
        {
            var s = new Shape2D { p = points, min = points[0], max = points[0] };
            Vector2 sum = Vector2.zero;
            foreach (var q in points)
            {
                sum += q;
                s.min = Vector2.Min(s.min, q);
                s.max = Vector2.Max(s.max, q);
            }
            s.c = sum / points.Length;
            return s;
        }
    }

    /// <summary>Plain 2D geometry on Shape2D (polygons are treated as convex where it matters for pushing out).</summary>
    internal static class Geo
    {
        internal static float Cross(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;

        internal static bool BoxesOverlap(Shape2D a, Shape2D b) =>
            a.min.x <= b.max.x && b.min.x <= a.max.x && a.min.y <= b.max.y && b.min.y <= a.max.y;

        internal static bool Contains(Shape2D s, Vector2 q)
        {
            if (s.isCircle) return (q - s.c).sqrMagnitude <= s.r * s.r;
            if (q.x < s.min.x - 1e-5f || q.x > s.max.x + 1e-5f || q.y < s.min.y - 1e-5f || q.y > s.max.y + 1e-5f) return false;
            bool inside = false;
            var p = s.p;
            for (int i = 0, j = p.Length - 1; i < p.Length; j = i++)
            {
                if ((p[i].y > q.y) != (p[j].y > q.y) && q.x < (p[j].x - p[i].x) * (q.y - p[i].y) / (p[j].y - p[i].y) + p[i].x)
                    inside = !inside;
            }
            return inside || (Boundary(s, q) - q).sqrMagnitude < 1e-10f;
        }

        internal static Vector2 OnSegment(Vector2 a, Vector2 b, Vector2 q)
        {
            Vector2 ab = b - a;
            float l = ab.sqrMagnitude;
            if (l < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector2.Dot(q - a, ab) / l);
        }

        /// <summary>The nearest point on the outline.</summary>
        internal static Vector2 Boundary(Shape2D s, Vector2 q)
        {
            if (s.isCircle)
            {
                Vector2 d = q - s.c;
                return d.sqrMagnitude < 1e-12f ? s.c + Vector2.up * s.r : s.c + d.normalized * s.r;
            }
            Vector2 best = s.p[0];
            float bestD = float.MaxValue;
            for (int i = 0, j = s.p.Length - 1; i < s.p.Length; j = i++)
            {
                Vector2 c = OnSegment(s.p[j], s.p[i], q);
                float d = (c - q).sqrMagnitude;
                if (d < bestD)
                {
                    bestD = d;
                    best = c;
                }
            }
            return best;
        }

        internal static Vector2 Outward(Shape2D s, Vector2 a, Vector2 b)
        {
            Vector2 e = b - a;
            Vector2 n = new Vector2(e.y, -e.x).normalized;
            if (Vector2.Dot(n, (a + b) * 0.5f - s.c) < 0f) n = -n;
            return n;
        }

        internal static bool RayCircle(Vector2 o, Vector2 d, Vector2 c, float r, out float t)
        {
            t = 0f;
            Vector2 m = o - c;
            float b = Vector2.Dot(m, d), cc = m.sqrMagnitude - r * r;
            if (cc > 0f && b > 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            t = Math.Max(0f, -b - (float)Math.Sqrt(disc));
            return true;
        }

        internal static bool RaySegment(Vector2 o, Vector2 d, Vector2 a, Vector2 b, out float t)
        {
            t = 0f;
            Vector2 e = b - a;
            float den = Cross(d, e);
            if (Math.Abs(den) < 1e-12f) return false;
            Vector2 ao = a - o;
            t = Cross(ao, e) / den;
            float u = Cross(ao, d) / den;
            return t >= 0f && u >= -1e-6f && u <= 1f + 1e-6f;
        }

        /// <summary>A ray from o along unit d; a ray starting inside hits at distance 0 with normal -d.</summary>
        internal static bool Ray(Shape2D s, Vector2 o, Vector2 d, float max, out float t, out Vector2 n)
        {
            t = 0f;
            n = -d;
            if (Contains(s, o)) return true;
            if (s.isCircle)
            {
                if (!RayCircle(o, d, s.c, s.r, out t) || t > max) return false;
                n = (o + d * t - s.c).normalized;
                return true;
            }
            float best = float.MaxValue;
            for (int i = 0, j = s.p.Length - 1; i < s.p.Length; j = i++)
            {
                if (RaySegment(o, d, s.p[j], s.p[i], out float tt) && tt < best)
                {
                    best = tt;
                    n = Outward(s, s.p[j], s.p[i]);
                }
            }
            if (best > max) return false;
            if (Vector2.Dot(n, d) > 0f) n = -n;
            t = best;
            return true;
        }

        /// <summary>How far, and along which unit normal (from o towards m), m must move to leave o.</summary>
        internal static bool Penetration(Shape2D m, Shape2D o, out Vector2 n, out float depth)
        {
            n = Vector2.up;
            depth = 0f;
            if (!BoxesOverlap(m, o)) return false;
            if (m.isCircle && o.isCircle)
            {
                Vector2 d = m.c - o.c;
                float dist = d.magnitude;
                depth = m.r + o.r - dist;
                if (depth <= 0f) return false;
                n = dist > 1e-6f ? d / dist : Vector2.up;
                return true;
            }
            if (m.isCircle)
            {
                Vector2 q = Boundary(o, m.c);
                if (Contains(o, m.c))
                {
                    Vector2 d = q - m.c;
                    float len = d.magnitude;
                    n = len > 1e-6f ? d / len : Vector2.up;
                    depth = len + m.r;
                    return true;
                }
                Vector2 away = m.c - q;
                float dist = away.magnitude;
                if (dist >= m.r) return false;
                n = dist > 1e-6f ? away / dist : Vector2.up;
                depth = m.r - dist;
                return true;
            }
            if (o.isCircle)
            {
                if (!Penetration(o, m, out n, out depth)) return false;
                n = -n;
                return true;
            }
            depth = float.MaxValue;
            if (!Axes(m, m, o, ref n, ref depth) || !Axes(o, m, o, ref n, ref depth)) return false;
            return true;
        }

        private static bool Axes(Shape2D from, Shape2D m, Shape2D o, ref Vector2 n, ref float depth)
        {
            for (int i = 0, j = from.p.Length - 1; i < from.p.Length; j = i++)
            {
                Vector2 e = from.p[i] - from.p[j];
                if (e.sqrMagnitude < 1e-12f) continue;
                Vector2 axis = new Vector2(e.y, -e.x).normalized;
                Project(m, axis, out float minM, out float maxM);
                Project(o, axis, out float minO, out float maxO);
                float up = maxO - minM, down = maxM - minO;
                if (up <= 0f || down <= 0f) return false;
                if (up < depth)
                {
                    depth = up;
                    n = axis;
                }
                if (down < depth)
                {
                    depth = down;
                    n = -axis;
                }
            }
            return true;
        }

        private static void Project(Shape2D s, Vector2 axis, out float min, out float max)
        {
            min = float.MaxValue;
            max = float.MinValue;
            foreach (var q in s.p)
            {
                float d = Vector2.Dot(q, axis);
                if (d < min) min = d;
                if (d > max) max = d;
            }
        }
    }

    public abstract class Collider2D : Behaviour
    {
        /// <summary>
        /// There is no setter, so this is always false, and neither RaycastAll nor Simulate reads
        /// it; Unity lets it be set and keeps triggers out of collision response.
        /// </summary>
        public bool isTrigger { get; }
        /// <summary>
        /// There is no setter, so Point always adds zero; Unity lets the shape be shifted from its
        /// transform with this.
        /// </summary>
        public Vector2 offset { get; }

        /// <summary>The Rigidbody2D on this object or the nearest parent.</summary>
        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parentRef)
                {
                    var rb = t.go.GetComponent<Rigidbody2D>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        internal abstract Shape2D WorldShape();

        public Bounds bounds
        {
            get
            {
                var s = WorldShape();
                Vector2 c = (s.min + s.max) * 0.5f, size = s.max - s.min;
                return new Bounds(new Vector3(c.x, c.y, transform.position.z), new Vector3(size.x, size.y, 0f));
            }
        }

        public bool OverlapPoint(Vector2 point) => Geo.Contains(WorldShape(), point);

        internal override void OnAttach() => Physics2D.colliders.Add(this);

        internal override void OnDetach() => Physics2D.colliders.Remove(this);

        internal Vector2 Point(float x, float y) => transform.TransformPoint(new Vector3(x + offset.x, y + offset.y, 0f));
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        /// <summary>The four corners through the transform: position, z-rotation and scale all count.</summary>
        internal override Shape2D WorldShape()
        {
            float hx = size.x * 0.5f, hy = size.y * 0.5f;
            return Shape2D.Poly(new[] { Point(-hx, -hy), Point(hx, -hy), Point(hx, hy), Point(-hx, hy) });
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        /// <summary>Radius scaled by the larger of |lossyScale.x| and |lossyScale.y|.</summary>
        internal override Shape2D WorldShape()
        {
            Vector3 s = transform.lossyScale;
            return Shape2D.Circle(Point(0f, 0f), radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)));
        }
    }

    public struct RaycastHit2D
    {
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float distance { get; internal set; }
        public Collider2D collider { get; internal set; }
    }

    /// <summary>
    /// A dynamic body: it falls with Physics2D gravity, moves in small sub-steps and is pushed out of the solid
    /// colliders it overlaps (losing the velocity into the surface, with friction 0.4); it does not turn.
    /// </summary>
    public sealed class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        /// <summary>
        /// Stored but never read by Simulate or Move, so it changes nothing here; in Unity mass
        /// sets how forces accelerate a body and how two bodies share a collision.
        /// </summary>
        public float mass { get; set; } = 1f;

        public Vector2 position => transform.position;

        internal override void OnAttach() => Physics2D.bodies.Add(this);

        internal override void OnDetach() => Physics2D.bodies.Remove(this);
    }

    /// <summary>
    /// RaycastAll over the live colliders (enabled, on active objects), and the Rigidbody2D step.
    /// </summary>
    public static class Physics2D
    {
        /// <summary>
        /// Fixed at -20 on y and not settable; Unity's Physics2D.gravity defaults to -9.81 on y and
        /// can be changed.
        /// </summary>
        private static readonly Vector2 Gravity = new Vector2(0f, -20f);
        /// <summary>
        /// One value for every contact; Unity takes friction from the physics materials on the
        /// colliders or bodies involved.
        /// </summary>
        private const float Friction = 0.4f;

        internal static readonly List<Collider2D> colliders = new List<Collider2D>();
        internal static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();

        private static bool Live(Collider2D c) => !c.destroyed && c.enabled && c.gameObject.activeInHierarchy;

        internal static void Compact()
        {
            colliders.RemoveAll(c => c.destroyed);
            bodies.RemoveAll(b => b.destroyed);
        }

        /// <summary>Every collider the ray crosses, nearest first.</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity)
        {
            var list = new List<RaycastHit2D>();
            if (direction.sqrMagnitude < 1e-12f) return list.ToArray();
            Vector2 d = direction.normalized;
            foreach (var c in colliders.ToArray())
            {
                if (!Live(c)) continue;
                if (Geo.Ray(c.WorldShape(), origin, d, distance, out float t, out Vector2 n))
                    list.Add(new RaycastHit2D { collider = c, point = origin + d * t, normal = n, distance = t });
            }
            Sort(list);
            return list.ToArray();
        }

        private static void Sort(List<RaycastHit2D> list)
        {
            // A stable sort keeps equal distances in collider order.
            var keyed = new List<KeyValuePair<int, RaycastHit2D>>();
            for (int i = 0; i < list.Count; i++) keyed.Add(new KeyValuePair<int, RaycastHit2D>(i, list[i]));
            keyed.Sort((a, b) => a.Value.distance != b.Value.distance ? a.Value.distance.CompareTo(b.Value.distance) : a.Key.CompareTo(b.Key));
            for (int i = 0; i < list.Count; i++) list[i] = keyed[i].Value;
        }

        // ---- simulation ----

        private sealed class Entry
        {
            internal Collider2D collider;
            internal Rigidbody2D body;
            internal Shape2D shape;
        }

        /// <summary>One physics step of the given length; World.Step runs it after FixedUpdate.</summary>
        internal static void Simulate(float step)
        {
            if (step <= 0f) return;
            var entries = new List<Entry>();
            foreach (var c in colliders.ToArray())
            {
                if (!Live(c)) continue;
                entries.Add(new Entry { collider = c, body = c.attachedRigidbody, shape = c.WorldShape() });
            }
            foreach (var rb in bodies.ToArray())
            {
                if (rb.destroyed || !rb.gameObject.activeInHierarchy) continue;
                Move(rb, step, entries);
            }
        }

        private static void Move(Rigidbody2D rb, float dt, List<Entry> entries)
        {
            var t = rb.transform;
            Vector2 pos = t.position;
            Vector2 v = rb.velocity + Gravity * dt;

            var own = entries.FindAll(e => e.body == rb);
            // Colliders of other bodies are fixed obstacles: only this body is pushed out and only
            // its velocity changes, whereas Unity's solver moves both bodies apart.
            var others = entries.FindAll(e => e.body != rb);
            // Small sub-steps, so fast bodies do not pass through thin ground.
            Vector2 travel = v * dt;
            int steps = Mathf.Clamp(Mathf.CeilToInt(travel.magnitude / 0.25f), 1, 16);
            for (int s = 0; s < steps; s++)
            {
                pos += v * (dt / steps);
                Place(t, pos);
                for (int iter = 0; iter < 4; iter++)
                {
                    bool pushed = false;
                    foreach (var mine in own)
                    {
                        var shape = mine.collider.WorldShape();
                        foreach (var o in others)
                        {
                            if (!Geo.Penetration(shape, o.shape, out Vector2 n, out float depth) || depth <= 1e-5f) continue;
                            pos += n * depth;
                            Place(t, pos);
                            shape = mine.collider.WorldShape();
                            float vn = Vector2.Dot(v, n);
                            if (vn < 0f)
                            {
                                v -= n * vn;
                                Vector2 vt = v - n * Vector2.Dot(v, n);
                                float drop = Friction * -vn;
                                v = vt.magnitude <= drop ? v - vt : v - vt.normalized * drop;
                            }
                            pushed = true;
                        }
                    }
                    if (!pushed) break;
                }
            }
            rb.velocity = v;
            foreach (var e in entries)
            {
                if (e.body == rb) e.shape = e.collider.WorldShape();
            }
        }

        private static void Place(Transform t, Vector2 pos) => t.position = new Vector3(pos.x, pos.y, t.position.z);
    }
}
