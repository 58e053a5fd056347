/*
 * The owner's client handles Monowire's block. It traces a lash from near the body along the aim
 * until it meets terrain or the reach limit, then damages and drags each hittable, non-blocking
 * enemy near that line. It then runs RPCA_ErWire locally and sends it to the other clients, which
 * cut bullets along the lash, play the sound and spawn an ErWireFx. That effect animates the lash
 * out and back over 0.29 s and then destroys itself.
 */
using OtherverseCards.Core;
using OtherverseCards.Util;
using UnboundLib;
using UnityEngine;

namespace OtherverseCards.Sections.Edgerunners
{
    /// <summary>
    /// Block: a whip-like monofilament lash that draws in cursor direction. It stops on
    /// terrain, catches bullets along the edge, and drags enemies in.
    /// </summary>
    public class ErMonowire : BlockTechnique
    {
        internal const string CardName = "Monowire";

        protected override void OnBlock()
        {
            if (!IsLocal || !Alive) return;

            Vector2 aim = AimOwner();
            Vector2 from = transform.position;
            float phantomRadius = Players.Radius(player) * 0.8f;
            Vector2 ignored;
            // The lash starts 0.8 body radii along the aim, or 0.06 short of terrain that is
            // closer than that, so it does not start inside a wall. For example, radius 1 with a
            // wall at 0.5 gives a start of 0.44.
            float attachDist = Technique.CastTerrain(from, aim, phantomRadius, out ignored);
            Vector2 start = from + aim * (attachDist < phantomRadius ? Mathf.Max(0f, attachDist - 0.06f) : phantomRadius);
            float reach = Mathf.Max(1f, ErConfig.WireReach.Value);
            float length = Technique.CastTerrain(start, aim, reach, out ignored);
            Vector2 end = start + aim * length;

            int landed = 0;
            if (PlayerManager.instance != null)
            {
                float edge = Mathf.Max(0f, ErConfig.WireWidth.Value);
                foreach (Player p in PlayerManager.instance.players)
                {
                    if (!ErNet.Hittable(player, p)) continue;
                    Vector2 pos = p.transform.position;
                    // A target is hit when its center lies within its radius plus the edge width
                    // of the segment; blockers are skipped only after this test.
                    if (ErMelee.SegmentDistance(pos, start, end) > Players.Radius(p) + edge) continue;
                    if (ErNet.Blocking(p)) continue;

                    var health = p.data.healthHandler;
                    Vector2 dragTo = from - pos;
                    float dragDist = dragTo.magnitude;
                    // The drag points back toward the caster, tilted upward; a target almost on
                    // top of the caster is pushed against the aim instead.
                    Vector2 dragDir = (dragDist > 0.01f ? dragTo / dragDist : -aim) + Vector2.up * 0.25f;
                    // The pull runs from 35 percent of WirePull at the caster to full at the
                    // reach: 4 units away with a reach of 8 gives 0.675 × WirePull.
                    float pull = Mathf.Lerp(0.35f, 1f, Mathf.Clamp01(dragDist / reach)) * Mathf.Max(0f, ErConfig.WirePull.Value);
                    if (health != null)
                        health.CallTakeDamage(aim * ErMelee.Damage(player, ErConfig.WireDamage.Value), pos, null, player, true);
                    ErNet.Knock(p, dragDir.normalized * pull, 0.45f);
                    landed++;
                }
            }

            // The direct call plus the send to the others means every client, the shooter
            // included, runs the same cut, sound and effect from the same endpoints and hit count.
            RPCA_ErWire(player.playerID, start.x, start.y, end.x, end.y, landed);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(ErMonowire), nameof(RPCA_ErWire), new object[]
                {
                    player.playerID, start.x, start.y, end.x, end.y, landed
                });
            ErLog.First("wire", "Monowire lash fired for the first time (length " + length.ToString("0.0") +
                ", " + landed + " enemies caught).");
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void RPCA_ErWire(int playerID, float sx, float sy, float ex, float ey, int landed)
        {
            Player p = Players.ById(playerID);
            Vector2 from = new Vector2(sx, sy);
            Vector2 to = new Vector2(ex, ey);
            // The capsule radius is a fixed 0.5, independent of WireWidth.
            if (Bullets.EraseInCapsule(from, to, 0.5f, p, ErColors.Lime) > 0)
                ErLog.First("wirecut", "Monowire cut an enemy bullet for the first time.");
            Sfx.Play("er_wire", 0.9f, Random.Range(0.95f, 1.08f), 0f);
            // The sound plays even when the owner is hidden; only the visual is skipped, and a
            // null owner still gets it.
            if (p != null && !BodyVisibility.Visible(p)) return;
            new GameObject("OV_ErWire").AddComponent<ErWireFx>().Init(p, from, to, landed > 0);
        }
    }

    /// <summary>Cosmetic monofilament whip. Local-only; never simulated.</summary>
    public class ErWireFx : MonoBehaviour
    {
        /// <summary>
        /// Phases in seconds: out 0.07, held 0.06, back 0.16.
        /// </summary>
        const int Segments = 18;
        const float Out = 0.07f;
        const float Hold = 0.06f;
        const float Back = 0.16f;

        Player owner;
        Vector2 start, end;
        float age, phase;
        bool landed, sparked;
        readonly SpriteRenderer[] core = new SpriteRenderer[Segments];
        readonly SpriteRenderer[] glow = new SpriteRenderer[Segments];

        internal void Init(Player p, Vector2 a, Vector2 b, bool hit)
        {
            owner = p; start = a; end = b; landed = hit;
            phase = Random.Range(0f, 6f);
            for (int i = 0; i < Segments; i++)
            {
                glow[i] = Fx.MakeSprite("OV_ErWireGlow", Fx.BeamSprite, ErColors.A(ErColors.Lime, 0.45f), 16);
                core[i] = Fx.MakeSprite("OV_ErWire", Fx.BeamSprite, new Color(0.9f, 1f, 0.85f, 1f), 17);
            }
            // Running Update here places the segments in the same frame they are created.
            Update();
        }

        void Update()
        {
            age += Time.deltaTime;
            float life = Out + Hold + Back;
            if (age >= life)
            {
                Destroy(gameObject);
                return;
            }

            // Tether opens from the player's shoulder, not their belly button.
            Vector2 anchor = owner != null && owner.gameObject.activeInHierarchy
                ? (Vector2)owner.transform.position + (start - (Vector2)owner.transform.position).normalized * 0.5f
                : start;

            // The tip goes 0→1 over Out, holds, then returns over Back; at age 0.2 it sits 1 −
            // 0.07/0.16 ≈ 0.56 of the way.
            float extend = age < Out ? age / Out : (age < Out + Hold ? 1f : 1f - (age - Out - Hold) / Back);
            extend = Mathf.Clamp01(extend);
            Vector2 tip = Vector2.Lerp(anchor, end, extend);

            // Sparks where the filament grabbed the far end.
            if (!sparked && age >= Out)
            {
                sparked = true;
                Fx.Flash(end, landed ? 1.8f : 1.1f, ErColors.A(ErColors.Lime, 0.9f), 0.12f);
                Fx.Sparks(end, anchor - end, 120f, landed ? 12 : 6, 5f, 12f, ErColors.Lime, 0.25f, 0.1f);
            }

            // Extend fast, then whip back. A sine bow runs down the line, unwinding
            // toward the tip - the look of a filament peeling off a reel.
            Vector2 dir = tip - anchor;
            Vector2 normal = dir.sqrMagnitude > 0.0001f ? new Vector2(-dir.y, dir.x).normalized : Vector2.up;
            // The bow falls from 0.5 to 0.05 by 0.13 s, and sin(uπ) pins the wobble to zero at
            // both ends, so the tip sits exactly on the computed point.
            float bow = 0.45f * (1f - Mathf.Clamp01(age / 0.13f)) + 0.05f;
            float fade = age > Out + Hold ? 1f - (age - Out - Hold) / Back : 1f;
            Vector2 prev = anchor;
            for (int i = 0; i < Segments; i++)
            {
                float u = (i + 1f) / Segments;
                float wob = Mathf.Sin(u * Mathf.PI * 3f + phase + age * 40f) * bow * Mathf.Sin(u * Mathf.PI);
                Vector2 p1 = anchor + dir * u + normal * wob;
                Fx.Stretch(glow[i], prev, p1, 0.26f);
                Fx.Stretch(core[i], prev, p1, 0.08f);
                glow[i].color = ErColors.A(ErColors.Lime, 0.45f * fade);
                core[i].color = new Color(0.9f, 1f, 0.85f, fade);
                prev = p1;
            }
        }

        void OnDestroy()
        {
            for (int i = 0; i < Segments; i++)
            {
                if (core[i] != null) Destroy(core[i].gameObject);
                if (glow[i] != null) Destroy(glow[i].gameObject);
            }
        }
    }
}
