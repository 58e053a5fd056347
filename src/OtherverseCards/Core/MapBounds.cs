using UnityEngine;

namespace OtherverseCards.Core
{
    /// <summary>
    /// The playable area: the main camera's orthographic view around the camera. Without a camera,
    /// the game's default view (half height 20, aspect 16:9) around the origin.
    /// </summary>
    internal static class MapBounds
    {
        internal static float Top
        {
            get
            {
                View(out _, out _, out _, out float yMax);
                return yMax;
            }
        }

        /// <summary>Inside the bounds grown by margin on every side.</summary>
        internal static bool Contains(Vector2 p, float margin)
        {
            View(out float xMin, out float xMax, out float yMin, out float yMax);
            return p.x >= xMin - margin && p.x <= xMax + margin && p.y >= yMin - margin && p.y <= yMax + margin;
        }

        internal static Vector2 Clamp(Vector2 p)
        {
            View(out float xMin, out float xMax, out float yMin, out float yMax);
            return new Vector2(Mathf.Clamp(p.x, xMin, xMax), Mathf.Clamp(p.y, yMin, yMax));
        }

        private static void View(out float xMin, out float xMax, out float yMin, out float yMax)
        {
            var cam = Camera.main;
            float h = cam != null ? cam.orthographicSize : 20f;
            float w = h * (cam != null ? cam.aspect : 16f / 9f);
            Vector2 c = cam != null ? (Vector2)cam.transform.position : Vector2.zero;
            xMin = c.x - w;
            xMax = c.x + w;
            yMin = c.y - h;
            yMax = c.y + h;
        }
    }
}
