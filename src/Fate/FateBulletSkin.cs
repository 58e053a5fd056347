/*
 * Keeps a set of sprites placed on a projectile every frame, and can emit sparks behind it. On
 * gives each bullet at most one skin. Add creates a sprite and places it at once, and Trail turns
 * the sparks on. LateUpdate moves each sprite to the bullet's position with z set to 0, turns it
 * to the last flight direction if it is aligned, and scales it by a shared pulse. Disabling the
 * skin hides its sprites, and destroying it destroys them.
 */
using System.Collections.Generic;
using OtherverseCards.Core;
using UnityEngine;

namespace OtherverseCards.Sections.Fate;

/// <summary>
/// Sprites that follow a projectile in world space (not parented, so the
/// bullet's own scale does not touch them), optionally turned along its
/// flight direction and pulsing, plus an optional spark trail.
/// </summary>
public class FateBulletSkin : MonoBehaviour
{
    private readonly List<Part> parts = new List<Part>();
    private MoveTransform move;
    private Color trail;
    private float trailEvery, trailTimer;
    /// <summary>
    /// Starts pointing right, so the angle is 0 and sparks drift left until a velocity is seen.
    /// </summary>
    private Vector2 lastDir = Vector2.right;

    private sealed class Part
    {
        public SpriteRenderer Sr;
        public Color Color;
        public float W, H, Pulse;
        public bool Aligned;
    }

    internal static FateBulletSkin On(GameObject bullet)
    {
        return bullet.GetComponent<FateBulletSkin>() ?? bullet.AddComponent<FateBulletSkin>();
    }

    internal void Add(Sprite sprite, Color c, float w, float h, bool aligned, int order, float pulse = 0.1f)
    {
        if (sprite == null) return;
        var sr = Fx.MakeSprite("OV_FateBulletSkin", sprite, c, order, null);
        parts.Add(new Part { Sr = sr, Color = c, W = w, H = h, Aligned = aligned, Pulse = pulse });
        Place();
    }

    internal void Trail(Color c, float every)
    {
        trail = c;
        // The 0.01 floor keeps the interval positive. While Trail is never called, trailEvery
        // stays 0 and LateUpdate skips sparks.
        trailEvery = Mathf.Max(0.01f, every);
    }

    private void Awake()
    {
        move = GetComponent<MoveTransform>();
    }

    private void LateUpdate()
    {
        Place();
        if (trailEvery <= 0f) return;
        trailTimer -= Time.deltaTime;
        // trailTimer starts at 0, so the first spark comes on the first frame after Trail.
        if (trailTimer > 0f) return;
        trailTimer = trailEvery;
        Fx.Spark(transform.position, -lastDir * Random.Range(1f, 3f) + Random.insideUnitCircle,
            0.1f, trail, 0.25f);
    }

    private void Place()
    {
        // When speed is below 0.1 (squared 0.01), the previous direction is kept, so a slow or
        // stopped bullet keeps its facing.
        if (move != null && ((Vector2)move.velocity).sqrMagnitude > 0.01f) lastDir = ((Vector2)move.velocity).normalized;
        Vector3 p = transform.position;
        float ang = Mathf.Atan2(lastDir.y, lastDir.x) * Mathf.Rad2Deg;
        float k = 1f + Mathf.Sin(Time.time * 30f);
        foreach (var part in parts)
        {
            if (part.Sr == null) continue;
            // Turns sprites back on after OnDisable has hidden them.
            part.Sr.enabled = true;
            part.Sr.transform.position = new Vector3(p.x, p.y, 0f);
            part.Sr.transform.rotation = Quaternion.Euler(0f, 0f, part.Aligned ? ang : 0f);
            // k runs from 0 to 2, so n runs from 1 to 1+Pulse. With Pulse 0.1 and W 2, the width
            // swings between 2.0 and 2.2.
            float n = 1f + part.Pulse * 0.5f * k;
            part.Sr.transform.localScale = new Vector3(part.W * n, part.H * n, 1f);
        }
    }

    private void OnDisable()
    {
        foreach (var part in parts)
            if (part.Sr != null) part.Sr.enabled = false;
    }

    private void OnDestroy()
    {
        foreach (var part in parts)
            if (part.Sr != null) Object.Destroy(part.Sr.gameObject);
        parts.Clear();
    }
}
