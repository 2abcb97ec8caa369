// Stand-in for Unity's ParticleSystem (with its main/emission/shape modules) and Light (UnityEngine):
// emitted particles are counted with their lifetimes against Time.time (steady emission is not simulated) and each
// Emit burst is printed as "[particles] <count> at <object>"; lights hold their values.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Circle = 10 }

    public sealed class ParticleSystem : Component
    {
        private bool _playing;
        private float _playStart;
        private List<float> _deaths = new List<float>();
        [NonSerialized] private MainData _main = new MainData();
        [NonSerialized] private EmissionData _emission = new EmissionData();
        [NonSerialized] private ShapeData _shape = new ShapeData();

        private sealed class MainData
        {
            public bool loop = true, playOnAwake = true;
            public float duration = 5f;
            public MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f;
            public MinMaxGradient startColor = new MinMaxGradient(Color.white);
            public int maxParticles = 1000;
            public ParticleSystemSimulationSpace simulationSpace;
            public MainData Copy() => (MainData)MemberwiseClone();
        }
        private sealed class EmissionData { public bool enabled = true; }
        private sealed class ShapeData { public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone; public float radius = 1f; }

        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct MainModule
        {
            private readonly ParticleSystem _s;
            internal MainModule(ParticleSystem s) { _s = s; }
            public bool loop { get { return _s._main.loop; } set { _s._main.loop = value; } }
            public bool playOnAwake { get { return _s._main.playOnAwake; } set { _s._main.playOnAwake = value; } }
            // As in Unity, a playing system refuses a new duration with a logged error.
            public float duration
            {
                get { return _s._main.duration; }
                set { if (_s.isPlaying) Debug.LogError("Setting the duration while system is still playing is not supported."); else _s._main.duration = value; }
            }
            public MinMaxCurve startLifetime { get { return _s._main.startLifetime; } set { _s._main.startLifetime = value; } }
            public MinMaxCurve startSpeed { get { return _s._main.startSpeed; } set { _s._main.startSpeed = value; } }
            public MinMaxCurve startSize { get { return _s._main.startSize; } set { _s._main.startSize = value; } }
            public MinMaxGradient startColor { get { return _s._main.startColor; } set { _s._main.startColor = value; } }
            public int maxParticles { get { return _s._main.maxParticles; } set { _s._main.maxParticles = value; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return _s._main.simulationSpace; } set { _s._main.simulationSpace = value; } }
        }
        public struct EmissionModule
        {
            private readonly ParticleSystem _s;
            internal EmissionModule(ParticleSystem s) { _s = s; }
            public bool enabled { get { return _s._emission.enabled; } set { _s._emission.enabled = value; } }
        }
        public struct ShapeModule
        {
            private readonly ParticleSystem _s;
            internal ShapeModule(ParticleSystem s) { _s = s; }
            public ParticleSystemShapeType shapeType { get { return _s._shape.shapeType; } set { _s._shape.shapeType = value; } }
            public float radius { get { return _s._shape.radius; } set { _s._shape.radius = value; } }
        }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);

        // Playing until stopped, or (not looping) until the duration has passed and the last particle died.
        public bool isPlaying => _playing && (_main.loop || Time.time < _playStart + _main.duration || particleCount > 0);
        public int particleCount
        {
            get { _deaths.RemoveAll(d => d <= Time.time); return _deaths.Count; }
        }

        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps._playing = true; ps._playStart = Time.time;
            }
        }
        public void Emit(int count)
        {
            int room = Math.Max(0, _main.maxParticles - particleCount);
            for (int i = 0; i < Math.Min(count, room); i++) _deaths.Add(Time.time + _main.startLifetime.constant);
            // Nothing is drawn, so a burst is printed as sounds are.
            if (Math.Min(count, room) > 0) System.Console.Out.WriteLine("[particles] " + Math.Min(count, room) + " at " + gameObject.name);
        }
        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) { ps._deaths.Clear(); ps._playing = false; }
                else ps._playing = ps.particleCount > 0;
            }
        }
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { foreach (ParticleSystem ps in Systems(withChildren)) ps._deaths.Clear(); }

        private IEnumerable<ParticleSystem> Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        // As in Unity, a system plays on awake when activated and stops (cleared) when deactivated.
        internal override void OnActivated()
        {
            if (_main.playOnAwake && !_playing) Play(false);
        }
        internal override void OnDeactivated() => Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
        internal override void OnCloned(Component source)
        {
            var s = (ParticleSystem)source;
            _main = s._main.Copy(); _emission = new EmissionData { enabled = s._emission.enabled };
            _shape = new ShapeData { shapeType = s._shape.shapeType, radius = s._shape.radius };
            _deaths = new List<float>(); _playing = false;
        }
    }

    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }
    public enum LightRenderMode { Auto = 0, ForcePixel = 1, ForceVertex = 2 }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float range { get; set; } = 10f;
        public float intensity { get; set; } = 1f;
        public LightShadows shadows { get; set; }
        public UnityEngine.Rendering.LightShadowResolution shadowResolution { get; set; } = UnityEngine.Rendering.LightShadowResolution.FromQualitySettings;
        public LightRenderMode renderMode { get; set; }
        public int cullingMask { get; set; } = -1;
    }
}
