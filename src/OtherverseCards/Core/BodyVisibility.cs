/*
 * Decides whether a player's body is currently drawn by taking the largest enabled renderer under
 * the player's "Art" child, caching it per player and searching again at most once per 0.25
 * seconds of unscaled time. It also places a sprite just in front of or behind the body's sorting
 * range. Objects whose names start with the listed prefixes are ignored throughout. A Harmony
 * postfix records each projectile and its owner in one static list that all players share.
 * Destroyed or inactive bullets are pruned from that list at most once per frame, and callers can
 * filter enemies or destroy bullets that lie inside a capsule.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace OtherverseCards.Core
{
    /// <summary>
    /// Added to a player on first use by Visible or BodyRenderer, and holds that player's cached
    /// body and search timer.
    /// </summary>
    public class BodyVisibility : MonoBehaviour
    {
        private Transform art;
        private Renderer body;
        private float nextSearch;

        internal static bool Visible(Player p)
        {
            // Dead or inactive players count as hidden without running Check.
            if (p == null || p.data == null || p.data.dead || !p.gameObject.activeInHierarchy) return false;
            return (p.GetComponent<BodyVisibility>() ?? p.gameObject.AddComponent<BodyVisibility>()).Check();
        }

        internal static Renderer BodyRenderer(Player p)
        {
            if (p == null) return null;
            var v = p.GetComponent<BodyVisibility>() ?? p.gameObject.AddComponent<BodyVisibility>();
            v.Check();
            return v.body;
        }

        private bool lastResult = true;

        private bool Check()
        {
            if (art == null) art = transform.Find("Art");
            // With no Art child there is nothing to judge, so the player counts as visible.
            if (art == null) return true;
            if (!art.gameObject.activeInHierarchy) return false;
            if (body != null && body.gameObject.activeInHierarchy)
            {
                if (body.enabled) return lastResult = true;
                // While the cached body is disabled, the player is reported hidden until the timer
                // expires. A search that then finds nothing keeps the old body.
                if (Time.unscaledTime < nextSearch) return lastResult = false;
                nextSearch = Time.unscaledTime + 0.25f;
                var r = Find(out var found);
                if (r != null) body = r;
                return lastResult = r != null;
            }
            body = null;
            // Between searches, the last result is repeated.
            if (Time.unscaledTime < nextSearch) return lastResult;
            nextSearch = Time.unscaledTime + 0.25f;
            body = Find(out bool any);
            // The player is hidden only when eligible renderers exist and every one is disabled;
            // finding none at all counts as visible.
            return lastResult = body != null || !any;
        }

        internal static bool IsModVisual(Component c)
        {
            string n = c.gameObject.name;
            // Names with these prefixes are skipped by Find and SortWithBody, so they never become
            // the body or widen its sorting range.
            return n.StartsWith("JJK_") || n.StartsWith("RR_") || n.StartsWith("MV_") || n.StartsWith("OV_") || n.StartsWith("AV_") || n.StartsWith("XV_") || n.StartsWith("SV_") || n.StartsWith("GV_");
        }

        private Renderer Find(out bool anyRenderer)
        {
            anyRenderer = false;
            Renderer best = null;
            float bestArea = 0f;
            var srs = art.GetComponentsInChildren<SpriteRenderer>(false);
            for (int i = 0; i < srs.Length; i++)
            {
                var s = srs[i];
                if (s == null || IsModVisual(s) || s.sprite == null) continue;
                anyRenderer = true;
                if (!s.enabled) continue;
                var b = s.sprite.bounds.size;
                var sc = s.transform.lossyScale;
                // Abs keeps negative (flipped) scales from giving a negative area. For example,
                // bounds 1×2 at scale 0.5×0.5 give an area of 0.5.
                float a = Mathf.Abs(b.x * sc.x * b.y * sc.y);
                if (best == null || a > bestArea) { best = s; bestArea = a; }
            }
            // Other renderer types are checked only when no eligible sprite exists. If sprites
            // exist but are all disabled, the method returns null with anyRenderer set to true.
            if (best != null || anyRenderer) return best;
            var all = art.GetComponentsInChildren<Renderer>(false);
            for (int i = 0; i < all.Length; i++)
            {
                var r = all[i];
                if (r == null || IsModVisual(r)) continue;
                anyRenderer = true;
                if (!r.enabled) continue;
                var b = r.bounds.size;
                float a = b.x * b.y;
                if (best == null || a > bestArea) { best = r; bestArea = a; }
            }
            return best;
        }

        internal static void SortWithBody(Player p, SpriteRenderer sr, bool behind = false)
        {
            if (p == null || sr == null) return;
            var art = p.transform.Find("Art") ?? p.transform;
            bool any = false;
            int layer = 0, lo = 0, hi = 0;
            // Inactive sprites are included, so hidden parts still widen the order range.
            var srs = art.GetComponentsInChildren<SpriteRenderer>(true);
            for (int i = 0; i < srs.Length; i++)
            {
                var s = srs[i];
                if (s == null || s == sr || IsModVisual(s)) continue;
                if (!any) { layer = s.sortingLayerID; lo = hi = s.sortingOrder; any = true; }
                else
                {
                    if (s.sortingOrder < lo) lo = s.sortingOrder;
                    if (s.sortingOrder > hi) hi = s.sortingOrder;
                }
            }
            var br = BodyRenderer(p);
            // The body's layer wins; otherwise the first eligible sprite's layer is used.
            if (br != null) layer = br.sortingLayerID;
            if (!any && br == null) return;
            sr.sortingLayerID = layer;
            // Orders 2..5 give 6 in front or 1 behind. With only a body renderer, lo and hi stay
            // 0, giving 1 or -1.
            sr.sortingOrder = behind ? (lo - 1) : (hi + 1);
        }
    }

    /// <summary>Registers every fired bullet with its owner, as the gun stamps its stats.</summary>
    [HarmonyPatch(typeof(Gun), nameof(Gun.ApplyProjectileStats))]
    internal static class BulletsAddPatch
    {
        private static void Postfix(Gun __instance, GameObject obj) => Bullets.Add(obj, __instance != null ? __instance.player : null);
    }

    internal static class Bullets
    {
        internal sealed class Entry
        {
            public GameObject Go;
            public MoveTransform Move;
            public ProjectileHit Hit;
            public Player Owner;
            public int Id;
        }

        private static readonly List<Entry> Live = new List<Entry>();
        private static int lastPruneFrame = -1;

        internal static void Add(GameObject bullet, Player owner)
        {
            if (bullet == null) return;
            // Pruning otherwise happens only through All or AllNoCopy.
            if (Live.Count >= 256) Prune();
            Live.Add(new Entry { Go = bullet, Move = bullet.GetComponent<MoveTransform>(), Hit = bullet.GetComponent<ProjectileHit>(), Owner = owner, Id = bullet.GetInstanceID() });
        }

        private static void Prune()
        {
            // A bullet disabled later in the same frame stays listed until a later frame.
            if (lastPruneFrame == Time.frameCount) return;
            lastPruneFrame = Time.frameCount;
            Live.RemoveAll(e => e.Go == null || !e.Go.activeInHierarchy);
        }

        internal static List<Entry> All()
        {
            Prune();
            // The copy lets callers destroy bullets while looping, whereas AllNoCopy hands out the
            // list that Add and Prune change.
            return new List<Entry>(Live);
        }

        internal static List<Entry> AllNoCopy()
        {
            Prune();
            return Live;
        }

        internal static bool IsEnemyOf(Entry e, Player p)
        {
            // Ownerless bullets are enemies of everyone. Bullets from the same player or the same
            // team are excluded.
            return e != null && p != null && (e.Owner == null || (e.Owner != p && e.Owner.teamID != p.teamID));
        }

        internal static void Erase(Entry e, Color poof)
        {
            if (e == null || e.Go == null) return;
            Fx.Flash(e.Go.transform.position, 0.7f, poof, 0.12f);
            // Unity destroys the object at the end of the frame, so its entry stays until a later
            // prune.
            UnityEngine.Object.Destroy(e.Go);
        }

        internal static int EraseInCapsule(Vector2 a, Vector2 b, float radius, Player protect, Color poof)
        {
            int n = 0;
            foreach (var e in All())
            {
                if (e.Go == null) continue;
                // A null protect erases every listed bullet.
                if (protect != null && !IsEnemyOf(e, protect)) continue;
                if (DistanceToSegment(e.Go.transform.position, a, b) <= radius)
                {
                    Erase(e, poof);
                    n++;
                }
            }
            return n;
        }

        internal static float DistanceToSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            var ab = b - a;
            float len2 = ab.sqrMagnitude;
            if (len2 < 1e-6f) return Vector2.Distance(p, a);
            // Example: a=(0,0), b=(4,0), p=(6,3) gives t=1.5, clamped to 1, so the distance to b
            // is about 3.61.
            float t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / len2);
            return Vector2.Distance(p, a + ab * t);
        }
    }
}
