/*
 * Holds the palette shared by the KILL LA KILL effects and two logging helpers that report a given
 * key at most once.
 */
using UnityEngine;
using System.Collections.Generic;

namespace OtherverseCards.Sections.KillLaKill
{
    internal static class KlkColors
    {
        /// <summary>
        /// Returns a new colour with the same RGB and the given alpha. For example, A(Crimson,
        /// 0.55f) is crimson at 55% opacity.
        /// </summary>
        internal static Color A(Color c, float a) { return new Color(c.r, c.g, c.b, a); }

        internal static readonly Color Crimson = new Color(0.90f, 0.07f, 0.13f, 1f);
        internal static readonly Color Blood = new Color(0.55f, 0.02f, 0.05f, 1f);
        internal static readonly Color Hot = new Color(1.00f, 0.55f, 0.55f, 1f);
        internal static readonly Color White = new Color(1.00f, 0.96f, 0.95f, 1f);
        internal static readonly Color Ink = new Color(0.06f, 0.03f, 0.04f, 1f);
    }

    internal static class KlkLog
    {
        /// <summary>
        /// One static set serves both helpers and is never cleared. WarnOnce prefixes its keys with
        /// "warn:", so the same key can log one info line and one warning.
        /// </summary>
        private static readonly HashSet<string> Seen = new HashSet<string>();

        internal static void Once(string key, string message)
        {
            // HashSet.Add returns false for a key already present, which stops a repeated message.
            if (!Seen.Add(key)) return;
            if (Plugin.Log != null) Plugin.Log.LogInfo("[KILL LA KILL] " + message);
        }

        internal static void WarnOnce(string key, string message)
        {
            if (!Seen.Add("warn:" + key)) return;
            if (Plugin.Log != null) Plugin.Log.LogWarning("[KILL LA KILL] " + message);
        }
    }

}
