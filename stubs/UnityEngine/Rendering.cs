// Stand-in for the Unity engine (UnityEngine): renderers, sprites, textures, sorting layers and the camera, as data.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SpriteMeshType
    {
        FullRect,
        Tight
    }

    public enum SpriteSortPoint
    {
        Center
    }

    /// <summary>Something drawn; drawing itself is not simulated.</summary>
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }

        /// <summary>World axis-aligned box of what is drawn.</summary>
        public Bounds bounds => WorldBox(LocalBounds());

        /// <summary>
        /// A plain Renderer here reports a zero-size box at its transform's origin, while in Unity,
        /// bounds covers the geometry the renderer actually draws.
        /// </summary>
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

        /// <summary>The sprite's rect around its pivot.</summary>
        internal override Rect LocalBounds()
        {
            if (sprite == null) return new Rect(0f, 0f, 0f, 0f);
            Bounds sb = sprite.bounds;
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
        public Rect rect { get; private set; }
        /// <summary>Pivot in pixels from the rect's bottom-left corner.</summary>
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public Bounds bounds
        {
            get
            {
                Vector2 size = rect.size / pixelsPerUnit;
                Vector2 center = (rect.size * 0.5f - pivot) / pixelsPerUnit;
                return new Bounds(new Vector3(center.x, center.y, 0f), new Vector3(size.x, size.y, 0f));
            }
        }

        /// <summary>
        /// This stub ignores extrude and meshType because it builds no mesh, while Unity uses them
        /// to shape the sprite's mesh.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0,
            SpriteMeshType meshType = SpriteMeshType.Tight)
        {
            if (texture == null) return null;
            return new Sprite
            {
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit > 0f ? pixelsPerUnit : 100f,
                name = texture.name
            };
        }
    }

    public enum TextureFormat
    {
        RGBA32
    }

    public enum TextureWrapMode
    {
        Clamp
    }

    public enum FilterMode
    {
        Bilinear
    }

    /// <summary>A texture's size and settings as data; the pixels are not kept.</summary>
    public sealed class Texture2D : Object
    {
        public Texture2D(int width, int height)
        {
            this.width = Math.Max(1, width);
            this.height = Math.Max(1, height);
        }

        /// <summary>
        /// This stub drops the format and mipChain arguments, while a Unity texture keeps its
        /// format and mipmap count.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height)
        {
        }

        public int width { get; private set; }
        public int height { get; private set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }

        public void SetPixels32(Color32[] colors)
        {
        }

        /// <summary>
        /// This does nothing in this stub, while in Unity, Apply uploads the changed pixels to the
        /// graphics card.
        /// </summary>
        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }

        /// <summary>For ImageConversion.LoadImage.</summary>
        internal void Load(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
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
        /// <summary>
        /// The aspect is fixed at 16:9 and read-only here, while in Unity it follows the screen or
        /// target size and can be set.
        /// </summary>
        public float aspect { get; } = 16f / 9f;

        public static Camera main
        {
            get
            {
                foreach (var c in cameras)
                {
                    if (!c.destroyed && c.enabled && c.go.activeInHierarchy && c.go.tag == "MainCamera") return c;
                }
                // Unity's Camera.main gives null when no enabled camera tagged MainCamera exists,
                // while this stub builds one at z = -10 that survives scene loads.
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
