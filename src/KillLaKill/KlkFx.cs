/*
 * Effect helpers for the set built on Core.Fx: a fiber sprite with a fallback, bursts of drifting
 * threads, and sprite renderers with prefixed names.
 */
using OtherverseCards.Util;
using UnityEngine;

namespace OtherverseCards.Sections.KillLaKill;

/// <summary>
/// One-off sprites and little animations of the world's own.
/// </summary>
internal static class KlkFx
{
    internal static Sprite Fiber => Core.Fx.Sprite("klk_fiber", 0f, 0.5f) ?? Core.Fx.BeamSprite;

    /// <summary>
    /// Spawns count bits moving in random directions at half to full speed, with size and life each
    /// scaled by 0.7 to 1.2; bits 0, 3, 6 and so on are white, the rest crimson.
    /// </summary>
    internal static void Threads(Vector2 at, int count, float speed, float size, float life)
    {
        var sprite = Core.Fx.Sprite("klk_fiber", 0.5f, 0.5f) ?? Visuals.DotSprite;
        for (var i = 0; i < count; i++)
        {
            var v = Random.insideUnitCircle.normalized * Random.Range(speed * 0.5f, speed);
            Core.Fx.Drift(sprite, at, v, size * Random.Range(0.7f, 1.2f),
                i % 3 == 0 ? KlkColors.White : KlkColors.Crimson, life * Random.Range(0.7f, 1.2f), Random.Range(-500f, 500f), 17);
        }
    }

    /// <summary>
    /// For example, Make("Blade", ...) names the object OV_KlkBlade.
    /// </summary>
    internal static SpriteRenderer Make(string name, Sprite sprite, Color c, int order, Transform parent = null)
        => Core.Fx.MakeSprite("OV_Klk" + name, sprite, c, order, parent);
}
