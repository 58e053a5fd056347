using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using OtherverseCards.Core;
using OtherverseCards.Terrain;
using OtherverseCards.Util;
using UnityEngine;

namespace OtherverseCards.Maps;

/// <summary>
/// Builds the [MapKitData] maps and registers them with the game. Loading a map builds its
/// pieces (Ground, GroundCircle, Box), keyed motion, spawns and art layers under the map object.
/// </summary>
internal static class MapKit
{
    internal static ManualLogSource Log;
    internal static string Name;
    /// <summary>The maps whose Build succeeded, in type-name order.</summary>
    internal static readonly List<MapKitMap> Loaded = new List<MapKitMap>();

    // Sorting orders: backdrop, back art by Order, paint, then the ground drawn over the paint,
    // skins over their pieces, front art over everything.
    private const int BaseOrder = -3000, BackOrder = -2000, PaintOrder = -500, PieceOrder = -400,
        SkinOrder = -300, FrontOrder = 3000;
    private static readonly Color GroundTint = new Color(0.13f, 0.12f, 0.14f, 1f);
    private static readonly Color BoxTint = new Color(0.35f, 0.3f, 0.26f, 1f);

    /// <summary>Finds and builds the maps. Never throws: a failing map is logged and skipped.</summary>
    internal static void Init(Plugin plugin, ConfigFile config, ManualLogSource log, string name)
    {
        Log = log;
        Name = name;
        Loaded.Clear();
        try
        {
            var found = new List<Type>();
            foreach (var t in typeof(MapKit).Assembly.GetTypes())
                if (t.IsDefined(typeof(MapKitDataAttribute), false)) found.Add(t);
            found.Sort((x, y) => string.CompareOrdinal(x.FullName, y.FullName));
            foreach (var t in found)
            {
                try
                {
                    var build = t.GetMethod("Build", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                    Loaded.Add((MapKitMap)build.Invoke(null, null));
                }
                catch (Exception e)
                {
                    var inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                    log?.LogWarning("[" + name + "] map kit: " + t.Name + " failed to build, skipped: " + inner.Message);
                }
            }
            log?.LogInfo("[" + name + "] map kit: " + Loaded.Count + " map(s) built.");
        }
        catch (Exception e) { log?.LogError("[" + name + "] map kit: " + e); }
    }

    /// <summary>Registers every built map with the game under its Id and Name.</summary>
    internal static void Start()
    {
        foreach (var m in Loaded)
        {
            MapManager.instance.RegisterMap(m.Id, m.Name, root => Load(m, root));
        }
        Log?.LogInfo("[" + Name + "] map kit: " + Loaded.Count + " map(s) registered.");
    }

    /// <summary>Builds the map's objects under the game's map object.</summary>
    internal static void Load(MapKitMap m, Map target)
    {
        try
        {
            var root = target.transform;
            var pieces = new Transform[m.Pieces.Length];
            var rigs = new List<Rigidbody2D>();
            if (target.allRigs != null) rigs.AddRange(target.allRigs);
            for (int i = 0; i < m.Pieces.Length; i++)
                pieces[i] = BuildPiece(m.Pieces[i], root, rigs);
            target.allRigs = rigs.ToArray();

            foreach (var s in m.Spawns)
            {
                var go = Child("OV_Spawn", root, new Vector2(s.X, s.Y), 0f, Vector3.one);
                var sp = go.AddComponent<SpawnPoint>();
                sp.ID = s.Id;
                sp.TEAMID = s.Team;
            }

            foreach (var l in m.Layers) BuildLayer(m, l, root, pieces);
            FitCamera(m);
            if (m.HideThemeParticles) target.gameObject.AddComponent<MapKitThemeParticles>();
        }
        catch (Exception e) { Log?.LogError("[" + Name + "] map kit: loading " + m.Name + " failed: " + e); }
    }

    private static Transform BuildPiece(MapKitPiece p, Transform root, List<Rigidbody2D> rigs)
    {
        string kind = p.Kind == MapKitKind.GroundCircle ? "OV_GroundCircle" : p.Kind == MapKitKind.Box ? "OV_Box" : "OV_Ground";
        var go = Child(kind, root, new Vector2(p.X, p.Y), p.Rot, new Vector3(p.W, p.H, 1f));
        var sr = go.AddComponent<SpriteRenderer>();
        sr.sortingOrder = PieceOrder;
        if (p.Kind == MapKitKind.GroundCircle)
        {
            go.AddComponent<CircleCollider2D>().radius = 0.5f;
            sr.sprite = Visuals.DotSprite;
            sr.color = GroundTint;
        }
        else
        {
            go.AddComponent<BoxCollider2D>().size = Vector2.one;
            sr.sprite = CarveGfx.Square;
            sr.color = GroundTint;
        }
        if (p.Kind == MapKitKind.Box)
        {
            // A loose body; it falls and rests on the ground.
            var rb = go.AddComponent<Rigidbody2D>();
            rb.mass = Mathf.Max(0.1f, Mathf.Abs(p.W * p.H));
            sr.color = BoxTint;
            rigs.Add(rb);
        }
        if (!p.Damageable) go.tag = "Indestructible";
        if (p.Keys != null && p.Keys.Length > 1) go.AddComponent<MapKitMover>().Keys = p.Keys;
        return go.transform;
    }

    private static void BuildLayer(MapKitMap m, MapKitLayer l, Transform root, Transform[] pieces)
    {
        // Layer art: Assets/<Key>/<File>.png beside the plug-in DLL.
        var sprite = l.Kind == MapKitLayerKind.Base ? null : Fx.Sprite(m.Key + "/" + l.File);
        var go = new GameObject("OV_Layer_" + (l.File ?? "base"));
        var sr = go.AddComponent<SpriteRenderer>();
        sr.sprite = sprite != null ? sprite : CarveGfx.Square;
        sr.color = l.Tint;
        sr.sortingOrder = l.Kind == MapKitLayerKind.Base ? BaseOrder
            : l.Kind == MapKitLayerKind.Paint ? PaintOrder
            : l.Kind == MapKitLayerKind.Skin ? SkinOrder
            : l.Kind == MapKitLayerKind.Front ? FrontOrder + l.Order
            : BackOrder + l.Order;

        // W and H are world sizes (negative mirrors); the sprite is scaled to them.
        Vector2 size = sr.sprite.bounds.size;
        var scale = new Vector3(l.W / Mathf.Max(1e-4f, size.x), l.H / Mathf.Max(1e-4f, size.y), 1f);
        float rot = l.Rot;
        bool skin = l.Kind == MapKitLayerKind.Skin && l.Piece >= 0 && l.Piece < pieces.Length && pieces[l.Piece] != null;
        if (skin)
        {
            // A skin is a child of its piece (built at the piece's data, scaled W x H), so it
            // moves with it and goes when it is carved.
            var p = m.Pieces[l.Piece];
            Vector3 d = Quaternion.Inverse(Quaternion.Euler(0f, 0f, p.Rot)) * new Vector3(l.X - p.X, l.Y - p.Y, 0f);
            rot = l.Rot - p.Rot;
            go.transform.SetParent(pieces[l.Piece], false);
            go.transform.localPosition = new Vector3(d.x / p.W, d.y / p.H, 0f);
            go.transform.localScale = new Vector3(scale.x / p.W, scale.y / p.H, 1f);
        }
        else
        {
            go.transform.SetParent(root, false);
            go.transform.localPosition = new Vector3(l.X, l.Y, 0f);
            go.transform.localScale = scale;
        }
        go.transform.localRotation = Quaternion.Euler(0f, 0f, rot);
        if (l.Motion != MapKitLayerKind.None)
        {
            var mo = go.AddComponent<MapKitLayerMotion>();
            mo.Layer = l;
            mo.Rot0 = rot;
        }
    }

    private static GameObject Child(string name, Transform root, Vector2 pos, float rot, Vector3 scale)
    {
        var go = new GameObject(name);
        go.transform.SetParent(root, false);
        go.transform.localPosition = new Vector3(pos.x, pos.y, 0f);
        go.transform.localRotation = Quaternion.Euler(0f, 0f, rot);
        go.transform.localScale = scale;
        return go;
    }

    /// <summary>The camera's half height is 20 at a 1080 px viewport (the game's own size), scaled by the map's ViewportPx.</summary>
    private static void FitCamera(MapKitMap m)
    {
        Camera.main.orthographicSize = 20f * m.ViewportPx / 1080f;
    }
}

/// <summary>Hides the game's theme particles while its map object lives.</summary>
internal sealed class MapKitThemeParticles : MonoBehaviour
{
    private void Awake() => MapManager.instance.themeParticles.SetActive(false);
    private void OnDestroy() => MapManager.instance.themeParticles.SetActive(true);
}

/// <summary>
/// Moves a keyed piece through its keys in a loop: key i is reached Duration(i) seconds after
/// key i-1 with its Curve (0 linear, 1 ease in, 2 ease out, 3 ease in-out). Key 0 is the start;
/// the maps end on it again, so its own Duration is not used.
/// </summary>
internal sealed class MapKitMover : MonoBehaviour
{
    internal MapKitKey[] Keys;
    private float t;

    private void FixedUpdate()
    {
        if (Keys == null || Keys.Length < 2) return;
        float period = 0f;
        for (int i = 1; i < Keys.Length; i++) period += Mathf.Max(0f, Keys[i].Duration);
        if (period <= 0f) return;
        t = Mathf.Repeat(t + Time.fixedDeltaTime, period);

        float u = t;
        int k = 1;
        while (k < Keys.Length - 1 && u >= Mathf.Max(0f, Keys[k].Duration)) { u -= Mathf.Max(0f, Keys[k].Duration); k++; }
        MapKitKey a = Keys[k - 1], b = Keys[k];
        float f = b.Duration > 0f ? Mathf.Clamp01(u / b.Duration) : 1f;
        switch (b.Curve)
        {
            case 1: f = f * f; break;
            case 2: f = 1f - (1f - f) * (1f - f); break;
            case 3: f = f * f * (3f - 2f * f); break;
        }
        transform.localPosition = new Vector3(Mathf.Lerp(a.X, b.X, f), Mathf.Lerp(a.Y, b.Y, f), 0f);
        transform.localRotation = Quaternion.Euler(0f, 0f, Mathf.Lerp(a.Rot, b.Rot, f));
        transform.localScale = new Vector3(Mathf.Lerp(a.W, b.W, f), Mathf.Lerp(a.H, b.H, f), 1f);
    }
}

/// <summary>
/// A layer's motion. M1 is the amount (degrees/s for Spin, units for Bob, degrees for Sway, alpha
/// depth for Flicker, units/s for Drift, scale fraction for Pulse), M2 the period in seconds (for
/// Drift the span around the map's centre it wraps in), M3 the phase (seconds; for Drift units
/// along the span).
/// </summary>
internal sealed class MapKitLayerMotion : MonoBehaviour
{
    internal MapKitLayer Layer;
    internal float Rot0;
    private bool started;
    private Vector3 pos0, scale0;
    private float t;
    private Color color0;
    private SpriteRenderer sr;

    private void Update()
    {
        if (Layer == null) return;
        if (!started)
        {
            started = true;
            pos0 = transform.localPosition;
            scale0 = transform.localScale;
            sr = GetComponent<SpriteRenderer>();
            color0 = sr != null ? sr.color : Color.white;
        }
        t += Time.deltaTime;
        float wave = Layer.M2 > 0f ? Mathf.Sin(2f * Mathf.PI * (t + Layer.M3) / Layer.M2) : 0f;
        switch (Layer.Motion)
        {
            case MapKitLayerKind.Spin:
                transform.localRotation = Quaternion.Euler(0f, 0f, Rot0 + Layer.M1 * t);
                break;
            case MapKitLayerKind.Bob:
                transform.localPosition = pos0 + new Vector3(0f, Layer.M1 * wave, 0f);
                break;
            case MapKitLayerKind.Sway:
                transform.localRotation = Quaternion.Euler(0f, 0f, Rot0 + Layer.M1 * wave);
                break;
            case MapKitLayerKind.Flicker:
                if (sr != null)
                {
                    var col = color0;
                    col.a = color0.a * Mathf.Clamp01(1f - Layer.M1 * (0.5f + 0.5f * wave));
                    sr.color = col;
                }
                break;
            case MapKitLayerKind.Drift:
                // Wraps within a span of M2 centred on the map.
                if (Layer.M2 > 0f)
                    transform.localPosition = new Vector3(Mathf.Repeat(pos0.x + Layer.M3 + Layer.M1 * t + Layer.M2 * 0.5f, Layer.M2) - Layer.M2 * 0.5f, pos0.y, pos0.z);
                break;
            case MapKitLayerKind.Pulse:
                transform.localScale = new Vector3(scale0.x * (1f + Layer.M1 * wave), scale0.y * (1f + Layer.M1 * wave), scale0.z);
                break;
        }
    }
}
