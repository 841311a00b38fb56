/*
 * Lets a ghost be resized repeatedly without compounding: the first For call records its scale,
 * trail widths and light ranges, and each Apply multiplies those recorded values by a factor.
 * ChargeScale applies the charge factor, and on disable applies 1 to restore the recorded size.
 * Particle systems are switched to hierarchy scaling so they follow the transform.
 */
using UnityEngine;

namespace ArtificerRework.Skills.Fireball
{
    /// <summary>
    /// Remembers the ghost's own scale, trail widths and light ranges, and scales those values by a factor
    /// instead of overwriting them. Particle systems are switched to hierarchy scaling so they follow.
    /// </summary>
    public class GhostScaleMemory : MonoBehaviour
    {
        private Vector3 baseScale;
        private TrailRenderer[] trails;
        private float[] trailWidths;
        private Light[] lights;
        private float[] lightRanges;

        /// <summary>One shared memory per ghost.</summary>
        public static GhostScaleMemory For(GameObject ghost)
        {
            GhostScaleMemory existing = ghost.GetComponent<GhostScaleMemory>();
            // Because an existing memory is returned, Capture runs once per ghost object. A reused
            // ghost keeps its first recorded values.
            if (existing) return existing;
            GhostScaleMemory memory = ghost.AddComponent<GhostScaleMemory>();
            memory.Capture();
            return memory;
        }

        private void Capture()
        {
            baseScale = transform.localScale;
            trails = GetComponentsInChildren<TrailRenderer>(true);
            trailWidths = new float[trails.Length];
            for (int i = 0; i < trails.Length; i++) trailWidths[i] = trails[i].widthMultiplier;
            lights = GetComponentsInChildren<Light>(true);
            lightRanges = new float[lights.Length];
            for (int i = 0; i < lights.Length; i++) lightRanges[i] = lights[i].range;
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
            {
                ParticleSystem.MainModule main = ps.main;
                // With hierarchy scaling, particles grow with the ghost's transform, which Apply
                // changes.
                main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            }
        }

        public void Apply(float factor)
        {
            transform.localScale = baseScale * factor;
            for (int i = 0; i < trails.Length; i++)
            {
                // Null checks skip trails or lights destroyed since the capture.
                if (trails[i]) trails[i].widthMultiplier = trailWidths[i] * factor;
            }
            for (int i = 0; i < lights.Length; i++)
            {
                if (lights[i]) lights[i].range = lightRanges[i] * factor;
            }
        }
    }
}
