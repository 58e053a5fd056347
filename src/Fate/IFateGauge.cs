using UnityEngine;

namespace OtherverseCards.Sections.Fate
{
    /// <summary>Lets the Fate resource UI draw any gauge-bearing card uniformly.</summary>
    internal interface IFateGauge
    {
        /// <summary>Which card slot this gauge sits on.</summary>
        int GaugeOrder { get; }

        /// <summary>Number of segments rendered — the max gauge count.</summary>
        int GaugeCount { get; }

        /// <summary>Segments currently lit, 0..GaugeCount.</summary>
        int GaugeLit { get; }

        /// <summary>Colour of a lit segment.</summary>
        Color GaugeColor { get; }
    }
}
