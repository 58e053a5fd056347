using UnityEngine;

namespace OtherverseCards.Sections.KillLaKill;

/// <summary>
/// A soft rainbow that cycles once per unit of t.
/// </summary>
internal static class KlkRainbow
{
    /// <summary>
    /// Only the fractional part of t sets the hue, so 0.25 and 1.25 give the same colour.
    /// </summary>
    internal static Color At(float t, float alpha)
    {
        // A saturation of 0.55 gives pastel hues at full brightness.
        var c = Color.HSVToRGB(Mathf.Repeat(t, 1f), 0.55f, 1f);
        c.a = alpha;
        return c;
    }
}
