/*
 * Frost pillar behaviour and the snow zone it leaves behind. On the server,
 * GlacialPillarController snaps the pillar to the ground. On every peer it works out a 0..1 charge
 * by placing the projectile's damage between the configured minimum and maximum burst damage, and
 * uses that charge to scale the pillar. Then, on the server only and once, it fires a freezing
 * blast, plays effects, spawns ring pillars around the zone's edge and spawns a SnowZone. Because
 * that spawn carries the charge in its force field, the zone can size itself the same way. The
 * pillar destroys itself after PillarDuration, while the zone keeps damaging, slowing and freezing
 * bodies on each tick.
 */
using System.Collections.Generic;
using EntityStates;
using EntityStates.Mage.Weapon;
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;

namespace ArtificerRework.Skills.FrostPillar
{
    // Pillar de hielo: al aparecer lanza un burst de hielo escalado por la carga, spawnea
    // pilares en el perímetro y un SnowZone; tras PillarDuration se destruye con un FX.
    public class GlacialPillarController : MonoBehaviour
    {
        private float age;
        private bool started;
        /// <summary>
        /// charge is also the value the zone receives through force, so the pillar's sizes and the
        /// zone's radius follow the same scale.
        /// </summary>
        private float charge;          // 0 (mínimo) … 1 (carga máxima)
        private float snowRadius;

        private void Awake()
        {
            // Only the server moves the pillar, using a ray cast along its forward direction to
            // find the ground point.
            if (NetworkServer.active)
            {
                // Se apoya en el punto del suelo donde apareció.
                Ray ray = new Ray(transform.position, transform.forward);
                transform.position = FrostPillarContent.GroundPoint(ray);
            }
            // Every peer turns the pillar to face straight up, whatever direction it was fired in.
            transform.rotation = Util.QuaternionSafeLookRotation(Vector3.up);
        }

        private void Start()
        {
            ProjectileController controller = GetComponent<ProjectileController>();
            ProjectileDamage projectileDamage = GetComponent<ProjectileDamage>();
            GameObject owner = controller ? controller.owner : null;
            CharacterBody ownerBody = owner ? owner.GetComponent<CharacterBody>() : null;
            // Without an owner body, owner damage is 0, so charge stays 0 and the fallback burst
            // damage below is also 0.
            float ownerDamage = ownerBody ? ownerBody.damage : 0f;
            bool crit = projectileDamage && projectileDamage.crit;

            // Carga: cuánto "cargó" el disparo según el daño recibido.
            charge = 0f;
            if (projectileDamage && ownerDamage > 0f)
            {
                // InverseLerp clamps to 0..1, and it returns 0 if both ends are equal. For
                // example, coefficients 4 and 12 with owner damage 10 give the range 40 to 120, so
                // a projectile dealing 80 has charge 0.5.
                charge = Mathf.InverseLerp(Cfg.PillarBurstDamage.Value * ownerDamage,
                    Cfg.PillarBurstDamageMax.Value * ownerDamage, projectileDamage.damage);
            }
            // For example, a snow radius of 8 rising to a maximum of 14 gives 11 at charge 0.5.
            snowRadius = Mathf.Lerp(Cfg.SnowRadius.Value, Cfg.SnowRadiusMax.Value, charge);

            // Escala el pillar según la carga.
            float scale = Mathf.Lerp(Cfg.PillarScaleMin.Value, Cfg.PillarScaleMax.Value, charge);
            // The uniform scale replaces the prefab's scale rather than multiplying it.
            transform.localScale = Vector3.one * scale;

            FadeOut fade = GetComponent<FadeOut>();
            // The fade is restarted with PillarDuration, the same value FixedUpdate uses to
            // destroy the pillar.
            if (fade) fade.Restart(Cfg.PillarDuration.Value); // duración real por config

            // Scaling and fading above run on every peer. The damage, effects and spawns below run
            // once, and only on the server.
            if (!NetworkServer.active || started) return;
            started = true;

            TeamIndex teamIndex = controller && controller.teamFilter ? controller.teamFilter.teamIndex : TeamIndex.None;
            // At charge 0 the burst uses PillarBurstRadius, and at full charge it reaches the
            // whole snow radius. For example, a burst radius of 5 and a snow radius of 11 at
            // charge 0.5 give 8.
            float burstRadius = Mathf.Lerp(Cfg.PillarBurstRadius.Value, snowRadius, charge);
            Vector3 center = transform.position;

            // BURST: daño de hielo con congelación.
            new BlastAttack
            {
                // The owner gets the credit and the pillar is the inflictor. Damage is the
                // projectile's own value when it is positive, otherwise owner damage times the
                // minimum burst coefficient.
                attacker = owner,
                inflictor = base.gameObject,
                teamIndex = teamIndex,
                baseDamage = projectileDamage && projectileDamage.damage > 0f
                    ? projectileDamage.damage
                    : ownerDamage * Cfg.PillarBurstDamage.Value,
                baseForce = 1500f,
                position = center,
                radius = burstRadius,
                falloffModel = BlastAttack.FalloffModel.None,
                crit = crit,
                procCoefficient = 1f,
                damageType = Dmg.Combo(DamageType.Freeze2s, DamageSource.Utility),
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                damageColorIndex = DamageColorIndex.Default
            }.Fire();

            // The config option chooses between an upward-facing rotation and the identity
            // rotation for the burst effect.
            Quaternion zUp = Cfg.PillarEffectZUp.Value
                ? Util.QuaternionSafeLookRotation(Vector3.up)
                : Quaternion.identity;
            if (FrostPillarContent.burstEffect)
            {
                EffectManager.SpawnEffect(FrostPillarContent.burstEffect,
                    new EffectData { origin = center, scale = Cfg.PillarBurstEffectScale.Value, rotation = zUp }, true);
            }

            // Onda expansiva de hielo.
            Dmg.Effect(Assets.FxIceRing ? Assets.FxIceRing : Assets.FxIceExplosion, center, burstRadius * 0.35f);
            // Shake strength grows linearly from 0.8 at no charge to 1.8 at full charge.
            Fx.Shake(center, Mathf.Lerp(0.8f, 1.8f, charge), 0.4f, 35f);

            // Pilares helados en el perímetro del SnowZone.
            int ringPillars = Cfg.SnowRingPillars.Value;
            if (ringPillars > 0 && FrostPillarContent.ringPillarPrefab)
            {
                // The ring sits at 92% of the snow radius, just inside the zone's edge.
                float ringRadius = snowRadius * 0.92f;
                for (int i = 0; i < ringPillars; i++)
                {
                    // The pillars are evenly spaced around the circle; for example, 6 pillars are
                    // placed 60 degrees apart, starting on the +X axis.
                    float angle = i / (float)ringPillars * Mathf.PI * 2f;
                    Vector3 p = center + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * ringRadius;
                    // The ray starts 4 units above the circle point and reaches 14 down, so it
                    // finds ground from 4 above to 10 below. If it hits nothing, the flat point is
                    // kept.
                    Vector3 ringOrigin = p + Vector3.up * 4f;
                    if (Physics.Raycast(ringOrigin, Vector3.down, out RaycastHit hit, 14f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                    {
                        p = hit.point;
                    }
                    // Ring pillars are spawned with zero damage and zero force and are never
                    // crits.
                    ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                    {
                        projectilePrefab = FrostPillarContent.ringPillarPrefab,
                        position = p,
                        rotation = Util.QuaternionSafeLookRotation(Vector3.up),
                        owner = owner,
                        damage = 0f,
                        force = 0f,
                        crit = false,
                        damageColorIndex = DamageColorIndex.Default
                    });
                }
            }

            // Spawnear el SnowZone en el mismo punto (persiste tras morir el Pillar).
            // force = charge (0..1): el SnowZone calcula su radio con esto.
            if (FrostPillarContent.snowZonePrefab)
            {
                // Damage carries the zone's per-tick damage, and force carries the charge, which
                // SnowZone reads back in OnZoneStart.
                ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                {
                    projectilePrefab = FrostPillarContent.snowZonePrefab,
                    position = center,
                    rotation = Quaternion.identity,
                    owner = owner,
                    damage = ownerDamage * Cfg.SnowTickDamage.Value,
                    force = charge,
                    crit = crit,
                    damageColorIndex = DamageColorIndex.Default
                });
            }
        }

        /// <summary>
        /// Only the server counts the pillar's age and destroys it, playing a final burst effect 2
        /// units above its base.
        /// </summary>
        private void FixedUpdate()
        {
            if (!NetworkServer.active) return;
            age += Time.fixedDeltaTime;
            if (age >= Cfg.PillarDuration.Value)
            {
                if (FrostPillarContent.burstEffect)
                {
                    EffectManager.SpawnEffect(FrostPillarContent.burstEffect,
                        new EffectData { origin = transform.position + Vector3.up * 2f, scale = 1.5f }, true);
                }
                Destroy(gameObject);
            }
        }
    }

    // Snow Zone: cada tick aplica daño; tras SnowSlowAfter aplica slow y tras SnowFreezeAfter
    // congela (con cooldown de recongelación) o, si no se puede congelar, aplica Slow80.
    public class SnowZone : AreaZone
    {
        /// <summary>
        /// Holds, for each body, the earliest time it may be frozen again. A body with no entry can
        /// be frozen right away.
        /// </summary>
        private readonly Dictionary<CharacterBody, float> nextFreezeAllowed = new Dictionary<CharacterBody, float>();

        protected override void OnZoneStart()
        {
            // Force is clamped to 0..1 before use, since it holds the pillar's charge.
            float zoneCharge = projectileDamage ? Mathf.Clamp01(projectileDamage.force) : 0f; // charge del pillar
            radius = Mathf.Lerp(Cfg.SnowRadius.Value, Cfg.SnowRadiusMax.Value, zoneCharge);

            // FX: el aura y la ventisca escalan con el radio. Tamaño = diámetro * SnowVisualScale.
            Transform aura = transform.Find("Aura");
            // The aura is scaled to the diameter; for example, radius 10 with a visual scale of 1
            // gives 20.
            if (aura) aura.localScale = Vector3.one * (2f * radius * Cfg.SnowVisualScale.Value);

            Transform snow = transform.Find("Snow");
            if (snow)
            {
                ParticleSystem ps = snow.GetComponent<ParticleSystem>();
                if (ps)
                {
                    ParticleSystem.ShapeModule shape = ps.shape;
                    shape.radius = radius;
                    ParticleSystem.EmissionModule emission = ps.emission;
                    // For example, radius 10 gives 100 particles per second.
                    emission.rateOverTime = 10f * radius;   // 10 ptcl/s por unidad de radio
                }
            }
        }

        protected override void OnTick(CharacterBody victim, float secondsInside)
        {
            // Damage is applied before the alive check, so a tick that kills the victim skips the
            // slow and freeze steps.
            float tickDamage = BaseTickDamage;
            if (tickDamage > 0f)
            {
                // The proc coefficient comes from the controller, or 0.2 when there is none.
                Dmg.Hit(victim, owner, base.gameObject, tickDamage, IsCrit,
                    controller ? controller.procCoefficient : 0.2f, Dmg.Combo(DamageType.Generic, DamageSource.Utility),
                    DamageColorIndex.Default, true);
            }

            if (!victim || !victim.healthComponent || !victim.healthComponent.alive) return;

            // Slow refrescado a cada tick antes de que venza.
            float slowRefresh = tickInterval + 0.15f;
            if (secondsInside >= Cfg.SnowSlowAfter.Value)
            {
                victim.AddTimedBuff(RoR2Content.Buffs.Slow60, slowRefresh);
            }

            // Once a body has been inside past the freeze threshold, a body that can be frozen is
            // frozen whenever its cooldown has expired. A body that cannot be frozen gets Slow80
            // on every tick instead.
            if (secondsInside >= Cfg.SnowFreezeAfter.Value)
            {
                // If the body has no entry, TryGetValue leaves the time at 0, so the first freeze
                // is always allowed.
                nextFreezeAllowed.TryGetValue(victim, out float not);
                if (Time.fixedTime >= not)
                {
                    SetStateOnHurt setStateOnHurt = victim.GetComponent<SetStateOnHurt>();
                    if (setStateOnHurt && setStateOnHurt.canBeFrozen)
                    {
                        // congelación real, con cooldown antes de poder recongelar
                        setStateOnHurt.SetFrozen(Cfg.SnowFreezeDuration.Value);
                        // For example, a freeze of 2 seconds and a cooldown of 3 seconds starting
                        // at time 10 allow the next freeze at 15. Until then only the Slow60 from
                        // above applies.
                        nextFreezeAllowed[victim] = Time.fixedTime + Cfg.SnowFreezeDuration.Value + Cfg.SnowRefreezeCooldown.Value;
                    }
                    else
                    {
                        // sin congelación posible: slow fuerte
                        victim.AddTimedBuff(RoR2Content.Buffs.Slow80, slowRefresh);
                    }
                }
            }
        }
    }
}
