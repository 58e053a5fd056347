using OtherverseCards.Core;
using UnityEngine;

namespace OtherverseCards.Sections.Fate;

/// <summary>
/// The Caladbolg noble phantasm on a player: its HUD gauge and cast cooldown.
/// </summary>
public class FateCaladbolgEffect : Technique, IFateGauge
{
    /// <summary>
    /// Used by code elsewhere; its meaning is not explained here.
    /// </summary>
    internal const float Marker = 1.3334961f;

    /// <summary>
    /// HUD marker for the NP, lit once it is off cooldown.
    /// </summary>
    public int GaugeOrder { get { return 45; } }
    public int GaugeCount { get { return 1; } }
    public int GaugeLit { get { return Time.time >= readyAt ? 1 : 0; } }
    public Color GaugeColor { get { return FateColors.TraceBlue; } }

    /// <summary>Time at which the NP can be cast again.</summary>
    internal float readyAt;

    protected override void Awake()
    {
        base.Awake();
        FateRegistry<FateCaladbolgEffect>.All.Add(this);
    }

    private void Start()
    {
        FateHud.Ensure(player);
    }

    private void OnDestroy()
    {
        FateRegistry<FateCaladbolgEffect>.All.Remove(this);
    }

    /// <summary>Sandbox between-matches reset.</summary>
        internal static void RearmAll()
    {
        // Sets readyAt to 0 so every NP is ready at once, since Time.time is always at or above 0.
        FateRegistry<FateCaladbolgEffect>.ForEach(c => c.readyAt = 0f);
    }

    /// <summary>
    /// Clamped so a configured cooldown never drops below 0.5 s.
    /// </summary>
    internal static float Cooldown { get { return Mathf.Max(0.5f, FateNpCfg.CalCooldown.Value); } }

    /// <summary>Active, owned here, and past the cooldown.</summary>
    internal bool OwnerReady
    {
        get { return IsLocal && Alive && Time.time >= readyAt; }
    }
}
