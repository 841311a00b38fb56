using RoR2;
using UnityEngine;

namespace ArtificerRework.Skills.Flamethrower
{
    // Llamas sobre los enemigos que tienen el Ember del Flamethrower: un componente por cuerpo
    // que enciende un emisor cuando el buff existe y lo apaga fundiéndose.
    public class EmberVisual : MonoBehaviour
    {
        private CharacterBody body;
        private GameObject emitter;
        private float checkTimer;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
        }

        private void Update()
        {
            if (!body || !Content.EmberBuff) return;
            checkTimer += Time.deltaTime;
            // Checking four times a second is enough for a visual toggle.
            if (checkTimer < 0.25f) return;
            checkTimer = 0f;

            bool shouldBurn = body.HasBuff(Content.EmberBuff)
                && body.healthComponent && body.healthComponent.alive;
            if (shouldBurn && !emitter)
            {
                // Clamping keeps tiny or huge bodies from getting absurd flames.
                float height = Mathf.Clamp(body.radius, 0.5f, 6f);
                emitter = RuntimeVfx.AddEmitter(transform, "EmberVfx", RuntimeVfx.EmberSpec(height * 0.6f));
                if (emitter)
                {
                    emitter.transform.localPosition = Vector3.up * height * 0.3f;
                }
            }
            else if (!shouldBurn && emitter)
            {
                FadeAndRelease(emitter);
                emitter = null;
            }
        }

        // las llamas se disipan con fade en vez de cortarse
        private static void FadeAndRelease(GameObject go)
        {
            if (!go) return;
            // Unparenting lets particles finish even if the body is destroyed.
            go.transform.SetParent(null, true);
            foreach (ParticleSystem ps in go.GetComponentsInChildren<ParticleSystem>(true))
            {
                ps.Stop(false, ParticleSystemStopBehavior.StopEmitting);
            }
            // Destroyed after the fade time plus 1 s, with a floor of 0.5 s, so emitted particles
            // can die out.
            Object.Destroy(go, Mathf.Max(0.5f, Cfg.FadeOutTime.Value) + 1f);
        }

        private void OnDestroy()
        {
            if (emitter) FadeAndRelease(emitter);
        }
    }
}
