using UnityEngine;

namespace OtherverseCards.Util
{
    /// <summary>Procedural stand-ins for shaped art that may be missing.</summary>
    internal static class ProcSprites
    {
        private static Sprite wing;

        /// <summary>
        /// A white wing, 1 unit long and 0.5 unit tall, pivoted at its root (left edge, middle
        /// height) so it grows outward from the body. The leading edge arches up to a tip at the
        /// right; the trailing edge is cut into three feathers, with faint lines between them.
        /// </summary>
        internal static Sprite Wing
        {
            get
            {
                if (wing == null)
                    wing = Visuals.Procedural("OV_Wing", 64, 32, new Vector2(0f, 0.5f), (x, y) =>
                    {
                        float u = (x + 1f) * 0.5f;      // 0 at the root, 1 at the tip
                        float v = y;                     // -0.5 .. 0.5 across the height
                        float top = 0.1f + 0.35f * Mathf.Sin(u * Mathf.PI * 0.6f);
                        float feather = Mathf.Abs(Mathf.Sin(u * Mathf.PI * 3f));
                        float bottom = -0.15f - 0.25f * (1f - u) + 0.1f * feather + 0.25f * u * u;
                        float inside = Mathf.Min((top - v) * 40f, (v - bottom) * 40f);
                        float a = Mathf.Clamp01(inside);
                        // Lines between the feathers dim the wing a little.
                        float line = Mathf.Clamp01(1f - feather * 12f) * 0.35f;
                        return a * (1f - line);
                    });
                return wing;
            }
        }
    }
}
