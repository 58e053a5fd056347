// Stand-in for the host game (ROUNDS): contact geometry between round bodies and the map's solid colliders.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The current map's solid colliders (enabled, not triggers, anywhere under the map object), gathered
/// once a frame, and circle contacts against them: boxes and circles (position, z-rotation,
/// lossyScale, offset).
/// </summary>
internal static class Solids
{
    private static readonly List<Collider2D> list = new List<Collider2D>();
    private static int frame = -1;
    private static Map listed;

    internal static float BodyRadius(Player p)
    {
        if (p == null) return 0.5f;
        var body = p.GetComponent<CircleCollider2D>();
        if (body == null) return 0.5f;
        var s = p.transform.lossyScale;
        return body.radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
    }

    private static List<Collider2D> Current()
    {
        var mm = MapManager.instance;
        Map map = mm != null && mm.currentMap != null ? mm.currentMap.Map : null;
        if (frame == Time.frameCount && ReferenceEquals(listed, map)) return list;
        frame = Time.frameCount;
        listed = map;
        list.Clear();
        if (map != null)
        {
            foreach (var c in map.GetComponentsInChildren<Collider2D>())
                if (c.enabled && !c.isTrigger) list.Add(c);
        }
        return list;
    }

    /// <summary>Pushes a circle out of the deepest solid it overlaps; false when it overlaps none.</summary>
    internal static bool Push(ref Vector2 pos, float r, out Vector2 normal)
    {
        if (!Deepest(pos, r, out _, out normal, out float depth)) return false;
        pos += normal * (depth + 0.001f);
        return true;
    }

    /// <summary>Whether a circle overlaps any solid; the solid and its surface normal.</summary>
    internal static bool Overlap(Vector2 pos, float r, out Collider2D solid, out Vector2 normal)
    {
        return Deepest(pos, r, out solid, out normal, out _);
    }

    private static bool Deepest(Vector2 pos, float r, out Collider2D solid, out Vector2 normal, out float deepest)
    {
        solid = null;
        normal = Vector2.zero;
        deepest = 0f;
        foreach (var c in Current())
        {
            if (c == null || !c.enabled || !c.gameObject.activeInHierarchy) continue;
            if (Contact(c, pos, r, out Vector2 n, out float depth) && depth > deepest)
            {
                deepest = depth;
                normal = n;
                solid = c;
            }
        }
        return solid != null;
    }

    private static bool Contact(Collider2D c, Vector2 p, float r, out Vector2 normal, out float depth)
    {
        normal = Vector2.zero;
        depth = 0f;
        Transform t = c.transform;
        Vector3 s = t.lossyScale;
        Vector2 ax = t.right, ay = t.up;
        Vector2 origin = t.position;

        if (c is BoxCollider2D box)
        {
            Vector2 center = origin + ax * (box.offset.x * s.x) + ay * (box.offset.y * s.y);
            Vector2 half = new Vector2(Mathf.Abs(box.size.x * s.x), Mathf.Abs(box.size.y * s.y)) * 0.5f;
            Vector2 d = p - center;
            Vector2 local = new Vector2(Vector2.Dot(d, ax), Vector2.Dot(d, ay));
            Vector2 q = new Vector2(Mathf.Clamp(local.x, -half.x, half.x), Mathf.Clamp(local.y, -half.y, half.y));
            Vector2 nl;
            if (q != local)
            {
                Vector2 off = local - q;
                float dist = off.magnitude;
                if (dist >= r) return false;
                nl = off / dist;
                depth = r - dist;
            }
            else
            {
                float dx = half.x - Mathf.Abs(local.x), dy = half.y - Mathf.Abs(local.y);
                if (dx < dy)
                {
                    nl = new Vector2(local.x < 0f ? -1f : 1f, 0f);
                    depth = dx + r;
                }
                else
                {
                    nl = new Vector2(0f, local.y < 0f ? -1f : 1f);
                    depth = dy + r;
                }
            }
            normal = (ax * nl.x + ay * nl.y).normalized;
            return true;
        }

        if (c is CircleCollider2D circle)
        {
            Vector2 center = origin + ax * (circle.offset.x * s.x) + ay * (circle.offset.y * s.y);
            float rad = circle.radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
            Vector2 d = p - center;
            float dist = d.magnitude;
            if (dist >= r + rad) return false;
            normal = dist > 1e-6f ? d / dist : Vector2.up;
            depth = r + rad - dist;
            return true;
        }

        // Only boxes and circles ever give a contact here; any other Collider2D (polygon, edge,
        // capsule, composite) is passed through, whereas Unity's 2D physics collides with those
        // shapes too.
        return false;
    }
}
