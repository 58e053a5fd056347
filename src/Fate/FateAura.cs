/*
 * Keeps a pulsing glow and a rotating ring attached to a player for a set time, with one aura per
 * tag. Show either creates the child object and its two sprites, or extends an existing aura that
 * has the same tag. Update then fades and scales it, hides both sprites while the player's body is
 * hidden, and finally destroys it.
 */
using OtherverseCards.Core;
using OtherverseCards.Util;
using UnityEngine;

namespace OtherverseCards.Sections.Fate
{
    /// <summary>
    /// Coloured glow with a spinning ring parented to the player, used e.g. for
    /// Avalon's invulnerability. Auto-destroys.
    /// </summary>
    public class FateAura : MonoBehaviour
    {
        private Player player;
        private SpriteRenderer glow;
        private SpriteRenderer ring;
        private Color color;
        private float life;
        private float age;
        private float size;
        private string tag_;

        /// <summary>One glow instance per tag per player; re-showing restarts the timer.</summary>
        internal static void Show(Player p, string tag, Color c, float seconds, float size = 2.6f)
        {
            if (p == null || seconds <= 0f) return;
            foreach (FateAura existing in p.GetComponentsInChildren<FateAura>(true))
            {
                if (existing != null && existing.tag_ == tag)
                {
                    // The remaining time becomes the larger of what was left and the new duration,
                    // then age restarts. For example, life 3, age 2 and seconds 2 give life 2.
                    // Colour and size keep their first values.
                    existing.life = Mathf.Max(existing.life - existing.age, seconds);
                    existing.age = 0f;
                    return;
                }
            }
            GameObject go = new GameObject("OV_FateAura_" + tag);
            go.transform.SetParent(p.transform, false);
            FateAura aura = go.AddComponent<FateAura>();
            aura.player = p;
            aura.tag_ = tag;
            aura.color = c;
            aura.life = seconds;
            aura.size = size;
            aura.glow = Fx.MakeSprite("OV_FateAuraGlow", Visuals.GlowSprite, c, 12, go.transform);
            aura.ring = Fx.MakeSprite("OV_FateAuraRing", Fx.RingSprite, c, 13, go.transform);
        }

        private void Update()
        {
            age += Time.deltaTime;
            if (player == null || age >= life)
            {
                Destroy(gameObject);
                return;
            }
            bool visible = BodyVisibility.Visible(player);
            glow.enabled = ring.enabled = visible;
            if (!visible) return;
            // The aura fades in over the first 0.1 s and out over the last 0.3 s. With life 2 and
            // age 1.85 the factor is 0.5.
            float fade = Mathf.Clamp01((life - age) / 0.3f) * Mathf.Clamp01(age / 0.1f);
            float parent = Mathf.Abs(player.transform.lossyScale.x);
            float s = size * Mathf.Max(0.8f, parent) * (1f + 0.06f * Mathf.Sin(age * 9f));
            // Dividing by the parent's scale cancels it, so the world size is s. The aura follows
            // the player's size but never drops below 0.8 × size.
            float inv = 1f / Mathf.Max(0.01f, parent);
            glow.transform.localScale = new Vector3(s * inv, s * inv, 1f);
            glow.color = FateColors.A(color, color.a * 0.35f * fade);
            float rs = s * 0.75f * inv * (1f + 0.1f * Mathf.Sin(age * 5f + 1f));
            ring.transform.localScale = new Vector3(rs, rs, 1f);
            ring.transform.localRotation = Quaternion.Euler(0f, 0f, age * 90f);
            ring.color = FateColors.A(color, color.a * 0.7f * fade);
        }
    }
}
