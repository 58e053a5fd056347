/*
 * Formats numbers for card text: Pct(0.25) gives "25%", and Num keeps at most one decimal.
 */
namespace OtherverseCards.Sections.KillLaKill
{
    internal static class KlkText
    {
        internal static string Pct(float share) { return (share * 100f).ToString("0") + "%"; }
        internal static string Num(float v) { return v.ToString("0.#"); }
    }
}
