// Stand-in for UnboundLib.Cards (CustomCard): a card class builds its card object, which the game offers and picks.
using System;
using UnityEngine;

namespace UnboundLib.Cards
{
    public abstract class CustomCard : MonoBehaviour
    {
        protected abstract string GetTitle();
        protected abstract string GetDescription();
        protected abstract CardInfoStat[] GetStats();
        protected abstract CardThemeColor.CardThemeColorType GetTheme();
        protected abstract CardInfo.Rarity GetRarity();
        protected abstract GameObject GetCardArt();

        public virtual string GetModName() => "Modded";

        /// <summary>Writes the card's own Gun, CharacterStatModifiers and Block values (neutral until set).</summary>
        public virtual void SetupCard(CardInfo cardInfo, Gun gun, CharacterStatModifiers statModifiers, Block block)
        {
        }

        /// <summary>Called after the game applied the card's stats to the player.</summary>
        public virtual void OnAddCard(Player player)
        {
        }

        public virtual void OnRemoveCard(Player player)
        {
        }

        /// <summary>
        /// Builds the card object (kept across resets): CardInfo, Gun, CharacterStatModifiers and Block
        /// with neutral values, then T; SetupCard, CardInfo filled from T, and the card joins CardOffer.Cards.
        /// </summary>
        public static void BuildCard<T>() where T : CustomCard
        {
            var go = new GameObject(typeof(T).Name);
            DontDestroyOnLoad(go);
            try
            {
                var info = go.AddComponent<CardInfo>();
                var gun = go.AddComponent<Gun>();
                var stats = go.AddComponent<CharacterStatModifiers>();
                var block = go.AddComponent<Block>();
                CardStats.Neutral(gun, stats, block);
                CustomCard card = go.AddComponent<T>();
                card.SetupCard(info, gun, stats, block);
                info.cardName = card.GetTitle();
                info.cardDescription = card.GetDescription();
                info.rarity = card.GetRarity();
                info.colorTheme = card.GetTheme();
                info.cardStats = card.GetStats() ?? new CardInfoStat[0];
                info.cardArt = card.GetCardArt();
                info.sourceCard = info;
                CardOffer.Cards.Add(info);
            }
            catch (Exception e)
            {
                Debug.LogError("[UnboundLib] Building card " + typeof(T).Name + " failed: " + e);
                DestroyImmediate(go);
            }
        }
    }
}
