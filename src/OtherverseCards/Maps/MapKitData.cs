/*
 * Plain data records for a map: solid pieces with optional keyframe tracks, rope endpoints, spawn
 * points with team numbers, and image layers. MapKitMap gathers all of these together with the
 * map's size and reference values. Its array fields start empty instead of null, and Piece and
 * RefObject default to -1. MK offers short factory methods that fill each record in one call, with
 * defaults for the less-used fields.
 */
namespace OtherverseCards.Maps;

/// <summary>
/// The attribute applies only to classes and carries no data.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Class)]
internal sealed class MapKitDataAttribute : System.Attribute { }

internal sealed class MapKitKey
{
    public float X, Y, W, H, Rot, Duration;
    public int Curve;
}

internal sealed class MapKitPiece
{
    public int Kind;
    public float X, Y, W, H, Rot;
    public bool Damageable;
    public MapKitKey[] Keys;
}

internal sealed class MapKitSpawn
{
    public int Id, Team;
    public float X, Y;
}

internal sealed class MapKitRope
{
    public float X1, Y1, X2, Y2;
}

internal sealed class MapKitLayer
{
    public int Kind, Order;
    public string File;
    public float X, Y, W, H, Rot;
    public UnityEngine.Color Tint = UnityEngine.Color.white;
    /// <summary>
    /// This field defaults to -1, and L writes its keys argument into it.
    /// </summary>
    public int Piece = -1;
    public int Motion;
    public float M1, M2, M3;
}

internal sealed class MapKitMap
{
    public string Key, Id, Name, DressId;
    public int WidthPx, HeightPx, ViewportPx, ObjectCount;
    public bool HideThemeParticles;
    public float RefX, RefY;
    public MapKitPiece[] Pieces = new MapKitPiece[0];
    public MapKitRope[] Ropes = new MapKitRope[0];
    public MapKitSpawn[] Spawns = new MapKitSpawn[0];
    public MapKitLayer[] Layers = new MapKitLayer[0];
    public int RefObject = -1;
}

internal static class MK
{
    internal static MapKitPiece P(int kind, float x, float y, float w, float h, float rot = 0f, MapKitKey[] keys = null, bool damageable = true)
    {
        return new MapKitPiece { Kind = kind, X = x, Y = y, W = w, H = h, Rot = rot, Damageable = damageable, Keys = keys };
    }

    internal static MapKitKey K(float x, float y, float w, float h, float rot, float duration = 1f, int curve = 0)
    {
        return new MapKitKey { X = x, Y = y, W = w, H = h, Rot = rot, Duration = duration, Curve = curve };
    }

    internal static MapKitSpawn S(int id, int team, float x, float y)
    {
        return new MapKitSpawn { Id = id, Team = team, X = x, Y = y };
    }

    internal static MapKitRope R(float x1, float y1, float x2, float y2)
    {
        return new MapKitRope { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2 };
    }

    /// <summary>
    /// Some argument names differ from the fields they fill: angle fills Rot and keys fills Piece,
    /// while anim, spd, rot and synD fill Motion, M1, M2 and M3.
    /// </summary>
    internal static MapKitLayer L(int kind, string file, float x, float y, float w, float h, float angle, int order, uint rgba = 0xFFFFFFFFU, int keys = -1,
        int anim = 0, float spd = 0f, float rot = 0f, float synD = 0f)
    {
        // rgba is packed as red, green, blue and alpha from the high byte down. So 0xFF000080
        // gives red with alpha 128/255, about 0.5, and the default is opaque white.
        return new MapKitLayer
        {
            Kind = kind, File = file, X = x, Y = y, W = w, H = h, Rot = angle, Order = order, Piece = keys,
            Motion = anim, M1 = spd, M2 = rot, M3 = synD,
            Tint = new UnityEngine.Color(((rgba >> 24) & 255U) / 255f, ((rgba >> 16) & 255U) / 255f, ((rgba >> 8) & 255U) / 255f, (rgba & 255U) / 255f)
        };
    }
}
