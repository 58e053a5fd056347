using OtherverseCards;
using OtherverseCards.Core;
using UnityEngine;

namespace OtherverseCards.Maps.Gen
{
    [MapKitData]
    internal static class CorporateTowerMap
    {
        internal static MapKitMap Build()
        {
            // Piece 0 is the ground slab, and RefX/RefY repeat its position (0, -24.55), so
            // RefObject, RefX and RefY must change together. The map is mirrored about x = 0:
            // every piece, spawn and paired layer on the left has a twin with the x value negated,
            // so edits must be made on both sides. Mirrored layers also negate their third size
            // value (for example 5.6 becomes -5.6, 22 becomes -22).
            return new MapKitMap
            {
                Key = "corporate_tower",
                Id = "lel.ov.corporate_tower.v1",
                Name = "Corporate Spire",
                DressId = null,
                WidthPx = 2700,
                HeightPx = 1520,
                ViewportPx = 1520,
                ObjectCount = 58,
                RefObject = 0,
                RefX = 0f,
                RefY = -24.55f,
                HideThemeParticles = true,
                Pieces = new[]
                {
                    MK.P(0, 0f, -24.55f, 73.800f, 7.100f, 0f, null, true),
                    MK.P(0, -32.750f, -19.200f, 4.500f, 3.600f, 0f, null, true),
                    MK.P(0, -6.500f, -20.100f, 3.000f, 1.800f, 0f, null, true),
                    MK.P(0, -34.550f, -13.500f, 4.700f, 0.600f, 0f, null, true),
                    MK.P(0, -31.000f, -9.300f, 4.800f, 0.600f, 0f, null, true),
                    MK.P(0, -34.550f, -5.100f, 4.700f, 0.600f, 0f, null, true),
                    MK.P(0, -30.800f, -0.900f, 5.200f, 0.600f, 0f, null, true),
                    MK.P(0, -33.200f, 2.900f, 7.400f, 1.400f, 0f, null, true),
                    MK.P(0, -40.000f, -20.400f, 4.400f, 0.800f, 0f, new[] { MK.K(-40f, -20.4f, 4.4f, 0.8f, 0f, 1.000f, 0), MK.K(-40f, -20.4f, 4.4f, 0.8f, 0f, 1.600f, 0), MK.K(-40f, 3.2f, 4.4f, 0.8f, 0f, 6.000f, 3), MK.K(-40f, 3.2f, 4.4f, 0.8f, 0f, 1.600f, 0), MK.K(-40f, -20.4f, 4.4f, 0.8f, 0f, 6.000f, 3) }, true),
                    MK.P(0, -22.500f, -17.200f, 4.000f, 0.800f, 0f, new[] { MK.K(-22.5f, -17.2f, 4f, 0.8f, 0f, 1.000f, 0), MK.K(-22.5f, -17.2f, 4f, 0.8f, 0f, 1.400f, 0), MK.K(-22.5f, -0.4f, 4f, 0.8f, 0f, 4.600f, 3), MK.K(-22.5f, -0.4f, 4f, 0.8f, 0f, 1.400f, 0), MK.K(-22.5f, -17.2f, 4f, 0.8f, 0f, 4.600f, 3) }, true),
                    MK.P(0, -18.000f, -12.900f, 3.000f, 0.600f, 0f, null, true),
                    MK.P(0, -7.000f, -12.900f, 3.000f, 0.600f, 0f, null, true),
                    MK.P(0, -18.000f, -4.500f, 3.000f, 0.600f, 0f, null, true),
                    MK.P(0, -7.000f, -4.500f, 3.000f, 0.600f, 0f, null, true),
                    MK.P(0, -12.000f, -17.100f, 3.000f, 0.600f, 0f, new[] { MK.K(-12f, -17.1f, 3f, 0.6f, 0f, 1.000f, 0), MK.K(-12f, -16.4636f, 3f, 0.6f, 0f, 0.800f, 0), MK.K(-12f, -16.2f, 3f, 0.6f, 0f, 0.800f, 2), MK.K(-12f, -16.2f, 3f, 0.6f, 0f, 0.400f, 0), MK.K(-12f, -16.4636f, 3f, 0.6f, 0f, 0.800f, 1), MK.K(-12f, -17.1f, 3f, 0.6f, 0f, 0.800f, 0), MK.K(-12f, -17.7364f, 3f, 0.6f, 0f, 0.800f, 0), MK.K(-12f, -18f, 3f, 0.6f, 0f, 0.800f, 2), MK.K(-12f, -18f, 3f, 0.6f, 0f, 0.400f, 0), MK.K(-12f, -17.7364f, 3f, 0.6f, 0f, 0.800f, 1), MK.K(-12f, -17.1f, 3f, 0.6f, 0f, 0.800f, 0) }, true),
                    MK.P(0, -12.000f, -8.063600f, 3.000f, 0.600f, 0f, new[] { MK.K(-12f, -8.0636f, 3f, 0.6f, 0f, 1.000f, 0), MK.K(-12f, -8.7f, 3f, 0.6f, 0f, 0.800f, 0), MK.K(-12f, -9.3364f, 3f, 0.6f, 0f, 0.800f, 0), MK.K(-12f, -9.6f, 3f, 0.6f, 0f, 0.800f, 2), MK.K(-12f, -9.6f, 3f, 0.6f, 0f, 0.400f, 0), MK.K(-12f, -9.3364f, 3f, 0.6f, 0f, 0.800f, 1), MK.K(-12f, -8.7f, 3f, 0.6f, 0f, 0.800f, 0), MK.K(-12f, -8.0636f, 3f, 0.6f, 0f, 0.800f, 0), MK.K(-12f, -7.8f, 3f, 0.6f, 0f, 0.800f, 2), MK.K(-12f, -7.8f, 3f, 0.6f, 0f, 0.400f, 0), MK.K(-12f, -8.0636f, 3f, 0.6f, 0f, 0.800f, 1) }, true),
                    MK.P(0, -12.000f, -1.200000f, 3.000f, 0.600f, 0f, new[] { MK.K(-12f, -1.2f, 3f, 0.6f, 0f, 1.000f, 0), MK.K(-12f, -0.9364f, 3f, 0.6f, 0f, 0.800f, 1), MK.K(-12f, -0.3f, 3f, 0.6f, 0f, 0.800f, 0), MK.K(-12f, 0.3364f, 3f, 0.6f, 0f, 0.800f, 0), MK.K(-12f, 0.6f, 3f, 0.6f, 0f, 0.800f, 2), MK.K(-12f, 0.6f, 3f, 0.6f, 0f, 0.400f, 0), MK.K(-12f, 0.3364f, 3f, 0.6f, 0f, 0.800f, 1), MK.K(-12f, -0.3f, 3f, 0.6f, 0f, 0.800f, 0), MK.K(-12f, -0.9364f, 3f, 0.6f, 0f, 0.800f, 0), MK.K(-12f, -1.2f, 3f, 0.6f, 0f, 0.800f, 2), MK.K(-12f, -1.2f, 3f, 0.6f, 0f, 0.400f, 0) }, true),
                    MK.P(0, -2.400000f, -7.450000f, 1.000f, 20.100f, 0f, null, true),
                    MK.P(0, -6.950000f, 3.100000f, 10.100f, 1.000f, 0f, null, true),
                    MK.P(0, -13.750f, 7.500f, 6.500f, 0.600f, 0f, null, true),
                    MK.P(0, -6.250f, 7.500f, 3.500f, 0.600f, 0f, null, true),
                    MK.P(0, 0f, 11.500f, 20.000f, 1.000f, 0f, null, true),
                    MK.P(0, 0f, 15.900f, 12.000f, 0.600f, 0f, null, true),
                    MK.P(0, 0f, 20.100f, 3.200f, 0.600f, 0f, null, true),
                    MK.P(0, -41.750f, 11.700f, 5.500f, 0.600f, 0f, null, true),
                    MK.P(0, -31.000f, 7.300f, 6.000f, 1.000f, 0f, new[] { MK.K(-31f, 7.3f, 6f, 1f, 0f, 1.000f, 0), MK.K(-31f, 7.3f, 6f, 1f, 0f, 1.600f, 0), MK.K(-12f, 15.7f, 6f, 1f, 0f, 4.800f, 3), MK.K(-12f, 15.7f, 6f, 1f, 0f, 1.600f, 0), MK.K(-31f, 7.3f, 6f, 1f, 0f, 4.800f, 3) }, true),
                    MK.P(2, -27.500f, -20.200f, 1.600f, 1.600f, 0f, null, true),
                    MK.P(2, -9.000f, -20.200f, 1.600f, 1.600f, 0f, null, true),
                    MK.P(0, 32.750f, -19.200f, 4.500f, 3.600f, 0f, null, true),
                    MK.P(0, 6.500f, -20.100f, 3.000f, 1.800f, 0f, null, true),
                    MK.P(0, 34.550f, -13.500f, 4.700f, 0.600f, 0f, null, true),
                    MK.P(0, 31.000f, -9.300f, 4.800f, 0.600f, 0f, null, true),
                    MK.P(0, 34.550f, -5.100f, 4.700f, 0.600f, 0f, null, true),
                    MK.P(0, 30.800f, -0.9f, 5.200f, 0.6f, 0f, null, true),
                    MK.P(0, 33.200f, 2.9f, 7.400f, 1.400f, 0f, null, true),
                    MK.P(0, 40.000f, -20.4f, 4.400f, 0.8f, 0f, new[] { MK.K(40f, -20.4f, 4.4f, 0.8f, 0f, 1.000f, 0), MK.K(40f, -20.4f, 4.4f, 0.8f, 0f, 1.600f, 0), MK.K(40f, 3.2f, 4.4f, 0.8f, 0f, 6.000f, 3), MK.K(40f, 3.2f, 4.4f, 0.8f, 0f, 1.600f, 0), MK.K(40f, -20.4f, 4.4f, 0.8f, 0f, 6.000f, 3) }, true),
                    MK.P(0, 22.500f, -17.200f, 4.000f, 0.800f, 0f, new[] { MK.K(22.5f, -17.2f, 4f, 0.8f, 0f, 1.000f, 0), MK.K(22.5f, -17.2f, 4f, 0.8f, 0f, 1.400f, 0), MK.K(22.5f, -0.4f, 4f, 0.8f, 0f, 4.600f, 3), MK.K(22.5f, -0.4f, 4f, 0.8f, 0f, 1.400f, 0), MK.K(22.5f, -17.2f, 4f, 0.8f, 0f, 4.600f, 3) }, true),
                    MK.P(0, 18.000f, -12.900f, 3.000f, 0.600f, 0f, null, true),
                    MK.P(0, 7.000f, -12.900f, 3.000f, 0.600f, 0f, null, true),
                    MK.P(0, 18.000f, -4.500f, 3.000f, 0.600f, 0f, null, true),
                    MK.P(0, 7.000f, -4.500f, 3.000f, 0.600f, 0f, null, true),
                    MK.P(0, 12.0f, -17.1f, 3.000f, 0.600f, 0f, new[] { MK.K(12f, -17.1f, 3f, 0.6f, 0f, 1.000f, 0), MK.K(12f, -16.4636f, 3f, 0.6f, 0f, 0.800f, 0), MK.K(12f, -16.2f, 3f, 0.6f, 0f, 0.800f, 2), MK.K(12f, -16.2f, 3f, 0.6f, 0f, 0.400f, 0), MK.K(12f, -16.4636f, 3f, 0.6f, 0f, 0.800f, 1), MK.K(12f, -17.1f, 3f, 0.6f, 0f, 0.800f, 0), MK.K(12f, -17.7364f, 3f, 0.6f, 0f, 0.800f, 0), MK.K(12f, -18f, 3f, 0.6f, 0f, 0.800f, 2), MK.K(12f, -18f, 3f, 0.6f, 0f, 0.400f, 0), MK.K(12f, -17.7364f, 3f, 0.6f, 0f, 0.800f, 1), MK.K(12f, -17.1f, 3f, 0.6f, 0f, 0.800f, 0) }, true),
                    MK.P(0, 12.000f, -8.063600f, 3.000f, 0.600f, 0f, new[] { MK.K(12f, -8.0636f, 3f, 0.6f, 0f, 1.000f, 0), MK.K(12f, -8.7f, 3f, 0.6f, 0f, 0.800f, 0), MK.K(12f, -9.3364f, 3f, 0.6f, 0f, 0.800f, 0), MK.K(12f, -9.6f, 3f, 0.6f, 0f, 0.800f, 2), MK.K(12f, -9.6f, 3f, 0.6f, 0f, 0.400f, 0), MK.K(12f, -9.3364f, 3f, 0.6f, 0f, 0.800f, 1), MK.K(12f, -8.7f, 3f, 0.6f, 0f, 0.800f, 0), MK.K(12f, -8.0636f, 3f, 0.6f, 0f, 0.800f, 0), MK.K(12f, -7.8f, 3f, 0.6f, 0f, 0.800f, 2), MK.K(12f, -7.8f, 3f, 0.6f, 0f, 0.400f, 0), MK.K(12f, -8.0636f, 3f, 0.6f, 0f, 0.800f, 1) }, true),
                    MK.P(0, 12.000f, -1.200000f, 3.000f, 0.600f, 0f, new[] { MK.K(12f, -1.2f, 3f, 0.6f, 0f, 1.000f, 0), MK.K(12f, -0.9364f, 3f, 0.6f, 0f, 0.800f, 1), MK.K(12f, -0.3f, 3f, 0.6f, 0f, 0.800f, 0), MK.K(12f, 0.3364f, 3f, 0.6f, 0f, 0.800f, 0), MK.K(12f, 0.6f, 3f, 0.6f, 0f, 0.800f, 2), MK.K(12f, 0.6f, 3f, 0.6f, 0f, 0.400f, 0), MK.K(12f, 0.3364f, 3f, 0.6f, 0f, 0.800f, 1), MK.K(12f, -0.3f, 3f, 0.6f, 0f, 0.800f, 0), MK.K(12f, -0.9364f, 3f, 0.6f, 0f, 0.800f, 0), MK.K(12f, -1.2f, 3f, 0.6f, 0f, 0.800f, 2), MK.K(12f, -1.2f, 3f, 0.6f, 0f, 0.400f, 0) }, true),
                    MK.P(0, 2.400000f, -7.450000f, 1.000f, 20.100f, 0f, null, true),
                    MK.P(0, 6.950000f, 3.100000f, 10.100f, 1.000f, 0f, null, true),
                    MK.P(0, 13.750f, 7.500f, 6.500f, 0.600f, 0f, null, true),
                    MK.P(0, 6.250f, 7.500f, 3.500f, 0.600f, 0f, null, true),
                    MK.P(0, 41.750f, 11.700f, 5.500f, 0.600f, 0f, null, true),
                    MK.P(0, 31.000f, 7.300f, 6.000f, 1.000f, 0f, new[] { MK.K(31f, 7.3f, 6f, 1f, 0f, 1.000f, 0), MK.K(31f, 7.3f, 6f, 1f, 0f, 1.600f, 0), MK.K(12f, 15.7f, 6f, 1f, 0f, 4.800f, 3), MK.K(12f, 15.7f, 6f, 1f, 0f, 1.600f, 0), MK.K(31f, 7.3f, 6f, 1f, 0f, 4.800f, 3) }, true),
                    MK.P(2, 27.500f, -20.200f, 1.600f, 1.600f, 0f, null, true),
                    MK.P(2, 9.000f, -20.200f, 1.600f, 1.600f, 0f, null, true)
                },
                Ropes = new MapKitRope[0],
                Spawns = new[]
                {
                    MK.S(0, 0, -16f, -19.9f),
                    MK.S(1, 1, 16f, -19.9f),
                    MK.S(2, 0, -31f, -7.9f),
                    MK.S(3, 1, 31f, -7.9f),
                    MK.S(4, 0, -14f, 8.9f),
                    MK.S(5, 1, 14f, 8.9f)
                },
                Layers = new[]
                {
                    MK.L(0, null, 0f, 0f, 800f, 450.3704f, 0f, 0, 84286207u, -1, 0, 0f, 0f, 0f),
                    MK.L(1, "bg", 0f, 0f, 106f, 62.2963f, 0f, 0, uint.MaxValue, -1, 0, 0f, 0f, 0f),
                    MK.L(1, "moon", -33f, 19.5f, 14f, 14f, 0f, 100, 4294967168u, -1, 0, 0f, 0f, 0f),
                    MK.L(1, "koi", 39f, 15.5f, 7f, 3.4f, 0f, 101, 4294967168u, -1, 2, 0.5f, 6f, 0f),
                    MK.L(1, "traffic", -20f, 24.5f, 3.2f, 1.6f, 0f, 102, 4294967244u, -1, 5, 2.4f, 96f, 0f),
                    MK.L(1, "traffic", 25f, 21f, 2.4f, 1.2f, 0f, 103, 4294967244u, -1, 5, -1.7f, 96f, 31f),
                    MK.L(1, "traffic", 0f, 26.5f, 2f, 1f, 0f, 104, 4294967244u, -1, 5, 3.1f, 96f, 62f),
                    MK.L(1, "beam", -33.2f, 3.6f, 6f, 64f, -16f, 105, 4294967147u, -1, 3, 16f, 12f, 0f),
                    MK.L(1, "beam", 33.2f, 3.6f, -6f, 64f, 16f, 106, 4294967147u, -1, 3, -16f, 12f, 0f),
                    MK.L(1, "billboard", -41.75f, 9.2f, 5.6f, 4.4f, 0f, 107, 4294967193u, -1, 4, 0.2f, 3.1f, 0f),
                    MK.L(1, "billboard", 41.75f, 9.2f, -5.6f, 4.4f, 0f, 108, 4294967193u, -1, 4, 0.2f, 3.1f, 0f),
                    MK.L(1, "signA", -46f, -3f, 3.2f, 4.2f, 0f, 109, 4294967231u, -1, 4, 0.25f, 2.6f, 0f),
                    MK.L(1, "signA", 46f, -3f, -3.2f, 4.2f, 0f, 110, 4294967231u, -1, 4, 0.25f, 2.6f, 0f),
                    MK.L(1, "signB", -44.5f, -16f, 2.6f, 3.6f, 0f, 111, 4294967218u, -1, 4, 0.35f, 1.7f, 0.6f),
                    MK.L(1, "signB", 44.5f, -16f, -2.6f, 3.6f, 0f, 112, 4294967218u, -1, 4, 0.35f, 1.7f, 0.6f),
                    MK.L(1, "leds", -18f, -19f, 22f, 3.8f, 0f, 113, 4294967257u, -1, 4, 0.45f, 1.3f, 0f),
                    MK.L(1, "leds", 18f, -19f, -22f, 3.8f, 0f, 114, 4294967257u, -1, 4, 0.45f, 1.3f, 0f),
                    MK.L(1, "optics", 0f, 8.6f, 3.4f, 1.2f, 0f, 115, 4294967270u, -1, 6, 0.12f, 2.4f, 0f),
                    MK.L(1, "beacon", 0f, 27.2f, 1.4f, 1.4f, 0f, 116, 4294967270u, -1, 4, 0.85f, 1.6f, 0f),
                    MK.L(1, "beacon", -11.6f, 13.1f, 0.9f, 0.9f, 0f, 117, 4294967270u, -1, 4, 0.85f, 1.6f, 0.4f),
                    MK.L(1, "beacon", 11.6f, 13.1f, -0.9f, 0.9f, 0f, 118, 4294967270u, -1, 4, 0.85f, 1.6f, 0.4f),
                    MK.L(1, "beacon", -1.6f, 20.7f, 0.8f, 0.8f, 0f, 119, 4294967270u, -1, 4, 0.85f, 1.6f, 0.8f),
                    MK.L(1, "beacon", 1.6f, 20.7f, -0.8f, 0.8f, 0f, 120, 4294967270u, -1, 4, 0.85f, 1.6f, 0.8f),
                    MK.L(1, "beacon", -36.9f, 5.2f, 0.8f, 0.8f, 0f, 121, 4294967270u, -1, 4, 0.85f, 1.6f, 1.1f),
                    MK.L(1, "beacon", 36.9f, 5.2f, -0.8f, 0.8f, 0f, 122, 4294967270u, -1, 4, 0.85f, 1.6f, 1.1f),
                    MK.L(3, "paint", 0f, -3.85f, 89.6f, 49.1f, 0f, 0, uint.MaxValue, -1, 0, 0f, 0f, 0f),
                    MK.L(4, "skin0", -40f, -20.4f, 4.4f, 0.8f, 0f, 0, uint.MaxValue, 8, 0, 0f, 0f, 0f),
                    MK.L(4, "skin1", -22.5f, -17.2f, 4f, 0.8f, 0f, 0, uint.MaxValue, 9, 0, 0f, 0f, 0f),
                    MK.L(4, "skin2", -12f, -17.1f, 3f, 0.6f, 0f, 0, uint.MaxValue, 14, 0, 0f, 0f, 0f),
                    MK.L(4, "skin2", -12f, -8.0636f, 3f, 0.6f, 0f, 0, uint.MaxValue, 15, 0, 0f, 0f, 0f),
                    MK.L(4, "skin2", -12f, -1.20000005f, 3f, 0.6f, 0f, 0, uint.MaxValue, 16, 0, 0f, 0f, 0f),
                    MK.L(4, "skin3", -31f, 7.3f, 6f, 1f, 0f, 0, uint.MaxValue, 25, 0, 0f, 0f, 0f),
                    MK.L(4, "skin4", -27.5f, -20.2f, 1.6f, 1.6f, 0f, 0, uint.MaxValue, 26, 0, 0f, 0f, 0f),
                    MK.L(4, "skin4", -9f, -20.2f, 1.6f, 1.6f, 0f, 0, uint.MaxValue, 27, 0, 0f, 0f, 0f),
                    MK.L(4, "skin0", 40f, -20.4f, 4.4f, 0.8f, 0f, 0, uint.MaxValue, 35, 0, 0f, 0f, 0f),
                    MK.L(4, "skin1", 22.5f, -17.2f, 4f, 0.8f, 0f, 0, uint.MaxValue, 36, 0, 0f, 0f, 0f),
                    MK.L(4, "skin2", 12f, -17.1f, 3f, 0.6f, 0f, 0, uint.MaxValue, 41, 0, 0f, 0f, 0f),
                    MK.L(4, "skin2", 12f, -8.0636f, 3f, 0.6f, 0f, 0, uint.MaxValue, 42, 0, 0f, 0f, 0f),
                    MK.L(4, "skin2", 12f, -1.20000005f, 3f, 0.6f, 0f, 0, uint.MaxValue, 43, 0, 0f, 0f, 0f),
                    MK.L(4, "skin3", 31f, 7.3f, 6f, 1f, 0f, 0, uint.MaxValue, 49, 0, 0f, 0f, 0f),
                    MK.L(4, "skin4", 27.5f, -20.2f, 1.6f, 1.6f, 0f, 0, uint.MaxValue, 50, 0, 0f, 0f, 0f),
                    MK.L(4, "skin4", 9f, -20.2f, 1.6f, 1.6f, 0f, 0, uint.MaxValue, 51, 0, 0f, 0f, 0f),
                    MK.L(5, "motes", 0f, 0f, 96f, 52f, 0f, 0, 4294967081u, -1, 2, 0.8f, 10f, 0f)
                }
            };
        }
    }
}
