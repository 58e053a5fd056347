using System;
using System.Collections.Generic;
using HarmonyLib;

namespace OtherverseCards.Core
{
    /// <summary>
    /// Offer rules by card title. The rules live apart from the cards, so they hold whether they
    /// are registered before or after the cards are built; the game's offer asks Allows.
    /// </summary>
    internal static class CardGate
    {
        // Card title -> groups; the card is offered only when the player holds a title from
        // every group. RequireAny adds one group, RequireEach several.
        private static readonly Dictionary<string, List<string[]>> Required = new Dictionary<string, List<string[]>>();
        // Card title -> every exclusive set it belongs to (named apart from the method Exclusive).
        private static readonly Dictionary<string, List<string[]>> ExclusiveSets = new Dictionary<string, List<string[]>>();

        /// <summary>The card is offered once the player holds any of anyOf.</summary>
        internal static void RequireAny(string card, params string[] anyOf)
        {
            if (card == null || anyOf == null || anyOf.Length == 0) return;
            Add(Required, card, anyOf);
        }

        /// <summary>The card is offered once the player holds one title of each group.</summary>
        internal static void RequireEach(string card, params string[][] groups)
        {
            if (card == null || groups == null) return;
            foreach (var g in groups)
                if (g != null && g.Length > 0) Add(Required, card, g);
        }

        /// <summary>Once the player holds one of the cards, the others are not offered.</summary>
        internal static void Exclusive(params string[] cards)
        {
            if (cards == null || cards.Length < 2) return;
            foreach (var c in cards)
                if (c != null) Add(ExclusiveSets, c, cards);
        }

        /// <summary>Whether the rules let this player be offered the card titled title.</summary>
        internal static bool Allows(Player player, string title)
        {
            if (player == null || title == null) return true;
            bool gated = Required.TryGetValue(title, out var groups);
            bool shut = ExclusiveSets.TryGetValue(title, out var sets);
            if (!gated && !shut) return true;

            var held = Held(player);
            if (gated)
                foreach (var g in groups)
                    if (!HoldsAny(held, g, null)) return false;
            if (shut)
                foreach (var set in sets)
                    if (HoldsAny(held, set, title)) return false;
            return true;
        }

        private static void Add(Dictionary<string, List<string[]>> rules, string card, string[] titles)
        {
            if (!rules.TryGetValue(card, out var list)) rules[card] = list = new List<string[]>();
            list.Add((string[])titles.Clone());
        }

        private static HashSet<string> Held(Player player)
        {
            var held = new HashSet<string>(StringComparer.Ordinal);
            var cards = player.data != null ? player.data.currentCards : null;
            if (cards != null)
                foreach (var c in cards)
                    if (c != null && c.cardName != null) held.Add(c.cardName);
            return held;
        }

        private static bool HoldsAny(HashSet<string> held, string[] titles, string except)
        {
            foreach (var t in titles)
                if (t != null && t != except && held.Contains(t)) return true;
            return false;
        }
    }

    /// <summary>Joins the plug-in's rules to the game's own offer rule.</summary>
    [HarmonyPatch(typeof(CardOffer), nameof(CardOffer.Allowed))]
    internal static class CardGateOfferPatch
    {
        private static void Postfix(Player player, CardInfo card, ref bool __result)
        {
            if (__result && card != null) __result = CardGate.Allows(player, card.cardName);
        }
    }
}
