// Stand-in for the Unity engine: ParticleSystem, its module structs (which write through to the system, as Unity's do) and its renderer; no particle is simulated or drawn.
namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace
    {
        Local = 0,
        World = 1,
        Custom = 2,
    }

    public enum ParticleSystemShapeType
    {
        Sphere = 0,
        Hemisphere = 2,
        Cone = 4,
        Box = 5,
        Circle = 10,
        Edge = 12,
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1,
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        // What the modules read and write.
        private MinMaxGradient startColor = new MinMaxGradient(Color.white);
        private MinMaxCurve startSpeed = new MinMaxCurve(5f);
        private MinMaxCurve startSize = new MinMaxCurve(1f);
        private MinMaxCurve startLifetime = new MinMaxCurve(5f);
        private MinMaxCurve startDelay = new MinMaxCurve(0f);
        private MinMaxCurve gravityModifier = new MinMaxCurve(0f);
        private ParticleSystemSimulationSpace simulationSpace = ParticleSystemSimulationSpace.Local;
        private int maxParticles = 1000;
        private bool loop = true;
        private bool playOnAwake = true;

        private bool emissionEnabled = true;
        private MinMaxCurve rateOverTime = new MinMaxCurve(10f);
        private Burst[] bursts = new Burst[0];

        private bool shapeEnabled = true;
        private ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
        private float shapeRadius = 1f;
        private float shapeRadiusThickness = 1f;
        private float shapeAngle = 25f;
        private Vector3 shapeRotation;

        private bool colorOverLifetimeEnabled;
        private MinMaxGradient colorOverLifetimeColor = new MinMaxGradient(Color.white);

        private bool sizeOverLifetimeEnabled;
        private MinMaxCurve sizeOverLifetimeSize = new MinMaxCurve(1f);

        private bool velocityOverLifetimeEnabled;
        private MinMaxCurve velocityX = new MinMaxCurve(0f);
        private MinMaxCurve velocityY = new MinMaxCurve(0f);
        private MinMaxCurve velocityOrbitalZ = new MinMaxCurve(0f);
        private MinMaxCurve velocitySpeedModifier = new MinMaxCurve(1f);
        private ParticleSystemSimulationSpace velocitySpace = ParticleSystemSimulationSpace.Local;

        // A system added at run time starts playing (playOnAwake is on until it is turned off).
        private bool playing = true;
        private bool emittingFlag = true;
        private int emittedCount;

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public EmissionModule emission
        {
            get { return new EmissionModule(this); }
        }

        public ShapeModule shape
        {
            get { return new ShapeModule(this); }
        }

        public ColorOverLifetimeModule colorOverLifetime
        {
            get { return new ColorOverLifetimeModule(this); }
        }

        public SizeOverLifetimeModule sizeOverLifetime
        {
            get { return new SizeOverLifetimeModule(this); }
        }

        public VelocityOverLifetimeModule velocityOverLifetime
        {
            get { return new VelocityOverLifetimeModule(this); }
        }

        public bool useAutoRandomSeed { get; set; } = true;

        public uint randomSeed { get; set; }

        // Playback time in seconds, set by Simulate.
        private float time;

        public bool isPlaying
        {
            get { return playing; }
        }

        public bool isEmitting
        {
            // Only Play, Stop and Simulate change this flag. In Unity, a system that does not loop
            // also stops emitting once its duration has passed. That cannot happen here, since
            // loop is stored but never read and playback time does not run on its own.
            get { return emittingFlag; }
        }

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Family(withChildren))
            {
                ps.playing = true;
                ps.emittingFlag = true;
            }
        }

        public void Stop()
        {
            Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }

        public void Stop(bool withChildren)
        {
            Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem ps in Family(withChildren))
            {
                // isPlaying turns false at once for either stop behavior. In Unity, after
                // StopEmitting it stays true until the remaining particles have died, and this
                // stub never has any.
                ps.playing = false;
                ps.emittingFlag = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
                {
                    ps.time = 0f;
                }
            }
        }

        // No particle is simulated: emitting only counts what a real system would have spawned.
        public void Emit(int count)
        {
            emittedCount += System.Math.Max(0, count);
        }

        // No particles are simulated, so clearing only rewinds playback and forgets the emitted count.
        public void Clear()
        {
            Clear(true);
        }

        public void Clear(bool withChildren)
        {
            foreach (ParticleSystem ps in Family(withChildren))
            {
                ps.time = 0f;
                ps.emittedCount = 0;
            }
        }

        // As Unity: fast-forwards by t seconds (from the start when restart) and leaves the system paused.
        public void Simulate(float t, bool withChildren, bool restart)
        {
            // Unity's Simulate also takes a fixedTimeStep argument and gives withChildren, restart
            // and fixedTimeStep the default true. Calls that leave them out therefore compile only
            // against Unity.
            foreach (ParticleSystem ps in Family(withChildren))
            {
                // Only Simulate moves playback time forward here, and Clear and
                // StopEmittingAndClear set it back to zero. In Unity, the time of a playing system
                // also advances every frame on its own.
                ps.time = restart ? t : ps.time + t;
                ps.playing = false;
                ps.emittingFlag = false;
            }
        }

        private ParticleSystem[] Family(bool withChildren)
        {
            if (!withChildren || gameObject == null)
            {
                return new[] { this };
            }
            return gameObject.GetComponentsInChildren<ParticleSystem>(true);
        }

        public struct MinMaxCurve
        {
            private readonly float min;
            private readonly float max;
            private readonly AnimationCurve curveValue;
            private readonly float multiplier;

            public MinMaxCurve(float constant)
            {
                min = constant;
                max = constant;
                curveValue = null;
                multiplier = 1f;
            }

            public MinMaxCurve(float min, float max)
            {
                this.min = min;
                this.max = max;
                curveValue = null;
                multiplier = 1f;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve)
            {
                min = 0f;
                max = 0f;
                curveValue = curve;
                this.multiplier = multiplier;
            }

            /// <summary>
            /// Of the stored values only constantMax can be read back; the minimum, the curve and
            /// the multiplier stay hidden. Unity's MinMaxCurve also exposes mode, constant,
            /// constantMin, curve and curveMultiplier.
            /// </summary>
            public float constantMax
            {
                get { return max; }
            }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }

        /// <summary>
        /// Nothing stored here can be read back. Unity's MinMaxGradient exposes color, colorMin,
        /// colorMax, gradient and mode.
        /// </summary>
        public struct MinMaxGradient
        {
            private readonly Color min;
            private readonly Color max;
            private readonly Gradient gradientValue;

            public MinMaxGradient(Color color)
            {
                min = color;
                max = color;
                gradientValue = null;
            }

            public MinMaxGradient(Color min, Color max)
            {
                this.min = min;
                this.max = max;
                gradientValue = null;
            }

            public MinMaxGradient(Gradient gradient)
            {
                min = Color.white;
                max = Color.white;
                gradientValue = gradient;
            }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }

            public static implicit operator MinMaxGradient(Gradient gradient)
            {
                return new MinMaxGradient(gradient);
            }
        }

        /// <summary>
        /// The burst's time and counts are kept but not readable. Unity's Burst exposes them as
        /// properties, along with cycle settings this stub does not have.
        /// </summary>
        public struct Burst
        {
            private readonly float time;
            private readonly short minCount;
            private readonly short maxCount;

            public Burst(float time, short minCount, short maxCount)
            {
                this.time = time;
                this.minCount = minCount;
                this.maxCount = maxCount;
            }
        }

        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public MinMaxGradient startColor
            {
                get { return system.startColor; }
                set { system.startColor = value; }
            }

            public MinMaxCurve startSpeed
            {
                get { return system.startSpeed; }
                set { system.startSpeed = value; }
            }

            public MinMaxCurve startSize
            {
                get { return system.startSize; }
                set { system.startSize = value; }
            }

            public MinMaxCurve startLifetime
            {
                get { return system.startLifetime; }
                set { system.startLifetime = value; }
            }

            public MinMaxCurve startDelay
            {
                get { return system.startDelay; }
                set { system.startDelay = value; }
            }

            public MinMaxCurve gravityModifier
            {
                get { return system.gravityModifier; }
                set { system.gravityModifier = value; }
            }

            public ParticleSystemSimulationSpace simulationSpace
            {
                get { return system.simulationSpace; }
                set { system.simulationSpace = value; }
            }

            public int maxParticles
            {
                get { return system.maxParticles; }
                set { system.maxParticles = value; }
            }

            public bool loop
            {
                get { return system.loop; }
                set { system.loop = value; }
            }

            public bool playOnAwake
            {
                get { return system.playOnAwake; }
                set { system.playOnAwake = value; }
            }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled
            {
                get { return system.emissionEnabled; }
                set { system.emissionEnabled = value; }
            }

            public MinMaxCurve rateOverTime
            {
                get { return system.rateOverTime; }
                set { system.rateOverTime = value; }
            }

            public void SetBursts(Burst[] bursts)
            {
                system.bursts = bursts != null ? (Burst[])bursts.Clone() : new Burst[0];
            }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem system;

            internal ShapeModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled
            {
                get { return system.shapeEnabled; }
                set { system.shapeEnabled = value; }
            }

            public ParticleSystemShapeType shapeType
            {
                get { return system.shapeType; }
                set { system.shapeType = value; }
            }

            public float radius
            {
                get { return system.shapeRadius; }
                set { system.shapeRadius = value; }
            }

            public float radiusThickness
            {
                get { return system.shapeRadiusThickness; }
                set { system.shapeRadiusThickness = value; }
            }

            public float angle
            {
                get { return system.shapeAngle; }
                set { system.shapeAngle = value; }
            }

            public Vector3 rotation
            {
                get { return system.shapeRotation; }
                set { system.shapeRotation = value; }
            }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem system;

            internal ColorOverLifetimeModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled
            {
                get { return system.colorOverLifetimeEnabled; }
                set { system.colorOverLifetimeEnabled = value; }
            }

            public MinMaxGradient color
            {
                get { return system.colorOverLifetimeColor; }
                set { system.colorOverLifetimeColor = value; }
            }
        }

        public struct SizeOverLifetimeModule
        {
            private readonly ParticleSystem system;

            internal SizeOverLifetimeModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled
            {
                get { return system.sizeOverLifetimeEnabled; }
                set { system.sizeOverLifetimeEnabled = value; }
            }

            public MinMaxCurve size
            {
                get { return system.sizeOverLifetimeSize; }
                set { system.sizeOverLifetimeSize = value; }
            }
        }

        public struct VelocityOverLifetimeModule
        {
            private readonly ParticleSystem system;

            internal VelocityOverLifetimeModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled
            {
                get { return system.velocityOverLifetimeEnabled; }
                set { system.velocityOverLifetimeEnabled = value; }
            }

            public MinMaxCurve x
            {
                get { return system.velocityX; }
                set { system.velocityX = value; }
            }

            public MinMaxCurve y
            {
                get { return system.velocityY; }
                set { system.velocityY = value; }
            }

            public MinMaxCurve orbitalZ
            {
                get { return system.velocityOrbitalZ; }
                set { system.velocityOrbitalZ = value; }
            }

            public MinMaxCurve speedModifier
            {
                get { return system.velocitySpeedModifier; }
                set { system.velocitySpeedModifier = value; }
            }

            public ParticleSystemSimulationSpace space
            {
                get { return system.velocitySpace; }
                set { system.velocitySpace = value; }
            }
        }
    }
}
