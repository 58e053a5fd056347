using System;
using UnityEngine;

namespace OtherverseCards.Util
{
    /// <summary>
    /// Procedural white sprites (tinted by their renderer) and a particle emitter helper. Every
    /// sprite here is 1 world unit across, so a transform scale of N draws it N units wide.
    /// </summary>
    internal static class Visuals
    {
        private static Sprite dot, glow, star;

        /// <summary>A filled disc with a soft edge.</summary>
        internal static Sprite DotSprite
        {
            get
            {
                if (dot == null)
                    dot = Procedural("OV_Dot", 32, 32, new Vector2(0.5f, 0.5f), (x, y) =>
                    {
                        float d = Mathf.Sqrt(x * x + y * y);
                        return Mathf.Clamp01((1f - d) * 8f);
                    });
                return dot;
            }
        }

        /// <summary>A radial glow, brightest at the centre and fading to nothing at the rim.</summary>
        internal static Sprite GlowSprite
        {
            get
            {
                if (glow == null)
                    glow = Procedural("OV_Glow", 64, 64, new Vector2(0.5f, 0.5f), (x, y) =>
                    {
                        float f = Mathf.Clamp01(1f - Mathf.Sqrt(x * x + y * y));
                        return f * f;
                    });
                return glow;
            }
        }

        /// <summary>A four-pointed star with a small glowing core.</summary>
        internal static Sprite StarSprite
        {
            get
            {
                if (star == null)
                    star = Procedural("OV_Star", 64, 64, new Vector2(0.5f, 0.5f), (x, y) =>
                    {
                        float ax = Mathf.Abs(x), ay = Mathf.Abs(y);
                        // Each arm narrows linearly towards its tip at the sprite's edge.
                        float arms = Mathf.Max(
                            Mathf.Clamp01((0.12f * (1f - ax) - ay) * 20f),
                            Mathf.Clamp01((0.12f * (1f - ay) - ax) * 20f));
                        float core = Mathf.Clamp01(1f - Mathf.Sqrt(x * x + y * y) / 0.3f);
                        return Mathf.Max(arms, core);
                    });
                return star;
            }
        }

        /// <summary>
        /// A world-space particle emitter named <paramref name="name"/>, not yet playing. Particles
        /// live <paramref name="lifetime"/> seconds, leave at <paramref name="speed"/> units per second
        /// from a cone of <paramref name="radius"/> (pointing along the emitter's local z), start
        /// between the two sizes and colours, fall with <paramref name="gravity"/> x the world
        /// gravity and are emitted <paramref name="rate"/> per second.
        /// </summary>
        internal static ParticleSystem MakeEmitter(Transform parent, string name, Color colorA, Color colorB,
            float lifetime, float speed, float sizeMin, float sizeMax, float radius, float gravity, float rate)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            var ps = go.AddComponent<ParticleSystem>();
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            ParticleSystem.MainModule main = ps.main;
            main.startLifetime = lifetime;
            main.startSpeed = speed;
            main.startSize = new ParticleSystem.MinMaxCurve(sizeMin, sizeMax);
            main.startColor = new ParticleSystem.MinMaxGradient(colorA, colorB);
            main.gravityModifier = gravity;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = Mathf.Max(1, Mathf.CeilToInt(rate * lifetime * 2f));

            ParticleSystem.EmissionModule emission = ps.emission;
            emission.enabled = true;
            emission.rateOverTime = rate;

            ParticleSystem.ShapeModule shape = ps.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Cone;
            shape.radius = radius;
            shape.angle = 15f;
            return ps;
        }

        /// <summary>
        /// A white sprite of w x h pixels, 1 unit wide, whose alpha is <paramref name="alpha"/>(x, y)
        /// with x in -1..1 across the width and y scaled by the same factor (so circles stay round).
        /// </summary>
        internal static Sprite Procedural(string name, int w, int h, Vector2 pivot, Func<float, float, float> alpha)
        {
            var tex = new Texture2D(w, h, TextureFormat.RGBA32, false)
            {
                name = name,
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                hideFlags = HideFlags.HideAndDontSave,
            };
            var px = new Color32[w * h];
            float half = w * 0.5f;
            for (int j = 0; j < h; j++)
            {
                for (int i = 0; i < w; i++)
                {
                    // Pixel centres, measured from the texture's centre in half-widths.
                    float x = (i + 0.5f - half) / half;
                    float y = (j + 0.5f - h * 0.5f) / half;
                    byte a = (byte)Mathf.RoundToInt(Mathf.Clamp01(alpha(x, y)) * 255f);
                    px[j * w + i] = new Color32(255, 255, 255, a);
                }
            }
            tex.SetPixels32(px);
            tex.Apply();
            Sprite s = Sprite.Create(tex, new Rect(0, 0, w, h), pivot, w);
            s.name = name;
            s.hideFlags = HideFlags.HideAndDontSave;
            return s;
        }
    }
}
