/*
 * Keeps a static table from string keys to Layer arrays, where each Layer bundles a suffix,
 * weight, additive flag and grain value.
 */
using System.Collections.Generic;

namespace OtherverseCards.Util
{
    internal static partial class ArtSpec
    {
        internal struct Layer
        {
            public string Suffix;
            public float Weight;
            public bool Additive;
            public float Grain;
            public Layer(string suffix, float weight, bool additive, float grain)
            {
                Suffix = suffix; Weight = weight; Additive = additive; Grain = grain;
            }
        }

        /// <summary>
        /// Readonly fixes only the reference; entries can still be added, replaced or removed.
        /// </summary>
        internal static readonly Dictionary<string, Layer[]> Cards = new Dictionary<string, Layer[]>();
    }
}
