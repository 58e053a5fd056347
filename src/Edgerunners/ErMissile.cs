/*
 * Steers and moves a homing projectile each frame, and keeps every live instance in a shared
 * static list so that copies can be found by owner and id, or all removed at once. Init must run
 * first: it stores the owner, id, target and heading, builds the sprites and registers the
 * instance. Every client runs the steering, movement and smoke. Only the client whose owner is
 * local decides on detonation. Other copies remove themselves one second after their life ends.
 */
using System.Collections.Generic;
using OtherverseCards.Core;
using OtherverseCards.Util;
using UnboundLib;
using UnityEngine;

namespace OtherverseCards.Sections.Edgerunners;

/// <summary>Homing missile. Every client turns it toward its target up to the configured turn rate
///  and moves it along a terrain cast. On the client that owns it, a terrain hit, the end of its life
///  or a player hit triggers the detonation, which is then sent to all other clients.</summary>
public class ErMissile : MonoBehaviour
{
    /// <summary>
    /// Init adds to this list and OnDestroy removes from it, so destroyed missiles leave the list
    /// on their own.
    /// </summary>
    private static readonly List<ErMissile> Live = new List<ErMissile>();

    private Player owner;
    private Player target;
    private int id;
    private Vector2 dir;
    private float age;
    private float smoke;
    private bool done;
    private SpriteRenderer body;
    private SpriteRenderer glow;

    internal void Init(Player owner, int missileId, Player target, Vector2 dir)
    {
        this.owner = owner;
        this.id = missileId;
        this.target = target;
        this.dir = dir;

        var sprite = Fx.Sprite("er_missile", 0.5f, 0.5f);
        glow = Fx.MakeSprite("OV_ErMissileGlow", Visuals.GlowSprite, ErColors.A(ErColors.Yellow, 0.7f), 16, transform);
        glow.transform.localScale = Vector3.one * 0.9f;
        body = Fx.MakeSprite("OV_ErMissileBody", sprite ?? Visuals.DotSprite, sprite != null ? Color.white : ErColors.Chrome, 17, transform);
        body.transform.localScale = sprite != null ? Vector3.one * 0.75f : new Vector3(0.45f, 0.2f, 1f);

        Live.Add(this);
        Orient();
    }

    internal static void Remove(Player owner, int missileId)
    {
        // The loop runs over a copy, so the list may change while missiles are being killed.
        foreach (var m in Live.ToArray())
            if (m != null && m.owner == owner && m.id == missileId) m.Kill();
    }

    internal static void ClearAll()
    {
        foreach (var m in Live.ToArray()) if (m != null) m.Kill();
        Live.Clear();
    }

    private void Kill()
    {
        // Setting done first stops Update from acting again before Unity finishes the deferred
        // destroy.
        done = true;
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        Live.Remove(this);
    }

    private void Orient()
    {
        if (body != null) body.transform.localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);
    }

    private void Update()
    {
        if (done) return;
        var dt = TimeHandler.deltaTime;
        // When no time passes, the missile neither ages, steers nor moves.
        if (dt <= 0f) return;
        age += dt;
        if (owner == null) { Kill(); return; }

        bool flyer = owner.data != null && Players.IsLocal(owner.data);
        float life = Mathf.Max(0.3f, ErConfig.PlsLife.Value);

        // Homing begins only after 0.15 s and only toward a target that is alive and active;
        // otherwise the heading is kept.
        if (age > 0.15f && target != null && target.data != null && !target.data.dead && target.gameObject.activeInHierarchy)
        {
            var to = (Vector2)target.transform.position - (Vector2)transform.position;
            if (to.sqrMagnitude > 0.01f)
            {
                var err = Vector2.SignedAngle(dir, to);
                // PlsTurn is in degrees per second. At 180 and a dt of 0.02 the cap is 3.6°, so a
                // 90° error turns the heading by only 3.6° this frame.
                var max = Mathf.Max(0f, ErConfig.PlsTurn.Value) * dt;
                var a = Mathf.Clamp(err, -max, max) * Mathf.Deg2Rad;
                var c = Mathf.Cos(a);
                var s = Mathf.Sin(a);
                dir = new Vector2(dir.x * c - dir.y * s, dir.x * s + dir.y * c).normalized;
            }
        }
        Orient();

        var step = Mathf.Max(1f, ErConfig.PlsSpeed.Value) * dt;
        var center = (Vector2)transform.position;
        // The cast reaches 0.2 past this frame's step, and any shorter result counts as a hit. The
        // missile then stops 0.1 short of it: with a step of 0.5 and a hit at 0.4, it moves 0.3.
        var hitT = Technique.CastTerrain(center, dir, step + 0.2f, out _);
        bool hitWorld = hitT < step + 0.2f;
        var next = center + dir * (hitWorld ? Mathf.Max(0f, hitT - 0.1f) : step);
        transform.position = new Vector3(next.x, next.y, 0f);

        smoke -= dt;
        if (smoke <= 0f)
        {
            smoke = 0.025f;
            Fx.Spark(center - dir * 0.2f, -dir * UnityEngine.Random.Range(1f, 3f) + UnityEngine.Random.insideUnitCircle, 0.1f,
                UnityEngine.Random.value < 0.5f ? ErColors.A(ErColors.Yellow, 0.8f) : new Color(0.7f, 0.7f, 0.75f, 0.6f), 0.3f, 17);
        }
        if (glow != null) glow.transform.localScale = Vector3.one * (0.8f + 0.2f * Mathf.Sin(Time.time * 40f));

        if (!flyer)
        {
            // Copies on other clients wait one second past their life, then remove themselves.
            if (age > life + 1f) Kill();
            return;
        }

        bool boom = hitWorld || age >= life;
        if (!boom && PlayerManager.instance != null)
            foreach (var p in PlayerManager.instance.players)
                if (ErNet.Hittable(owner, p) && Bullets.DistanceToSegment(p.transform.position, center, next) <= Players.Radius(p) + 0.35f)
                {
                    boom = true;
                    break;
                }
        if (!boom) return;

        // The boom runs locally at the final position, then goes to the other clients with the
        // same owner, id and coordinates.
        done = true;
        ErLauncher.RPCA_ErMissileBoom(owner.playerID, id, next.x, next.y);
        if (Players.Networked) NetworkingManager.RPC_Others(typeof(ErLauncher), nameof(ErLauncher.RPCA_ErMissileBoom), owner.playerID, id, next.x, next.y);
    }
}
