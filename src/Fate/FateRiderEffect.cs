/*
 * Tracks a player's speed each frame and tramples enemies it touches while moving fast. Update
 * estimates velocity, zeroes implausible jumps, smooths the result and compares both the raw and
 * the smoothed speed with the configured threshold. On the owning client, a fast enough raw speed
 * runs TryTrample. TryTrample damages and launches each enemy in contact at most once per
 * cooldown, plays the hit effects through FateRiderTrample locally and sends the same call to
 * other clients. The smoothed speed decides whether Draw shows a spinning wheel, glow and sparks
 * under the player.
 */
using System.Collections.Generic;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using OtherverseCards.Cards;
using OtherverseCards.Core;
using OtherverseCards.Util;

namespace OtherverseCards.Sections.Fate
{
    // Rider Class — while dashing fast, anything in the path is run down once
    // (per cooldown). Extra copies scale the trample damage up.
    // A clockwork wheel rolls at the owner's feet while riding.
    public class FateRiderEffect : Technique
    {
        /// <summary>
        /// Keyed by enemy playerID, each value is the Time.time before which that enemy can't be
        /// trampled again. Only ResetAll clears entries.
        /// </summary>
        private readonly Dictionary<int, float> nextAllowed = new Dictionary<int, float>();
        private SpriteRenderer wheel, glow;
        private Vector2 lastPos;
        private float speedSmooth, nextSpark, spin;

        internal static void ResetAll()
        {
            // FindObjectsOfType skips inactive objects, so components on them keep their
            // cooldowns.
            foreach (var r in FindObjectsOfType<FateRiderEffect>()) r.nextAllowed.Clear();
        }

        private void Update()
        {
            if (data == null) return;
            float dt = Time.deltaTime;
            Vector2 pos = transform.position;
            Vector2 vel;
            // The owner reads the physics velocity by reflection. Other clients estimate it from
            // the position change since the previous frame.
            if (IsLocal && FateNet.VelocityField != null && data.playerVel != null)
                vel = (Vector2)FateNet.VelocityField.GetValue(data.playerVel);
            else
                vel = dt > 0f ? (pos - lastPos) / dt : Vector2.zero;
            lastPos = pos;
            float spd = vel.magnitude;
            // For example, a 4-unit jump in a 0.016 s frame reads as 250 units per second and is
            // zeroed.
            if (spd > 200f) spd = 0f;               // a jump that fast is not movement
            // At 60 fps the factor is 0.2, so each frame closes a fifth of the gap and brief
            // spikes barely move the smoothed value.
            speedSmooth = Mathf.Lerp(speedSmooth, spd, Mathf.Clamp01(dt * 12f));

            float threshold = Mathf.Max(0f, FateCfg.RdSpeed.Value);
            bool riding = Alive && speedSmooth >= threshold;
            // Trampling uses the raw speed so it reacts at once, while the wheel waits for the
            // smoothed speed to catch up.
            if (IsLocal && Alive && spd >= threshold) TryTrample(vel);
            Draw(riding, vel);
        }

        // ---- trample ---------------------------------------------------------

        private void TryTrample(Vector2 vel)
        {
            if (PlayerManager.instance == null) return;
            Vector2 me = transform.position;
            float myRadius = Players.Radius(player);
            Vector2 heading = vel.sqrMagnitude > 0.01f ? vel.normalized : Vector2.right;
            foreach (var who in PlayerManager.instance.players)
            {
                if (!FateAim.IsEnemy(player, who)) continue;
                if (nextAllowed.TryGetValue(who.playerID, out float until) && Time.time < until) continue;
                if (((Vector2)who.transform.position - me).magnitude > myRadius + Players.Radius(who) + 0.25f) continue;
                // The cooldown is stamped before the block check, so a blocked contact also uses
                // it up. The cooldown has a floor of 0.2 s.
                nextAllowed[who.playerID] = Time.time + Mathf.Max(0.2f, FateCfg.RdCooldown.Value);

                bool blocked = who.data.block != null && who.data.block.IsBlocking();
                // A heading straight to the right gives roughly (0.85, 0.53), about 32 degrees
                // above horizontal.
                Vector2 kn = (heading * 0.8f + Vector2.up * 0.5f).normalized;
                if (!blocked)
                {
                    var hh = who.data.healthHandler;
                    // Extra copies scale the damage up.
                    float dmg = Mathf.Max(0f, FateCfg.RdDamage.Value)
                                * (1f + Mathf.Max(0f, FateCfg.RdDamagePerCopy.Value) * (Copies.Of<FateRiderEffect>(player) - 1));
                    // Example: damage 20, per-copy 0.5 and three copies give 20 × (1 + 0.5 × 2) =
                    // 40.
                    if (hh != null) hh.CallTakeDamage(kn * dmg, who.transform.position, null, player, true);
                    FateNet.Launch(who, kn * Mathf.Max(0f, FateCfg.RdLaunch.Value), 0.45f, false);
                }
                Vector2 mid = Vector2.Lerp(me, who.transform.position, 0.5f);
                // Called directly because RPC_Others reaches only the other clients.
                FateRiderTrample(player.playerID, mid.x, mid.y, kn.x, kn.y, blocked);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(FateRiderEffect), nameof(FateRiderTrample),
                        player.playerID, mid.x, mid.y, kn.x, kn.y, blocked);
                FateLog.Once("rider", $"Rider Class: first trample (player {who.playerID}, blocked {blocked}).");
            }
        }

        [UnboundRPC]
        public static void FateRiderTrample(int playerID, float x, float y, float dx, float dy, bool blocked)
        {
            Vector2 at = new Vector2(x, y), dir = new Vector2(dx, dy);
            // A blocked hit gets a quieter sound, a smaller flash and ring, fewer sparks and no
            // shake.
            Sfx.Play("fate_trample", blocked ? 0.6f : 0.95f, UnityEngine.Random.Range(0.95f, 1.06f));
            Fx.Flash(at, blocked ? 1.6f : 3f, FateColors.A(FateColors.Gold, 0.85f), 0.16f);
            Fx.Ring(at, 0.3f, blocked ? 2.0f : 3.4f, FateColors.PaleGold, 0.3f);
            Fx.Sparks(at, dir, 90f, blocked ? 6 : 14, 5f, 13f, FateColors.Gold, 0.30f, 0.13f);
            if (!blocked) Fx.Shake(dir * 1.2f);
        }

        // ---- clockwork wheel rendering ---------------------------------------

        private void Draw(bool riding, Vector2 vel)
        {
            bool show = riding && BodyVisibility.Visible(player);
            if (show && wheel == null)
            {
                // Created on first show without a parent, so the sprites are placed in world space
                // each frame and destroyed in OnDestroy.
                glow = Fx.MakeSprite("OV_FateRiderGlow", Visuals.GlowSprite, FateColors.A(FateColors.Gold, 0.3f), 11);
                wheel = Fx.MakeSprite("OV_FateRiderWheel", Fx.Sprite("fate_wheel") ?? FateSprites.Gear, Color.white, 12);
            }
            if (wheel == null) return;
            wheel.enabled = glow.enabled = show;
            if (!show) return;
            float r = Players.Radius(player);
            Vector2 under = (Vector2)transform.position + Vector2.down * r * 0.55f;
            float dir = vel.x >= 0f ? -1f : 1f;                 // rolls the way it's dashing
            // The wheel turns 540 degrees per second, and the negative z rotation turns it
            // clockwise when dashing right.
            spin += Time.deltaTime * 540f * dir;
            wheel.transform.position = new Vector3(under.x, under.y, 0f);
            wheel.transform.rotation = Quaternion.Euler(0f, 0f, spin);
            wheel.transform.localScale = Vector3.one * r * 2.2f;
            wheel.color = new Color(1, 1, 1, 0.85f);
            glow.transform.position = wheel.transform.position;
            glow.transform.localScale = Vector3.one * r * 4f;
            // friction sparks
            if (Time.time >= nextSpark)
            {
                nextSpark = Time.time + 0.04f;
                Vector2 back = vel.sqrMagnitude > 0.01f ? -vel.normalized : Vector2.left;
                Fx.Spark(under + back * r * 0.8f, back * Random.Range(2f, 5f) + Vector2.up * Random.Range(0f, 2f),
                    0.12f, Random.value < 0.5f ? FateColors.Gold : FateColors.PaleGold, 0.3f, 13);
            }
        }

        private void OnDisable()
        {
            // The sprites are separate objects, so they are hidden here or they would stay on
            // screen.
            if (wheel != null) wheel.enabled = false;
            if (glow != null) glow.enabled = false;
        }

        private void OnDestroy()
        {
            if (wheel != null) Destroy(wheel.gameObject);
            if (glow != null) Destroy(glow.gameObject);
        }
    }
}
