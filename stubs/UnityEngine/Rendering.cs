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
        Simple,
        Sliced,
        Tiled
    }

    public enum SpriteMaskInteraction
    {
        None,
        VisibleInsideMask,
        VisibleOutsideMask
    }

    public enum SpriteSortPoint
    {
        Center,
        Pivot
    }

    public enum SpriteTileMode
    {
        Continuous,
        Adaptive
    }

    public enum LineTextureMode
    {
        Stretch,
        Tile,
        DistributePerSegment,
        RepeatPerSegment
    }

    public enum LineAlignment
    {
        View,
        TransformZ
    }

    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    /// <summary>Something drawn; drawing itself is not simulated.</summary>
    public class Renderer : Component
    {
        private Material material0;
        private Material[] materialArray;

        public bool enabled { get; set; } = true;
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
        public int rendererPriority { get; set; }
        public bool receiveShadows { get; set; }

        public string sortingLayerName
        {
            get => SortingLayer.IDToName(sortingLayerID);
            set => sortingLayerID = SortingLayer.NameToID(value);
        }

        public bool isVisible => enabled && go != null && go.activeInHierarchy;

        /// <summary>The renderer's own material (created on first use).</summary>
        public Material material
        {
            get => material0 ?? (material0 = new Material(Material.SpritesDefault));
            set => material0 = value;
        }

        public Material sharedMaterial
        {
            get => material0 ?? Material.SpritesDefault;
            set => material0 = value;
        }

        public Material[] materials
        {
            get => materialArray ?? new[] { material };
            set
            {
                materialArray = value;
                material0 = value != null && value.Length > 0 ? value[0] : null;
            }
        }

        public Material[] sharedMaterials
        {
            get => materials;
            set => materials = value;
        }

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
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
        public SpriteTileMode tileMode { get; set; }
        public SpriteMaskInteraction maskInteraction { get; set; }
        public SpriteSortPoint spriteSortPoint { get; set; }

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

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        private List<Vector3> points = new List<Vector3>();

        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public AnimationCurve widthCurve { get; set; } = AnimationCurve.Constant(0f, 1f, 1f);
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public Gradient colorGradient { get; set; } = new Gradient();
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }
        public LineTextureMode textureMode { get; set; }
        public LineAlignment alignment { get; set; }

        public int positionCount
        {
            get => points.Count;
            set
            {
                while (points.Count < value) points.Add(Vector3.zero);
                if (points.Count > value) points.RemoveRange(value, points.Count - value);
            }
        }

        public void SetPosition(int index, Vector3 position) => points[index] = position;

        public Vector3 GetPosition(int index) => points[index];

        public void SetPositions(Vector3[] positions)
        {
            for (int i = 0; i < positions.Length && i < points.Count; i++) points[i] = positions[i];
        }

        public int GetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, points.Count);
            for (int i = 0; i < n; i++) positions[i] = points[i];
            return n;
        }

        internal override void CopyFrom(Component source, Func<object, object> map)
        {
            base.CopyFrom(source, map);
            points = new List<Vector3>(((LineRenderer)source).points);
        }

        internal override Rect LocalBounds()
        {
            if (points.Count == 0) return new Rect(0f, 0f, 0f, 0f);
            float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
            foreach (var p in points)
            {
                Vector3 q = useWorldSpace ? transform.InverseTransformPoint(p) : p;
                x0 = Math.Min(x0, q.x);
                y0 = Math.Min(y0, q.y);
                x1 = Math.Max(x1, q.x);
                y1 = Math.Max(y1, q.y);
            }
            return Rect.MinMaxRect(x0, y0, x1, y1);
        }
    }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public AnimationCurve widthCurve { get; set; } = AnimationCurve.Constant(0f, 1f, 1f);
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public Gradient colorGradient { get; set; } = new Gradient();
        public float minVertexDistance { get; set; } = 0.1f;
        public bool emitting { get; set; } = true;
        public bool autodestruct { get; set; }
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }
        public LineTextureMode textureMode { get; set; }
        public int positionCount => 0;

        public void Clear()
        {
        }
    }

    /// <summary>A rect of a texture drawn at pixelsPerUnit around a pivot.</summary>
    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        /// <summary>Pivot in pixels from the rect's bottom-left corner.</summary>
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Vector4 border { get; private set; }
        public bool packed => false;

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
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        R16 = 9,
        DXT1 = 10,
        DXT5 = 12,
        RGBA4444 = 13,
        BGRA32 = 14,
        RHalf = 15,
        RGHalf = 16,
        RGBAHalf = 17,
        RFloat = 18,
        RGFloat = 19,
        RGBAFloat = 20,
        R8 = 63
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp,
        Mirror,
        MirrorOnce
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode { get; set; }
        public TextureWrapMode wrapModeU { get => wrapMode; set => wrapMode = value; }
        public TextureWrapMode wrapModeV { get => wrapMode; set => wrapMode = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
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
        public bool alphaIsTransparency { get; set; }

        private static Texture2D white, black;

        public static Texture2D whiteTexture => white ?? (white = Filled(Color.white));
        public static Texture2D blackTexture => black ?? (black = Filled(Color.black));

        private static Texture2D Filled(Color c)
        {
            var t = new Texture2D(4, 4, TextureFormat.RGBA32, false);
            for (int i = 0; i < t.pixels.Length; i++) t.pixels[i] = c;
            return t;
        }

        private int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Repeat)
            {
                x = ((x % w) + w) % w;
                y = ((y % h) + h) % h;
            }
            else
            {
                x = Mathf.Clamp(x, 0, w - 1);
                y = Mathf.Clamp(y, 0, h - 1);
            }
            return y * w + x;
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= w || y >= h) return;
            pixels[y * w + x] = color;
        }

        public Color GetPixel(int x, int y) => pixels[Index(x, y)];

        public Color GetPixelBilinear(float u, float v)
        {
            float fx = u * w - 0.5f, fy = v * h - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            Color a = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), tx);
            Color b = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), tx);
            return Color.Lerp(a, b, ty);
        }

        public void SetPixels(Color[] colors) => SetPixels(0, 0, w, h, colors);

        public void SetPixels(Color[] colors, int miplevel) => SetPixels(0, 0, w, h, colors);

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++)
                {
                    int k = j * blockWidth + i;
                    if (k < colors.Length) SetPixel(x + i, y + j, colors[k]);
                }
            }
        }

        public void SetPixels32(Color32[] colors) => SetPixels32(0, 0, w, h, colors);

        public void SetPixels32(Color32[] colors, int miplevel) => SetPixels32(0, 0, w, h, colors);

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

        public Color[] GetPixels() => GetPixels(0, 0, w, h);

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++) result[j * blockWidth + i] = GetPixel(x + i, y + j);
            }
            return result;
        }

        public Color32[] GetPixels32() => (Color32[])pixels.Clone();

        public Color32[] GetPixels32(int miplevel) => GetPixels32();

        public void Apply() => Apply(true, false);

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false)
        {
            if (makeNoLongerReadable) isReadable = false;
        }

        public bool Reinitialize(int width, int height)
        {
            Allocate(width, height);
            return true;
        }

        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            this.format = format;
            return Reinitialize(width, height);
        }

        public bool Resize(int width, int height) => Reinitialize(width, height);

        /// <summary>For ImageConversion.LoadImage.</summary>
        internal void Load(int width, int height, Color32[] data)
        {
            w = width;
            h = height;
            pixels = data;
        }

        internal override Object CloneObject()
        {
            var copy = (Texture2D)base.CloneObject();
            copy.pixels = (Color32[])pixels.Clone();
            return copy;
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        /// <summary>Any name is found (shaders are names here).</summary>
        public static Shader Find(string name)
        {
            if (name == null) return null;
            if (!shaders.TryGetValue(name, out var s))
            {
                s = new Shader { name = name };
                shaders[name] = s;
            }
            return s;
        }

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id))
            {
                id = ids.Count + 1;
                ids[name] = id;
            }
            return id;
        }

        internal static string IdToName(int id)
        {
            foreach (var kv in ids)
            {
                if (kv.Value == id) return kv.Key;
            }
            return "#" + id;
        }
    }

    public class Material : Object
    {
        private static Material spritesDefault;
        private Dictionary<string, object> props = new Dictionary<string, object>();
        private HashSet<string> keywords = new HashSet<string>();

        internal static Material SpritesDefault => spritesDefault ?? (spritesDefault = new Material(Shader.Find("Sprites/Default")) { name = "Sprites-Default" });

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            props = new Dictionary<string, object>(source.props);
            keywords = new HashSet<string>(source.keywords);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 3000;

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public Texture mainTexture
        {
            get => GetTexture("_MainTex");
            set => SetTexture("_MainTex", value);
        }

        public Vector2 mainTextureOffset { get; set; }
        public Vector2 mainTextureScale { get; set; } = Vector2.one;

        public bool HasProperty(string name) => true;
        public bool HasProperty(int nameID) => true;

        public void SetColor(string name, Color value) => props[name] = value;
        public void SetColor(int nameID, Color value) => props[Shader.IdToName(nameID)] = value;
        public Color GetColor(string name) => props.TryGetValue(name, out var v) && v is Color c ? c : Color.white;
        public Color GetColor(int nameID) => GetColor(Shader.IdToName(nameID));
        public void SetFloat(string name, float value) => props[name] = value;
        public void SetFloat(int nameID, float value) => props[Shader.IdToName(nameID)] = value;
        public float GetFloat(string name) => props.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public float GetFloat(int nameID) => GetFloat(Shader.IdToName(nameID));
        public void SetInt(string name, int value) => props[name] = (float)value;
        public int GetInt(string name) => (int)GetFloat(name);
        public void SetVector(string name, Vector4 value) => props[name] = value;
        public Vector4 GetVector(string name) => props.TryGetValue(name, out var v) && v is Vector4 f ? f : Vector4.zero;
        public void SetTexture(string name, Texture value) => props[name] = value;
        public void SetTexture(int nameID, Texture value) => props[Shader.IdToName(nameID)] = value;
        public Texture GetTexture(string name) => props.TryGetValue(name, out var v) ? v as Texture : null;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);

        internal override Object CloneObject() => new Material(this);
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

        public static string IDToName(int id) => id >= 0 && id < names.Count ? names[id] : "<unknown layer>";

        public static int GetLayerValueFromID(int id) => id;

        public static int GetLayerValueFromName(string name) => NameToID(name);

        public static bool IsValid(int id) => id >= 0 && id < names.Count;
    }

    /// <summary>Orthographic, size 20, aspect 16:9; Camera.main makes one (kept across resets) if none exists.</summary>
    public class Camera : Behaviour
    {
        private static readonly List<Camera> cameras = new List<Camera>();

        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 20f;
        public float aspect { get; set; } = 16f / 9f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public Color backgroundColor { get; set; } = Color.black;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.SolidColor;
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        public static Camera current => main;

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

        public static Camera[] allCameras => cameras.FindAll(c => !c.destroyed && c.enabled && c.go.activeInHierarchy).ToArray();

        public static int allCamerasCount => allCameras.Length;

        internal override void OnAttach() => cameras.Add(this);

        internal override void OnDetach() => cameras.Remove(this);

        private float HalfHeight => orthographic ? orthographicSize : Math.Abs(transform.position.z) * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float hh = HalfHeight, hw = hh * aspect;
            Vector3 c = transform.position;
            return new Vector3(c.x + (position.x - 0.5f) * 2f * hw, c.y + (position.y - 0.5f) * 2f * hh, c.z + position.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            float hh = HalfHeight, hw = hh * aspect;
            Vector3 c = transform.position;
            return new Vector3((position.x - c.x) / (2f * hw) + 0.5f, (position.y - c.y) / (2f * hh) + 0.5f, position.z - c.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) =>
            ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);

        public Vector3 ViewportToScreenPoint(Vector3 position) => new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }

    /// <summary>Sorts a group of renderers together (data only).</summary>
    public sealed class SortingGroup : Behaviour
    {
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
    }
}
