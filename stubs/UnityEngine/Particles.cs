// Stand-in for the Unity engine (UnityEngine): ParticleSystem with its modules as data, and a plain particle count.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear    }

    public enum ParticleSystemStopAction
    {
        None,
        Disable,
        Destroy    }

    public enum ParticleSystemSimulationSpace
    {
        World    }

    public enum ParticleSystemShapeType
    {
        Cone = 4    }

    public enum ParticleSystemCurveMode
    {
        Constant,
        TwoConstants
    }

    public enum ParticleSystemGradientMode
    {
        Color,
        TwoColors    }

    /// <summary>
    /// Settings are data. While playing it counts particles: rateOverTime x dt plus bursts, each living startLifetime
    /// (the constant or the mid of two constants), capped at maxParticles.
    /// </summary>
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        private static readonly List<ParticleSystem> systems = new List<ParticleSystem>();

        private MainModule mainModule = new MainModule();
        private EmissionModule emissionModule = new EmissionModule();
        private ShapeModule shapeModule = new ShapeModule();
        private readonly List<float> ages = new List<float>();
        private bool playing;
        private bool emitting;
        private bool paused;
        private float playTime;
        private float emitDebt;

        public MainModule main => mainModule;
        public EmissionModule emission => emissionModule;
        public ShapeModule shape => shapeModule;

        public bool isPlaying => playing && !paused;

        internal override void OnAttach() => systems.Add(this);

        internal override void OnDetach() => systems.Remove(this);

        internal override void OnActivated()
        {
            if (mainModule.playOnAwake && !playing) Play(false);
        }

        internal override void OnDeactivated()
        {
            Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
        }

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            if (!playing)
            {
                playTime = 0f;
                emitDebt = 0f;
            }
            playing = true;
            emitting = true;
            paused = false;
            if (withChildren) ForChildren(p => p.Play(false));
        }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            playing = false;
            emitting = false;
            paused = false;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ages.Clear();
            if (withChildren) ForChildren(p => p.Stop(false, stopBehavior));
        }

        public void Emit(int count)
        {
            float life = Mid(mainModule.startLifetime);
            for (int i = 0; i < count && ages.Count < mainModule.maxParticles; i++) ages.Add(life);
        }

        private void ForChildren(Action<ParticleSystem> action)
        {
            foreach (var p in GetComponentsInChildren<ParticleSystem>(true))
            {
                if (p != this) action(p);
            }
        }

        private static float Mid(MinMaxCurve c) => c.mode == ParticleSystemCurveMode.TwoConstants ? (c.constantMin + c.constantMax) * 0.5f : c.constant;

        internal static void Tick(float dt)
        {
            foreach (var p in systems.ToArray())
            {
                if (p.destroyed || p.paused || !p.go.activeInHierarchy) continue;
                p.Advance(dt * p.mainModule.simulationSpeed);
            }
        }

        private void Advance(float dt)
        {
            for (int i = ages.Count - 1; i >= 0; i--)
            {
                ages[i] -= dt;
                if (ages[i] <= 0f) ages.RemoveAt(i);
            }
            if (playing && emitting)
            {
                float before = playTime;
                playTime += dt;
                if (emissionModule.enabled)
                {
                    emitDebt += Mid(emissionModule.rateOverTime) * emissionModule.rateOverTimeMultiplier * dt;
                    int n = (int)emitDebt;
                    emitDebt -= n;
                    foreach (var b in emissionModule.bursts)
                    {
                        float d = mainModule.duration > 0f ? mainModule.duration : 1f;
                        float t0 = mainModule.loop ? before % d : before, t1 = mainModule.loop ? playTime % d : playTime;
                        bool crossed = t1 >= t0 ? b.time >= t0 && b.time < t1 : b.time >= t0 || b.time < t1;
                        if (crossed || (before == 0f && b.time == 0f)) n += (int)Mid(b.count);
                    }
                    Emit(n);
                }
                if (!mainModule.loop && playTime >= mainModule.duration)
                {
                    emitting = false;
                    playing = false;
                }
            }
            if (!playing && ages.Count == 0 && mainModule.stopAction != ParticleSystemStopAction.None && playTime > 0f)
            {
                playTime = 0f;
                if (mainModule.stopAction == ParticleSystemStopAction.Destroy) Object.Destroy(gameObject);
                else if (mainModule.stopAction == ParticleSystemStopAction.Disable) gameObject.SetActive(false);
            }
        }

        /// <summary>Module base: a copyable bag of settings.</summary>
        public abstract class Module
        {
        }

        public sealed class MainModule : Module
        {
            public float duration { get; set; } = 5f;
            public bool loop { get; set; } = true;
            public MinMaxCurve startLifetime { get; set; } = 5f;
            public MinMaxCurve startSpeed { get; set; } = 5f;
            public MinMaxCurve startSize { get; set; } = 1f;
            public MinMaxGradient startColor { get; set; } = Color.white;
            public MinMaxCurve gravityModifier { get; set; } = 0f;
            public ParticleSystemSimulationSpace simulationSpace { get; set; }
            public float simulationSpeed { get; set; } = 1f;
            public bool playOnAwake { get; set; } = true;
            public int maxParticles { get; set; } = 1000;
            public ParticleSystemStopAction stopAction { get; set; }
        }

        public sealed class EmissionModule : Module
        {
            internal Burst[] bursts = new Burst[0];

            public bool enabled { get; set; } = true;
            public MinMaxCurve rateOverTime { get; set; } = 10f;
            public float rateOverTimeMultiplier { get; set; } = 1f;
        }

        public sealed class ShapeModule : Module
        {
            public bool enabled { get; set; } = true;
            public ParticleSystemShapeType shapeType { get; set; } = ParticleSystemShapeType.Cone;
            public float radius { get; set; } = 1f;
            public float angle { get; set; } = 25f;
        }

        public sealed class ColorOverLifetimeModule : Module
        {
        }

        public sealed class SizeOverLifetimeModule : Module
        {
        }

        public sealed class VelocityOverLifetimeModule : Module
        {
        }

        public sealed class LimitVelocityOverLifetimeModule : Module
        {
        }

        public sealed class ForceOverLifetimeModule : Module
        {
        }

        public sealed class RotationOverLifetimeModule : Module
        {
        }

        public sealed class NoiseModule : Module
        {
        }

        public sealed class TrailModule : Module
        {
        }

        public sealed class CollisionModule : Module
        {
        }

        public sealed class InheritVelocityModule : Module
        {
        }

        public sealed class TextureSheetAnimationModule : Module
        {
        }

        public struct Burst
        {
            public float time { get; set; }
            public MinMaxCurve count { get; set; }
        }

        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            public float constant { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }

            public MinMaxCurve(float constant) : this()
            {
                mode = ParticleSystemCurveMode.Constant;
                this.constant = constant;
                constantMax = constant;
            }

            public MinMaxCurve(float min, float max) : this()
            {
                mode = ParticleSystemCurveMode.TwoConstants;
                constantMin = min;
                constantMax = max;
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode { get; set; }
            public Color color { get; set; }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }

            public MinMaxGradient(Color color) : this()
            {
                mode = ParticleSystemGradientMode.Color;
                this.color = color;
                colorMax = color;
            }

            public MinMaxGradient(Color min, Color max) : this()
            {
                mode = ParticleSystemGradientMode.TwoColors;
                colorMin = min;
                colorMax = max;
            }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
    }
}
