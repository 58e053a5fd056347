using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace OtherverseCards.Tests
{
    /// <summary>
    /// Starts the plug-in once for the whole run, as the host does: PatchAll must not run twice.
    /// </summary>
    public sealed class PluginFixture
    {
        public PluginFixture()
        {
            GameHost.Boot(typeof(Plugin), Path.Combine(Path.GetTempPath(), "ov-tests-" + Guid.NewGuid().ToString("N")));
        }
    }

    [CollectionDefinition("Plugin")]
    public sealed class PluginCollection : ICollectionFixture<PluginFixture> { }

    /// <summary>A battle run the way the example runs it: map, spawns, picks, battle start, frames.</summary>
    internal static class Battle
    {
        internal const float Dt = 0.02f;

        /// <summary>Player 1 (team 0) and player 2 (team 1) with their cards picked (comma-separated titles).</summary>
        internal static Player[] Start(string p1Cards = null, string p2Cards = null, Vector2? p1At = null, Vector2? p2At = null, string map = null)
        {
            GameHost.Reset();
            GameHost.LoadMap(map);
            var players = new[] { GameHost.Spawn(0, p1At), GameHost.Spawn(1, p2At) };
            Pick(players[0], p1Cards);
            Pick(players[1], p2Cards);
            GameHost.Hook("BattleStart");
            return players;
        }

        internal static void Pick(Player p, string cards)
        {
            foreach (var title in (cards ?? "").Split(',').Select(t => t.Trim()).Where(t => t.Length > 0))
                Assert.True(GameHost.Pick(p, title), "unknown card " + title);
        }

        /// <summary>Steps frames for `seconds`; unless `aim` is false each player aims at the other, as in the example.</summary>
        internal static void Run(Player[] players, float seconds, bool aim = true)
        {
            for (int frame = 0; frame * Dt < seconds - 1e-4f; frame++)
            {
                if (aim)
                {
                    for (int w = 0; w < 2; w++)
                        players[w].data.input.aimDirection = ((Vector2)(players[1 - w].transform.position - players[w].transform.position)).normalized;
                }
                GameHost.Step(Dt);
            }
        }

        /// <summary>Ground colliders left on the current map.</summary>
        internal static int Terrain()
        {
            return MapManager.instance.currentMap.Map.GetComponentsInChildren<Collider2D>().Count(c => c.attachedRigidbody == null);
        }
    }
}
