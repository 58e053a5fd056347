/*
 * Two-choice carve filter; All is zero, so it is the default value.
 */
namespace OtherverseCards.Terrain
{
    public enum CarveFilter { All, ThinOnly }
}
