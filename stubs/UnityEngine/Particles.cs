// Stand-in for the Unity engine (UnityEngine): ParticleSystem with its modules as data, and whether it is playing.
using System;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear
    }

    public enum ParticleSystemSimulationSpace
    {
        World
    }

    public enum ParticleSystemShapeType
    {
        Cone
    }

    /// <summary>Settings are data; a system plays from when its object is active until Stop.</summary>
    public sealed class ParticleSystem : Component
    {
        private readonly MainModule mainModule = new MainModule();
        private readonly EmissionModule emissionModule = new EmissionModule();
        private readonly ShapeModule shapeModule = new ShapeModule();
        private bool playing;

        public MainModule main => mainModule;
        public EmissionModule emission => emissionModule;
        public ShapeModule shape => shapeModule;

        public bool isPlaying => playing;

        /// <summary>
        /// Every system starts playing when its object becomes active; Unity does so only when
        /// playOnAwake is set, which this stub lacks.
        /// </summary>
        internal override void OnActivated() => playing = true;

        internal override void OnDeactivated() => playing = false;

        public void Play() => Play(true);

        private void Play(bool withChildren)
        {
            playing = true;
            if (withChildren) ForChildren(p => p.Play(false));
        }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            // stopBehavior is ignored, and only the playing flag changes, since no particles
            // exist; Unity clears the live particles with StopEmittingAndClear.
            playing = false;
            if (withChildren) ForChildren(p => p.Stop(false, stopBehavior));
        }

        private void ForChildren(Action<ParticleSystem> action)
        {
            foreach (var p in GetComponentsInChildren<ParticleSystem>(true))
            {
                if (p != this) action(p);
            }
        }

        public sealed class MainModule
        {
            public MinMaxCurve startLifetime { get; set; } = 5f;
            public MinMaxCurve startSpeed { get; set; } = 5f;
            public MinMaxCurve startSize { get; set; } = 1f;
            public MinMaxGradient startColor { get; set; }
            public MinMaxCurve gravityModifier { get; set; } = 0f;
            public ParticleSystemSimulationSpace simulationSpace { get; set; }
            public int maxParticles { get; set; } = 1000;
        }

        public sealed class EmissionModule
        {
            public bool enabled { get; set; } = true;
            public MinMaxCurve rateOverTime { get; set; } = 10f;
        }

        public sealed class ShapeModule
        {
            public bool enabled { get; set; } = true;
            public ParticleSystemShapeType shapeType { get; set; }
            public float radius { get; set; } = 1f;
            public float angle { get; set; } = 25f;
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) : this(constant, constant)
            {
            }

            /// <summary>
            /// The values are discarded; Unity's MinMaxCurve keeps them and exposes them through
            /// constantMin and constantMax.
            /// </summary>
            public MinMaxCurve(float min, float max)
            {
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            /// <summary>
            /// Both colors are discarded; Unity's MinMaxGradient stores them as colorMin and
            /// colorMax.
            /// </summary>
            public MinMaxGradient(Color min, Color max)
            {
            }
        }
    }
}
