/*
 * Formats config values for card stat text.
 */
using OtherverseCards.Util;
using UnityEngine;

namespace OtherverseCards.Sections.Edgerunners
{
    /// <summary>Small number/percent formatters for card stat text.</summary>
    internal static class ErText
    {
        /// <summary>
        /// One optional decimal: 1.5 gives "1.5s", 2 gives "2s".
        /// </summary>
        internal static string Sec(float s) => s.ToString("0.#") + "s";
        internal static string Num(float v) => v.ToString("0.#");
        internal static string Pct01(float f) => (f * 100f).ToString("0") + "%";

        internal static CardInfoStat ArmSlot() => Cards.S.Bad("Arm slot", "Used");
    }
}
