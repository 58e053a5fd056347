/*
 * Works out the world rectangle that the main camera's orthographic view covers, and tests or
 * clamps points against it. Each member recomputes it through View on every call, so it follows
 * camera moves and zoom.
 */
using UnityEngine;

namespace OtherverseCards.Core
{
    /// <summary>The playable area: the main camera's orthographic view around the camera.</summary>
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
            // A negative margin shrinks the area instead.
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
            // orthographicSize is half the view height, and the half width is that times aspect:
            // size 20 at aspect 16/9 spans x ±35.6 and y ±20 around the camera.
            float h = cam.orthographicSize;
            float w = h * cam.aspect;
            Vector2 c = cam.transform.position;
            xMin = c.x - w;
            xMax = c.x + w;
            yMin = c.y - h;
            yMax = c.y + h;
        }
    }
}
