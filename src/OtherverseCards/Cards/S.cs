using System.Globalization;
using UnityEngine;

namespace OtherverseCards.Cards
{
    /// <summary>Card stat lines.</summary>
    internal static class S
    {
        internal static CardInfoStat Good(string stat, string amount)
        {
            return new CardInfoStat { positive = true, stat = stat, amount = amount };
        }

        internal static CardInfoStat Bad(string stat, string amount)
        {
            return new CardInfoStat { positive = false, stat = stat, amount = amount };
        }

        /// <summary>
        /// A multiplier shown as a whole percent, as the card texts read it: 1.25 gives "125%",
        /// 0.5 gives "50%" ("down to 50% damage taken"), 2 gives "200%".
        /// </summary>
        internal static string Pct(float multiplier)
        {
            return Mathf.RoundToInt(multiplier * 100f).ToString(CultureInfo.InvariantCulture) + "%";
        }
    }
}
