// Stand-in for the Unity engine (UnityEngine): ParticleSystem with its modules as data, and a plain particle count.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear,
        StopEmitting
    }

    public enum ParticleSystemStopAction
    {
        None,
        Disable,
        Destroy,
        Callback
    }

    public enum ParticleSystemSimulationSpace
    {
        Local,
        World,
        Custom
    }

    public enum ParticleSystemScalingMode
    {
        Hierarchy,
        Local,
        Shape
    }

    public enum ParticleSystemShapeType
    {
        Sphere = 0,
        Hemisphere = 2,
        Cone = 4,
        Box = 5,
        Mesh = 6,
        ConeVolume = 8,
        Circle = 10,
        SingleSidedEdge = 12,
        MeshRenderer = 13,
        SkinnedMeshRenderer = 14,
        BoxShell = 15,
        BoxEdge = 16,
        Donut = 17,
        Rectangle = 18,
        Sprite = 19,
        SpriteRenderer = 20
    }

    public enum ParticleSystemCurveMode
    {
        Constant,
        Curve,
        TwoCurves,
        TwoConstants
    }

    public enum ParticleSystemGradientMode
    {
        Color,
        Gradient,
        TwoColors,
        TwoGradients,
        RandomColor
    }

    public enum ParticleSystemRenderMode
    {
        Billboard,
        Stretch,
        HorizontalBillboard,
        VerticalBillboard,
        Mesh,
        None
    }

    public enum ParticleSystemRenderSpace
    {
        View,
        World,
        Local,
        Facing,
        Velocity
    }

    public enum ParticleSystemAnimationMode
    {
        Grid,
        Sprites
    }

    public enum ParticleSystemCollisionType
    {
        Planes,
        World
    }

    public enum ParticleSystemCollisionMode
    {
        Collision3D,
        Collision2D
    }

    public enum ParticleSystemInheritVelocityMode
    {
        Initial,
        Current
    }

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
        private ColorOverLifetimeModule colorModule = new ColorOverLifetimeModule();
        private SizeOverLifetimeModule sizeModule = new SizeOverLifetimeModule();
        private VelocityOverLifetimeModule velocityModule = new VelocityOverLifetimeModule();
        private LimitVelocityOverLifetimeModule limitModule = new LimitVelocityOverLifetimeModule();
        private ForceOverLifetimeModule forceModule = new ForceOverLifetimeModule();
        private RotationOverLifetimeModule rotationModule = new RotationOverLifetimeModule();
        private NoiseModule noiseModule = new NoiseModule();
        private TrailModule trailModule = new TrailModule();
        private CollisionModule collisionModule = new CollisionModule();
        private InheritVelocityModule inheritModule = new InheritVelocityModule();
        private TextureSheetAnimationModule sheetModule = new TextureSheetAnimationModule();
        private readonly List<float> ages = new List<float>();
        private bool playing;
        private bool emitting;
        private bool paused;
        private float playTime;
        private float emitDebt;

        public MainModule main => mainModule;
        public EmissionModule emission => emissionModule;
        public ShapeModule shape => shapeModule;
        public ColorOverLifetimeModule colorOverLifetime => colorModule;
        public SizeOverLifetimeModule sizeOverLifetime => sizeModule;
        public VelocityOverLifetimeModule velocityOverLifetime => velocityModule;
        public LimitVelocityOverLifetimeModule limitVelocityOverLifetime => limitModule;
        public ForceOverLifetimeModule forceOverLifetime => forceModule;
        public RotationOverLifetimeModule rotationOverLifetime => rotationModule;
        public NoiseModule noise => noiseModule;
        public TrailModule trails => trailModule;
        public CollisionModule collision => collisionModule;
        public InheritVelocityModule inheritVelocity => inheritModule;
        public TextureSheetAnimationModule textureSheetAnimation => sheetModule;

        public bool isPlaying => playing && !paused;
        public bool isEmitting => playing && emitting && !paused;
        public bool isStopped => !playing && ages.Count == 0;
        public bool isPaused => paused;
        public int particleCount => ages.Count;
        public float time => playTime;
        public float totalTime => playTime;
        public uint randomSeed { get; set; }
        public bool useAutoRandomSeed { get; set; } = true;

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

        internal override void CopyFrom(Component source, Func<object, object> map)
        {
            var s = (ParticleSystem)source;
            mainModule = (MainModule)s.mainModule.Copy();
            emissionModule = (EmissionModule)s.emissionModule.Copy();
            emissionModule.bursts = (Burst[])s.emissionModule.bursts.Clone();
            shapeModule = (ShapeModule)s.shapeModule.Copy();
            colorModule = (ColorOverLifetimeModule)s.colorModule.Copy();
            sizeModule = (SizeOverLifetimeModule)s.sizeModule.Copy();
            velocityModule = (VelocityOverLifetimeModule)s.velocityModule.Copy();
            limitModule = (LimitVelocityOverLifetimeModule)s.limitModule.Copy();
            forceModule = (ForceOverLifetimeModule)s.forceModule.Copy();
            rotationModule = (RotationOverLifetimeModule)s.rotationModule.Copy();
            noiseModule = (NoiseModule)s.noiseModule.Copy();
            trailModule = (TrailModule)s.trailModule.Copy();
            collisionModule = (CollisionModule)s.collisionModule.Copy();
            inheritModule = (InheritVelocityModule)s.inheritModule.Copy();
            sheetModule = (TextureSheetAnimationModule)s.sheetModule.Copy();
            sheetModule.sprites = new List<Sprite>(s.sheetModule.sprites);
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

        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);

        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            playing = false;
            emitting = false;
            paused = false;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ages.Clear();
            if (withChildren) ForChildren(p => p.Stop(false, stopBehavior));
        }

        public void Pause(bool withChildren = true)
        {
            paused = true;
            if (withChildren) ForChildren(p => p.Pause(false));
        }

        public void Clear(bool withChildren = true)
        {
            ages.Clear();
            if (withChildren) ForChildren(p => p.Clear(false));
        }

        public void Emit(int count)
        {
            float life = Mid(mainModule.startLifetime);
            for (int i = 0; i < count && ages.Count < mainModule.maxParticles; i++) ages.Add(life);
        }

        public void Emit(EmitParams emitParams, int count) => Emit(count);

        public bool IsAlive(bool withChildren = true) => playing || ages.Count > 0;

        public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true)
        {
            if (restart)
            {
                ages.Clear();
                playTime = 0f;
            }
            Advance(t);
            paused = true;
            playing = true;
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
            internal Module Copy() => (Module)MemberwiseClone();
        }

        public sealed class MainModule : Module
        {
            public float duration { get; set; } = 5f;
            public bool loop { get; set; } = true;
            public bool prewarm { get; set; }
            public MinMaxCurve startDelay { get; set; } = 0f;
            public MinMaxCurve startLifetime { get; set; } = 5f;
            public float startLifetimeMultiplier { get; set; } = 1f;
            public MinMaxCurve startSpeed { get; set; } = 5f;
            public float startSpeedMultiplier { get; set; } = 1f;
            public bool startSize3D { get; set; }
            public MinMaxCurve startSize { get; set; } = 1f;
            public float startSizeMultiplier { get; set; } = 1f;
            public MinMaxCurve startSizeX { get; set; } = 1f;
            public MinMaxCurve startSizeY { get; set; } = 1f;
            public MinMaxCurve startSizeZ { get; set; } = 1f;
            public bool startRotation3D { get; set; }
            public MinMaxCurve startRotation { get; set; } = 0f;
            public float startRotationMultiplier { get; set; } = 1f;
            public MinMaxGradient startColor { get; set; } = Color.white;
            public MinMaxCurve gravityModifier { get; set; } = 0f;
            public float gravityModifierMultiplier { get; set; } = 1f;
            public float flipRotation { get; set; }
            public ParticleSystemSimulationSpace simulationSpace { get; set; }
            public Transform customSimulationSpace { get; set; }
            public float simulationSpeed { get; set; } = 1f;
            public bool useUnscaledTime { get; set; }
            public ParticleSystemScalingMode scalingMode { get; set; } = ParticleSystemScalingMode.Local;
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
            public MinMaxCurve rateOverDistance { get; set; } = 0f;
            public float rateOverDistanceMultiplier { get; set; } = 1f;

            public int burstCount
            {
                get => bursts.Length;
                set => Array.Resize(ref bursts, Math.Max(0, value));
            }

            public void SetBursts(Burst[] bursts) => this.bursts = bursts != null ? (Burst[])bursts.Clone() : new Burst[0];

            public void SetBursts(Burst[] bursts, int size)
            {
                var b = new Burst[Math.Max(0, size)];
                Array.Copy(bursts, b, Math.Min(size, bursts.Length));
                this.bursts = b;
            }

            public int GetBursts(Burst[] bursts)
            {
                int n = Math.Min(bursts.Length, this.bursts.Length);
                Array.Copy(this.bursts, bursts, n);
                return n;
            }

            public void SetBurst(int index, Burst burst) => bursts[index] = burst;

            public Burst GetBurst(int index) => bursts[index];
        }

        public sealed class ShapeModule : Module
        {
            public bool enabled { get; set; } = true;
            public ParticleSystemShapeType shapeType { get; set; } = ParticleSystemShapeType.Cone;
            public float radius { get; set; } = 1f;
            public float radiusThickness { get; set; } = 1f;
            public float angle { get; set; } = 25f;
            public float arc { get; set; } = 360f;
            public float length { get; set; } = 5f;
            public float donutRadius { get; set; } = 0.2f;
            public Vector3 position { get; set; }
            public Vector3 rotation { get; set; }
            public Vector3 scale { get; set; } = Vector3.one;
            public Vector3 boxThickness { get; set; }
            public bool alignToDirection { get; set; }
            public float randomDirectionAmount { get; set; }
            public float sphericalDirectionAmount { get; set; }
            public float randomPositionAmount { get; set; }
            public Sprite sprite { get; set; }
            public SpriteRenderer spriteRenderer { get; set; }
            public Texture2D texture { get; set; }
        }

        public sealed class ColorOverLifetimeModule : Module
        {
            public bool enabled { get; set; }
            public MinMaxGradient color { get; set; } = Color.white;
        }

        public sealed class SizeOverLifetimeModule : Module
        {
            public bool enabled { get; set; }
            public MinMaxCurve size { get; set; } = 1f;
            public float sizeMultiplier { get; set; } = 1f;
            public bool separateAxes { get; set; }
            public MinMaxCurve x { get; set; } = 1f;
            public MinMaxCurve y { get; set; } = 1f;
            public MinMaxCurve z { get; set; } = 1f;
        }

        public sealed class VelocityOverLifetimeModule : Module
        {
            public bool enabled { get; set; }
            public MinMaxCurve x { get; set; } = 0f;
            public MinMaxCurve y { get; set; } = 0f;
            public MinMaxCurve z { get; set; } = 0f;
            public float xMultiplier { get; set; } = 1f;
            public float yMultiplier { get; set; } = 1f;
            public float zMultiplier { get; set; } = 1f;
            public MinMaxCurve orbitalZ { get; set; } = 0f;
            public MinMaxCurve radial { get; set; } = 0f;
            public MinMaxCurve speedModifier { get; set; } = 1f;
            public ParticleSystemSimulationSpace space { get; set; }
        }

        public sealed class LimitVelocityOverLifetimeModule : Module
        {
            public bool enabled { get; set; }
            public MinMaxCurve limit { get; set; } = 1f;
            public float limitMultiplier { get; set; } = 1f;
            public float dampen { get; set; }
            public MinMaxCurve drag { get; set; } = 0f;
        }

        public sealed class ForceOverLifetimeModule : Module
        {
            public bool enabled { get; set; }
            public MinMaxCurve x { get; set; } = 0f;
            public MinMaxCurve y { get; set; } = 0f;
            public MinMaxCurve z { get; set; } = 0f;
            public ParticleSystemSimulationSpace space { get; set; }
            public bool randomized { get; set; }
        }

        public sealed class RotationOverLifetimeModule : Module
        {
            public bool enabled { get; set; }
            public MinMaxCurve z { get; set; } = 0f;
            public float zMultiplier { get; set; } = 1f;
            public bool separateAxes { get; set; }
        }

        public sealed class NoiseModule : Module
        {
            public bool enabled { get; set; }
            public MinMaxCurve strength { get; set; } = 1f;
            public float strengthMultiplier { get; set; } = 1f;
            public float frequency { get; set; } = 0.5f;
            public MinMaxCurve scrollSpeed { get; set; } = 0f;
            public int octaveCount { get; set; } = 1;
            public bool damping { get; set; } = true;
            public bool separateAxes { get; set; }
        }

        public sealed class TrailModule : Module
        {
            public bool enabled { get; set; }
            public float ratio { get; set; } = 1f;
            public MinMaxCurve lifetime { get; set; } = 1f;
            public float lifetimeMultiplier { get; set; } = 1f;
            public MinMaxCurve widthOverTrail { get; set; } = 1f;
            public float widthOverTrailMultiplier { get; set; } = 1f;
            public MinMaxGradient colorOverTrail { get; set; } = Color.white;
            public MinMaxGradient colorOverLifetime { get; set; } = Color.white;
            public bool inheritParticleColor { get; set; } = true;
            public bool dieWithParticles { get; set; } = true;
            public bool worldSpace { get; set; }
            public float minVertexDistance { get; set; } = 0.2f;
        }

        public sealed class CollisionModule : Module
        {
            public bool enabled { get; set; }
            public ParticleSystemCollisionType type { get; set; }
            public ParticleSystemCollisionMode mode { get; set; }
            public MinMaxCurve dampen { get; set; } = 0f;
            public MinMaxCurve bounce { get; set; } = 1f;
            public MinMaxCurve lifetimeLoss { get; set; } = 0f;
            public LayerMask collidesWith { get; set; } = -1;
        }

        public sealed class InheritVelocityModule : Module
        {
            public bool enabled { get; set; }
            public ParticleSystemInheritVelocityMode mode { get; set; }
            public MinMaxCurve curve { get; set; } = 0f;
            public float curveMultiplier { get; set; } = 1f;
        }

        public sealed class TextureSheetAnimationModule : Module
        {
            internal List<Sprite> sprites = new List<Sprite>();

            public bool enabled { get; set; }
            public ParticleSystemAnimationMode mode { get; set; }
            public int numTilesX { get; set; } = 1;
            public int numTilesY { get; set; } = 1;
            public MinMaxCurve frameOverTime { get; set; } = 0f;
            public int cycleCount { get; set; } = 1;
            public int spriteCount => sprites.Count;

            public void AddSprite(Sprite sprite) => sprites.Add(sprite);
            public void SetSprite(int index, Sprite sprite) => sprites[index] = sprite;
            public Sprite GetSprite(int index) => sprites[index];
            public void RemoveSprite(int index) => sprites.RemoveAt(index);
        }

        public struct Burst
        {
            public float time { get; set; }
            public MinMaxCurve count { get; set; }
            public int cycleCount { get; set; }
            public float repeatInterval { get; set; }
            public float probability { get; set; }

            public Burst(float time, short count) : this(time, new MinMaxCurve(count))
            {
            }

            public Burst(float time, short minCount, short maxCount) : this(time, new MinMaxCurve(minCount, maxCount))
            {
            }

            public Burst(float time, short minCount, short maxCount, int cycleCount, float repeatInterval)
                : this(time, new MinMaxCurve(minCount, maxCount))
            {
                this.cycleCount = cycleCount;
                this.repeatInterval = repeatInterval;
            }

            public Burst(float time, MinMaxCurve count)
            {
                this.time = time;
                this.count = count;
                cycleCount = 1;
                repeatInterval = 0.01f;
                probability = 1f;
            }
        }

        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            public float constant { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float curveMultiplier { get; set; }
            public AnimationCurve curve { get; set; }
            public AnimationCurve curveMin { get; set; }
            public AnimationCurve curveMax { get; set; }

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

            public MinMaxCurve(float multiplier, AnimationCurve curve) : this()
            {
                mode = ParticleSystemCurveMode.Curve;
                curveMultiplier = multiplier;
                this.curve = curve;
                curveMax = curve;
            }

            public MinMaxCurve(float multiplier, AnimationCurve min, AnimationCurve max) : this()
            {
                mode = ParticleSystemCurveMode.TwoCurves;
                curveMultiplier = multiplier;
                curveMin = min;
                curveMax = max;
            }

            public float Evaluate(float time) => Evaluate(time, 0.5f);

            public float Evaluate(float time, float lerpFactor)
            {
                switch (mode)
                {
                    case ParticleSystemCurveMode.TwoConstants: return Mathf.Lerp(constantMin, constantMax, lerpFactor);
                    case ParticleSystemCurveMode.Curve: return curve != null ? curve.Evaluate(time) * curveMultiplier : 0f;
                    case ParticleSystemCurveMode.TwoCurves:
                        return Mathf.Lerp(curveMin?.Evaluate(time) ?? 0f, curveMax?.Evaluate(time) ?? 0f, lerpFactor) * curveMultiplier;
                    default: return constant;
                }
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode { get; set; }
            public Color color { get; set; }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public Gradient gradient { get; set; }
            public Gradient gradientMin { get; set; }
            public Gradient gradientMax { get; set; }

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

            public MinMaxGradient(Gradient gradient) : this()
            {
                mode = ParticleSystemGradientMode.Gradient;
                this.gradient = gradient;
                gradientMax = gradient;
            }

            public MinMaxGradient(Gradient min, Gradient max) : this()
            {
                mode = ParticleSystemGradientMode.TwoGradients;
                gradientMin = min;
                gradientMax = max;
            }

            public Color Evaluate(float time) => Evaluate(time, 0.5f);

            public Color Evaluate(float time, float lerpFactor)
            {
                switch (mode)
                {
                    case ParticleSystemGradientMode.TwoColors: return Color.Lerp(colorMin, colorMax, lerpFactor);
                    case ParticleSystemGradientMode.Gradient: return gradient != null ? gradient.Evaluate(time) : Color.white;
                    case ParticleSystemGradientMode.TwoGradients:
                        return Color.Lerp(gradientMin?.Evaluate(time) ?? Color.white, gradientMax?.Evaluate(time) ?? Color.white, lerpFactor);
                    default: return color;
                }
            }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float startLifetime { get; set; }
            public float startSize { get; set; }
            public Color32 startColor { get; set; }
            public float rotation { get; set; }
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public Material trailMaterial { get; set; }
        public float sortingFudge { get; set; }
        public float minParticleSize { get; set; }
        public float maxParticleSize { get; set; } = 0.5f;
        public float lengthScale { get; set; } = 2f;
        public float velocityScale { get; set; }
        public float cameraVelocityScale { get; set; }
        public ParticleSystemRenderSpace alignment { get; set; }
        public Vector3 pivot { get; set; }
        public Vector3 flip { get; set; }
        public SpriteMaskInteraction maskInteraction { get; set; }
    }
}
