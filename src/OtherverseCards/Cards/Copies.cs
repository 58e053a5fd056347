using UnityEngine;

namespace OtherverseCards.Cards
{
    /// <summary>How many held cards grant an effect component; effects scale by it.</summary>
    internal static class Copies
    {
        /// <summary>Cards the player holds whose ComponentCard attaches T; 0 for a null player.</summary>
        internal static int Of<T>(Player p) where T : MonoBehaviour
        {
            if (p == null || p.data == null || p.data.currentCards == null) return 0;
            int n = 0;
            foreach (var card in p.data.currentCards)
            {
                if (card == null) continue;
                var source = card.GetComponent<StatCard>();
                if (source == null && card.sourceCard != null) source = card.sourceCard.GetComponent<StatCard>();
                if (source != null && source.Component == typeof(T)) n++;
            }
            return n;
        }

        /// <summary>Of, kept within 1..max: callers hold the effect, so at least one copy counts.</summary>
        internal static int Capped<T>(Player p, int max) where T : MonoBehaviour
        {
            return Mathf.Clamp(Of<T>(p), 1, Mathf.Max(1, max));
        }
    }
}
