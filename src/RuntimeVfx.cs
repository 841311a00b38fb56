/*
 * Builds particle effects in code instead of loading them. AddEmitter turns an EmitterSpec into a
 * looping world-space ParticleSystem under a parent transform. BuildZoneGhost wraps one such
 * emitter in a projectile ghost prefab. Materials are borrowed from existing game effect prefabs
 * through FindParticleMaterial and cached lazily by FireMaterial and IceMaterial. Because the
 * three spec factories read those properties, calling a factory is what triggers the material
 * lookup. If no material is found, the emitter is still created, but its renderer is disabled.
 */
using R2API;
using RoR2;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ArtificerRework
{
    /// <summary>
    /// Construye efectos por codigo: un GameObject con un ParticleSystem vivo, con
    /// materiales sacados de efectos vanilla.
    /// </summary>
    internal static class RuntimeVfx
    {
        /// <summary>
        /// These caches stay null until the matching property is first read. The property tests
        /// them with Unity's object truthiness, so a null or destroyed material causes the lookup
        /// to run again on the next read.
        /// </summary>
        private static Material _fire;
        private static Material _ice;

        /// <summary>Devuelve el primer material de particulas que tenga el prefab.</summary>
        public static Material FindParticleMaterial(GameObject prefab)
        {
            // A missing or destroyed prefab yields null, which lets the `??` in the material
            // properties fall through to the second prefab.
            if (!prefab) return null;
            // Inactive children are included. The first renderer that has a shared material wins,
            // and renderers without one are skipped.
            var renderers = prefab.GetComponentsInChildren<ParticleSystemRenderer>(true);
            for (var i = 0; i < renderers.Length; i++)
                if (renderers[i] && renderers[i].sharedMaterial)
                    return renderers[i].sharedMaterial;
            return null;
        }

        /// <summary>
        /// Tries the fire explosion prefab first, then the gasoline one. Whatever comes back is
        /// stored, so a null result is simply retried on the next read.
        /// </summary>
        public static Material FireMaterial => _fire
            ? _fire : (_fire = FindParticleMaterial(Assets.FxFireExplosion)
                ?? FindParticleMaterial(Assets.FxGasolineExplosion));

        /// <summary>
        /// Same pattern for ice: the ice explosion prefab first, then the ice ring.
        /// </summary>
        public static Material IceMaterial => _ice
            ? _ice : (_ice = FindParticleMaterial(Assets.FxIceExplosion)
                ?? FindParticleMaterial(Assets.FxIceRing));

        /// <summary>
        /// Holds the centre values that AddEmitter widens into random ranges. height only applies
        /// when falling is true.
        /// </summary>
        public struct EmitterSpec
        {
            public Material material;
            public Color colorA;
            public Color colorB;
            public float radius;        // radio de emision
            public float rate;          // particulas/seg
            public float size;
            public float lifetime;      // lo que dura cada particula
            public float speed;
            public bool falling;        // true: cae (copos); false: surge (fuego)
            public float height;        // metros arriba del centro si es falling
        }

        public static GameObject AddEmitter(Transform parent, string name, EmitterSpec spec)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            // A cone emits along its local forward axis. Rotating X by 90° points it down for
            // falling flakes placed height metres above the parent. Rotating by -90° points it up
            // from the parent's origin for rising flames.
            go.transform.localPosition = spec.falling ? Vector3.up * spec.height : Vector3.zero;
            go.transform.localRotation = Quaternion.Euler(spec.falling ? 90f : -90f, 0f, 0f);

            var ps = go.AddComponent<ParticleSystem>();
            var main = ps.main;
            main.loop = true;
            main.playOnAwake = true;
            // World space leaves particles that were already emitted where they spawned when the
            // parent, such as a moving ghost, travels on.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            // Each start value is randomised around the spec: lifetime 0.7–1.3×, speed and size
            // 0.6–1.4×. For example, FirePatchSpec's lifetime of 0.9 gives 0.63–1.17 s.
            main.startLifetime = new ParticleSystem.MinMaxCurve(spec.lifetime * 0.7f, spec.lifetime * 1.3f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(spec.speed * 0.6f, spec.speed * 1.4f);
            main.startSize = new ParticleSystem.MinMaxCurve(spec.size * 0.6f, spec.size * 1.4f);
            main.startColor = new ParticleSystem.MinMaxGradient(spec.colorA, spec.colorB);
            main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
            // Live particles are roughly rate × lifetime. SnowSpec at radius 10 emits 100/s with
            // lifetimes up to 2.86 s, about 286 particles, which is under this cap.
            main.maxParticles = 600;
            // Light positive gravity speeds falling flakes, while the small negative value lifts
            // rising particles.
            main.gravityModifier = spec.falling ? 0.15f : -0.05f;

            var emission = ps.emission;
            emission.rateOverTime = spec.rate;

            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Cone;
            shape.angle = 0f;
            // The clamp keeps a zero or negative radius valid. Angle 0 makes a straight column,
            // and thickness 1 spreads emission over the whole disc, not just its rim.
            shape.radius = Mathf.Max(0.1f, spec.radius);
            shape.radiusThickness = 1f;

            var col = ps.colorOverLifetime;
            col.enabled = true;
            var grad = new Gradient();
            // The colour keys are white so the random start colour passes through unchanged. Alpha
            // fades in over the first 15% of life, holds until 60%, then fades to zero.
            grad.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] {
                    new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.15f),
                    new GradientAlphaKey(1f, 0.6f), new GradientAlphaKey(0f, 1f)  // cada grano nace y muere solo
                });
            col.color = new ParticleSystem.MinMaxGradient(grad);

            var rend = go.GetComponent<ParticleSystemRenderer>();
            rend.renderMode = ParticleSystemRenderMode.Billboard;
            if (spec.material)
                rend.material = spec.material;
            else
            {
                // The object and its particle simulation remain, but nothing is drawn.
                Log.Warn("RuntimeVfx: sin material para '" + name + "', el emisor queda apagado.");
                rend.enabled = false;
            }
            return go;
        }

        /// <summary>
        /// Prefab de ghost de proyectil con un emisor propio de particulas.
        /// </summary>
        public static GameObject BuildZoneGhost(string name, EmitterSpec spec)
        {
            // The temporary object is deactivated before components are added, so Unity does not
            // run their Awake on it.
            var go = new GameObject(name + "Tmp");
            go.SetActive(false);
            go.AddComponent<RoR2.Projectile.ProjectileGhostController>();
            AddEmitter(go.transform, "Emitter", spec);
            // R2API clones the object into a prefab without network registration. The clone is
            // activated and returned, and the temporary source is destroyed.
            var prefab = R2API.PrefabAPI.InstantiateClone(go, name, false);
            prefab.SetActive(true);
            Object.Destroy(go);
            return prefab;
        }

        /// <summary>
        /// Emits over 0.9× the zone radius, at 18 particles per second per metre. Radius 5 gives a
        /// 4.5 m disc at 90/s.
        /// </summary>
        public static EmitterSpec FirePatchSpec(float radius) => new EmitterSpec
        {
            material = FireMaterial,
            colorA = new Color(1f, 0.55f, 0.1f, 0.9f),
            colorB = new Color(1f, 0.15f, 0.02f, 0.9f),
            radius = radius * 0.9f,
            rate = 18f * radius,
            size = 1.6f,
            lifetime = 0.9f,
            speed = 2.5f,
            falling = false
        };

        /// <summary>
        /// Covers the full radius at 10/s per metre, falling from 7 m up. Radius 4 gives 40/s.
        /// </summary>
        public static EmitterSpec SnowSpec(float radius) => new EmitterSpec
        {
            material = IceMaterial,
            colorA = new Color(0.85f, 0.95f, 1f, 0.9f),
            colorB = new Color(0.55f, 0.8f, 1f, 0.9f),
            radius = radius,
            rate = 10f * radius,
            size = 0.7f,
            lifetime = 2.2f,
            speed = 3f,
            falling = true,
            height = 7f
        };

        /// <summary>
        /// A base of 10/s plus 6 per metre. Radius 2 gives 22/s.
        /// </summary>
        public static EmitterSpec EmberSpec(float radius) => new EmitterSpec
        {
            material = FireMaterial,
            colorA = new Color(1f, 0.6f, 0.1f, 0.8f),
            colorB = new Color(1f, 0.2f, 0.05f, 0.8f),
            radius = radius,
            rate = 10f + 6f * radius,
            size = 0.7f,
            lifetime = 0.7f,
            speed = 1.5f,
            falling = false
        };
    }
}
