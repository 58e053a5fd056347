using System;
using System.Collections.Generic;
using UnityEngine;

namespace OtherverseCards.Cards
{
    /// <summary>
    /// A card whose effect is the component T on the player. The first copy picked adds one T,
    /// further copies add none (effects scale through Copies), and removing the last copy removes T.
    /// </summary>
    public abstract class ComponentCard<T> : StatCard where T : MonoBehaviour
    {
        // Copies picked through this card type, per player. Counted here rather than read from
        // currentCards so the answer does not depend on when the game edits that list.
        private static readonly Dictionary<Player, int> Picked = new Dictionary<Player, int>();

        internal override Type Component => typeof(T);

        public override void OnAddCard(Player player)
        {
            if (player == null) return;
            Prune();
            Picked.TryGetValue(player, out int n);
            if (player.GetComponent<T>() == null)
            {
                n = 0;
                player.gameObject.AddComponent<T>();
            }
            Picked[player] = n + 1;
        }

        public override void OnRemoveCard(Player player)
        {
            if (player == null) return;
            Picked.TryGetValue(player, out int n);
            if (n > 1)
            {
                Picked[player] = n - 1;
                return;
            }
            Picked.Remove(player);
            var effect = player.GetComponent<T>();
            // Immediate, so a copy picked again in the same frame adds a fresh component.
            if (effect != null) DestroyImmediate(effect);
        }

        /// <summary>Drops players that no longer exist.</summary>
        private static void Prune()
        {
            List<Player> gone = null;
            foreach (var p in Picked.Keys)
                if (p == null) (gone ??= new List<Player>()).Add(p);
            if (gone != null) foreach (var p in gone) Picked.Remove(p);
        }
    }
}
