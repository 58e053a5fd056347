/*
 * Draws a row of dots above a player, one dot per unit of every enabled IFateGauge component on
 * that player. LateUpdate rescans those components twice a second and sorts them by GaugeOrder. It
 * then lays their dots out left to right, centred over the head, and lights the first GaugeLit
 * dots of each gauge. The sprites come from a pool that only grows; they are hidden when the HUD
 * is disabled and destroyed along with it.
 */
using OtherverseCards.Core;
using OtherverseCards.Util;
using System.Collections.Generic;
using UnityEngine;

namespace OtherverseCards.Sections.Fate
{
    /// <summary>
    /// One shared row of dots above each player. Every enabled `IFateGauge`
    /// on the player contributes its count; the row itself holds no game state.
    /// </summary>
    public class FateHud : MonoBehaviour
    {
        private Player player;
        private CharacterData data;

        private readonly List<IFateGauge> gauges = new List<IFateGauge>();
        private readonly List<SpriteRenderer> dots = new List<SpriteRenderer>();
        private readonly List<SpriteRenderer> halos = new List<SpriteRenderer>();
        private float nextScan;

        internal static void Ensure(Player p)
        {
            // Adds at most one HUD per player, so several effects can call this when they start.
            if (p != null && p.GetComponent<FateHud>() == null) p.gameObject.AddComponent<FateHud>();
        }

        private void Awake()
        {
            player = GetComponent<Player>();
            data = GetComponent<CharacterData>();
        }

        private void LateUpdate()
        {
            if (player == null || data == null) return;

            // Gauges come and go as effects are gained, so the tracked set is
            // rebuilt a couple of times a second rather than every frame.
            if (Time.time >= nextScan)
            {
                nextScan = Time.time + 0.5f;
                gauges.Clear();
                foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
                {
                    // Effects that are disabled drop out of the row at the next scan.
                    if (mb is IFateGauge gauge && mb.enabled) gauges.Add(gauge);
                }
                gauges.Sort((a, b) => a.GaugeOrder.CompareTo(b.GaugeOrder));
            }

            int total = 0;
            foreach (IFateGauge g in gauges) total += Mathf.Max(0, g.GaugeCount);

            // Nothing shows when no gauge has dots, when the player is not playing, or when the
            // player's body is hidden.
            bool draw = total > 0 && data.isPlaying && BodyVisibility.Visible(player);

            // Pool grows to the widest row seen and never shrinks.
            while (dots.Count < total)
            {
                halos.Add(Fx.MakeSprite("OV_FateHudHalo", Visuals.GlowSprite, Color.white, 26));
                dots.Add(Fx.MakeSprite("OV_FateHudDot", Visuals.DotSprite, Color.white, 27));
            }
            for (int i = 0; i < dots.Count; i++)
            {
                // Pooled sprites beyond the current total stay hidden.
                bool on = draw && i < total;
                dots[i].enabled = halos[i].enabled = on;
            }
            if (!draw) return;

            float scale = Mathf.Max(0.8f, Mathf.Abs(transform.lossyScale.x));
            // The row sits 1.2 units above the player and scales with the player, but never below
            // a scale of 0.8.
            Vector2 center = (Vector2)transform.position + Vector2.up * (1.2f * scale);

            int index = 0;
            foreach (IFateGauge g in gauges)
            {
                int count = Mathf.Max(0, g.GaugeCount);
                // A lit count above the gauge's count simply lights every dot of that gauge.
                int lit = g.GaugeLit;
                for (int j = 0; j < count; j++)
                {
                    bool isLit = j < lit;
                    // Dots are 0.2 apart and centred. With a total of 3, indices 0, 1 and 2 sit at
                    // −0.2, 0 and +0.2.
                    float x = center.x + (index - (total - 1) * 0.5f) * 0.2f;
                    float s = isLit ? 0.13f : 0.075f;

                    SpriteRenderer dot = dots[index];
                    dot.transform.position = new Vector3(x, center.y, 0f);
                    dot.transform.localScale = new Vector3(s, s, 1f);
                    dot.color = isLit ? g.GaugeColor : new Color(1f, 1f, 1f, 0.25f);

                    // Only lit dots glow, so the row reads as "N ready".
                    SpriteRenderer halo = halos[index];
                    // This overrides the enable set above, so unlit dots show without a halo.
                    halo.enabled = isLit;
                    // Adding the index offsets each halo's pulse phase, so neighbouring dots do
                    // not pulse in step.
                    float hs = 0.34f * (1f + 0.12f * Mathf.Sin(Time.time * 5f + index));
                    halo.transform.position = dot.transform.position;
                    halo.transform.localScale = new Vector3(hs, hs, 1f);
                    halo.color = FateColors.A(g.GaugeColor, 0.45f);
                    index++;
                }
            }
        }

        private void OnDisable()
        {
            foreach (SpriteRenderer d in dots) { if (d != null) d.enabled = false; }
            foreach (SpriteRenderer h in halos) { if (h != null) h.enabled = false; }
        }

        private void OnDestroy()
        {
            // Each pooled sprite's object is destroyed together with the HUD.
            foreach (SpriteRenderer d in dots) { if (d != null) Destroy(d.gameObject); }
            foreach (SpriteRenderer h in halos) { if (h != null) Destroy(h.gameObject); }
        }
    }
}
