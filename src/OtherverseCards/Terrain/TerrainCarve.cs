using System.Collections.Generic;
using UnityEngine;

namespace OtherverseCards.Terrain
{
    /// <summary>
    /// Cuts the current map's ground: the static Collider2D children of the map object that are
    /// not tagged "Indestructible". A piece wholly inside the shape is removed; a piece partly
    /// inside loses its collider and its art and gets tiles where it lies outside the shape: a grid
    /// of cells about Tile units across, neighbouring kept cells joined into larger boxes. The result
    /// depends only on the call and the map, so every client that replays the call cuts the same.
    /// </summary>
    internal static class TerrainCarve
    {
        /// <summary>Edge of the cells a partly cut piece is broken into, in world units.</summary>
        internal const float Tile = 0.5f;

        /// <summary>Removes the ground inside the circle; returns the number of pieces cut.</summary>
        internal static int CarveCircle(Vector2 center, float radius, CarveFilter filter = CarveFilter.All, float maxThickness = 1.3f)
        {
            return CarveCapsule(center, center, radius, filter, maxThickness);
        }

        /// <summary>
        /// Removes the ground within radius of the segment a-b; returns the number of pieces cut.
        /// With ThinOnly only pieces at most maxThickness thick are cut.
        /// </summary>
        internal static int CarveCapsule(Vector2 a, Vector2 b, float radius, CarveFilter filter = CarveFilter.All, float maxThickness = 1.3f)
        {
            if (!(radius > 0f)) return 0;
            var mm = MapManager.instance;
            if (mm == null || mm.currentMap == null || mm.currentMap.Map == null) return 0;
            var root = mm.currentMap.Map;

            // A snapshot, so the tiles made below are not cut again by this call.
            var pieces = root.GetComponentsInChildren<Collider2D>();
            Vector2 lo = Vector2.Min(a, b) - new Vector2(radius, radius);
            Vector2 hi = Vector2.Max(a, b) + new Vector2(radius, radius);
            int cut = 0;
            foreach (var c in pieces)
            {
                if (c == null || !c.enabled || c.isTrigger || c.attachedRigidbody != null) continue;
                if (c.gameObject == root.gameObject || c.gameObject.tag == "Indestructible") continue;
                var bb = c.bounds;
                if (bb.max.x < lo.x || bb.min.x > hi.x || bb.max.y < lo.y || bb.min.y > hi.y) continue;
                if (Cut(c, a, b, radius, filter, maxThickness)) cut++;
            }
            return cut;
        }

        private static bool Cut(Collider2D c, Vector2 a, Vector2 b, float radius, CarveFilter filter, float maxThickness)
        {
            var t = c.transform;
            float sx = Mathf.Abs(t.lossyScale.x), sy = Mathf.Abs(t.lossyScale.y);
            if (sx < 1e-5f || sy < 1e-5f) return false;

            // The piece in its own (local) units: centre, half extents, and for a circle its
            // world centre and radius.
            Vector2 offset, half;
            bool round = false;
            Vector2 worldCenter = Vector2.zero;
            float worldR = 0f;
            var box = c as BoxCollider2D;
            var circle = c as CircleCollider2D;
            if (box != null)
            {
                offset = box.offset;
                half = new Vector2(Mathf.Abs(box.size.x), Mathf.Abs(box.size.y)) * 0.5f;
            }
            else if (circle != null)
            {
                // Unity scales a circle collider by the larger axis of the scale.
                worldR = Mathf.Abs(circle.radius) * Mathf.Max(sx, sy);
                offset = circle.offset;
                half = new Vector2(worldR / sx, worldR / sy);
                worldCenter = t.TransformPoint(offset);
                round = true;
            }
            else return false;

            float worldW = half.x * 2f * sx, worldH = half.y * 2f * sy;
            // Tiles keep the thickness of the piece they came from, so a cut floor stays thick.
            var tileOf = c.GetComponent<CarveTile>();
            float thickness = tileOf != null ? tileOf.Thickness : Mathf.Min(worldW, worldH);
            if (filter == CarveFilter.ThinOnly && thickness > maxThickness) return false;

            int nx = Mathf.Max(1, Mathf.CeilToInt(worldW / Tile - 0.001f));
            int ny = Mathf.Max(1, Mathf.CeilToInt(worldH / Tile - 0.001f));
            float cw = half.x * 2f / nx, ch = half.y * 2f / ny;
            var keep = new bool[nx * ny];
            int removed = 0, kept = 0;
            for (int j = 0; j < ny; j++)
                for (int i = 0; i < nx; i++)
                {
                    Vector2 local = offset - half + new Vector2((i + 0.5f) * cw, (j + 0.5f) * ch);
                    Vector2 world = t.TransformPoint(local);
                    if (round && (world - worldCenter).sqrMagnitude > worldR * worldR) continue;
                    if (Core.Bullets.DistanceToSegment(world, a, b) <= radius) removed++;
                    else { keep[j * nx + i] = true; kept++; }
                }
            if (removed == 0) return false;

            var go = c.gameObject;
            if (kept == 0)
            {
                // Inactive at once, so later queries this frame no longer find it.
                go.SetActive(false);
                Object.Destroy(go);
                return true;
            }

            // The tiles copy the piece's look, then the piece's collider and art go.
            var sr = go.GetComponent<SpriteRenderer>();
            if (sr == null) sr = go.GetComponentInChildren<SpriteRenderer>();
            Color tint = sr != null ? sr.color : Color.white;
            int sortLayer = sr != null ? sr.sortingLayerID : 0, sortOrder = sr != null ? sr.sortingOrder : 0;
            var masks = CarveGfx.GetMasksInChildren(go);
            var mask = masks.Length > 0 ? masks[0] : null;
            c.enabled = false;
            Object.Destroy(c);
            foreach (var r in go.GetComponentsInChildren<Renderer>(true)) r.enabled = false;

            // The kept cells as boxes: each row's neighbouring cells form a run, and a run is
            // joined with the same run in the row below (x0, x1, first row, rows).
            var boxes = new List<int[]>();
            var open = new List<int[]>();
            for (int j = 0; j < ny; j++)
            {
                var next = new List<int[]>();
                int i = 0;
                while (i < nx)
                {
                    if (!keep[j * nx + i]) { i++; continue; }
                    int start = i;
                    while (i < nx && keep[j * nx + i]) i++;
                    var r = open.Find(o => o[0] == start && o[1] == i);
                    if (r != null) r[3]++;
                    else { r = new[] { start, i, j, 1 }; boxes.Add(r); }
                    next.Add(r);
                }
                open = next;
            }

            // Tiles are children of the piece in its local units, so they ride along if it moves.
            foreach (var r in boxes)
            {
                var tile = new GameObject("OV_CarveTile");
                tile.layer = go.layer;
                tile.transform.SetParent(t, false);
                tile.transform.localPosition = new Vector3(offset.x - half.x + (r[0] + r[1]) * 0.5f * cw,
                    offset.y - half.y + (r[2] + r[3] * 0.5f) * ch, 0f);
                tile.transform.localRotation = Quaternion.identity;
                tile.transform.localScale = new Vector3((r[1] - r[0]) * cw, r[3] * ch, 1f);
                tile.AddComponent<BoxCollider2D>().size = Vector2.one;
                var tsr = tile.AddComponent<SpriteRenderer>();
                tsr.sprite = CarveGfx.Square;
                tsr.color = tint;
                tsr.sortingLayerID = sortLayer;
                tsr.sortingOrder = sortOrder;
                tile.AddComponent<CarveTile>().Thickness = thickness;
                if (mask != null) CarveGfx.CloneMask(mask, tile, CarveGfx.Square, true);
            }
            return true;
        }
    }

    /// <summary>Marks a tile left by a cut; Thickness is that of the piece it came from.</summary>
    internal sealed class CarveTile : MonoBehaviour
    {
        internal float Thickness;
    }
}
