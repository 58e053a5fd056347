/*
 * Blocking with the Scissor Blade runs OnBlock on the owning client only. OnBlock checks the
 * cooldown and calls Slash, which works out reach, arc and carve thickness from config and the
 * worn components. Slash then runs KlkRpcSlash locally and sends it to the other clients, and
 * applies damage itself. KlkRpcSlash runs once per client: it plays sound and the KlkSlashFx
 * visual, erases enemy bullets in the arc and carves thin platforms along a fan of capsules. A
 * Kamui combo can queue one echo swing through echoAt, which Update fires later. KlkOverride
 * lashes the nearest reachable enemy on the bearer's client and replays KlkRpcLash everywhere to
 * spawn the KlkLashFx whip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using OtherverseCards.Core;
using OtherverseCards.Util;
using OtherverseCards.Terrain;
using Random = UnityEngine.Random;

namespace OtherverseCards.Sections.KillLaKill
{
    /// <summary>
    /// Scissor Blade unique: blocking swings a slash across a front arc. The slash cuts enemy
    /// bullets out of the air and carves thin platforms in the arc; enemies caught in it take
    /// damage and knockback unless they just blocked. Decapitation, while worn, lengthens and
    /// strengthens the slash and executes wounded foes. With the Kamui Blade worn the swing is a
    /// combo that can awaken Kamui, echo once and send out a wave.
    /// </summary>
    public class KlkScissorBlade : BlockTechnique
    {
        /// <summary>
        /// Time.time before which a block does nothing; 0 lets the next block slash at once.
        /// </summary>
        private float readyAt;
        /// <summary>
        /// Toggled once per slash and sent in the RPC, so every client mirrors the sweep direction
        /// the same way on alternate swings.
        /// </summary>
        private bool swingFlip;
        /// <summary>
        /// 0 means no echo is pending; OnBlock sets it and Update consumes it.
        /// </summary>
        private float echoAt;                 // second sweep of a Kamui combo swing (re-targeted on fire)
        /// <summary>
        /// Damage multiplier that Slash writes and DealDamage reads, so DealDamage is correct only
        /// when called from Slash after this is set.
        /// </summary>
        private float comboDamage = 1f;

        /// <summary>
        /// Checked again at each slash, so adding or removing Decapitation takes effect on the next
        /// swing.
        /// </summary>
        internal static bool IsDecap(Player p) =>
            p != null && p.GetComponent<KlkDecapitation>() != null;

        /// <summary>
        /// Clears the cooldown and any pending echo, so a new battle starts ready and no echo
        /// carries over.
        /// </summary>
        internal void ResetForBattle() { readyAt = 0f; echoAt = 0f; }

        protected override void OnBlock()
        {
            // Only the owner's live client acts; other clients learn of the slash through
            // KlkRpcSlash.
            if (!IsLocal || !Alive || Time.time < readyAt) return;

            // KlkKamui is looked up only when the Kamui Blade is worn, so a combo needs both
            // components.
            var kam = (GetComponent<KlkKamuiBlade>() != null) ? GetComponent<KlkKamui>() : null;
            bool combo = kam != null;
            // TryAwaken is called only on a combo swing, because && short-circuits.
            bool awoke = combo && kam.TryAwaken();
            bool decapOn = IsDecap(player);
            // Example: BladeCooldown 0.05 is raised to the 0.1 floor; with Decapitation and
            // DecapExtraCooldown 0.5 the next slash is allowed 0.6 s later. A negative extra
            // counts as 0.
            readyAt = Time.time + Mathf.Max(0.1f, KlkConfig.BladeCooldown.Value)
                + (decapOn ? Mathf.Max(0f, KlkConfig.DecapExtraCooldown.Value) : 0f);

            Slash(combo: combo, awoke: awoke);
            float echo = Mathf.Max(0f, KlkConfig.KsEchoDelay.Value);
            // The echo is queued only if Kamui is awake after TryAwaken, so the awakening swing
            // itself can queue one. A zero or negative delay queues nothing.
            echoAt = combo && kam.IsAwake && echo > 0f ? Time.time + echo : 0f;
        }

        // The Kamui combo's second sweep: re-reads the aim at its later timestamp.
        private void Update()
        {
            // echoAt is cleared before the checks below, so an echo that cannot fire is dropped,
            // not retried.
            if (echoAt <= 0f || Time.time < echoAt) return;
            echoAt = 0f;
            // Conditions are checked again because the player may have died or lost the Kamui
            // Blade during the delay.
            if (!IsLocal || !Alive || GetComponent<KlkKamuiBlade>() == null) return;
            // awoke is false, so the echo never counts as the awakening swing. Slash reads the aim
            // afresh, so the echo follows the current aim.
            Slash(combo: true, awoke: false);
            KlkLog.Once("kamuiecho", "Kamui Scissor Blade: first awakened echo swing.");
        }

        /// <summary>
        /// Drops a pending echo so it cannot fire after the component is enabled again.
        /// </summary>
        private void OnDisable() { echoAt = 0f; }

        private void Slash(bool combo, bool awoke)
        {
            bool decap = IsDecap(player);
            var kam = GetComponent<KlkKamui>();
            // Only an awake Kamui sends a wave. Whether the swing is a combo comes from the
            // caller, not from the components.
            bool sendWave = combo && kam != null && kam.IsAwake;
            Vector2 aim = AimOwner();
            Vector2 origin = transform.position;
            // Multipliers stack. Example: BladeReach 4, DecapReach 1.5 and KsReach 1.2 give 4 ×
            // 1.5 × 1.2 = 7.2. The floors are 0.5 for the base reach and 0.2 for each multiplier.
            float reach = Mathf.Max(0.5f, KlkConfig.BladeReach.Value)
                * (decap ? Mathf.Max(0.2f, KlkConfig.DecapReach.Value) : 1f)
                * (combo ? Mathf.Max(0.2f, KlkConfig.KsReach.Value) : 1f);
            comboDamage = combo ? Mathf.Max(0f, KlkConfig.KsDamage.Value) : 1f;
            // Half-angle of the arc in degrees, clamped to 5..170, so the full arc is twice this.
            float half = Mathf.Clamp(KlkConfig.BladeArc.Value, 5f, 170f);
            // A thickness of 0 turns carving off in KlkRpcSlash. Decapitation uses its own
            // thickness setting.
            float cut = KlkConfig.BladeCutPlatforms.Value
                ? Mathf.Max(0f, decap ? KlkConfig.DecapCutThickness.Value : KlkConfig.BladeCutThickness.Value) : 0f;

            // Flipped before both the local call and the send, so every client gets the same
            // value.
            swingFlip = !swingFlip;
            // The local client runs the handler directly; RPC_Others reaches only the other
            // clients, so effects run once on each.
            KlkRpcSlash(player.playerID, origin.x, origin.y, aim.x, aim.y, reach, half, cut, decap, swingFlip);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(KlkScissorBlade), nameof(KlkRpcSlash),
                    new object[] { player.playerID, origin.x, origin.y, aim.x, aim.y,
                                   reach, half, cut, decap, swingFlip });

            // Damage is applied only here on the caster's client; the RPC carries visuals, bullet
            // cuts and carving only.
            DealDamage(origin, aim, reach, half, decap);
            // Twin Scissor Blades: while worn, the slash also throws a returning blade.
            var twins = GetComponent<KlkTwinBlades>();
            if (twins != null) twins.Throw(origin, aim, decap);
            // An awakened Kamui combo swing also sends out a wave from the cut.
            if (sendWave) KlkKamuiBlade.Wave(player, origin, aim, decap, awoke);
            KlkLog.Once(decap ? "decap" : "slash",
                (decap ? "Decapitation slash" : "Scissor Blade slash")
                + $" fired (reach {reach:0.0}, arc ±{half:0}°).");
        }

        /// <summary>Damage and knock back every living enemy inside the cutting region.</summary>
        private void DealDamage(Vector2 origin, Vector2 aim, float reach, float half, bool decap)
        {
            var pm = PlayerManager.instance;
            if (pm == null) return;
            // Example: BladeDamage 20, gun damage scale 1.5, DecapDamage 2, combo 1 gives 60. Each
            // config factor is floored at 0.
            float dmg = Mathf.Max(0f, KlkConfig.BladeDamage.Value) * Technique.DamageScale(Gun)
                * (decap ? Mathf.Max(0f, KlkConfig.DecapDamage.Value) : 1f)
                * comboDamage;
            float kb = Mathf.Max(0f, KlkConfig.BladeKnockback.Value)
                * (decap ? Mathf.Max(0f, KlkConfig.DecapKnockback.Value) : 1f);
            // Loops over a copy of the player list, so changes to the list during damage calls
            // cannot break the loop.
            foreach (var target in new List<Player>(pm.players))
            {
                if (!IsEnemy(target) || !target.gameObject.activeInHierarchy) continue;
                Vector2 toBody = (Vector2)target.transform.position - origin;
                float dist = toBody.magnitude;
                float body = Players.Radius(target);
                // Reach is measured to the edge of the body. Example: dist 6, body 1, reach 5
                // gives 5 ≤ 5, so the target stays in.
                if (dist - body > reach) continue;
                // A target within body + 0.4 of the origin skips the angle test and is always hit.
                if (dist > body + 0.4f)
                {
                    // The arc is widened by the body's angular half-size. Example: body 1, dist 4
                    // gives atan2(1,4) ≈ 14°, so with half 60 the target counts up to 74° off aim.
                    float halfAngleBody = Mathf.Atan2(body, dist) * Mathf.Rad2Deg;
                    if (Vector2.Angle(aim, toBody) > half + halfAngleBody) continue;
                }
                HealthHandler hh = target.data.healthHandler;
                if (hh == null) continue;
                // An enemy that blocked within the last 0.3 s takes neither damage nor knockback.
                if (target.data.block != null && target.data.block.sinceBlock < 0.3f) continue;

                // When the target sits almost on the origin, the hit is pushed along the aim.
                Vector2 dir = dist > 0.01f ? toBody / dist : aim;
                float amount = dmg;
                if (decap)
                {
                    // execution: a foe the hit would leave below the threshold takes a lethal hit
                    float floor = Mathf.Clamp01(KlkConfig.DecapExecuteBelow.Value) * target.data.maxHealth;
                    // Predicts health after the hit by scaling dmg with the caster's
                    // KlkPower.Damage and the target's KlkRending.IncomingMultiplier.
                    float after = target.data.health - dmg * KlkPower.Damage(player) * KlkRending.IncomingMultiplier(target);
                    // DecapExecuteBelow of 0 makes floor 0 and turns execution off.
                    if (floor > 0f && after < floor)
                    {
                        // Picks a base amount that, once scaled, exceeds current health by 5.
                        // Example: health 30, scale 2 gives 35 / 2 = 17.5, kept only if above dmg.
                        // The scale is floored at 0.01 to avoid dividing by zero.
                        amount = Mathf.Max(dmg, (target.data.health + 5f)
                            / Mathf.Max(0.01f, KlkPower.Damage(player) * KlkRending.IncomingMultiplier(target)));
                        KlkLog.Once("execute", "Decapitation Mode executed a foe.");
                    }
                }
                // Damage is passed as a vector whose direction is the hit direction and whose
                // length is the amount.
                hh.CallTakeDamage(dir * amount, target.transform.position, null, player, true);
                // Knockback is tilted upward by 0.35 of the unit direction and then normalized, so
                // its strength stays kb.
                if (kb > 0f) KlkNet.Launch(target, (dir + Vector2.up * 0.35f).normalized * kb);
            }
        }

        [UnboundRPC]
        public static void KlkRpcSlash(int playerID, float ox, float oy, float ax, float ay,
            float reach, float half, float cut, bool decap, bool flip)
        {
            // Runs on every client, the caster included, so each carves and cuts from the same
            // parameters.
            var p = Players.ById(playerID);
            if (p == null) return;
            if (!Players.IsLocal(p.data)) KlkLog.Once("slashrpc", "Received a Scissor Blade slash from another client.");
            var origin = new Vector2(ox, oy);
            var aim = new Vector2(ax, ay);
            // A near-zero aim falls back to facing right before normalizing.
            if (aim.sqrMagnitude < 1e-4f) aim = Vector2.right;
            aim.Normalize();

            // visuals and sound on every client
            try
            {
                // Effects are guarded, so a failure in them only logs a warning once and does not
                // stop the bullet cut or the carve below.
                Sfx.Play(decap ? "klk_decap" : "klk_snip", decap ? 1f : 0.85f, Random.Range(0.95f, 1.08f));
                KlkSlashFx.Spawn(p, origin, aim, reach, half, decap, flip);
                Fx.Shake(aim * (decap ? 1.2f : 0.5f));
            }
            catch (Exception e) { KlkLog.WarnOnce("slashfx", "Slash visual: " + e.Message); }
            // Each client erases bullets itself, from the same origin, aim and arc.
            if (KlkConfig.BladeEraseBullets.Value) CutBullets(p, origin, aim, reach, half);

            // terrain is global state: the caster carves, everyone else replays the same fan
            if (cut > 0f) CarveArc(origin, aim, reach, half, cut, decap);
        }

        /// <summary>Erase every enemy bullet in the front arc.</summary>
        private static void CutBullets(Player owner, Vector2 origin, Vector2 aim, float reach, float half)
        {
            try
            {
                int cut = 0;
                foreach (var b in Bullets.All())
                {
                    if (b.Go == null || !Bullets.IsEnemyOf(b, owner)) continue;
                    Vector2 d = (Vector2)b.Go.transform.position - origin;
                    // Bullets are allowed 0.3 beyond reach.
                    if (d.magnitude > reach + 0.3f) continue;
                    // Bullets within 0.6 units (squared 0.36) are cut whatever their angle;
                    // farther ones get 8° of slack past the arc edge.
                    if (d.sqrMagnitude > 0.36f && Vector2.Angle(aim, d) > half + 8f) continue;
                    Bullets.Erase(b, KlkColors.Hot);
                    cut++;
                }
                if (cut > 0) KlkLog.Once("cutbullet", "Scissor Blade cut " + cut + " bullet(s) out of the air.");
            }
            catch (Exception e) { KlkLog.WarnOnce("cutb", "Bullet cut: " + e.Message); }
        }

        /// <summary>Carve thin platforms along a fan of capsules spanning the arc at reach*0.82.</summary>
        private static void CarveArc(Vector2 origin, Vector2 aim, float reach, float half, float maxThickness, bool decap)
        {
            try
            {
                var mm = MapManager.instance;
                // With no loaded map nothing is carved.
                if (mm == null || mm.currentMap == null || mm.currentMap.Map == null) return;
                float baseAngle = Mathf.Atan2(aim.y, aim.x);
                // The fan is drawn at 82% of reach, not at its full length.
                float arcReach = reach * 0.82f;
                // Capsule size for CarveCapsule; the decapitation slash cuts a wider swath.
                float capsule = decap ? 0.45f : 0.3f;
                int removed = 0;
                // The first point sits on the −half edge of the arc.
                Vector2 prev = origin + new Vector2(Mathf.Cos(baseAngle - half * Mathf.Deg2Rad),
                    Mathf.Sin(baseAngle - half * Mathf.Deg2Rad)) * arcReach;
                const int steps = 7;
                for (int i = 1; i <= steps; i++)
                {
                    // Seven capsules join eight points that run evenly from −half to +half.
                    // Example: half 60 gives steps of 120 / 7 ≈ 17.1°.
                    float a = baseAngle + (-half + (2f * half * i / steps)) * Mathf.Deg2Rad;
                    Vector2 next = origin + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * arcReach;
                    // ThinOnly together with maxThickness limits carving to thin pieces; the
                    // counts returned are summed for the log.
                    removed += TerrainCarve.CarveCapsule(prev, next, capsule,
                        CarveFilter.ThinOnly, maxThickness);
                    prev = next;
                }
                if (removed > 0) KlkLog.Once("carve", "Scissor Blade cut " + removed + " platform piece(s).");
            }
            catch (Exception e) { KlkLog.WarnOnce("carve", "Platform cut: " + e.Message); }
        }
    }

    /// <summary>
    /// The slash visual: a glow, a filled crescent over the arc and a blade sweeping across it,
    /// then fading out. Its renderers are destroyed with it.
    /// </summary>
    public class KlkSlashFx : MonoBehaviour
    {
        /// <summary>
        /// The blade sweeps for 0.09 s, then everything fades over 0.20 s, so the effect lives 0.29
        /// s.
        /// </summary>
        private const float SweepTime = 0.09f, FadeTime = 0.20f;
        private SpriteRenderer blade, crescent, glow;
        /// <summary>
        /// dir is +1 or −1 from the flip flag and mirrors both the sweep and the sprites.
        /// </summary>
        private float age, reach, half, baseDeg, dir;
        private bool decap;
        private Vector2 origin;
        private Player owner;

        /// <summary>
        /// Build reads the fields, so it runs only after they are all set.
        /// </summary>
        internal static void Spawn(Player owner, Vector2 origin, Vector2 aim, float reach, float half,
            bool decap, bool flip)
        {
            var go = new GameObject("OV_KlkSlash");
            var f = go.AddComponent<KlkSlashFx>();
            f.owner = owner; f.origin = origin;
            f.reach = reach; f.half = half; f.decap = decap;
            f.baseDeg = Mathf.Atan2(aim.y, aim.x) * Mathf.Rad2Deg;
            f.dir = flip ? 1f : -1f;
            f.Build();
        }

        private void Build()
        {
            // Either sprite may be missing; each renderer below falls back to a generic sprite and
            // tint.
            Sprite arc = Core.Fx.Sprite("klk_slash", 0.5f, 0.5f);
            Sprite bladeSprite = Core.Fx.Sprite("klk_blade", 0.06f, 0.5f);

            // soft body glow at the arc's centre — the selling core
            glow = KlkFx.Make("SlashGlow", Visuals.GlowSprite,
                KlkColors.A(KlkColors.Crimson, 0.5f), 14);
            // The glow sits 55% of the reach along the aim and is scaled to 1.6 × reach.
            glow.transform.position = origin + new Vector2(
                Mathf.Cos(baseDeg * Mathf.Deg2Rad), Mathf.Sin(baseDeg * Mathf.Deg2Rad)) * reach * 0.55f;
            glow.transform.localScale = Vector3.one * reach * 1.6f;

            // the filled crescent, anchored at the wielder (the crescent art hangs off the hand).
            crescent = KlkFx.Make("SlashArc", arc ?? Core.Fx.RingSprite,
                arc != null ? Color.white : KlkColors.Crimson, 15);
            crescent.transform.position = origin;
            float s = reach / (0.46f);                 // art x=0..0.46 is the usable radius band
            // The arc's height scales with half / 75, clamped to 0.5..1.2. Example: half 60 gives
            // 0.8, half 170 gives 1.2, half 20 gives 0.5.
            crescent.transform.localScale = new Vector3(s, s * (half / 75f > 1.2f ? 1.2f : Mathf.Max(0.5f, half / 75f)), 1f);
            crescent.transform.rotation = Quaternion.Euler(0f, 0f, baseDeg);
            if (dir < 0f) crescent.flipY = true;

            // the blade sweeping leading the arc (retargeted at its visual position every frame)
            blade = KlkFx.Make("SlashBlade", bladeSprite ?? Core.Fx.BeamSprite,
                bladeSprite != null ? Color.white : KlkColors.White, 16);
            blade.transform.position = origin;
            // The blade art is stretched slightly past reach; the beam fallback is a bar of fixed
            // thickness 0.18.
            float bs = reach * (bladeSprite != null ? 1.02f : 1f);
            blade.transform.localScale = bladeSprite != null
                ? new Vector3(bs, bs, 1f) : new Vector3(bs, 0.18f, 1f);
            if (dir < 0f) blade.flipY = true;

            // Places the blade at its starting edge before the first frame is drawn.
            Pose(0f);
            // impact sparks along the arc
            for (int i = 0; i < (decap ? 14 : 8); i++)
            {
                // Sparks start at random angles in the arc and between 70% and 100% of reach; a
                // decapitation slash throws 14 instead of 8.
                float a = (baseDeg + Random.Range(-half, half)) * Mathf.Deg2Rad;
                Vector2 d = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                Core.Fx.Spark(origin + d * reach * Random.Range(0.7f, 1f),
                    d * Random.Range(4f, 9f), Random.Range(0.08f, 0.16f),
                    i % 3 == 0 ? KlkColors.White : KlkColors.Crimson, 0.25f, 17);
            }
        }

        private void Pose(float t)
        {
            float u = Mathf.Clamp01(t / SweepTime);
            // Ease-out: at t = 0.045 s the linear 0.5 becomes 0.75, so the blade moves fast at
            // first and slows into the end.
            u = 1f - (1f - u) * (1f - u);        // ease-out sweep
            // The blade turns from baseDeg + dir × half to baseDeg − dir × half.
            float deg = baseDeg + dir * Mathf.Lerp(half, -half, u);
            if (blade != null)
            {
                // re-anchor to the wielder every frame
                Vector2 o = origin;
                // The blade follows the owner while the owner is active; otherwise it stays at the
                // slash origin.
                if (owner != null && owner.gameObject.activeInHierarchy)
                    o = owner.transform.position;
                blade.transform.position = o;
                blade.transform.rotation = Quaternion.Euler(0f, 0f, deg);
            }
        }

        private void Update()
        {
            age += Time.deltaTime;
            Pose(age);
            // fade stays 0 through the sweep, then rises to 1 over FadeTime.
            float fade = Mathf.Clamp01((age - SweepTime) / FadeTime);
            float fadeOut = 1f - fade;
            if (crescent != null)
            {
                float grow = Mathf.Clamp01(age / SweepTime);          // the crescent fills in behind
                var cc = crescent.color;
                // The crescent is fully opaque once grow reaches about 0.71, roughly 0.064 s in,
                // and then fades out with fadeOut.
                cc.a = Mathf.Min(grow * 1.4f, 1f) * fadeOut;
                crescent.color = cc;
            }
            if (blade != null)
            {
                var bc = blade.color;
                // The blade fades over 0.12 s after the sweep, so it has vanished by 0.21 s,
                // before the object is destroyed.
                bc.a = Mathf.Clamp01(1f - (age - SweepTime) / 0.12f);
                blade.color = bc;
            }
            if (glow != null) glow.color = KlkColors.A(KlkColors.Crimson, 0.45f * fadeOut);
            // At 0.29 s the object removes itself, and OnDestroy removes the renderers.
            if (age >= SweepTime + FadeTime) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            // Destroys the GameObject of each renderer that still exists.
            foreach (var r in new[] { blade, crescent, glow })
                if (r != null) Destroy(r.gameObject);
        }
    }

    /// <summary>
    /// Life Fiber Override: while Kamui is awake, periodically lashes the nearest enemy in range
    /// with a clear line to it. Unless the enemy just blocked, the lash damages it, pulls it toward
    /// the bearer and silences it.
    /// </summary>
    public class KlkOverride : MonoBehaviour
    {
        private Player player;
        private CharacterData data;
        private float nextLash;

        private void Awake()
        {
            player = GetComponent<Player>();
            data = GetComponent<CharacterData>();
        }

        private void Update()
        {
            // Only the bearer's client decides on lashes; the others only show them through
            // KlkRpcLash.
            if (data == null || data.dead || !data.isPlaying || !Players.IsLocal(data)) return;
            // only lashes while Kamui is awake
            var kam = GetComponent<KlkKamui>();
            // While Kamui is not awake the timer keeps moving forward, so the first lash comes at
            // least 0.35 s after awakening.
            if (kam == null || !kam.IsAwake) { nextLash = Time.time + 0.35f; return; }
            if (Time.time < nextLash) return;
            // The interval has a floor of 0.2 s.
            nextLash = Time.time + Mathf.Max(0.2f, KlkConfig.OvInterval.Value);
            Lash();
        }

        private void Lash()
        {
            var pm = PlayerManager.instance;
            if (pm == null) return;
            Vector2 origin = transform.position;
            float range = Mathf.Max(1f, KlkConfig.OvRange.Value);

            Player target = null;
            float bestDist = float.MaxValue;
            foreach (var t in new List<Player>(pm.players))
            {
                // Skips the bearer, missing or dead players, teammates and inactive bodies.
                if (t == null || t == player || t.data == null || t.data.dead) continue;
                if (t.teamID == player.teamID || !t.gameObject.activeInHierarchy) continue;
                Vector2 to = (Vector2)t.transform.position - origin;
                float dist = to.magnitude;
                // Range reaches to the target's edge. A strictly nearer candidate replaces the
                // current one, so on a tie the first found is kept.
                if (dist > range + Players.Radius(t) || dist >= bestDist) continue;
                // A target is dropped when terrain is hit more than 0.3 short of it. Targets
                // within 0.3 skip the cast.
                if (dist > 0.3f && Technique.CastTerrain(origin, to / dist, dist,
                    out _) < dist - 0.3f) continue;     // the lash checks for walls
                target = t; bestDist = dist;
            }
            if (target == null) return;

            // A recent blocker takes no damage, pull or silence, but the RPC still goes out so the
            // lash is shown as blocked.
            bool blocked = target.data.block != null && target.data.block.sinceBlock < 0.3f;
            if (!blocked)
            {
                Vector2 away = origin - (Vector2)target.transform.position;
                // dir points from the target toward the bearer. The damage vector is its opposite,
                // and the pull launches the target along dir, tilted up by 0.25.
                Vector2 dir = away.sqrMagnitude > 0.01f ? away.normalized : Vector2.up;
                HealthHandler hh = target.data.healthHandler;
                if (hh != null)
                    hh.CallTakeDamage(-dir * Mathf.Max(0f, KlkConfig.OvDamage.Value),
                        target.transform.position, null, player, true);
                float pull = Mathf.Max(0f, KlkConfig.OvPull.Value);
                // A pull of 0.1 or less is skipped.
                if (pull > 0.1f) KlkNet.Launch(target, (dir + Vector2.up * 0.25f).normalized * pull);
                KlkNet.Silence(target, Mathf.Max(0f, KlkConfig.OvSilence.Value));
            }
            KlkRpcLash(player.playerID, target.playerID, blocked);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(KlkOverride), nameof(KlkRpcLash),
                    new object[] { player.playerID, target.playerID, blocked });
            KlkLog.Once("override", $"Life Fiber Override lashed an enemy for the first time (blocked {blocked}).");
        }

        [UnboundRPC]
        public static void KlkRpcLash(int ownerID, int targetID, bool blocked)
        {
            var owner = Players.ById(ownerID);
            var target = Players.ById(targetID);
            if (owner == null || target == null) return;
            // The sound always plays; the whip is drawn only if the owner or the target is
            // visible.
            Sfx.Play("klk_lash", 0.85f, Random.Range(0.95f, 1.08f));
            if (!Core.BodyVisibility.Visible(owner) && !Core.BodyVisibility.Visible(target)) return;
            var go = new GameObject("OV_KlkLash");
            go.AddComponent<KlkLashFx>().Init(owner, target, blocked);
        }
    }

    /// <summary>The lash itself: a whip of threads snapping out 0.08 s, hanging 0.1 s, yanking back 0.14 s.</summary>
    public class KlkLashFx : MonoBehaviour
    {
        private SpriteRenderer[] core = new SpriteRenderer[Segments];
        private SpriteRenderer[] glow = new SpriteRenderer[Segments];
        private const int Segments = 14;
        /// <summary>
        /// Out, hold and back add up to a 0.32 s life.
        /// </summary>
        private const float Out = 0.08f, Hold = 0.1f, Back = 0.14f;
        private Player owner, target;
        private float age, phase;
        private bool blocked, sparked;

        internal void Init(Player o, Player t, bool wasBlocked)
        {
            owner = o; target = t; blocked = wasBlocked;
            // A random phase gives each lash its own wave pattern.
            phase = Random.Range(0f, 6f);
            for (int i = 0; i < Segments; i++)
            {
                glow[i] = KlkFx.Make("LashGlow", Fx.BeamSprite, KlkColors.A(KlkColors.Crimson, 0.5f), 16);
                core[i] = KlkFx.Make("Lash", Fx.BeamSprite, i % 3 == 1 ? KlkColors.White : KlkColors.Hot, 17);
            }
            // Calling Update at once places the segments before the first frame is drawn.
            Update();
        }

        private void Update()
        {
            age += Time.deltaTime;
            float life = Out + Hold + Back;
            // The whip is removed at the end of its life or as soon as either player is gone.
            if (age >= life || owner == null || target == null) { Destroy(gameObject); return; }
            Vector2 a = owner.transform.position, b = target.transform.position;
            // the tip travels out to the target, holds, then returns
            float head = age < Out ? age / Out
                : (age < Out + Hold ? 1f : 1f - (age - Out - Hold) / Back);
            // A blocked lash reaches only 85% of the way to the target.
            head = Mathf.Clamp01(head) * (blocked ? 0.85f : 1f);
            Vector2 tip = Vector2.Lerp(a, b, head);
            // The flash and threads fire once, when the tip first reaches full extension.
            if (!sparked && age >= Out)
            {
                sparked = true;
                Fx.Flash(tip, blocked ? 1f : 2f, KlkColors.A(KlkColors.Hot, 0.9f), 0.14f);
                KlkFx.Threads(tip, blocked ? 3 : 7, 8f, 0.7f, 0.3f);
            }
            Vector2 span = tip - a;
            // The wiggle is offset along the perpendicular; when the span is too short, up is
            // used.
            Vector2 perp = span.sqrMagnitude > 1e-4f ? new Vector2(-span.y, span.x).normalized : Vector2.up;
            // The amplitude drops from 0.41 at the start to 0.06 by 0.18 s and stays there.
            float amp = 0.35f * (1f - Mathf.Clamp01(age / 0.18f)) + 0.06f;     // the whip coils then settles
            float fade = age > Out + Hold ? 1f - (age - Out - Hold) / Back : 1f;
            Vector2 prev = a;
            for (int i = 0; i < Segments; i++)
            {
                float t = (i + 1f) / Segments;
                // The sin(tπ) envelope keeps both ends of the whip on the straight line, with two
                // full waves along its length.
                float wave = Mathf.Sin(t * Mathf.PI * 4f + phase + age * 45f) * amp * Mathf.Sin(t * Mathf.PI);
                Vector2 pt = Vector2.Lerp(a, tip, t) + perp * wave;
                Fx.Stretch(glow[i], prev, pt, 0.22f);
                Fx.Stretch(core[i], prev, pt, 0.08f);
                glow[i].color = KlkColors.A(KlkColors.Crimson, 0.5f * fade);
                var cc = core[i].color;
                cc.a = fade;
                core[i].color = cc;
                prev = pt;
            }
        }

        private void OnDestroy()
        {
            // Destroys each segment renderer's GameObject that still exists.
            for (int i = 0; i < Segments; i++)
            {
                if (core[i] != null) Destroy(core[i].gameObject);
                if (glow[i] != null) Destroy(glow[i].gameObject);
            }
        }
    }
}
