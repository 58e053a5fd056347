using System.Collections.Generic;
using System.IO;
using OtherverseCards.Util;
using UnityEngine;

namespace OtherverseCards.Core
{
    /// <summary>
    /// Art by name and short-lived effect sprites. Sizes are world units: the procedural sprites
    /// are 1 unit across and a named sprite's longer side is 1 unit, so a size is the scale.
    /// Every object made here is named "OV_..." and destroys itself at the end of its life.
    /// </summary>
    internal static class Fx
    {
        // Keyed by name (textures) and by name plus pivot (sprites); a miss is cached as null.
        private static readonly Dictionary<string, Texture2D> Textures = new Dictionary<string, Texture2D>();
        private static readonly Dictionary<string, Sprite> Sprites = new Dictionary<string, Sprite>();
        private static Sprite beam, ring;

        /// <summary>
        /// Path of a file in the Assets folder beside the plug-in's DLL, or null when the DLL's
        /// location is unknown.
        /// </summary>
        internal static string AssetPath(string file)
        {
            string dll = typeof(Plugin).Assembly.Location;
            if (string.IsNullOrEmpty(dll)) return null;
            return Path.Combine(Path.GetDirectoryName(dll), "Assets", file);
        }

        /// <summary>
        /// The art Assets/<paramref name="name"/>.png with the given pivot (0..1 of its width and
        /// height), or null when the file is missing or unreadable. Loaded once per name.
        /// </summary>
        internal static Sprite Sprite(string name, float pivotX = .5f, float pivotY = .5f)
        {
            if (string.IsNullOrEmpty(name)) return null;
            string key = name + "|" + pivotX + "|" + pivotY;
            if (Sprites.TryGetValue(key, out Sprite cached)) return cached;

            Texture2D tex = Texture(name);
            Sprite s = null;
            if (tex != null)
            {
                s = UnityEngine.Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height),
                    new Vector2(pivotX, pivotY), Mathf.Max(tex.width, tex.height));
                s.name = name;
                s.hideFlags = HideFlags.HideAndDontSave;
            }
            Sprites[key] = s;
            return s;
        }

        private static Texture2D Texture(string name)
        {
            if (Textures.TryGetValue(name, out Texture2D cached)) return cached;
            Texture2D tex = null;
            string path = AssetPath(name + ".png");
            if (path != null && File.Exists(path))
            {
                try
                {
                    tex = new Texture2D(2, 2) { name = name, hideFlags = HideFlags.HideAndDontSave };
                    if (tex.LoadImage(File.ReadAllBytes(path)))
                    {
                        tex.wrapMode = TextureWrapMode.Clamp;
                        tex.filterMode = FilterMode.Bilinear;
                    }
                    else
                    {
                        Plugin.Log?.LogWarning("Unreadable image " + path);
                        tex = null;
                    }
                }
                catch (IOException e)
                {
                    Plugin.Log?.LogWarning("Cannot read " + path + ": " + e.Message);
                    tex = null;
                }
            }
            Textures[name] = tex;
            return tex;
        }

        /// <summary>A soft horizontal bar, 1 x 1 unit: bright along its middle, fading to the top and bottom.</summary>
        internal static Sprite BeamSprite
        {
            get
            {
                if (beam == null)
                    beam = Visuals.Procedural("OV_Beam", 32, 32, new Vector2(0.5f, 0.5f), (x, y) =>
                    {
                        float f = Mathf.Clamp01(1f - Mathf.Abs(y));
                        return Mathf.Sqrt(f);
                    });
                return beam;
            }
        }

        /// <summary>A thin soft-edged ring, 1 unit in outer diameter.</summary>
        internal static Sprite RingSprite
        {
            get
            {
                if (ring == null)
                    ring = Visuals.Procedural("OV_Ring", 64, 64, new Vector2(0.5f, 0.5f), (x, y) =>
                    {
                        float d = Mathf.Sqrt(x * x + y * y);
                        return Mathf.Clamp01(1f - Mathf.Abs(d - 0.88f) / 0.09f);
                    });
                return ring;
            }
        }

        /// <summary>A sprite object the caller keeps and destroys; it does not animate.</summary>
        internal static SpriteRenderer MakeSprite(string goName, Sprite sprite, Color color, int order, Transform parent = null)
        {
            var go = new GameObject(goName);
            if (parent != null) go.transform.SetParent(parent, false);
            var sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = sprite;
            sr.color = color;
            sr.sortingOrder = order;
            return sr;
        }

        /// <summary>
        /// An effect sprite at <paramref name="pos"/>, turned <paramref name="angleDeg"/>, scaling
        /// from <paramref name="size0"/> to <paramref name="size1"/> and fading out over
        /// <paramref name="life"/> seconds. Null for a null sprite.
        /// </summary>
        internal static FxSprite Spawn(Sprite sprite, Vector2 pos, float angleDeg, float size0, float size1,
            Color color, float life, int order = 15)
        {
            return Make("OV_FxSprite", sprite, pos, angleDeg, new Vector2(size0, size0), new Vector2(size1, size1),
                color, life, order);
        }

        /// <summary>A glow that swells a little and fades.</summary>
        internal static void Flash(Vector2 at, float size, Color c, float life)
        {
            Make("OV_Flash", Visuals.GlowSprite, at, 0f, new Vector2(size, size), new Vector2(size, size) * 1.2f, c, life, 20);
        }

        /// <summary>A ring growing (or shrinking) from diameter <paramref name="r0"/> to <paramref name="r1"/>.</summary>
        internal static void Ring(Vector2 at, float r0, float r1, Color c, float life)
        {
            Make("OV_Ring", RingSprite, at, 0f, new Vector2(r0, r0), new Vector2(r1, r1), c, life, 19);
        }

        /// <summary>A four-pointed star that spins while it shrinks to a fifth of its size.</summary>
        internal static void Star(Vector2 at, float size, Color c, float life)
        {
            FxSprite f = Make("OV_Star", Visuals.StarSprite, at, Random.Range(0f, 90f), new Vector2(size, size),
                new Vector2(size, size) * 0.2f, c, life, 21);
            if (f != null) f.spinDeg = 180f;
        }

        /// <summary>A bar of light from a to b that thins to half its width as it fades.</summary>
        internal static void Beam(Vector2 a, Vector2 b, float width, Color c, float life)
        {
            Vector2 d = b - a;
            float len = d.magnitude;
            float angle = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
            Make("OV_Beam", BeamSprite, (a + b) * 0.5f, angle, new Vector2(len, width), new Vector2(len, width * 0.5f),
                c, life, 18);
        }

        /// <summary>A dot flying at <paramref name="vel"/>, slowing and shrinking as it fades.</summary>
        internal static void Spark(Vector2 pos, Vector2 vel, float size, Color c, float life, int order = 15)
        {
            FxSprite f = Make("OV_Spark", Visuals.DotSprite, pos, 0f, new Vector2(size, size), new Vector2(size, size) * 0.3f,
                c, life, order);
            if (f == null) return;
            f.velocity = vel;
            f.drag = 3f;
        }

        /// <summary>
        /// <paramref name="count"/> sparks fanned within <paramref name="spreadDeg"/> around
        /// <paramref name="dir"/> (any length; zero means up), at speeds between vMin and vMax.
        /// </summary>
        internal static void Sparks(Vector2 pos, Vector2 dir, float spreadDeg, int count, float vMin, float vMax,
            Color c, float life, float size = 0.12f)
        {
            float baseDeg = dir.sqrMagnitude > 1e-8f ? Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg : 90f;
            for (int i = 0; i < count; i++)
            {
                float a = (baseDeg + Random.Range(-0.5f, 0.5f) * spreadDeg) * Mathf.Deg2Rad;
                Vector2 v = new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * Random.Range(vMin, vMax);
                Spark(pos, v, size, c, life * Random.Range(0.75f, 1f), 16);
            }
        }

        /// <summary>A sprite drifting at <paramref name="vel"/> and spinning while it shrinks and fades.</summary>
        internal static void Drift(Sprite sprite, Vector2 pos, Vector2 vel, float size, Color c, float life, float spinDeg, int order)
        {
            FxSprite f = Make("OV_Drift", sprite, pos, Random.Range(0f, 360f), new Vector2(size, size),
                new Vector2(size, size) * 0.6f, c, life, order);
            if (f == null) return;
            f.velocity = vel;
            f.spinDeg = spinDeg;
        }

        /// <summary>A sprite spinning in place that opens to full size and fades over the last 40% of its life.</summary>
        internal static void Spinner(Sprite sprite, Vector2 at, float size, Color c, float life, float degPerSec, int order)
        {
            FxSprite f = Make("OV_Spinner", sprite, at, 0f, new Vector2(size, size) * 0.7f, new Vector2(size, size),
                c, life, order);
            if (f == null) return;
            f.spinDeg = degPerSec;
            f.fadeFrom = 0.6f;
        }

        /// <summary>
        /// Lays the renderer's sprite from a to b with the given width, honouring the sprite's
        /// pivot (a left-pivoted sprite sits at a, a centred one at the middle).
        /// </summary>
        internal static void Stretch(SpriteRenderer sr, Vector2 a, Vector2 b, float width)
        {
            if (sr == null) return;
            Vector2 d = b - a;
            float len = d.magnitude;
            Vector2 dir = len > 1e-6f ? d / len : Vector2.right;
            Vector2 size = Vector2.one, pivot = new Vector2(0.5f, 0.5f);
            Sprite s = sr.sprite;
            if (s != null)
            {
                size = s.bounds.size;
                if (s.rect.width > 0f && s.rect.height > 0f)
                    pivot = new Vector2(s.pivot.x / s.rect.width, s.pivot.y / s.rect.height);
            }
            Vector2 side = new Vector2(-dir.y, dir.x);
            Vector2 at = a + dir * len * pivot.x + side * width * (pivot.y - 0.5f);
            Transform t = sr.transform;
            t.position = new Vector3(at.x, at.y, 0f);
            t.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);
            t.localScale = new Vector3(size.x > 0f ? len / size.x : len, size.y > 0f ? width / size.y : width, 1f);
        }

        /// <summary>A camera kick along the impulse.</summary>
        internal static void Shake(Vector2 impulse)
        {
            GamefeelManager.GameFeel(impulse);
        }

        private static FxSprite Make(string goName, Sprite sprite, Vector2 pos, float angleDeg, Vector2 scale0, Vector2 scale1,
            Color color, float life, int order)
        {
            if (sprite == null) return null;
            SpriteRenderer sr = MakeSprite(goName, sprite, color, order);
            Transform t = sr.transform;
            t.position = new Vector3(pos.x, pos.y, 0f);
            t.rotation = Quaternion.Euler(0f, 0f, angleDeg);
            t.localScale = new Vector3(scale0.x, scale0.y, 1f);
            var f = sr.gameObject.AddComponent<FxSprite>();
            f.sr = sr;
            f.color = color;
            f.life = life;
            f.angleDeg = angleDeg;
            f.scale0 = scale0;
            f.scale1 = scale1;
            return f;
        }
    }
}
