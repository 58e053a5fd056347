// Stand-in for the host game (ROUNDS): maps — the registry, the current map, spawn points and the game's own flat map.
using System;
using System.Collections.Generic;
using UnityEngine;

public class MapWrapper
{
    public Map Map;
}

/// <summary>The map object: ground = child objects with static colliders; loose bodies in allRigs.</summary>
public class Map : MonoBehaviour
{
    public Rigidbody2D[] allRigs = new Rigidbody2D[0];
}

public class SpawnPoint : MonoBehaviour
{
    public int ID;
    public int TEAMID;
}

/// <summary>
/// Registered maps and the current one. LoadMap(null or unknown id) builds the game's own map: one flat
/// ground piece "Ground" (60 x 4 centred at (0, -10), top at y = -8; carvable, untagged) and spawns
/// 0: (-10, -7.5) team 0, 1: (10, -7.5) team 1, 2: (-14, -7.5) team 0, 3: (14, -7.5) team 1.
/// </summary>
public class MapManager : MonoBehaviour
{
    public static MapManager instance;
    public MapWrapper currentMap;
    /// <summary>The theme particles shown behind every map (active by default; nothing simulated).</summary>
    public GameObject themeParticles;

    private readonly List<string> ids = new List<string>();
    private readonly Dictionary<string, string> names = new Dictionary<string, string>();
    private readonly Dictionary<string, Action<Map>> builds = new Dictionary<string, Action<Map>>();
    private static Sprite square;

    private void Awake()
    {
        instance = this;
        themeParticles = new GameObject("ThemeParticles");
        themeParticles.transform.SetParent(transform, false);
    }

    public IReadOnlyList<string> MapIds => ids;

    public string NameOf(string id) => id != null && names.TryGetValue(id, out var n) ? n : null;

    public void RegisterMap(string id, string name, Action<Map> build)
    {
        if (id == null || build == null) return;
        if (!builds.ContainsKey(id)) ids.Add(id);
        names[id] = name ?? id;
        builds[id] = build;
    }

    /// <summary>Replaces the current map (destroyed at once) with map id, or the game's own map.</summary>
    public void LoadMap(string id)
    {
        Unload();
        var go = new GameObject("Map");
        var map = go.AddComponent<Map>();
        currentMap = new MapWrapper { Map = map };

        var cam = Camera.main;
        if (cam != null)
        {
            cam.orthographicSize = 20f;
            cam.transform.position = new Vector3(0f, 0f, -10f);
        }

        if (id != null && builds.TryGetValue(id, out var build)) build(map);
        else BuildDefault(map);
        if (map.allRigs == null) map.allRigs = new Rigidbody2D[0];
    }

    internal void Unload()
    {
        if (currentMap != null && currentMap.Map != null) DestroyImmediate(currentMap.Map.gameObject);
        currentMap = null;
    }

    /// <summary>The spawn points of the current map, by ID.</summary>
    internal List<SpawnPoint> Spawns()
    {
        var list = new List<SpawnPoint>();
        if (currentMap != null && currentMap.Map != null) list.AddRange(currentMap.Map.GetComponentsInChildren<SpawnPoint>());
        list.Sort((a, b) => a.ID.CompareTo(b.ID));
        return list;
    }

    private static void BuildDefault(Map map)
    {
        var ground = new GameObject("Ground");
        ground.transform.SetParent(map.transform, false);
        ground.transform.position = new Vector3(0f, -10f, 0f);
        ground.transform.localScale = new Vector3(60f, 4f, 1f);
        ground.AddComponent<BoxCollider2D>().size = Vector2.one;
        var sr = ground.AddComponent<SpriteRenderer>();
        sr.sprite = Square();
        sr.color = new Color(0.35f, 0.35f, 0.4f, 1f);

        Spawn(map, 0, 0, new Vector2(-10f, -7.5f));
        Spawn(map, 1, 1, new Vector2(10f, -7.5f));
        Spawn(map, 2, 0, new Vector2(-14f, -7.5f));
        Spawn(map, 3, 1, new Vector2(14f, -7.5f));
    }

    private static void Spawn(Map map, int id, int team, Vector2 at)
    {
        var go = new GameObject("SpawnPoint");
        go.transform.SetParent(map.transform, false);
        go.transform.position = new Vector3(at.x, at.y, 0f);
        var sp = go.AddComponent<SpawnPoint>();
        sp.ID = id;
        sp.TEAMID = team;
    }

    /// <summary>A white square one unit across.</summary>
    private static Sprite Square()
    {
        if (square != null) return square;
        var tex = new Texture2D(4, 4, TextureFormat.RGBA32, false);
        var pixels = new Color32[16];
        for (int i = 0; i < pixels.Length; i++) pixels[i] = new Color32(255, 255, 255, 255);
        tex.SetPixels32(pixels);
        tex.Apply();
        square = Sprite.Create(tex, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f), 4f);
        square.name = "Ground";
        return square;
    }
}
