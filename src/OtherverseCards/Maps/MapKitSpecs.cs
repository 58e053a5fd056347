/*
 * Names the integer codes for map-kit entry kinds, sprite layers and motion styles as plain int
 * constants rather than enums.
 */
namespace OtherverseCards.Maps
{
    /// <summary>Native map-kit entry kinds, kept as plain ints.</summary>
    internal static class MapKitKind
    {
        internal const int Ground = 0;
        internal const int GroundCircle = 1;
        internal const int Box = 2;
        internal const int BoxDestructible = 3;
        internal const int Saw = 4;
        internal const int SawDynamic = 5;
        internal const int Ball = 6;
    }

    /// <summary>Sprite-layer kinds and motion kinds for a map-kit entry.</summary>
    internal static class MapKitLayerKind
    {
        internal const int Base = 0;
        internal const int Back = 1;
        /// <summary>
        /// Layer codes skip 2, so no layer constant has that value.
        /// </summary>
        internal const int Paint = 3;
        internal const int Skin = 4;
        internal const int Front = 5;

        /// <summary>
        /// Motion codes restart at zero in the same class, so None equals Base, and only context
        /// tells a layer code from a motion code.
        /// </summary>
        internal const int None = 0;
        internal const int Spin = 1;
        internal const int Bob = 2;
        internal const int Sway = 3;
        internal const int Flicker = 4;
        internal const int Drift = 5;
        internal const int Pulse = 6;
    }
}
