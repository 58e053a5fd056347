/*
 * Gathers swords one at a time on the owning client and fires them all when the player blocks.
 * Update raises the count each Interval up to MaxSwords. The owner's count changes from Update,
 * OwnerAdd and the auto unfold go through FateTraceCount, which runs locally and is sent to other
 * clients so each one draws the same orbit. OnBlock fires a volley of the held swords at a chosen
 * target and adds a second volley when two other effect components are present. With the marker
 * component and a full set, it also opens a timed field through FateUbwUnfold. Draw lays out
 * sprite pairs around the player each frame.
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
    // Trace On! — over time traced swords gather in orbit around you; each block
    // fires them at the enemy. With Unlimited Blade Works: a full set unfolds the
    // blade field. With Sword Barrel and Babylon Gate: every traced sword ALSO fires
    // a portal blade.
    public class FateTraceEffect : BlockTechnique
    {
        /// <summary>
        /// Swords currently held. Update trims this value to MaxSwords on every client.
        /// </summary>
        internal int count;
        private float timer, nextUnfold;
        private readonly List<SpriteRenderer> swords = new List<SpriteRenderer>();
        private readonly List<SpriteRenderer> glows = new List<SpriteRenderer>();
        private readonly List<float> born = new List<float>();

        internal bool HasUbw => GetComponent<FateUbwEffect>() != null;
        internal bool HasBarrel => GetComponent<FateSwordBarrelEffect>() != null && GetComponent<FateBabylonEffect>() != null;
        // Extra copies stack: each extra copy adds sword cap + charge speed.
        private int ExtraCopies => Mathf.Max(0, Copies.Of<FateTraceEffect>(player) - 1);
        /// <summary>
        /// Example: TrMax 5, UbwExtraMax 2 with the marker, per-copy 1 and three copies give 5 + 2
        /// + 2 = 9, then clamped to 1..12.
        /// </summary>
        internal int MaxSwords => Mathf.Clamp(FateCfg.TrMax.Value + (HasUbw ? Mathf.Max(0, FateCfg.UbwExtraMax.Value) : 0)
                                              + Mathf.Max(0, FateCfg.TrMaxPerCopy.Value) * ExtraCopies, 1, 12);
        /// <summary>
        /// Example: interval 2 s, trace speed 2, per-copy 0.5 and two copies give 2 / 2 / 1.5 ≈
        /// 0.67 s per sword.
        /// </summary>
        private float Interval => Mathf.Max(0.1f, FateCfg.TrInterval.Value)
            / (HasUbw ? Mathf.Max(0.1f, FateCfg.UbwTraceSpeed.Value) : 1f)
            / (1f + Mathf.Max(0f, FateCfg.TrSpeedPerCopy.Value) * ExtraCopies);

        /// <summary>
        /// Owner only: count 7, cap 8 and k 3 give 8, and a full set ignores the call.
        /// </summary>
        internal void OwnerAdd(int k)
        {
            if (!IsLocal || !Alive || k <= 0 || count >= MaxSwords) return;
            int c = Mathf.Min(MaxSwords, count + k);
            FateTraceCount(player.playerID, c);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(FateTraceEffect), nameof(FateTraceCount), player.playerID, c);
        }

        protected override void Awake()
        {
            base.Awake();
            // The registry lets the static ResetAll reach each instance, and OnDestroy removes it.
            FateRegistry<FateTraceEffect>.All.Add(this);
        }

        /// <summary>
        /// A zero nextUnfold makes the next unfold available at once.
        /// </summary>
        internal static void ResetAll() => FateRegistry<FateTraceEffect>.ForEach(t => { t.count = 0; t.timer = 0f; t.nextUnfold = 0f; });

        protected override void OnBlock()
        {
            if (!IsLocal || !Alive || count <= 0) return;
            Vector2 origin = transform.position, fallbackAim = AimOwner();
            Vector2 target = FateAim.Target(player, origin, fallbackAim, Mathf.Max(4f, FateCfg.GbRange.Value), 10f);
            // Decided before the volley, from the count held at the moment of blocking.
            bool unfold = HasUbw && count >= MaxSwords && Time.time >= nextUnfold;
            int k = count;
            FateBlades.Volley(player, FateBlades.Traced, origin, target, k, FateBlades.NewSeed());
            FateLog.Once("trace", $"Trace On: fired {k} traced swords.");
            // Sword Barrel: every traced sword portals in an additional sword fired the same way.
            if (HasBarrel)
            {
                // The clamp caps the portal volley at 12.
                FateBlades.Volley(player, FateBlades.Babylon, origin, target, Mathf.Clamp(k, 1, 12), FateBlades.NewSeed());
                FateLog.Once("barrel", $"Sword Barrel: {k} traced swords + {k} portal blades.");
            }
            if (unfold) { OwnerUnfold(origin); FateLog.Once("ubw", "Unlimited Blade Works unfolded by block."); }
        }

        private void OwnerUnfold(Vector2 origin)
        {
            float sec = Mathf.Max(0.5f, FateCfg.UbwSeconds.Value);
            // The cooldown spans the field's life plus the auto cooldown, so 6 s and 4 s allow the
            // next unfold 10 s later. Block and auto unfolds share this cooldown.
            nextUnfold = Time.time + sec + Mathf.Max(0f, FateCfg.UbwAutoCooldown.Value);
            FateUbwUnfold(player.playerID, origin.x, origin.y, sec);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(FateTraceEffect), nameof(FateUbwUnfold), player.playerID, origin.x, origin.y, sec);
        }

        // Unlimited Blade Works: a full set of swords unfolds on its own once the cooldown allows.
        private void OwnerAutoUnfold()
        {
            OwnerUnfold(transform.position);
            // The auto unfold empties the set on every client.
            FateTraceCount(player.playerID, 0);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(FateTraceEffect), nameof(FateTraceCount), player.playerID, 0);
            timer = 0f;
            FateLog.Once("ubwauto", $"Unlimited Blade Works unfolded on its own (full set of {MaxSwords}).");
        }

        /// <summary>
        /// Resets locally without an RPC.
        /// </summary>
        internal void OnLaunched() { count = 0; timer = 0f; }

        private void Update()
        {
            if (data == null) return;
            // Charging runs only on the owner while alive, in play and below the cap. A full set
            // holds the timer.
            if (IsLocal && Alive && data.isPlaying && count < MaxSwords)
            {
                timer += Time.deltaTime;
                if (timer >= Interval)
                {
                    timer = 0f;
                    int c = count + 1;
                    FateTraceCount(player.playerID, c);
                    if (Players.Networked) NetworkingManager.RPC_Others(typeof(FateTraceEffect), nameof(FateTraceCount), player.playerID, c);
                }
            }
            // The cap can drop, for example when a config value shrinks, so each client trims
            // count itself.
            if (count > MaxSwords) count = MaxSwords;
            if (IsLocal && Alive && data.isPlaying && HasUbw && FateCfg.UbwAuto.Value && count >= MaxSwords && Time.time >= nextUnfold)
                OwnerAutoUnfold();
            Draw();
        }

        [UnboundRPC]
        public static void FateTraceCount(int playerID, int count)
        {
            // Runs on every client. An unknown player, or one without this component, is ignored.
            var p = Players.ById(playerID);
            var fx = p != null ? p.GetComponent<FateTraceEffect>() : null;
            if (fx == null) return;
            int old = fx.count;
            // Negative counts become zero. The cap is enforced later in Update.
            fx.count = Mathf.Max(0, count);
            if (fx.count > old && BodyVisibility.Visible(p))
                Sfx.Play("fate_trace", 0.25f, UnityEngine.Random.Range(0.95f, 1.1f));
        }

        [UnboundRPC]
        public static void FateUbwUnfold(int playerID, float ox, float oy, float seconds)
        {
            var p = Players.ById(playerID);
            // A dead or missing player spawns no field.
            if (p == null || p.data == null || p.data.dead) return;
            FateUbwField.Spawn(p, new Vector2(ox, oy), seconds);
        }

        // ---- orbit rendering ---------------------------------------------------

        private void Draw()
        {
            bool show = count > 0 && data.isPlaying && BodyVisibility.Visible(player);
            int cap = MaxSwords;
            // Sprite pairs grow with the cap and never shrink. Slots at or past count are hidden.
            while (swords.Count < cap)
            {
                glows.Add(Fx.MakeSprite("OV_FateTraceGlow", Visuals.GlowSprite, Color.clear, 14));
                swords.Add(Fx.MakeSprite("OV_FateTraceSword", FateSprites.Blade(2), Color.white, 15));
                born.Add(-10f);
            }
            // The orbit radius follows the player's scale, with a 0.8 floor.
            float radius = Mathf.Max(0.8f, Mathf.Abs(transform.lossyScale.x));
            Vector2 me = transform.position;
            bool full = count >= cap;
            for (int i = 0; i < swords.Count; i++)
            {
                var sr = swords[i]; var g = glows[i];
                // Resetting born to -10 makes a reappearing sword replay its 0.35 s grow-in.
                if (!show || i >= count) { sr.enabled = g.enabled = false; born[i] = -10f; continue; }
                if (born[i] < 0f) born[i] = Time.time;
                sr.enabled = g.enabled = true;
                float age = Mathf.Clamp01((Time.time - born[i]) / 0.35f);
                Vector2 pos = FateBlades.TraceSlot(me, radius, i, cap);
                pos += new Vector2(0f, 0.08f * Mathf.Sin(Time.time * 2.4f + i));
                Vector2 d = (pos - me).normalized;
                float rot = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
                // Length grows from 0.7 to 1.0 of 1.25 × radius, so at radius 1 it goes from 0.875
                // to 1.25.
                float len = 1.25f * radius * (0.7f + 0.3f * age);
                Vector2 center = pos + d * len * 0.5f;
                sr.transform.position = new Vector3(center.x, center.y, 0f);
                sr.transform.rotation = Quaternion.Euler(0f, 0f, rot);
                sr.transform.localScale = new Vector3(len, len, 1f);
                sr.color = Color.Lerp(new Color(0.5f, 0.85f, 1f, 0.6f), Color.white, age);
                // glow
                g.transform.position = new Vector3(pos.x, pos.y, 0f);
                // A full set pulses between 1.15 and 1.45 times the length.
                float pulse = len * (full ? 1.3f + 0.15f * Mathf.Sin(Time.time * 8f) : 1f);
                g.transform.localScale = new Vector3(pulse, pulse, 1f);
                Color accent = (full && HasUbw) ? new Color(1f, 0.45f, 0.2f, 1f) : FateColors.TraceBlue;
                // Alpha starts high and settles: a new sword in a partial set goes from 0.7 to
                // 0.3, and in a full set from 0.95 to 0.55.
                g.color = FateColors.A(accent, (full ? 0.55f : 0.3f) + 0.4f * (1f - age));
            }
        }

        private void OnDisable()
        {
            // The sprites are separate objects, so disabling the component doesn't hide them by
            // itself.
            foreach (var s in swords) if (s != null) s.enabled = false;
            foreach (var g in glows) if (g != null) g.enabled = false;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            FateRegistry<FateTraceEffect>.All.Remove(this);
            foreach (var s in swords) if (s != null) Destroy(s.gameObject);
            foreach (var g in glows) if (g != null) Destroy(g.gameObject);
        }
    }

    // Unlimited Blade Works — marker: with a full set of Trace On! swords, a block
    // (or the automatic unfold) opens the blade field.
    public class FateUbwEffect : MonoBehaviour { }
}
