// Stand-in for Unity's rendering types (renderers, materials, meshes, lights, trails, particle
// systems, gradients, sprites, animators): plain data holders that keep what is set; nothing is
// drawn.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public Material() { }
        public Material(Material source) { name = source.name; foreach (var kv in source.colors) colors[kv.Key] = kv.Value; }
        /// <summary>
        /// True only for colors set through SetColor or copied from a source material, whereas
        /// Unity answers from the material's shader properties.
        /// </summary>
        public bool HasProperty(string prop) => colors.ContainsKey(prop);
        public Color GetColor(string prop) => colors.TryGetValue(prop, out var c) ? c : default;
        public void SetColor(string prop, Color c) => colors[prop] = c;
    }

    public class Sprite : Object { }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;
    }

    public class Mesh : Object
    {
        public Bounds bounds = new Bounds { extents = Vector3.one * 0.5f };
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        public ShadowCastingMode shadowCastingMode;
        public bool receiveShadows = true;

        /// <summary>
        /// Returns the shared material itself, so changes through it reach every renderer that
        /// shares it; in Unity, reading material gives this renderer its own copy.
        /// </summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }

        public Material[] materials
        {
            // Only one material slot is kept, and setting an array keeps just its first element,
            // whereas Unity keeps one material per slot.
            get => sharedMaterial ? new[] { sharedMaterial } : new Material[0];
            set => sharedMaterial = value != null && value.Length > 0 ? value[0] : null;
        }
    }

    public class MeshRenderer : Renderer { }
    public class MeshFilter : Component { public Mesh sharedMesh; }
    public class TrailRenderer : Renderer { public float widthMultiplier = 1f; }

    public enum LightType { Point }
    public enum LightShadows { None }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float range = 10f;
        public float intensity = 1f;
        public LightShadows shadows;
    }

    public class Animator : Behaviour
    {
        /// <summary>
        /// These give fixed answers whatever controller is set up (no layers, no layer found (-1),
        /// no state exists), whereas Unity answers from the animator's controller.
        /// </summary>
        public int layerCount => 0;
        /// <summary>
        /// Uses string.GetHashCode, so the ids differ from Unity's and need not stay the same from
        /// one run to the next.
        /// </summary>
        public static int StringToHash(string name) => name == null ? 0 : name.GetHashCode();
        public int GetLayerIndex(string layerName) => -1;
        public string GetLayerName(int index) => "";
        public bool HasState(int layerIndex, int stateId) => false;
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [System.Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys = new GradientColorKey[0];
        public GradientAlphaKey[] alphaKeys = new GradientAlphaKey[0];

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = (GradientColorKey[])colorKeys.Clone();
            this.alphaKeys = (GradientAlphaKey[])alphaKeys.Clone();
        }
    }

    public enum ParticleSystemSimulationSpace { Local, World }
    public enum ParticleSystemScalingMode { Local, Hierarchy }
    public enum ParticleSystemShapeType { Cone }
    public enum ParticleSystemRenderMode { Billboard }
    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors }
    public enum ParticleSystemStopBehavior { StopEmitting }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode;
    }

    /// <summary>Settings holder: the modules are views over the system's own data, as in Unity.</summary>
    public class ParticleSystem : Component
    {
        [SerializeField] private Data data = new Data();

        [System.Serializable]
        private class Data
        {
            public bool loop = true, playOnAwake = true, colorOverLifetimeEnabled;
            public float duration = 5f, gravityModifier, radius = 1f, angle = 25f, radiusThickness = 1f;
            public int maxParticles = 1000;
            public ParticleSystemSimulationSpace simulationSpace;
            public ParticleSystemScalingMode scalingMode;
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public MinMaxCurve startLifetime = new MinMaxCurve(5f), startSpeed = new MinMaxCurve(5f),
                startSize = new MinMaxCurve(1f), startRotation = new MinMaxCurve(0f), rateOverTime = new MinMaxCurve(10f);
            public MinMaxGradient startColor = new MinMaxGradient(Color.white), colorOverLifetime = new MinMaxGradient(new Gradient());
        }

        public MainModule main => new MainModule(data);
        public EmissionModule emission => new EmissionModule(data);
        public ShapeModule shape => new ShapeModule(data);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(data);

        /// <summary>
        /// Empty body: nothing is simulated here, so stopping has no effect to undo.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { }

        [System.Serializable]
        public struct MinMaxCurve
        {
            public float constantMin, constantMax;
            public MinMaxCurve(float constant) { constantMin = constantMax = constant; }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        [System.Serializable]
        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            public Color color, colorMin, colorMax;
            public Gradient gradient;
            public MinMaxGradient(Color c) { mode = ParticleSystemGradientMode.Color; color = colorMin = colorMax = c; gradient = null; }
            public MinMaxGradient(Color min, Color max) { mode = ParticleSystemGradientMode.TwoColors; color = max; colorMin = min; colorMax = max; gradient = null; }
            public MinMaxGradient(Gradient g) { mode = ParticleSystemGradientMode.Gradient; color = colorMin = colorMax = Color.white; gradient = g; }
        }

        public struct MainModule
        {
            private readonly Data d;
            internal MainModule(object data) { d = (Data)data; }
            public bool loop { get => d.loop; set => d.loop = value; }
            public bool playOnAwake { get => d.playOnAwake; set => d.playOnAwake = value; }
            public float duration { get => d.duration; set => d.duration = value; }
            public float gravityModifier { get => d.gravityModifier; set => d.gravityModifier = value; }
            public int maxParticles { get => d.maxParticles; set => d.maxParticles = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => d.simulationSpace; set => d.simulationSpace = value; }
            public ParticleSystemScalingMode scalingMode { get => d.scalingMode; set => d.scalingMode = value; }
            public MinMaxCurve startLifetime { get => d.startLifetime; set => d.startLifetime = value; }
            public MinMaxCurve startSpeed { get => d.startSpeed; set => d.startSpeed = value; }
            public MinMaxCurve startSize { get => d.startSize; set => d.startSize = value; }
            public MinMaxCurve startRotation { get => d.startRotation; set => d.startRotation = value; }
            public MinMaxGradient startColor { get => d.startColor; set => d.startColor = value; }
        }

        public struct EmissionModule
        {
            private readonly Data d;
            internal EmissionModule(object data) { d = (Data)data; }
            public MinMaxCurve rateOverTime { get => d.rateOverTime; set => d.rateOverTime = value; }
        }

        public struct ShapeModule
        {
            private readonly Data d;
            internal ShapeModule(object data) { d = (Data)data; }
            public ParticleSystemShapeType shapeType { get => d.shapeType; set => d.shapeType = value; }
            public float angle { get => d.angle; set => d.angle = value; }
            public float radius { get => d.radius; set => d.radius = value; }
            public float radiusThickness { get => d.radiusThickness; set => d.radiusThickness = value; }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly Data d;
            internal ColorOverLifetimeModule(object data) { d = (Data)data; }
            public bool enabled { get => d.colorOverLifetimeEnabled; set => d.colorOverLifetimeEnabled = value; }
            public MinMaxGradient color { get => d.colorOverLifetime; set => d.colorOverLifetime = value; }
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { On, Off }
}
