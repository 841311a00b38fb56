/*
 * Recolours materials, particle systems and lights toward a target colour, and spawns a one-shot
 * camera shake at a point. Every recolour except lights goes through Tint, which keeps the
 * original's brightness (its largest RGB channel) and alpha but takes the hue from the target, so
 * dark and bright parts of an effect stay relatively dark and bright. RecoloredClone works on a
 * PrefabAPI clone and leaves the source untouched, while TintMaterial edits the material it is
 * given in place. Shake builds a temporary ShakeEmitter object, fills its wave by reflection and
 * schedules the object for destruction.
 */
using System;
using System.Reflection;
using R2API;
using RoR2;
using UnityEngine;

namespace ArtificerRework
{
    /// <summary>Utilidades visuales: teñido de materiales y efectos, y temblor de cámara.</summary>
    internal static class Fx
    {
        /// <summary>
        /// Colour properties used by different shaders. Each one a material actually has is tinted,
        /// and the others are skipped.
        /// </summary>
        private static readonly string[] ColorProps = new string[] { "_TintColor", "_Color", "_EmissionColor", "_MainColor", "_BaseColor" };

        public static void TintMaterial(Material mat, Color color)
        {
            if (!mat)
            {
                return;
            }
            foreach (string prop in ColorProps)
            {
                if (mat.HasProperty(prop))
                {
                    mat.SetColor(prop, Tint(mat.GetColor(prop), color));
                }
            }
        }

        /// <summary>Clona un efecto y tiñe sus partículas, materiales y luces.</summary>
        public static GameObject RecoloredClone(GameObject source, string name, Color color)
        {
            if (!source)
            {
                return null;
            }
            GameObject clone = PrefabAPI.InstantiateClone(source, name, false);

            foreach (ParticleSystem particles in clone.GetComponentsInChildren<ParticleSystem>(true))
            {
                ParticleSystem.MainModule main = particles.main;
                ParticleSystem.MinMaxGradient startColor = main.startColor;
                Color tintedMin = Tint(startColor.colorMin, color);
                Color tintedMax = Tint(startColor.colorMax, color);
                // A single-colour start uses .color. Every other mode is rebuilt as a two-colour
                // range from colorMin and colorMax.
                main.startColor = (startColor.mode == ParticleSystemGradientMode.Color)
                    ? new ParticleSystem.MinMaxGradient(Tint(startColor.color, color))
                    : new ParticleSystem.MinMaxGradient(tintedMin, tintedMax);

                ParticleSystem.ColorOverLifetimeModule overLifetime = particles.colorOverLifetime;
                if (overLifetime.enabled)
                {
                    // Only colour keys are tinted, and alpha keys are copied unchanged so the fade
                    // over lifetime is kept. A new Gradient is assigned because colorKeys returns
                    // a copy, and editing that copy alone does not change the gradient.
                    Gradient gradient = overLifetime.color.gradient;
                    if (gradient != null)
                    {
                        GradientColorKey[] keys = gradient.colorKeys;
                        for (int i = 0; i < keys.Length; i++)
                        {
                            keys[i].color = Tint(keys[i].color, color);
                        }
                        Gradient tinted = new Gradient();
                        tinted.SetKeys(keys, gradient.alphaKeys);
                        overLifetime.color = new ParticleSystem.MinMaxGradient(tinted);
                    }
                }
            }

            foreach (Renderer renderer in clone.GetComponentsInChildren<Renderer>(true))
            {
                // renderer.materials gives per-renderer instances, so edits do not reach other
                // users of the shared materials. The edited array is assigned back after the loop.
                Material[] materials = renderer.materials;
                foreach (Material mat in materials)
                {
                    if (!mat)
                    {
                        continue;
                    }
                    foreach (string prop in ColorProps)
                    {
                        if (mat.HasProperty(prop))
                        {
                            mat.SetColor(prop, Tint(mat.GetColor(prop), color));
                        }
                    }
                }
                renderer.materials = materials;
            }

            foreach (Light light in clone.GetComponentsInChildren<Light>(true))
            {
                // Lights take the target colour exactly, not the brightness-preserving Tint.
                light.color = color;
            }
            return clone;
        }

        /// <summary>Aplica el tono de <paramref name="target"/> conservando el brillo y el alfa del original.</summary>
        private static Color Tint(Color original, Color target)
        {
            // Example: original (0.2, 0.4, 0.8, 0.5) with target (0.55, 0.85, 1) gives brightness
            // 0.8 and the result (0.44, 0.68, 0.8, 0.5).
            float brightness = Mathf.Max(original.r, original.g, original.b);
            // Near-black input would scale the target down to black, so it gets the full target
            // colour instead.
            if (brightness <= 0.001f)
            {
                brightness = 1f;
            }
            return new Color(target.r * brightness, target.g * brightness, target.b * brightness, original.a);
        }

        /// <summary>Temblor de cámara puntual en <paramref name="position"/>.</summary>
        public static void Shake(Vector3 position, float amplitude, float duration, float radius)
        {
            try
            {
                GameObject shakeObject = new GameObject("ArtiReworkShake");
                shakeObject.transform.position = position;
                ShakeEmitter emitter = shakeObject.AddComponent<ShakeEmitter>();
                emitter.duration = duration;
                emitter.radius = radius;
                emitter.amplitudeTimeDecay = true;
                emitter.shakeOnStart = true;

                // The wave member is found by name through reflection. If it is absent, the
                // emitter keeps its default wave. A missing amplitude, frequency or cycleOffset
                // field is skipped by the null-conditional calls, and frequency is fixed at 22.
                FieldInfo waveField = typeof(ShakeEmitter).GetField("wave");
                if (waveField != null)
                {
                    object wave = Activator.CreateInstance(waveField.FieldType);
                    waveField.FieldType.GetField("amplitude")?.SetValue(wave, amplitude);
                    waveField.FieldType.GetField("frequency")?.SetValue(wave, 22f);
                    waveField.FieldType.GetField("cycleOffset")?.SetValue(wave, 0f);
                    waveField.SetValue(emitter, wave);
                }
                // The object is destroyed half a second after the shake's duration. Any exception
                // during setup is logged as a warning and does not propagate.
                UnityEngine.Object.Destroy(shakeObject, duration + 0.5f);
            }
            catch (Exception e)
            {
                Log.Warn("Shake falló: " + e.Message);
            }
        }
    }
}
