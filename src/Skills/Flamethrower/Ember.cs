using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace ArtificerRework.Skills.Flamethrower
{
    /// <summary>
    /// "Ember": buff de quemadura que aplica nuestro fuego. Mientras dura hace daño por tick; al detonar
    /// explota en un AoE alrededor del objetivo y puede contagiar Ember a lo que alcanza.
    /// Aquí viven la aplicación, el tick y la explosión.
    /// </summary>
    public static class Ember
    {
        /// <summary>Aplica/actualiza Ember sobre un objetivo tocado por nuestro fuego.</summary>
        public static void Apply(CharacterBody victim, GameObject attacker, float attackerDamage)
        {
            // Server only. Dead targets, and runs where the buff asset failed to load, are
            // ignored.
            if (!NetworkServer.active || !victim || !Content.EmberBuff) return;
            if (!victim.healthComponent || !victim.healthComponent.alive) return;

            // Only one stack is ever added, however many times the fire hits.
            if (!victim.HasBuff(Content.EmberBuff)) victim.AddBuff(Content.EmberBuff);

            var ctrl = victim.GetComponent<EmberController>();
            if (!ctrl) ctrl = victim.gameObject.AddComponent<EmberController>();
            // The most recent burner overwrites the previous one and owns both the ticks and the
            // explosion.
            ctrl.attacker = attacker;
            ctrl.lastAttackerDamage = attackerDamage;
        }

        /// <summary>Explota (AoE) sobre el objetivo y quita su controller de Ember.</summary>
        public static void Detonate(CharacterBody victim, DamageReport report)
        {
            var ctrl = victim.GetComponent<EmberController>();
            // The controller's attacker wins; the killing blow's attacker is the fallback.
            var attacker = ctrl && ctrl.attacker ? ctrl.attacker : report.attacker;
            var atkBody = attacker ? attacker.GetComponent<CharacterBody>() : null;
            // Prefers the attacker's current damage and falls back to the damage remembered at the
            // last tick.
            float atkDamage = atkBody ? atkBody.damage : (ctrl ? ctrl.lastAttackerDamage : 0f);
            if (atkDamage <= 0f) return; // no podemos saber quién lo quemó; no inventamos un daño

            float radius = Cfg.EmberExplosionRadius.Value;
            Vector3 center = victim.corePosition;
            TeamIndex team = atkBody && atkBody.teamComponent ? atkBody.teamComponent.teamIndex : TeamIndex.None;

            // Each target in the radius takes the attacker's damage times EmberExplosionDamage,
            // with no falloff and no crit. For example, 20 × 3 = 60.
            var blast = new BlastAttack
            {
                attacker = attacker,
                inflictor = attacker,
                teamIndex = team,
                baseDamage = atkDamage * Cfg.EmberExplosionDamage.Value,
                baseForce = 0f,
                position = center,
                radius = radius,
                falloffModel = BlastAttack.FalloffModel.None,
                crit = false,
                procCoefficient = Cfg.EmberExplosionProc.Value,
                damageType = Dmg.Combo(DamageType.IgniteOnHit, DamageSource.Special),
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                damageColorIndex = DamageColorIndex.Bleed
            };
            var result = blast.Fire();

            Dmg.Effect(Assets.FxGasolineExplosion ? Assets.FxGasolineExplosion : Assets.FxFireExplosion, center, radius);

            // Detonaciones en cadena: lo que la explosión alcanza recibe Ember.
            if (Cfg.EmberExplosionSpreadsEmber.Value && result.hitPoints != null)
            {
                // The detonating victim is skipped so it is not re-burned. Every other body hit is
                // given Ember under the same attacker and damage.
                for (int i = 0; i < result.hitPoints.Length; i++)
                {
                    var hurtBox = result.hitPoints[i].hurtBox;
                    if (!hurtBox || !hurtBox.healthComponent || !hurtBox.healthComponent.body) continue;
                    var other = hurtBox.healthComponent.body;
                    if (other == victim) continue;
                    Apply(other, attacker, atkDamage);
                }
            }

            // El controller de este objetivo ya cumplió.
            if (ctrl) Object.Destroy(ctrl);
        }
    }

    /// <summary>
    /// Tick de daño de Ember en el servidor: cada intervalo aplica daño escalado con el daño actual del atacante.
    /// Se destruye cuando el objetivo ya no tiene el buff.
    /// </summary>
    public class EmberController : MonoBehaviour
    {
        public GameObject attacker;
        public float lastAttackerDamage;

        CharacterBody body;
        float timer;

        void Awake() { body = GetComponent<CharacterBody>(); }

        void FixedUpdate()
        {
            // Server only, so damage is never applied twice.
            if (!NetworkServer.active || !body) return;

            // Sin el buff, el controller sobra.
            if (!Content.EmberBuff || !body.HasBuff(Content.EmberBuff)) { Destroy(this); return; }
            if (!body.healthComponent || !body.healthComponent.alive) return;

            timer += Time.fixedDeltaTime;
            // Floored at 0.1 s, so a zero or negative config value cannot tick on every physics
            // step.
            float interval = Mathf.Max(0.1f, Cfg.EmberTickInterval.Value);
            if (timer < interval) return;
            // Subtracting instead of zeroing keeps the leftover time, so the average tick rate
            // holds at any fixedDeltaTime.
            timer -= interval;

            // Refresca por si el atacante leveó → la explosión y el tick escalan con él.
            var a = attacker ? attacker.GetComponent<CharacterBody>() : null;
            // If the attacker is gone, the last known damage keeps being used.
            if (a) lastAttackerDamage = a.damage;

            // For example, an attacker damage of 20 with a tick coefficient of 0.2 deals 4 per
            // tick.
            float dmg = lastAttackerDamage * Cfg.EmberTickDamage.Value;
            if (dmg <= 0f) return;
            Dmg.Hit(body, attacker, attacker, dmg, false, 0f, Dmg.Combo((DamageType)67108864, DamageSource.Special), (DamageColorIndex)11);
        }
    }

    /// <summary>Emisor de partículas de Ember adjuntado al enemigo mientras tenga el buff.</summary>
    public class EmberVisual : MonoBehaviour
    {
        CharacterBody body;
        GameObject emitter;
        float checkTimer;

        void Awake() { body = GetComponent<CharacterBody>(); }

        void Update()
        {
            if (!body || !Content.EmberBuff) return;

            // Chequeo no-autoritativo: cada 250 ms ve si el enemigo tiene Ember y adjunta o suelta el emisor.
            checkTimer += Time.deltaTime;
            // Polled every 0.25 s on every client, so the visual follows the replicated buff
            // without any server messages.
            if (checkTimer < 0.25f) return;
            checkTimer = 0f;

            bool shouldHave = body.HasBuff(Content.EmberBuff) && body.healthComponent && body.healthComponent.alive;
            if (shouldHave && !emitter)
            {
                // Size is clamped, so a body of radius 10 uses 6: an emitter size of 3.6, placed
                // 1.8 up.
                float scale = Mathf.Clamp(body.radius, 0.5f, 6f);
                emitter = RuntimeVfx.AddEmitter(transform, "EmberVfx", RuntimeVfx.EmberSpec(scale * 0.6f));
                if (emitter) emitter.transform.localPosition = Vector3.up * scale * 0.30f;
            }
            else if (!shouldHave && emitter)
            {
                FadeAndRelease(emitter);
                emitter = null;
            }
        }

        static void FadeAndRelease(GameObject go)
        {
            if (!go) return;
            // Unparented while keeping its world position, so the remaining particles outlive the
            // body.
            go.transform.SetParent(null, true);
            // StopEmitting lets particles already emitted finish their lifetime.
            foreach (var ps in go.GetComponentsInChildren<ParticleSystem>(true))
                ps.Stop(false, ParticleSystemStopBehavior.StopEmitting);
            Object.Destroy(go, Mathf.Max(0.5f, Cfg.FadeOutTime.Value) + 1f);
        }

        /// <summary>
        /// If the body is destroyed while burning, the emitter still fades out instead of vanishing
        /// with it.
        /// </summary>
        void OnDestroy() { if (emitter) FadeAndRelease(emitter); }
    }
}
