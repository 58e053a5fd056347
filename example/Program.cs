/*
 * Drives a fixed-step, two-player simulation from the command line and prints what changes.
 * Options are parsed first into card picks, spawn positions and timed cues. The plug-in is then
 * booted, an optional card's text sizes and an optional map are reported, and both players are
 * spawned and given their picks. The loop applies every cue that is due, sets each player's aim
 * and jump input, steps the host and logs health changes and deaths. A final report covers end
 * health and position, spawned OV_ objects, terrain area and, with --offer, each player's card
 * offer. Bad usage returns 2; otherwise the result is 0.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

// The host's part: loads the plug-in the way BepInEx and the game do, plays one scripted
// battle between player 1 (team 0) and player 2 (team 1) and prints what happens.
internal static class Program
{
    /// <summary>
    /// Simulation step in seconds; every frame advances by exactly this much, so --seconds 5 runs
    /// 250 frames.
    /// </summary>
    private const float Dt = 0.02f;
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// One scripted event: Who is 0 or 1 for a player, or -1 for a game-wide hook (battle-start or
    /// point-end); Arg is filled only for hold-jump, move and aim.
    /// </summary>
    private sealed class Cue
    {
        public float At;
        public int Who;
        public string Action;
        public string Arg;
    }

    private static int Main(string[] args)
    {
        string map = null, show = null;
        string config = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
        float seconds = 5f;
        bool offer = false;
        var picks = new string[2][];
        // Left null unless --pos names that player, and the null is passed to Spawn as is.
        var pos = new Vector2?[2];
        var cues = new List<Cue>();
        // Every value is read with args[++i], so a missing value throws IndexOutOfRangeException,
        // a bad number throws FormatException and an unknown option or player throws
        // ArgumentException; all three end in the usage message.
        try
        {
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--map": map = args[++i]; break;
                    // Takes a player and an "x,y" pair, e.g. "--pos p2 3,0".
                    case "--pos": pos[Who(args[++i])] = Vec(args[++i]); break;
                    case "--p1": picks[0] = Titles(args[++i]); break;
                    case "--p2": picks[1] = Titles(args[++i]); break;
                    case "--seconds": seconds = float.Parse(args[++i], Inv); break;
                    case "--offer": offer = true; break;
                    case "--show": show = args[++i]; break;
                    case "--config": config = args[++i]; break;
                    case "--at":
                        // Syntax is a time followed by either a hook name or a player and action,
                        // plus one more value for hold-jump, move and aim, e.g. "--at 1.5 p1
                        // hold-jump 0.3".
                        var cue = new Cue { At = float.Parse(args[++i], Inv) };
                        string what = args[++i];
                        if (what == "battle-start" || what == "point-end") { cue.Who = -1; cue.Action = what; }
                        else
                        {
                            cue.Who = Who(what);
                            cue.Action = args[++i];
                            if (cue.Action == "hold-jump" || cue.Action == "move" || cue.Action == "aim") cue.Arg = args[++i];
                        }
                        cues.Add(cue);
                        break;
                    default: throw new ArgumentException("unknown option " + args[i]);
                }
            }
        }
        catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
        {
            // Exit code 2 and nothing is booted when the arguments cannot be read.
            Console.Error.WriteLine("usage: see README.md (" + e.Message + ")");
            return 2;
        }

        GameHost.Boot(typeof(OtherverseCards.Plugin), config);

        if (show != null)
        {
            var card = GameHost.Card(show);
            if (card == null) Console.WriteLine("unknown card " + show);
            else
            {
                var d = GameHost.Show(card);
                Console.WriteLine(string.Format(Inv, "card {0}: title {1:0.##}, description {2:0.##}, stats {3}", card.cardName,
                    d.nameText.fontSize, d.effectText.fontSize, StatSizes(d)));
            }
        }

        string mapId = null;
        if (map != null)
        {
            // Accepts an exact id or any dot-separated segment of one, so "b" matches "a.b.c"; the
            // first match in MapIds order wins.
            mapId = MapManager.instance.MapIds.FirstOrDefault(id => id == map || id.Split('.').Contains(map));
            if (mapId == null) Console.WriteLine("unknown map " + map);
        }
        // Still called with null when no map was given or none matched.
        GameHost.LoadMap(mapId);
        if (mapId != null) Console.WriteLine("map " + MapManager.instance.NameOf(mapId));

        var players = new[] { GameHost.Spawn(0, pos[0]), GameHost.Spawn(1, pos[1]) };
        for (int w = 0; w < 2; w++)
        {
            foreach (string title in picks[w] ?? new string[0])
            {
                if (GameHost.Pick(players[w], title)) Console.WriteLine("pick p" + (w + 1) + " " + title);
                else Console.WriteLine("unknown card p" + (w + 1) + " " + title);
            }
        }
        // Fired once here; a battle-start cue fires the same hook again later.
        GameHost.Hook("BattleStart");

        // Last reported health per player; the loop compares against it to print only real
        // changes.
        var health = players.Select(p => p.data.health).ToArray();
        var dead = new bool[2];
        var aim = new Vector2?[2];
        // Loop time until which each player's jump button stays held.
        var jumpUntil = new float[2];
        float start = Time.time;
        // List.Sort is not stable, so cues sharing a time may be applied in either order.
        cues.Sort((a, b) => a.At.CompareTo(b.At));
        int next = 0;
        // The 1e-4 margin keeps float rounding from adding or dropping a final frame.
        for (int frame = 0; frame * Dt < seconds - 1e-4f; frame++)
        {
            float t = frame * Dt;
            // Applies every cue whose time falls at or before this frame; a cue at 0.03 waits for
            // the frame at t = 0.04.
            for (; next < cues.Count && cues[next].At <= t + 1e-4f; next++) Apply(cues[next], players, aim, jumpUntil, t);
            for (int w = 0; w < 2; w++)
            {
                var input = players[w].data.input;
                var other = players[1 - w];
                // With no aim cue, each player aims straight at the other every frame; once an aim
                // cue arrives it holds for the rest of the run.
                input.aimDirection = aim[w] ?? ((Vector2)(other.transform.position - players[w].transform.position)).normalized;
                // A plain jump cue at t = 0.4 sets jumpUntil to 0.42, so the button is held for
                // roughly that one step.
                input.jumpIsPressed = t < jumpUntil[w];
            }
            GameHost.Step(Dt);
            // Printed times come from Time.time after the step, so they can differ from the loop's
            // t.
            float now = Time.time - start;
            for (int w = 0; w < 2; w++)
            {
                var data = players[w].data;
                // Changes of 0.05 or less are ignored, and the baseline moves only when a change
                // is printed, so a slow drain is reported once it adds up past the threshold.
                if (Mathf.Abs(data.health - health[w]) > 0.05f)
                {
                    Console.WriteLine(string.Format(Inv, "t={0:0.00} p{1} health {2:0.0} -> {3:0.0}", now, w + 1, health[w], data.health));
                    health[w] = data.health;
                }
                // Logged only on the transition into death; tracking dead[w] lets a revived player
                // die and be logged again.
                if (data.dead && !dead[w]) Console.WriteLine(string.Format(Inv, "t={0:0.00} p{1} died", now, w + 1));
                dead[w] = data.dead;
            }
        }

        for (int w = 0; w < 2; w++)
        {
            var data = players[w].data;
            Vector2 p = players[w].transform.position;
            Console.WriteLine(string.Format(Inv, "end p{0} health {1:0.0}/{2:0.0} pos ({3:0.00}, {4:0.00})", w + 1, data.health, data.maxHealth, p.x, p.y));
        }
        // Ordinal sort keeps the spawned list in the same order on every run.
        foreach (var kv in World.Created.Where(kv => kv.Key.StartsWith("OV_")).OrderBy(kv => kv.Key, StringComparer.Ordinal))
            Console.WriteLine("spawned " + kv.Key + " " + kv.Value);
        // Colliders without an attached rigidbody count as terrain.
        var ground = MapManager.instance.currentMap.Map.GetComponentsInChildren<Collider2D>().Where(c => c.attachedRigidbody == null).ToList();
        // A box adds width times height after scaling, e.g. size 2x1 at scale 3x1 gives 6. A
        // circle scales its radius by x only, and any other shape adds 0.
        float area = ground.Sum(c => c is BoxCollider2D b ? Mathf.Abs(b.size.x * b.transform.lossyScale.x * b.size.y * b.transform.lossyScale.y)
            : c is CircleCollider2D k ? Mathf.PI * k.radius * k.radius * k.transform.lossyScale.x * k.transform.lossyScale.x : 0f);
        Console.WriteLine(string.Format(Inv, "terrain {0} area {1:0.0}", ground.Count, area));
        if (offer)
        {
            for (int w = 0; w < 2; w++)
                Console.WriteLine("offer p" + (w + 1) + ": " + string.Join(", ", GameHost.Offer(players[w]).Select(c => c.cardName)));
        }
        return 0;
    }

    /// <summary>
    /// Hook cues fire the named hook and stop. Player cues set one-shot press flags or persistent
    /// direction and aim values on that player's input.
    /// </summary>
    private static void Apply(Cue cue, Player[] players, Vector2?[] aim, float[] jumpUntil, float t)
    {
        if (cue.Who < 0)
        {
            GameHost.Hook(cue.Action == "battle-start" ? "BattleStart" : "PointEnd");
            return;
        }
        var input = players[cue.Who].data.input;
        switch (cue.Action)
        {
            case "block": input.shieldWasPressed = true; break;
            case "shoot": input.shootWasPressed = true; break;
            case "jump": input.jumpWasPressed = true; jumpUntil[cue.Who] = t + Dt; break;
            // At t = 1 with Arg "0.5", jump stays held until t = 1.5, about 25 steps.
            case "hold-jump": input.jumpWasPressed = true; jumpUntil[cue.Who] = t + float.Parse(cue.Arg, Inv); break;
            case "move": input.direction = Vec(cue.Arg); break;
            // Normalised, so only the direction of the pair matters.
            case "aim": aim[cue.Who] = Vec(cue.Arg).normalized; break;
            default: Console.WriteLine("unknown action " + cue.Action); break;
        }
    }

    /// <summary>
    /// Walks the card's stat grid and returns label/amount font sizes per row. It skips the stat
    /// and charge objects and rows with fewer than two children, and returns "none" when there is
    /// no grid or no row qualifies.
    /// </summary>
    private static string StatSizes(CardInfoDisplayer d)
    {
        var sizes = new List<string>();
        var grid = d.grid != null ? d.grid.transform : null;
        for (int i = 0; grid != null && i < grid.childCount; i++)
        {
            var row = grid.GetChild(i);
            if (row.gameObject == d.statObject || row.gameObject == d.chargeObj || row.childCount < 2) continue;
            var label = row.GetChild(0).GetComponent<TMPro.TMP_Text>();
            var amount = row.GetChild(1).GetComponent<TMPro.TMP_Text>();
            sizes.Add(string.Format(Inv, "{0:0.##}/{1:0.##}", label.fontSize, amount.fontSize));
        }
        return sizes.Count > 0 ? string.Join(" ", sizes) : "none";
    }

    /// <summary>
    /// Only "p1" and "p2" are accepted; anything else ends in the usage message.
    /// </summary>
    private static int Who(string s) => s == "p1" ? 0 : s == "p2" ? 1 : throw new ArgumentException("player must be p1 or p2");

    /// <summary>
    /// " A, ,B " gives ["A", "B"]: parts are trimmed and empty ones dropped.
    /// </summary>
    private static string[] Titles(string s) => s.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToArray();

    /// <summary>
    /// Parses "x,y" with the invariant culture; a missing y throws IndexOutOfRangeException and
    /// parts after the second are ignored.
    /// </summary>
    private static Vector2 Vec(string s)
    {
        var parts = s.Split(',');
        return new Vector2(float.Parse(parts[0], Inv), float.Parse(parts[1], Inv));
    }
}
