using System.Collections.Generic;
using System.Linq;
using OtherverseCards.Maps;
using OtherverseCards.Terrain;
using UnityEngine;
using Xunit;

namespace OtherverseCards.Tests
{
    [Collection("Plugin")]
    public class MapAndCarveTests
    {
        private static Map CurrentMap => MapManager.instance.currentMap.Map;

        /// <summary>The current map's ground: enabled static colliders under the map object.</summary>
        private static List<Collider2D> Ground() =>
            CurrentMap.GetComponentsInChildren<Collider2D>()
                .Where(c => c.enabled && !c.isTrigger && c.attachedRigidbody == null).ToList();

        private static int GroundAt(Vector2 p) => Ground().Count(c => c.OverlapPoint(p));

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

            int boxes = data.Pieces.Count(p => p.Kind == MapKitKind.Box);
            Assert.Equal(data.Pieces.Length - boxes, Ground().Count);
            Assert.Equal(boxes, map.allRigs.Length);
            Assert.All(map.allRigs, rb => Assert.NotNull(rb));

            var spawns = map.GetComponentsInChildren<SpawnPoint>();
            Assert.Equal(6, spawns.Length);
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, spawns.Select(s => s.ID).OrderBy(i => i));
            // Team 0 on the left, team 1 on the right.
            Assert.All(spawns, s => Assert.Equal(s.TEAMID == 0, s.transform.position.x < 0f));

            var layers = map.GetComponentsInChildren<SpriteRenderer>(true).Where(r => r.gameObject.name.StartsWith("OV_Layer_")).ToList();
            Assert.Equal(data.Layers.Length, layers.Count);
            Assert.All(layers, r => Assert.NotNull(r.sprite));

            // Every spawn is inside the camera view.
            var cam = Camera.main;
            float halfH = cam.orthographicSize, halfW = halfH * cam.aspect;
            Assert.All(spawns, s => Assert.True(Mathf.Abs(s.transform.position.x) < halfW && Mathf.Abs(s.transform.position.y) < halfH));

            // A keyed piece is somewhere else a few seconds later.
            var mover = map.GetComponentsInChildren<MapKitMover>().First();
            Vector2 before = mover.transform.position;
            GameHost.Run(3f);
            Vector2 after = mover.transform.position;
            Assert.True(Vector2.Distance(before, after) > 0.5f, $"keyed piece stayed at {before}");
        }

        [Fact]
        public void CarveCapsuleCutsTheGroundAlongTheLineAndLeavesTheRest()
        {
            GameHost.Reset();
            GameHost.LoadMap(null);
            // The game's own map: one 60 x 4 ground piece centred at (0, -10).
            var line = new[] { new Vector2(0f, -8.5f), new Vector2(0f, -10f), new Vector2(0f, -11.5f), new Vector2(0.6f, -10f) };
            var rest = new[] { new Vector2(-20.1f, -9.9f), new Vector2(20.1f, -9.1f), new Vector2(-3.1f, -11.4f), new Vector2(3.1f, -8.4f) };
            Assert.All(line, p => Assert.Equal(1, GroundAt(p)));
            Assert.All(rest, p => Assert.Equal(1, GroundAt(p)));

            int cut = TerrainCarve.CarveCapsule(new Vector2(0f, -5f), new Vector2(0f, -15f), 1.2f);
            GameHost.Step();

            Assert.Equal(1, cut);
            Assert.All(line, p => Assert.Equal(0, GroundAt(p)));
            Assert.All(rest, p => Assert.Equal(1, GroundAt(p)));
            Assert.NotEmpty(Ground());
        }

        [Fact]
        public void ThinOnlyCutsAThinPlatformAndNotAThickFloor()
        {
            GameHost.Reset();
            GameHost.LoadMap(null);
            var platform = new GameObject("Platform");
            platform.transform.SetParent(CurrentMap.transform, false);
            platform.transform.position = new Vector3(0f, 0f, 0f);
            platform.transform.localScale = new Vector3(6f, 0.5f, 1f);
            platform.AddComponent<BoxCollider2D>().size = Vector2.one;

            // The floor is 4 thick: untouched.
            Assert.Equal(0, TerrainCarve.CarveCircle(new Vector2(10f, -8f), 1.5f, CarveFilter.ThinOnly, 1.3f));
            Assert.Equal(1, GroundAt(new Vector2(10.1f, -8.4f)));

            // The platform is 0.5 thick: cut through the middle, its ends stay.
            Assert.Equal(1, TerrainCarve.CarveCircle(Vector2.zero, 1f, CarveFilter.ThinOnly, 1.3f));
            GameHost.Step();
            Assert.Equal(0, GroundAt(Vector2.zero));
            Assert.Equal(1, GroundAt(new Vector2(-2.5f, 0f)));
            Assert.Equal(1, GroundAt(new Vector2(2.5f, 0f)));

            // Without the filter the floor is cut.
            Assert.Equal(1, TerrainCarve.CarveCircle(new Vector2(10f, -8f), 1.5f));
            Assert.Equal(0, GroundAt(new Vector2(10.1f, -8.4f)));
        }
    }
}
