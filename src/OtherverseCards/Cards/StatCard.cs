using System;
using OtherverseCards.Core;
using UnboundLib.Cards;
using UnityEngine;

namespace OtherverseCards.Cards
{
    /// <summary>
    /// Base of every card in the plug-in. A subclass names its art, section and rarity and writes
    /// its stat multipliers in Stats; the game applies them to the player on pick.
    /// </summary>
    public abstract class StatCard : CustomCard
    {
        /// <summary>Art file name: Assets/&lt;Art&gt;.png beside the plug-in.</summary>
        protected abstract string Art { get; }
        protected abstract string Section { get; }
        protected virtual CardInfo.Rarity NormalRarity => CardInfo.Rarity.Common;
        protected virtual bool AllowMultiple => false;

        /// <summary>Writes the card's own stat values; nothing by default.</summary>
        protected virtual void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
        }

        /// <summary>The effect component this card attaches, if any (Copies counts by it).</summary>
        internal virtual Type Component => null;

        public override void SetupCard(CardInfo cardInfo, Gun gun, CharacterStatModifiers statModifiers, Block block)
        {
            if (cardInfo != null) cardInfo.allowMultiple = AllowMultiple;
            Stats(gun, statModifiers, block);
        }

        // The AllCommon test flag decides in Plugin.Rarity.
        protected override CardInfo.Rarity GetRarity() => Plugin.Rarity(NormalRarity);

        protected override GameObject GetCardArt()
        {
            if (string.IsNullOrEmpty(Art)) return null;
            var sprite = Fx.Sprite(Art);
            if (sprite == null) return null;
            // Kept like a prefab: it outlives scene resets with its card.
            var go = new GameObject("OV_CardArt_" + Art);
            DontDestroyOnLoad(go);
            go.AddComponent<SpriteRenderer>().sprite = sprite;
            return go;
        }

        public override string GetModName() => Plugin.ModName;
    }
}
