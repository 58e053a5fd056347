using OtherverseCards.Core;
using OtherverseCards.Util;
using UnityEngine;

namespace OtherverseCards.Sections.Fate;

/// <summary>
/// The Mana Burst trail: a flash, ring and spark burst where the dash starts,
/// then blue glow blobs and backward sparks following the player for the
/// dash's duration. Visual only, shown on every client, and hidden while the
/// player's body is hidden.
/// </summary>
public class FateManaTrail : MonoBehaviour
{
    private Player player;
    private Vector2 dir;
    private float life, age, timer;

    internal static void Show(Player p, Vector2 dir, float seconds)
    {
        var t = new GameObject("OV_FateManaTrail").AddComponent<FateManaTrail>();
        t.player = p;
        // A zero direction falls back to pointing right so spark directions stay defined.
        t.dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.right;
        t.life = seconds;
        Vector2 at = p.transform.position;
        if (BodyVisibility.Visible(p))
        {
            Fx.Flash(at, 3f, new Color(0.6f, 0.8f, 1f, 0.85f), 0.18f);
            Fx.Ring(at, 0.3f, 3f, FateColors.Sky, 0.25f);
            Fx.Sparks(at, -t.dir, 70f, 10, 6f, 16f, new Color(0.7f, 0.9f, 1f, 1f), 0.3f, 0.12f);
        }
    }

    private void Update()
    {
        age += Time.deltaTime;
        if (player == null || age >= life)
        {
            Destroy(gameObject);
            return;
        }
        if (!BodyVisibility.Visible(player)) return;
        timer -= Time.deltaTime;
        // Emits about every 0.018 s regardless of frame rate, up to one per frame.
        if (timer > 0f) return;
        timer = 0.018f;
        // Effects grow with the player's size but never drop below 0.8x.
        float scale = Mathf.Max(0.8f, Mathf.Abs(player.transform.lossyScale.x));
        Vector2 at = player.transform.position;
        Fx.Spawn(Visuals.GlowSprite, at, 0f, 1.6f * scale, 1.1f * scale, new Color(0.45f, 0.65f, 1f, 0.5f), 0.22f, 12);
        Vector2 side = new Vector2(-dir.y, dir.x);
        Fx.Spark(at - dir * 0.5f * scale + side * Random.Range(-0.4f, 0.4f) * scale,
            -dir * Random.Range(8f, 16f) + side * Random.Range(-3f, 3f),
            0.13f, new Color(0.75f, 0.9f, 1f, 1f), 0.25f, 13);
    }
}
