using OtherverseCards.Core;
using OtherverseCards.Util;
using UnityEngine;

namespace OtherverseCards.Sections.Fate
{
    /// <summary>
    /// Sprites for Fate's effects, loaded through `Core.Fx`, with built-in
    /// fallbacks so effects never break if an asset is missing. Callers
    /// tint and scale these.
    /// </summary>
    internal static class FateSprites
    {
        /// <summary>Blade design: `variant` 1 or 2 picks an alternate,
        /// anything else the base blade; falls back to whatever loaded.</summary>
        internal static Sprite Blade(int variant)
        {
            // Any variant other than 1 or 2, including 0 and negative numbers, picks the base
            // blade.
            string name = variant == 1 ? "fate_blade2" : variant == 2 ? "fate_blade3" : "fate_blade";
            // Falls back to the base blade and then to the beam sprite, so a caller always gets a
            // sprite even when the variant asset is missing.
            return Fx.Sprite(name, 1f, 0.5f) ?? Fx.Sprite("fate_blade", 1f, 0.5f)
                   ?? Fx.BeamSprite;
        }

        internal static Sprite Spear { get { return Fx.Sprite("fate_spear", 1f, 0.5f) ?? Fx.BeamSprite; } }
        internal static Sprite Portal { get { return Fx.Sprite("fate_portal", 0.5f) ?? Fx.RingSprite; } }
        internal static Sprite Petal { get { return Fx.Sprite("fate_petal", 0.5f, 0f) ?? Visuals.GlowSprite; } }

        /// <summary>Seal sigil, centre pivot.</summary>
        internal static Sprite Seal { get { return Fx.Sprite("fate_seal", 0.5f, 0.5f) ?? Visuals.StarSprite; } }

        /// <summary>Drill, pivoted at its left end.</summary>
        internal static Sprite Drill { get { return Fx.Sprite("fate_drill", 0f) ?? Visuals.GlowSprite; } }

        internal static Sprite Gear { get { return Fx.Sprite("fate_gear", 0.5f) ?? Fx.RingSprite; } }

        /// <summary>
        /// Ring and Glow have no card-specific asset and always return the shared sprites.
        /// </summary>
        internal static Sprite Ring { get { return Fx.RingSprite; } }
        internal static Sprite Glow { get { return Visuals.GlowSprite; } }
    }
}
