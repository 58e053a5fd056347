/*
 * Loads each of two kit-built maps by id and checks that the built scene matches its MapKit data.
 * The data's pieces, spawns and layers are compared with the colliders, rigidbodies, spawn points
 * and layer sprites found under the map. The test also requires spawns to lie inside the camera
 * view and a keyed piece to move. Loading null afterwards switches back to the game's own map,
 * which turns the theme particles back on.
 */
using System.Collections.Generic;
using System.Linq;
using OtherverseCards.Maps;
using UnityEngine;
using Xunit;

namespace OtherverseCards.Tests
{
    /// <summary>
    /// Sharing the "Plugin" collection runs these tests one at a time against the plug-in booted
    /// once by PluginFixture.
    /// </summary>
    [Collection("Plugin")]
    public class MapTests
    {
        private static Map CurrentMap => MapManager.instance.currentMap.Map;

        /// <summary>The current map's ground: enabled static colliders under the map object.</summary>
        private static List<Collider2D> Ground() =>
            CurrentMap.GetComponentsInChildren<Collider2D>()
                .Where(c => c.enabled && !c.isTrigger && c.attachedRigidbody == null).ToList();

        [Theory]
        [InlineData("lel.ov.blade_works.v2", "Hill of Blades")]
        [InlineData("lel.ov.corporate_tower.v1", "Corporate Spire")]
        public void MapLoadsWithPiecesSpawnsLayersAndMovingKeys(string id, string name)
        {
            GameHost.Reset();
            Assert.Contains(id, MapManager.instance.MapIds);
            Assert.Equal(name, MapManager.instance.NameOf(id));
            var data = MapKit.Loaded.Single(m => m.Id == id);

            GameHost.LoadMap(id);
            var map = CurrentMap;
            Assert.False(MapManager.instance.themeParticles.activeSelf);

            int boxes = data.Pieces.Count(p => p.Kind == MapKitKind.Box);
            // Each non-box piece must give exactly one ground collider, and each box must give one
            // rigidbody instead.
            Assert.Equal(data.Pieces.Length - boxes, Ground().Count);
            Assert.Equal(boxes, map.allRigs.Length);

            var spawns = map.GetComponentsInChildren<SpawnPoint>();
            Assert.Equal(6, spawns.Length);
            // Sorting the IDs first makes the check independent of child order: IDs 0 to 5 must
            // each appear exactly once.
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, spawns.Select(s => s.ID).OrderBy(i => i));
            // Team 0 on the left, team 1 on the right.
            Assert.All(spawns, s => Assert.Equal(s.TEAMID == 0, s.transform.position.x < 0f));

            var layers = map.GetComponentsInChildren<SpriteRenderer>(true).Where(r => r.gameObject.name.StartsWith("OV_Layer_")).ToList();
            Assert.Equal(data.Layers.Length, layers.Count);

            // Every spawn is inside the camera view.
            var cam = Camera.main;
            // An orthographic camera sees orthographicSize above and below centre; for example,
            // size 20 at aspect 16/9 gives a half-width of about 35.6.
            float halfH = cam.orthographicSize, halfW = halfH * cam.aspect;
            Assert.All(spawns, s => Assert.True(Mathf.Abs(s.transform.position.x) < halfW && Mathf.Abs(s.transform.position.y) < halfH));

            // A keyed piece is somewhere else a few seconds later.
            var mover = map.GetComponentsInChildren<MapKitMover>().First();
            Vector2 before = mover.transform.position;
            GameHost.Run(3f);
            Vector2 after = mover.transform.position;
            // Three seconds of frames must carry the piece more than 0.5 units.
            Assert.True(Vector2.Distance(before, after) > 0.5f, $"keyed piece stayed at {before}");

            // The game's own map shows the theme particles again.
            GameHost.LoadMap(null);
            Assert.True(MapManager.instance.themeParticles.activeSelf);
        }
    }
}
