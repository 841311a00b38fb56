/*
 * Counts its own age each frame. Once age reaches lifetime minus fadeTime, it stops emission on
 * every child particle system a single time and, if shrink is set, scales the object from its
 * start scale down to 1% over fadeTime. It never destroys the object. Restart rewinds the timer
 * and captures the current scale again.
 */
using UnityEngine;

namespace ArtificerRework
{
    /// <summary>
    /// Al final de su vida detiene las partículas y, si <see cref="shrink"/>, encoge el objeto.
    /// </summary>
    public class FadeOut : MonoBehaviour
    {
        public float lifetime = 5f;
        public float fadeTime = 1f;
        public bool shrink = true;

        private float age;
        private bool started;
        private Vector3 startScale;

        private void Awake()
        {
            this.startScale = this.transform.localScale;
        }

        public void Restart(float newLifetime)
        {
            this.lifetime = newLifetime;
            this.age = 0f;
            this.started = false;
            this.startScale = this.transform.localScale;
        }

        private void Update()
        {
            this.age += Time.deltaTime;
            float fadeStart = this.lifetime - this.fadeTime;
            // A fadeTime of zero or less turns the whole fade off, so particles keep emitting.
            if (this.fadeTime <= 0f || this.age < fadeStart)
            {
                return;
            }

            if (!this.started)
            {
                this.started = true;
                foreach (ParticleSystem particles in this.GetComponentsInChildren<ParticleSystem>(true))
                {
                    // StopEmitting lets live particles finish. false keeps each call to its own
                    // system, since the loop already visits every child.
                    particles.Stop(false, ParticleSystemStopBehavior.StopEmitting);
                }
            }

            if (this.shrink)
            {
                float progress = Mathf.Clamp01((this.age - fadeStart) / this.fadeTime);
                // Squaring progress makes the shrink slow at first. At half of fadeTime the factor
                // is Lerp(1, 0.01, 0.25) = 0.7525.
                float factor = Mathf.Lerp(1f, 0.01f, progress * progress);
                this.transform.localScale = this.startScale * factor;
            }
        }
    }
}
