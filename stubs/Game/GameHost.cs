// Stand-in for the host game (ROUNDS) and BepInEx's loader: what the host does — start the plug-in, load maps, spawn, pick, run hooks, step frames.
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using UnboundLib.Cards;
using UnboundLib.GameModes;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>The host's part, shared by the example and the tests.</summary>
public static class GameHost
{
    private static BaseUnityPlugin plugin;

    /// <summary>
    /// Starts the game (PlayerManager, MapManager, camera; kept across resets) and the plug-in: sets
    /// Paths.ConfigPath, creates the plug-in object (DontDestroyOnLoad; Awake), steps one frame (Start).
    /// A second call returns the plug-in of the first.
    /// </summary>
    public static BaseUnityPlugin Boot(Type pluginType, string configDir)
    {
        if (plugin != null) return plugin;
        Paths.ConfigPath = Path.GetFullPath(configDir);
        Directory.CreateDirectory(Paths.ConfigPath);

        var game = new GameObject("Game");
        Object.DontDestroyOnLoad(game);
        game.AddComponent<PlayerManager>();
        game.AddComponent<MapManager>();
        EnsureCamera();

        var go = new GameObject(pluginType.Name);
        Object.DontDestroyOnLoad(go);
        plugin = (BaseUnityPlugin)go.AddComponent(pluginType);
        Step();
        return plugin;
    }

    public static void LoadMap(string id) => MapManager.instance.LoadMap(id);

    /// <summary>
    /// A new player of team (ids 0, 1, ... in spawn order) at `at`, else at its team's first free spawn
    /// (no living player within 1 unit), else any free spawn. Loads the game's own map if none is loaded.
    /// </summary>
    public static Player Spawn(int team, Vector2? at = null)
    {
        var mm = MapManager.instance;
        if (mm.currentMap == null || mm.currentMap.Map == null) mm.LoadMap(null);
        Vector2 pos = at ?? FreeSpawn(team);
        return PlayerManager.instance.Create(team, pos);
    }

    private static Vector2 FreeSpawn(int team)
    {
        var spawns = MapManager.instance.Spawns();
        foreach (bool ownTeam in new[] { true, false })
        {
            foreach (var s in spawns)
            {
                if (ownTeam && s.TEAMID != team) continue;
                Vector2 p = s.transform.position;
                bool taken = false;
                foreach (var pl in PlayerManager.instance.players)
                    if (pl != null && pl.data != null && !pl.data.dead && ((Vector2)pl.transform.position - p).sqrMagnitude < 1f) taken = true;
                if (!taken) return p;
            }
        }
        return spawns.Count > 0 ? (Vector2)spawns[0].transform.position : Vector2.zero;
    }

    /// <summary>A built card by title (exact, then ignoring case); null if unknown.</summary>
    public static CardInfo Card(string title)
    {
        if (title == null) return null;
        foreach (var c in CardOffer.Cards)
            if (c != null && c.cardName == title) return c;
        foreach (var c in CardOffer.Cards)
            if (c != null && string.Equals(c.cardName, title, StringComparison.OrdinalIgnoreCase)) return c;
        return null;
    }

    public static bool Pick(Player p, string title)
    {
        var card = Card(title);
        if (card == null) return false;
        Pick(p, card);
        return true;
    }

    /// <summary>Applies the card's stats (CardStats), adds it to currentCards, then calls its OnAddCard.</summary>
    public static void Pick(Player p, CardInfo card)
    {
        if (p == null || p.data == null || card == null) return;
        CardStats.Apply(p, card);
        p.data.currentCards.Add(card);
        var custom = Custom(card);
        if (custom != null) custom.OnAddCard(p);
    }

    private static CustomCard Custom(CardInfo card)
    {
        var source = card.sourceCard != null ? card.sourceCard : card;
        return source.GetComponent<CustomCard>();
    }

    public static List<CardInfo> Offer(Player p) => CardOffer.For(p);

    /// <summary>Runs the GameModeManager hook name ("BattleStart", "PointEnd") to completion.</summary>
    public static void Hook(string name) => GameModeManager.RunHook(name);

    public static void SetRounds(int team, int rounds) => GameModeManager.Offline.SetRounds(team, rounds);

    /// <summary>One frame (World.Step), then the players' *WasPressed inputs are cleared.</summary>
    public static void Step(float dt = 0.02f)
    {
        World.Step(dt);
        if (PlayerManager.instance == null) return;
        foreach (var p in PlayerManager.instance.players)
            if (p != null && p.data != null && p.data.input != null) p.data.input.ClearPresses();
    }

    public static void Run(float seconds, float dt = 0.02f)
    {
        int frames = Mathf.Max(0, Mathf.RoundToInt(seconds / dt));
        for (int i = 0; i < frames; i++) Step(dt);
    }

    /// <summary>
    /// Between battles and tests: World.Reset() (everything not kept is destroyed), the player list
    /// emptied, no current map, time scale 1, team scores 0, camera back at (0, 0) with size 20 and a new game feel.
    /// </summary>
    public static void Reset()
    {
        World.Reset();
        if (PlayerManager.instance != null) PlayerManager.instance.players.Clear();
        if (MapManager.instance != null) MapManager.instance.Unload();
        TimeHandler.timeScale = 1f;
        GameModeManager.Offline.Clear();
        EnsureCamera();
    }

    /// <summary>Draws the card on a new card face (under an object carrying a copy of its CardInfo) and returns the displayer.</summary>
    public static CardInfoDisplayer Show(CardInfo card)
    {
        if (card == null) return null;
        var holder = new GameObject("CardDisplay", typeof(RectTransform));
        var info = holder.AddComponent<CardInfo>();
        info.cardName = card.cardName;
        info.cardDescription = card.cardDescription;
        info.rarity = card.rarity;
        info.colorTheme = card.colorTheme;
        info.cardStats = card.cardStats;
        info.allowMultiple = card.allowMultiple;
        info.sourceCard = card.sourceCard != null ? card.sourceCard : card;
        var d = CardInfoDisplayer.Create(holder.transform);
        d.DrawCard(card.cardStats, card.cardName, card.cardDescription);
        return d;
    }

    private static void EnsureCamera()
    {
        // Camera.main makes the camera (kept across resets) when there is none.
        var cam = UnityEngine.Camera.main;
        cam.orthographicSize = 20f;
        cam.transform.position = new Vector3(0f, 0f, -10f);
        new GameObject("Gamefeel").AddComponent<GamefeelManager>();
    }
}
