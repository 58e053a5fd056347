/*
 * Builds one fixed, left-right symmetric map as plain data. Build fills a MapKitMap with its
 * header values, a list of pieces, an empty rope list, six spawn entries and a list of layers,
 * then returns it. The layers point at pieces by array index through their keys argument, and the
 * header points at piece 0 through RefObject, so the order of the Pieces array carries meaning.
 * Almost every off-centre value appears twice, once at negative x and once at positive x, with
 * rotations negated on the positive side.
 */
namespace OtherverseCards.Maps.Gen {
    /// <summary>
    /// The class keeps no state. Its only member, Build, takes no input and creates a new MapKitMap
    /// and new arrays on every call, so a caller that edits the result does not change what later
    /// calls return.
    /// </summary>
    [MapKitData]
    internal static class BladeWorksMap {
        /// <summary>
        /// Many layers are lined up by hand with pieces, so moving a piece means moving its layers
        /// too. The wheel layers at (±18, 7.2) share their centre with pieces 20 and 40 and with
        /// the sword orbits, and carry opposite speeds, -20 and 20. The twin hilt and tip layers
        /// share their x with gate blades 5, 6, 27 and 28 (±35.05, ±30.65). The summit_hilt layer
        /// spans y = -4.35 ± 1.95, so its lower end, -6.3, meets the edge of piece 4 at -6.6 + 0.3.
        /// </summary>
        internal static MapKitMap Build() {
            // RefX and RefY repeat the centre of piece 0, the first summit block at (0, -17.5), so
            // moving that piece without updating them separates the reference point from the
            // object RefObject names. WidthPx by HeightPx is 1920 by 1080, a 16:9 frame, and layer
            // 0 later uses 568.8889 by 320, the same ratio (320 × 16 / 9 = 568.89). DressId is set
            // to null explicitly rather than left out.
            var m = new MapKitMap {
                Key = "blade_works", Id = "lel.ov.blade_works.v2", Name = "Hill of Blades",
                DressId = null,
                WidthPx = 1920, HeightPx = 1080, ViewportPx = 1080, ObjectCount = 52,
                RefObject = 0, RefX = 0, RefY = -17.5f, // hill peak spot
                HideThemeParticles = true,
            };
            // Indices 0 to 25 cover the left half and the centre line. Indices 26 to 45 repeat
            // every off-centre one with x and rotation negated, for 46 entries in all. Pieces 21
            // to 24 (41 to 44 mirrored) each step through 12 points on a circle of radius 5.3
            // about (-18, 7.2) and close on their start point: (-12.8806 + 18, 8.5717 - 7.2) =
            // (5.1194, 1.3717), length 5.30. Their starts lie three points, 90 degrees, apart and
            // all move the same way, so the spacing holds. Piece 25 shuttles its x between -24 and
            // -13 with pauses, and piece 45 does the same between 24 and 13.
            m.Pieces = new[] {
                // 0  summit (dark hill mass)
                MK.P(0, 0f, -17.5f, 71.1f, 5f),
                MK.P(0, 0f, -13.5f, 14f, 5f),
                MK.P(0, -9.882f, -15.2361f, 8.9443f, 5f, 26.5651f),
                // 3  gate arch
                MK.P(0, 0f, -9.1f, 1.1f, 4.4f),
                MK.P(0, 0f, -6.6f, 6.8f, 0.6f),
                // 5  twin gate blades
                MK.P(0, -35.05f, -5f, 1f, 13f),
                MK.P(0, -30.65f, -5f, 1f, 13f),
                // 7  sleeping sword platforms
                MK.P(0, -26f, -10.85f, 2.8f, 0.5f),
                MK.P(0, -11.5f, -6.65f, 2.8f, 0.5f, -3f),
                MK.P(0, -25f, -5.85f, 2.8f, 0.5f),
                MK.P(0, -6f, -2.45f, 2.8f, 0.5f),
                MK.P(0, -6f, 5.35f, 2.8f, 0.5f, 4f),
                MK.P(0, -7f, 12.15f, 2.8f, 0.5f),
                MK.P(0, -27.5f, 2.75f, 2.8f, 0.5f),
                MK.P(0, -31.5f, 6.75f, 2.8f, 0.5f, -5f),
                MK.P(0, -27f, 10.75f, 2.8f, 0.5f),
                MK.P(0, -32f, 12.35f, 2.8f, 0.5f),
                MK.P(0, 0f, 1.35f, 2.8f, 0.5f),
                MK.P(0, 0f, 9.35f, 2.8f, 0.5f),
                MK.P(0, -18.8f, -8.95f, 7.2f, 0.6f, 19f),
                MK.P(1, -18f, 7.2f, 4.5f, 4.5f),
                // 21 orbiting swords
                MK.P(0, -14.2523f, 10.9477f, 3f, 0.7f, 0, new[] {
                    MK.K(-14.2523f, 10.9477f, 3f, 0.7f, 0),
                    MK.K(-12.8806f, 8.5717f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-12.8806f, 5.8283f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-14.2523f, 3.4523f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-16.6283f, 2.0806f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-19.3717f, 2.0806f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-21.7477f, 3.4523f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-23.1194f, 5.8283f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-23.1194f, 8.5717f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-21.7477f, 10.9477f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-19.3717f, 12.3194f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-16.6283f, 12.3194f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-14.2523f, 10.9477f, 3f, 0.7f, 0, 1.5f),
                }),
                MK.P(0, -21.7477f, 10.9477f, 3f, 0.7f, 0, new[] {
                    MK.K(-21.7477f, 10.9477f, 3f, 0.7f, 0),
                    MK.K(-19.3717f, 12.3194f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-16.6283f, 12.3194f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-14.2523f, 10.9477f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-12.8806f, 8.5717f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-12.8806f, 5.8283f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-14.2523f, 3.4523f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-16.6283f, 2.0806f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-19.3717f, 2.0806f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-21.7477f, 3.4523f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-23.1194f, 5.8283f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-23.1194f, 8.5717f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-21.7477f, 10.9477f, 3f, 0.7f, 0, 1.5f),
                }),
                MK.P(0, -21.7477f, 3.4523f, 3f, 0.7f, 0, new[] {
                    MK.K(-21.7477f, 3.4523f, 3f, 0.7f, 0),
                    MK.K(-23.1194f, 5.8283f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-23.1194f, 8.5717f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-21.7477f, 10.9477f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-19.3717f, 12.3194f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-16.6283f, 12.3194f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-14.2523f, 10.9477f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-12.8806f, 8.5717f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-12.8806f, 5.8283f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-14.2523f, 3.4523f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-16.6283f, 2.0806f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-19.3717f, 2.0806f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-21.7477f, 3.4523f, 3f, 0.7f, 0, 1.5f),
                }),
                MK.P(0, -14.2523f, 3.4523f, 3f, 0.7f, 0, new[] {
                    MK.K(-14.2523f, 3.4523f, 3f, 0.7f, 0),
                    MK.K(-16.6283f, 2.0806f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-19.3717f, 2.0806f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-21.7477f, 3.4523f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-23.1194f, 5.8283f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-23.1194f, 8.5717f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-21.7477f, 10.9477f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-19.3717f, 12.3194f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-16.6283f, 12.3194f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-14.2523f, 10.9477f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-12.8806f, 8.5717f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-12.8806f, 5.8283f, 3f, 0.7f, 0, 1.5f),
                    MK.K(-14.2523f, 3.4523f, 3f, 0.7f, 0, 1.5f),
                }),
                MK.P(0, -24f, -1.6f, 7f, 0.6f, 0f, new[] {
                    MK.K(-24f, -1.6f, 7f, 0.6f, 0),
                    MK.K(-24f, -1.6f, 7f, 0.6f, 0, 1.4f),
                    MK.K(-13f, -1.6f, 7f, 0.6f, 0, 3f, 3),
                    MK.K(-13f, -1.6f, 7f, 0.6f, 0, 1.4f),
                    MK.K(-24f, -1.6f, 7f, 0.6f, 0, 3f, 3),
                }),
                // 26 mirror half
                MK.P(0, 9.882f, -15.2361f, 8.9443f, 5f, -26.5651f),
                MK.P(0, 35.05f, -5f, 1f, 13f),
                MK.P(0, 30.65f, -5f, 1f, 13f),
                MK.P(0, 26f, -10.85f, 2.8f, 0.5f),
                MK.P(0, 11.5f, -6.65f, 2.8f, 0.5f, 3f),
                MK.P(0, 25f, -5.85f, 2.8f, 0.5f),
                MK.P(0, 6f, -2.45f, 2.8f, 0.5f),
                MK.P(0, 6f, 5.35f, 2.8f, 0.5f, -4f),
                MK.P(0, 7f, 12.15f, 2.8f, 0.5f),
                MK.P(0, 27.5f, 2.75f, 2.8f, 0.5f),
                MK.P(0, 31.5f, 6.75f, 2.8f, 0.5f, 5f),
                MK.P(0, 27f, 10.75f, 2.8f, 0.5f),
                MK.P(0, 32f, 12.35f, 2.8f, 0.5f),
                MK.P(0, 18.8f, -8.95f, 7.2f, 0.6f, -19f),
                MK.P(1, 18f, 7.2f, 4.5f, 4.5f),
                MK.P(0, 14.2523f, 10.9477f, 3f, 0.7f, 0, new[] {
                    MK.K(14.2523f, 10.9477f, 3f, 0.7f, 0),
                    MK.K(12.8806f, 8.5717f, 3f, 0.7f, 0, 1.5f),
                    MK.K(12.8806f, 5.8283f, 3f, 0.7f, 0, 1.5f),
                    MK.K(14.2523f, 3.4523f, 3f, 0.7f, 0, 1.5f),
                    MK.K(16.6283f, 2.0806f, 3f, 0.7f, 0, 1.5f),
                    MK.K(19.3717f, 2.0806f, 3f, 0.7f, 0, 1.5f),
                    MK.K(21.7477f, 3.4523f, 3f, 0.7f, 0, 1.5f),
                    MK.K(23.1194f, 5.8283f, 3f, 0.7f, 0, 1.5f),
                    MK.K(23.1194f, 8.5717f, 3f, 0.7f, 0, 1.5f),
                    MK.K(21.7477f, 10.9477f, 3f, 0.7f, 0, 1.5f),
                    MK.K(19.3717f, 12.3194f, 3f, 0.7f, 0, 1.5f),
                    MK.K(16.6283f, 12.3194f, 3f, 0.7f, 0, 1.5f),
                    MK.K(14.2523f, 10.9477f, 3f, 0.7f, 0, 1.5f),
                }),
                MK.P(0, 21.7477f, 10.9477f, 3f, 0.7f, 0, new[] {
                    MK.K(21.7477f, 10.9477f, 3f, 0.7f, 0),
                    MK.K(19.3717f, 12.3194f, 3f, 0.7f, 0, 1.5f),
                    MK.K(16.6283f, 12.3194f, 3f, 0.7f, 0, 1.5f),
                    MK.K(14.2523f, 10.9477f, 3f, 0.7f, 0, 1.5f),
                    MK.K(12.8806f, 8.5717f, 3f, 0.7f, 0, 1.5f),
                    MK.K(12.8806f, 5.8283f, 3f, 0.7f, 0, 1.5f),
                    MK.K(14.2523f, 3.4523f, 3f, 0.7f, 0, 1.5f),
                    MK.K(16.6283f, 2.0806f, 3f, 0.7f, 0, 1.5f),
                    MK.K(19.3717f, 2.0806f, 3f, 0.7f, 0, 1.5f),
                    MK.K(21.7477f, 3.4523f, 3f, 0.7f, 0, 1.5f),
                    MK.K(23.1194f, 5.8283f, 3f, 0.7f, 0, 1.5f),
                    MK.K(23.1194f, 8.5717f, 3f, 0.7f, 0, 1.5f),
                    MK.K(21.7477f, 10.9477f, 3f, 0.7f, 0, 1.5f),
                }),
                MK.P(0, 21.7477f, 3.4523f, 3f, 0.7f, 0, new[] {
                    MK.K(21.7477f, 3.4523f, 3f, 0.7f, 0),
                    MK.K(23.1194f, 5.8283f, 3f, 0.7f, 0, 1.5f),
                    MK.K(23.1194f, 8.5717f, 3f, 0.7f, 0, 1.5f),
                    MK.K(21.7477f, 10.9477f, 3f, 0.7f, 0, 1.5f),
                    MK.K(19.3717f, 12.3194f, 3f, 0.7f, 0, 1.5f),
                    MK.K(16.6283f, 12.3194f, 3f, 0.7f, 0, 1.5f),
                    MK.K(14.2523f, 10.9477f, 3f, 0.7f, 0, 1.5f),
                    MK.K(12.8806f, 8.5717f, 3f, 0.7f, 0, 1.5f),
                    MK.K(12.8806f, 5.8283f, 3f, 0.7f, 0, 1.5f),
                    MK.K(14.2523f, 3.4523f, 3f, 0.7f, 0, 1.5f),
                    MK.K(16.6283f, 2.0806f, 3f, 0.7f, 0, 1.5f),
                    MK.K(19.3717f, 2.0806f, 3f, 0.7f, 0, 1.5f),
                    MK.K(21.7477f, 3.4523f, 3f, 0.7f, 0, 1.5f),
                }),
                MK.P(0, 14.2523f, 3.4523f, 3f, 0.7f, 0, new[] {
                    MK.K(14.2523f, 3.4523f, 3f, 0.7f, 0),
                    MK.K(16.6283f, 2.0806f, 3f, 0.7f, 0, 1.5f),
                    MK.K(19.3717f, 2.0806f, 3f, 0.7f, 0, 1.5f),
                    MK.K(21.7477f, 3.4523f, 3f, 0.7f, 0, 1.5f),
                    MK.K(23.1194f, 5.8283f, 3f, 0.7f, 0, 1.5f),
                    MK.K(23.1194f, 8.5717f, 3f, 0.7f, 0, 1.5f),
                    MK.K(21.7477f, 10.9477f, 3f, 0.7f, 0, 1.5f),
                    MK.K(19.3717f, 12.3194f, 3f, 0.7f, 0, 1.5f),
                    MK.K(16.6283f, 12.3194f, 3f, 0.7f, 0, 1.5f),
                    MK.K(14.2523f, 10.9477f, 3f, 0.7f, 0, 1.5f),
                    MK.K(12.8806f, 8.5717f, 3f, 0.7f, 0, 1.5f),
                    MK.K(12.8806f, 5.8283f, 3f, 0.7f, 0, 1.5f),
                    MK.K(14.2523f, 3.4523f, 3f, 0.7f, 0, 1.5f),
                }),
                MK.P(0, 24f, -1.6f, 7f, 0.6f, 0f, new[] {
                    MK.K(24f, -1.6f, 7f, 0.6f, 0),
                    MK.K(24f, -1.6f, 7f, 0.6f, 0, 1.4f),
                    MK.K(13f, -1.6f, 7f, 0.6f, 0, 3f, 3),
                    MK.K(13f, -1.6f, 7f, 0.6f, 0, 1.4f),
                    MK.K(24f, -1.6f, 7f, 0.6f, 0, 3f, 3),
                }),
            };
            // No ropes on this map.
            m.Ropes = new MapKitRope[0];
            // The six entries come in mirrored pairs. The first argument counts 0 to 5, and the
            // second is 0 for every negative-x entry and 1 for every positive-x one. Each x
            // matches a platform piece: ±26 (pieces 7 and 29), ±25 (9 and 31) and ±32 (16 and 38),
            // so moving those platforms means moving these entries too. For the last two pairs the
            // spawn y sits 1.35 from the platform centre (-5.85 to -4.5, 12.35 to 13.7).
            m.Spawns = new[] {
                MK.S(0, 0, -26f, -13.9f), MK.S(1, 1, 26f, -13.9f),
                MK.S(2, 0, -25f, -4.5f), MK.S(3, 1, 25f, -4.5f),
                MK.S(4, 0, -32f, 13.7f), MK.S(5, 1, 32f, 13.7f),
            };
            // Entries whose first argument is 1 carry a value rising by one from 100 to 163, while
            // the others pass 0. Right-side twins mostly negate both width and rotation. Each
            // hover layer sits 0.95 from its platform centre along the platform's tilt. For piece
            // 8 at (-11.5, -6.65), tilted -3 degrees, x = -11.5 + 0.95 × sin(-3°) = -11.5497 and y
            // = -6.65 - 0.95 × cos(-3°) = -7.5987. Every planted layer's width is 0.42 of its
            // height (3.6 × 0.42 = 1.512). Keys 21 to 25 and 41 to 45 name piece indices and copy
            // each piece's starting position and size.
            m.Layers = new[] {
                MK.L(0, null, 0f, 0f, 568.8889f, 320f, 0, 0, 235210495u),
                MK.L(1, "bg", 0f, 0f, 77.1111f, 46f, 0, 0, uint.MaxValue),
                MK.L(1, "sky_gear", 0f, 24f, 26f, 26f, 0, 100, 4294967180u, anim: 1, spd: 3f),
                MK.L(1, "wheel", -18f, 7.2f, 9.6f, 9.6f, 0, 101, 4294967270u, anim: 1, spd: -20f),
                MK.L(1, "wheel", 18f, 7.2f, -9.6f, 9.6f, 0, 102, 4294967270u, anim: 1, spd: 20f),
                MK.L(1, "ripple_long", -12.5f, 16.6f, 6f, 6f, 0, 103, 4294967257u, anim: 6, spd: 0.05f, rot: 2.6f),
                MK.L(1, "ripple_long", 12.5f, 16.6f, -6f, 6f, 0, 104, 4294967257u, anim: 6, spd: 0.05f, rot: 2.6f),
                MK.L(1, "ripple_spear", -33f, 18f, 4.6f, 4.6f, 0, 105, 4294967257u, anim: 6, spd: 0.05f, rot: 3.1f, synD: 1.1f),
                MK.L(1, "ripple_spear", 33f, 18f, -4.6f, 4.6f, 0, 106, 4294967257u, anim: 6, spd: 0.05f, rot: 3.1f, synD: 1.1f),
                MK.L(1, "ripple_broad", -4.4f, 18.4f, 4f, 4f, 0, 107, 4294967257u, anim: 6, spd: 0.05f, rot: 3.6f, synD: 2.2f),
                MK.L(1, "ripple_broad", 4.4f, 18.4f, -4f, 4f, 0, 108, 4294967257u, anim: 6, spd: 0.05f, rot: 3.6f, synD: 2.2f),
                MK.L(1, "ripple_curved", -24.5f, 18.7f, 3.4f, 3.4f, 0, 109, 4294967257u, anim: 6, spd: 0.05f, rot: 4.1f, synD: 3.3f),
                MK.L(1, "ripple_curved", 24.5f, 18.7f, -3.4f, 3.4f, 0, 110, 4294967257u, anim: 6, spd: 0.05f, rot: 4.1f, synD: 3.3f),
                MK.L(1, "summit_hilt", 0f, -4.35f, 1.4f, 3.9f, 0, 111, uint.MaxValue),
                MK.L(1, "twin_hilt_d", -35.05f, 2.45f, 1.7f, 1.9f, 0, 112, uint.MaxValue),
                MK.L(1, "twin_hilt_d", 35.05f, 2.45f, -1.7f, 1.9f, 0, 113, uint.MaxValue),
                MK.L(1, "twin_tip_d", -35.05f, -12.2f, 1f, 1.4f, 0, 114, uint.MaxValue),
                MK.L(1, "twin_tip_d", 35.05f, -12.2f, -1f, 1.4f, 0, 115, uint.MaxValue),
                MK.L(1, "twin_hilt_l", -30.65f, 2.45f, 1.7f, 1.9f, 0, 116, uint.MaxValue),
                MK.L(1, "twin_hilt_l", 30.65f, 2.45f, -1.7f, 1.9f, 0, 117, uint.MaxValue),
                MK.L(1, "twin_tip_l", -30.65f, -12.2f, 1f, 1.4f, 0, 118, uint.MaxValue),
                MK.L(1, "twin_tip_l", 30.65f, -12.2f, -1f, 1.4f, 0, 119, uint.MaxValue),
                MK.L(1, "planted_long", -33.3135f, -13.7425f, 1.512f, 3.6f, 14f, 120, uint.MaxValue),
                MK.L(1, "planted_long", 33.3135f, -13.7425f, -1.512f, 3.6f, -14f, 121, uint.MaxValue),
                MK.L(1, "planted_broad", -29.325f, -14.0073f, 1.176f, 2.8f, -10f, 122, uint.MaxValue),
                MK.L(1, "planted_broad", 29.325f, -14.0073f, -1.176f, 2.8f, 10f, 123, uint.MaxValue),
                MK.L(1, "planted_spear", -22.7104f, -13.5027f, 1.764f, 4.2f, 8f, 124, uint.MaxValue),
                MK.L(1, "planted_spear", 22.7104f, -13.5027f, -1.764f, 4.2f, -8f, 125, uint.MaxValue),
                MK.L(1, "planted_curved", -20.1663f, -13.9729f, 1.26f, 3f, -18f, 126, uint.MaxValue),
                MK.L(1, "planted_curved", 20.1663f, -13.9729f, -1.26f, 3f, 18f, 127, uint.MaxValue),
                MK.L(1, "planted_long", -17.4585f, -13.8651f, 1.428f, 3.4f, 22f, 128, uint.MaxValue),
                MK.L(1, "planted_long", 17.4585f, -13.8651f, -1.428f, 3.4f, -22f, 129, uint.MaxValue),
                MK.L(1, "planted_axe", -13.2697f, -13.1731f, 1.092f, 2.6f, -8f, 130, uint.MaxValue),
                MK.L(1, "planted_axe", 13.2697f, -13.1731f, -1.092f, 2.6f, 8f, 131, uint.MaxValue),
                MK.L(1, "planted_broad", -10.6395f, -11.4732f, 1.344f, 3.2f, 12f, 132, uint.MaxValue),
                MK.L(1, "planted_broad", 10.6395f, -11.4732f, -1.344f, 3.2f, -12f, 133, uint.MaxValue),
                MK.L(1, "planted_long", -7.9045f, -10.4881f, 1.008f, 2.4f, -20f, 134, uint.MaxValue),
                MK.L(1, "planted_long", 7.9045f, -10.4881f, -1.008f, 2.4f, 20f, 135, uint.MaxValue),
                MK.L(1, "planted_curved", -4.7129f, -9.9259f, 1.26f, 3f, 6f, 136, uint.MaxValue),
                MK.L(1, "planted_curved", 4.7129f, -9.9259f, -1.26f, 3f, -6f, 137, uint.MaxValue),
                MK.L(1, "planted_spear", -2.0084f, -10.2315f, 0.924f, 2.2f, -14f, 138, uint.MaxValue),
                MK.L(1, "planted_spear", 2.0084f, -10.2315f, -0.924f, 2.2f, 14f, 139, uint.MaxValue),
                MK.L(1, "planted_long", -26.3043f, -14.3475f, 0.84f, 2f, 25f, 140, uint.MaxValue),
                MK.L(1, "planted_long", 26.3043f, -14.3475f, -0.84f, 2f, -25f, 141, uint.MaxValue),
                MK.L(1, "hover_curved", -26f, -11.8f, 1.6f, 4.9f, 0, 142, 4294967282u),
                MK.L(1, "hover_long", -11.5497f, -7.5987f, 1.6f, 4.9f, -3f, 143, 4294967282u),
                MK.L(1, "hover_broad", -25f, -6.8f, 1.6f, 4.9f, 0, 144, 4294967282u),
                MK.L(1, "hover_broad", -6f, -3.4f, 1.6f, 4.9f, 0, 145, 4294967282u),
                MK.L(1, "hover_broad", -5.9337f, 4.4023f, 1.6f, 4.9f, 4f, 146, 4294967282u),
                MK.L(1, "hover_broad", -7f, 11.2f, 1.6f, 4.9f, 0, 147, 4294967282u),
                MK.L(1, "hover_curved", -27.5f, 1.8f, 1.6f, 4.9f, 0, 148, 4294967282u),
                MK.L(1, "hover_long", -31.5828f, 5.8036f, 1.6f, 4.9f, -5f, 149, 4294967282u),
                MK.L(1, "hover_curved", -27f, 9.8f, 1.6f, 4.9f, 0, 150, 4294967282u),
                MK.L(1, "hover_long", -32f, 11.4f, 1.6f, 4.9f, 0, 151, 4294967282u),
                MK.L(1, "hover_broad", 0f, 0.4f, 1.6f, 4.9f, 0, 152, 4294967282u),
                MK.L(1, "hover_broad", 0f, 8.4f, 1.6f, 4.9f, 0, 153, 4294967282u),
                MK.L(1, "hover_curved", 26f, -11.8f, 1.6f, 4.9f, 0, 154, 4294967282u),
                MK.L(1, "hover_long", 11.5497f, -7.5987f, 1.6f, 4.9f, 3f, 155, 4294967282u),
                MK.L(1, "hover_broad", 25f, -6.8f, 1.6f, 4.9f, 0, 156, 4294967282u),
                MK.L(1, "hover_broad", 6f, -3.4f, 1.6f, 4.9f, 0, 157, 4294967282u),
                MK.L(1, "hover_broad", 5.9337f, 4.4023f, 1.6f, 4.9f, -4f, 158, 4294967282u),
                MK.L(1, "hover_broad", 7f, 11.2f, 1.6f, 4.9f, 0, 159, 4294967282u),
                MK.L(1, "hover_curved", 27.5f, 1.8f, 1.6f, 4.9f, 0, 160, 4294967282u),
                MK.L(1, "hover_long", 31.5828f, 5.8036f, 1.6f, 4.9f, 5f, 161, 4294967282u),
                MK.L(1, "hover_curved", 27f, 9.8f, 1.6f, 4.9f, 0, 162, 4294967282u),
                MK.L(1, "hover_long", 32f, 11.4f, 1.6f, 4.9f, 0, 163, 4294967282u),
                MK.L(3, "paint", 0f, -3.7f, 71.7f, 33.2f, 0, 0, uint.MaxValue),
                MK.L(4, "skin0", -14.2523f, 10.9477f, 3f, 0.7f, 0, 0, uint.MaxValue, keys: 21),
                MK.L(4, "skin0", -21.7477f, 10.9477f, 3f, 0.7f, 0, 0, uint.MaxValue, keys: 22),
                MK.L(4, "skin0", -21.7477f, 3.4523f, 3f, 0.7f, 0, 0, uint.MaxValue, keys: 23),
                MK.L(4, "skin0", -14.2523f, 3.4523f, 3f, 0.7f, 0, 0, uint.MaxValue, keys: 24),
                MK.L(4, "skin1", -24f, -1.6f, 7f, 0.6f, 0, 0, uint.MaxValue, keys: 25),
                MK.L(4, "skin0", 14.2523f, 10.9477f, 3f, 0.7f, 0, 0, uint.MaxValue, keys: 41),
                MK.L(4, "skin0", 21.7477f, 10.9477f, 3f, 0.7f, 0, 0, uint.MaxValue, keys: 42),
                MK.L(4, "skin0", 21.7477f, 3.4523f, 3f, 0.7f, 0, 0, uint.MaxValue, keys: 43),
                MK.L(4, "skin0", 14.2523f, 3.4523f, 3f, 0.7f, 0, 0, uint.MaxValue, keys: 44),
                MK.L(4, "skin2", 24f, -1.6f, 7f, 0.6f, 0, 0, uint.MaxValue, keys: 45),
                MK.L(5, "embers", 0f, 0f, 68f, 36f, 0, 0, 4294967101u, anim: 2, spd: 0.8f, rot: 7f),
            };
            // Returns the freshly built map; nothing is cached, so each call repeats the whole
            // construction. Ropes is a zero-length array, not null. The layer keys and RefObject
            // are plain indices into Pieces, so inserting or removing a piece before index 21
            // shifts every keyed layer onto a different piece.
            return m;
        }
    }
}
