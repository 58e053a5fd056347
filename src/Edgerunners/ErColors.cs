/*
 * Holds the section's neon palette, with Trail as a four-colour cycle drawn from it, and a
 * once-per-key logger. First and Warn share one HashSet, so each key prints only on its first call
 * however often an effect repeats it.
 */
using UnityEngine;

namespace OtherverseCards.Sections.Edgerunners;

/// <summary>Section palette: neon colours, the cycling trail colours and an alpha helper.</summary>
internal static class ErColors
{
    internal static readonly Color Cyan = new Color(0.20f, 1f, 0.95f, 1f);
    internal static readonly Color Magenta = new Color(1f, 0.22f, 0.78f, 1f);
    internal static readonly Color Yellow = new Color(1f, 0.93f, 0.20f, 1f);
    internal static readonly Color Lime = new Color(0.55f, 1f, 0.30f, 1f);
    internal static readonly Color Red = new Color(1f, 0.20f, 0.30f, 1f);
    internal static readonly Color Violet = new Color(0.70f, 0.35f, 1f, 1f);
    internal static readonly Color Chrome = new Color(0.86f, 0.90f, 0.96f, 1f);
    internal static readonly Color[] Trail = { Cyan, Magenta, Yellow, Lime };

    /// <summary>
    /// Keeps the colour's RGB and replaces only alpha, so A(Cyan, 0.5f) is Cyan at half opacity.
    /// </summary>
    internal static Color A(Color c, float a) => new Color(c.r, c.g, c.b, a);
}

/// <summary>First-per-key logging: effects run every frame, so each message is logged once per key.</summary>
internal static class ErLog
{
    /// <summary>
    /// No member here removes entries, so a key stays silent for the rest of the session.
    /// </summary>
    private static readonly System.Collections.Generic.HashSet<string> Seen = new System.Collections.Generic.HashSet<string>();

    internal static void First(string key, string message)
    {
        if (Seen.Add(key))
            Plugin.Log?.LogInfo("[EDGERUNNERS] " + message);
    }

    internal static void Warn(string key, string message)
    {
        // The warn: prefix keeps warning keys apart from First keys, so one key can log once as
        // info and once as a warning.
        if (Seen.Add("warn:" + key))
            Plugin.Log?.LogWarning("[EDGERUNNERS] " + message);
    }
}
