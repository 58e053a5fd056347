// Stand-in for the Unity engine (UnityEngine): renderers, sprites, materials, sorting layers and the camera, as data.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SpriteMeshType
    {
        FullRect,
        Tight
    }

    public enum SpriteDrawMode
    {
        Simple    }

    public enum SpriteSortPoint
    {
    }

    /// <summary>Something drawn; drawing itself is not simulated.</summary>
    public class Renderer : Component
    {

        public bool enabled { get; set; } = true;
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }

        /// <summary>World axis-aligned box of what is drawn.</summary>
        public Bounds bounds => WorldBox(LocalBounds());

        internal virtual Rect LocalBounds() => new Rect(0f, 0f, 0f, 0f);

        internal Bounds WorldBox(Rect r)
        {
            var t = transform;
            Vector3 p0 = t.TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            var b = new Bounds(p0, Vector3.zero);
            b.Encapsulate(t.TransformPoint(new Vector3(r.xMax, r.yMin, 0f)));
            b.Encapsulate(t.TransformPoint(new Vector3(r.xMin, r.yMax, 0f)));
            b.Encapsulate(t.TransformPoint(new Vector3(r.xMax, r.yMax, 0f)));
            return b;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; }
        public Vector2 size { get; set; } = Vector2.one;

        /// <summary>The sprite's rect around its pivot, or size around the pivot when sliced/tiled.</summary>
        internal override Rect LocalBounds()
        {
            if (sprite == null) return new Rect(0f, 0f, 0f, 0f);
            Bounds sb = sprite.bounds;
            if (drawMode != SpriteDrawMode.Simple)
            {
                Vector2 pv = sprite.rect.width > 0f && sprite.rect.height > 0f
                    ? new Vector2(sprite.pivot.x / sprite.rect.width, sprite.pivot.y / sprite.rect.height)
                    : new Vector2(0.5f, 0.5f);
                return new Rect(-pv.x * size.x, -pv.y * size.y, size.x, size.y);
            }
            return new Rect(sb.min.x, sb.min.y, sb.size.x, sb.size.y);
        }
    }

    /// <summary>Masks sprites (data only).</summary>
    public class SpriteMask : Renderer
    {
        public Sprite sprite { get; set; }
        public float alphaCutoff { get; set; } = 0.2f;
        public bool isCustomRangeActive { get; set; }
        public int frontSortingLayerID { get; set; }
        public int frontSortingOrder { get; set; }
        public int backSortingLayerID { get; set; }
        public int backSortingOrder { get; set; }
        public SpriteSortPoint spriteSortPoint { get; set; }

        internal override Rect LocalBounds()
        {
            if (sprite == null) return new Rect(0f, 0f, 0f, 0f);
            Bounds sb = sprite.bounds;
            return new Rect(sb.min.x, sb.min.y, sb.size.x, sb.size.y);
        }
    }

    /// <summary>A rect of a texture drawn at pixelsPerUnit around a pivot.</summary>
    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>Pivot in pixels from the rect's bottom-left corner.</summary>
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Vector4 border { get; private set; }

        public Bounds bounds
        {
            get
            {
                Vector2 size = rect.size / pixelsPerUnit;
                Vector2 center = (rect.size * 0.5f - pivot) / pixelsPerUnit;
                return new Bounds(new Vector3(center.x, center.y, 0f), new Vector3(size.x, size.y, 0f));
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0,
            SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default)
        {
            if (texture == null) return null;
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit > 0f ? pixelsPerUnit : 100f,
                border = border,
                name = texture.name
            };
        }
    }

    public enum TextureFormat
    {
        RGBA32 = 4    }

    public enum TextureWrapMode
    {
        Clamp    }

    public enum FilterMode
    {
        Bilinear    }

    public class Texture : Object
    {
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    /// <summary>Pixels kept in memory as Color32, bottom row first.</summary>
    public sealed class Texture2D : Texture
    {
        internal Color32[] pixels;
        private int w;
        private int h;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            format = textureFormat;
            mipmapCount = mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(width, height)), 2)) : 1;
            Allocate(width, height);
            // Starts opaque white, so a tint of an unfilled texture still shows.
            for (int i = 0; i < pixels.Length; i++) pixels[i] = new Color32(255, 255, 255, 255);
        }

        private void Allocate(int width, int height)
        {
            w = Math.Max(1, width);
            h = Math.Max(1, height);
            pixels = new Color32[w * h];
        }

        public override int width
        {
            get => w;
            set { }
        }

        public override int height
        {
            get => h;
            set { }
        }

        public TextureFormat format { get; private set; }
        public int mipmapCount { get; private set; }
        public bool isReadable { get; private set; } = true;

        public void SetPixels32(Color32[] colors) => SetPixels32(0, 0, w, h, colors);

        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++)
                {
                    int k = j * blockWidth + i;
                    int px = x + i, py = y + j;
                    if (k < colors.Length && px >= 0 && py >= 0 && px < w && py < h) pixels[py * w + px] = colors[k];
                }
            }
        }

        public void Apply() => Apply(true, false);

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false)
        {
            if (makeNoLongerReadable) isReadable = false;
        }

        /// <summary>For ImageConversion.LoadImage.</summary>
        internal void Load(int width, int height, Color32[] data)
        {
            w = width;
            h = height;
            pixels = data;
        }
    }

    public class Material : Object
    {
    }

    /// <summary>Sorting layers by name; "Default" is 0, other names get ids in the order first asked for.</summary>
    public struct SortingLayer
    {
        private static readonly List<string> names = new List<string> { "Default" };

        public static int NameToID(string name)
        {
            if (string.IsNullOrEmpty(name)) return 0;
            int i = names.IndexOf(name);
            if (i < 0)
            {
                names.Add(name);
                i = names.Count - 1;
            }
            return i;
        }
    }

    /// <summary>Orthographic, size 20, aspect 16:9; Camera.main makes one (kept across resets) if none exists.</summary>
    public class Camera : Behaviour
    {
        private static readonly List<Camera> cameras = new List<Camera>();
        public float orthographicSize { get; set; } = 20f;
        public float aspect { get; set; } = 16f / 9f;

        public static Camera main
        {
            get
            {
                foreach (var c in cameras)
                {
                    if (!c.destroyed && c.enabled && c.go.activeInHierarchy && c.go.tag == "MainCamera") return c;
                }
                var g = new GameObject("Main Camera") { tag = "MainCamera" };
                g.transform.position = new Vector3(0f, 0f, -10f);
                Object.DontDestroyOnLoad(g);
                return g.AddComponent<Camera>();
            }
        }

        internal override void OnAttach() => cameras.Add(this);

        internal override void OnDetach() => cameras.Remove(this);
    }
}

namespace UnityEngine.Rendering
{
}
