/*
 * Runs scripted dashes by holding a player's velocity along one direction until a distance or time
 * budget is used up. Begin stores a run in Runs under the player's PlayerVelocity, ends any
 * earlier run on it and writes the velocity at once; a Harmony prefix on
 * PlayerVelocity.FixedUpdate then calls Tick each physics step, and a prefix on
 * Gravity.FixedUpdate skips gravity while that player has a run. Finish removes the run, can trim
 * the exit speed and calls the end callback. ErRunner calls Watchdog every frame to end runs whose
 * owner is gone, that never ticked or that passed three seconds; ErFx holds shared drawing
 * helpers.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using OtherverseCards.Util;
using UnityEngine;

namespace OtherverseCards.Sections.Edgerunners
{
    /// <summary>
    /// Scripted dashes: while a run is active, the player's velocity is driven along a fixed
    /// direction from PlayerVelocity.FixedUpdate and gravity is suspended for that player.
    /// </summary>
    internal static class ErDash
    {
        /// <summary>
        /// Keyed by PlayerVelocity so the FixedUpdate prefix finds the run from its own instance;
        /// each player has at most one run.
        /// </summary>
        internal static readonly Dictionary<PlayerVelocity, ErDashRun> Runs = new Dictionary<PlayerVelocity, ErDashRun>();

        internal static bool Begin(Player p, Vector2 dir, float distance, float speed, float exitKeep, string tag,
            Action<Vector2, Vector2> onStep = null, Action onEnd = null)
        {
            // Nothing starts when the velocity field could not be resolved, since the run works
            // only by writing it.
            if (p == null || p.data == null || p.data.playerVel == null || ErNet.VelocityField == null) return false;
            // Tiny distances, slow speeds and near-zero directions are refused; the direction
            // check also keeps normalizing from yielding a zero vector.
            if (distance <= 0.05f || speed <= 0.5f || dir.sqrMagnitude < 0.0001f) return false;

            PlayerVelocity pv = p.data.playerVel;
            ErDashRun previous;
            // The earlier run ends without glide, so its speed is not trimmed, but its OnEnd still
            // runs before the new run replaces it.
            if (Runs.TryGetValue(pv, out previous)) Finish(previous, false);

            // TimeLeft allows 1.6 times the ideal travel time plus 0.05 s; 6 units at 20 units per
            // second gives 0.3 × 1.6 + 0.05 = 0.53 s before the run ends even if blocked.
            var run = new ErDashRun
            {
                Owner = p,
                Data = p.data,
                Pv = pv,
                Dir = dir.normalized,
                Speed = speed,
                Left = distance,
                TimeLeft = distance / speed * 1.6f + 0.05f,
                ExitKeep = Mathf.Clamp01(exitKeep),
                StartedAt = Time.time,
                StartPos = (Vector2)p.transform.position,
                Tag = tag,
                OnStep = onStep,
                OnEnd = onEnd
            };
            Runs[pv] = run;
            ErNet.VelocityField.SetValue(pv, run.Dir * speed);
            // Creates the runner on the first dash, so the watchdog exists whenever runs do.
            ErRunner.Ensure();
            return true;
        }

        internal static bool IsDashing(CharacterData d)
        {
            // The Count check is a quick exit before the dictionary lookup.
            return d != null && d.playerVel != null && Runs.Count > 0 && Runs.ContainsKey(d.playerVel);
        }

        internal static void Tick(PlayerVelocity pv)
        {
            ErDashRun run;
            if (!Runs.TryGetValue(pv, out run)) return;
            // Marks the run as ticked so Watchdog does not treat it as stalled.
            run.Seen = true;

            CharacterData data = run.Data;
            // The run ends on death, stun, leaving play, a body that is not simulated, or an
            // inactive owner.
            bool active = data != null && !data.dead && data.isPlaying && !data.isStunned && ErNet.Simulated(data)
                          && run.Owner != null && run.Owner.gameObject.activeInHierarchy;
            // Step length follows the game's time scale; at a scale of 0 the run neither moves nor
            // counts down, though the end checks below still apply.
            float dt = Time.fixedDeltaTime * Mathf.Max(0f, TimeHandler.timeScale);
            if (run.Left <= 0.001f || run.TimeLeft <= 0f || !active)
            {
                Finish(run, true);
                return;
            }
            if (dt <= 0f) return;

            // The last step is shortened so the run never overshoots its distance.
            float stepSpeed = run.Speed * dt > run.Left ? run.Left / dt : run.Speed;
            ErNet.VelocityField.SetValue(pv, run.Dir * stepSpeed);
            // OnStep gets this step's start and planned end point; its exceptions are logged so
            // the run keeps advancing.
            Vector2 from = (Vector2)run.Owner.transform.position;
            try
            {
                run.OnStep?.Invoke(from, from + run.Dir * stepSpeed * dt);
            }
            catch (Exception e)
            {
                ErLog.Warn("dashstep", "Dash step failed: " + e);
            }
            // Left drops by the planned step, not the measured movement, so a blocked dash still
            // ends by distance or time.
            run.Left -= stepSpeed * dt;
            run.TimeLeft -= dt;
            run.Ticks++;
        }

        internal static void Finish(ErDashRun run, bool glide)
        {
            if (run == null) return;

            ErDashRun current;
            // Removed only while it is still the current run for that player, so finishing a
            // replaced run never deletes its successor.
            if (Runs.TryGetValue(run.Pv, out current) && current == run) Runs.Remove(run.Pv);

            try
            {
                // On a glide exit only part of the dash speed is kept along its direction.
                if (glide && run.Pv != null && ErNet.VelocityField != null)
                {
                    Vector2 vel = (Vector2)ErNet.VelocityField.GetValue(run.Pv);
                    float along = Vector2.Dot(vel, run.Dir);
                    float keep = run.Speed * run.ExitKeep;
                    // Example: speed 20 with ExitKeep 0.25 keeps 5; a velocity of 18 along the
                    // dash is cut to 5, the sideways part is left as is, and motion slower than 5
                    // along it is untouched.
                    if (along > keep) ErNet.VelocityField.SetValue(run.Pv, vel - run.Dir * (along - keep));
                }
                // Logged once per tag, and only when the run ticked at least once, which confirms
                // the FixedUpdate prefix is active.
                if (run.Ticks > 0 && run.Owner != null)
                {
                    float moved = ((Vector2)run.Owner.transform.position - run.StartPos).magnitude;
                    ErLog.First("dash:" + run.Tag,
                        $"{run.Tag} dash OK (ErDashPatch on PlayerVelocity.FixedUpdate is running): moved {moved:0.0} units in {run.Ticks} ticks.");
                }
                run.OnEnd?.Invoke();
            }
            catch (Exception e)
            {
                ErLog.Warn("dashend", "Dash end failed: " + e.Message);
            }
        }

        internal static void Watchdog()
        {
            if (Runs.Count == 0) return;

            List<ErDashRun> expired = null;
            foreach (ErDashRun run in Runs.Values)
            {
                bool gone = run.Owner == null || run.Pv == null || !run.Owner.gameObject.activeInHierarchy;
                // A run never ticked after 0.5 s means Tick is not being called; it is warned
                // about and ended.
                bool stalled = !run.Seen && Time.time - run.StartedAt > 0.5f;
                if (stalled)
                    ErLog.Warn("dashstall", "A dash started but PlayerVelocity.FixedUpdate never ticked it: ErDashPatch is not running.");
                // Three seconds is a hard upper limit for any run.
                if (gone || stalled || Time.time - run.StartedAt > 3f)
                {
                    // Collected first and ended after the loop, because Finish removes entries
                    // from Runs and the loop is still enumerating it.
                    if (expired == null) expired = new List<ErDashRun>();
                    expired.Add(run);
                }
            }

            if (expired != null)
            {
                foreach (ErDashRun run in expired) Finish(run, false);
            }
        }

        internal static void ClearAll()
        {
            // Iterates over a copy since Finish removes from Runs; Clear then drops anything left.
            foreach (ErDashRun run in new List<ErDashRun>(Runs.Values)) Finish(run, false);
            Runs.Clear();
        }
    }

    [HarmonyPatch(typeof(PlayerVelocity), "FixedUpdate")]
    internal static class ErDashPatch
    {
        private static void Prefix(PlayerVelocity __instance)
        {
            if (ErDash.Runs.Count == 0 || __instance == null) return;
            try
            {
                ErDash.Tick(__instance);
            }
            catch (Exception e)
            {
                // A run that throws is dropped without Finish, so its OnEnd is not called; gravity
                // applies to that player again.
                ErDash.Runs.Remove(__instance);
                ErLog.Warn("dashtick", "Dash tick failed (further errors hidden): " + e);
            }
        }
    }

    [HarmonyPatch(typeof(Gravity), "FixedUpdate")]
    internal static class ErDashGravityPatch
    {
        private static bool Prefix(Gravity __instance)
        {
            if (ErDash.Runs.Count == 0 || __instance == null) return true;
            // Returning false skips the original Gravity.FixedUpdate, so no gravity acts on a
            // dashing player.
            return !ErDash.IsDashing(__instance.GetComponent<CharacterData>());
        }
    }

    /// <summary>
    /// A persistent object that runs the dash watchdog every frame.
    /// </summary>
    public class ErRunner : MonoBehaviour
    {
        private static ErRunner instance;

        internal static void Ensure()
        {
            // Only one runner is created; DontDestroyOnLoad keeps it across scene loads.
            if (instance != null) return;
            GameObject go = new GameObject("OV_ErRunner");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<ErRunner>();
        }

        private void Update()
        {
            try
            {
                ErDash.Watchdog();
            }
            catch (Exception e)
            {
                ErLog.Warn("runner", "Runner: " + e.Message);
            }
        }
    }

    internal static class ErFx
    {
        internal static void Ghost(Player p, Color c, float life, float alpha = 0.45f)
        {
            if (p == null || !Core.BodyVisibility.Visible(p)) return;

            float r = Players.Radius(p);
            Vector2 at = (Vector2)p.transform.position;
            Core.FxSprite body = Core.Fx.Spawn(Visuals.DotSprite, at, 0f, r * 2.1f, r * 1.9f, A(c, alpha), life, 12);
            if (body != null)
                Core.BodyVisibility.SortWithBody(p, body.GetComponent<SpriteRenderer>(), true);
            Core.FxSprite glow = Core.Fx.Spawn(Visuals.GlowSprite, at, 0f, r * 3.2f, r * 3.6f, A(c, alpha * 0.55f), life, 11);
            if (glow != null)
                Core.BodyVisibility.SortWithBody(p, glow.GetComponent<SpriteRenderer>(), true);
        }

        internal static Color A(Color c, float a)
        {
            return new Color(c.r, c.g, c.b, a);
        }

        internal static void Arc(Vector2 from, Vector2 to, Color c, float width, float life, int kinks = 4)
        {
            Vector2 span = to - from;
            // Unit vector at right angles to the arc, used to push the inner points sideways.
            Vector2 side = new Vector2(-span.y, span.x).normalized;
            Vector2 prev = from;
            for (int i = 1; i <= kinks; i++)
            {
                float t = (float)i / kinks;
                // Inner points move sideways by up to 0.35 × 0.25 of the span, at most 0.7 units
                // on an 8-unit arc; the last point lands exactly on the target.
                Vector2 point = i == kinks
                    ? to
                    : from + span * t + side * UnityEngine.Random.Range(-0.35f, 0.35f) * span.magnitude * 0.25f;
                Core.Fx.Beam(prev, point, width, c, life);
                prev = point;
            }
        }
    }
}
