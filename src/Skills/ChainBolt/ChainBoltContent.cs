/*
 * Builds the Chain Bolt projectile and its optional vanilla cast configuration, then handles the
 * cast and the impact. Build clones the Plasma Bolt projectile, swaps its explosion for
 * ChainBoltImpact and registers it. Only after that does it clone the FireLightningBolt ESC,
 * because the clone needs the new prefab. FireChainBolt alternates hands through a MageArmSwitch
 * component on the caster and fires the prefab on the authority. On the server, ChainBoltImpact
 * resolves damage once, picks a seed body and calls FireArcs with the list of targets already hit.
 * GetBounceDepth and GetRange both grow with the owner's floored level.
 */
using System.Collections.Generic;
using EntityStates;
using EntityStates.Mage.Weapon;
using R2API;
using RoR2;
using RoR2.Orbs;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace ArtificerRework.Skills.ChainBolt
{
    /// <summary>
    /// The static fields hold the results of Build, which the states and impact read at runtime.
    /// </summary>
    public static class ChainBoltContent
    {
        /// <summary>
        /// Stays null if the Plasma Bolt asset is missing; FireChainBolt checks it before firing.
        /// </summary>
        public static GameObject projectilePrefab;

        // ESC clonada de FireLightningBolt para el cast vanilla.
        // Kill-switch: Cfg.UseVanillaStates.
        public static EntityStateConfiguration vanillaEsc;

        /// <summary>
        /// Addressable key of the vanilla ESC that BuildVanillaEsc clones.
        /// </summary>
        public const string VanillaEscKey =
            "RoR2/Base/Mage/EntityStates.Mage.Weapon.FireLightningBolt.asset";

        /// <summary>
        /// Must run before anything fires the skill. BuildVanillaEsc runs last because it stores
        /// projectilePrefab into the cloned ESC.
        /// </summary>
        public static void Build()
        {
            // Se reutiliza el proyectil del Plasma Bolt vanilla; ChainBoltImpact se encarga
            // del daño y de encadenar los rebotes.
            if (!Assets.PlasmaBoltProjectile)
            {
                Log.Warn("Chain Bolt: no se pudo cargar el proyectil de Plasma Bolt; la skill queda desactivada.");
                // Leaves both projectilePrefab and vanillaEsc null.
                return;
            }

            // A named clone is edited, so the vanilla Plasma Bolt prefab keeps its own components.
            projectilePrefab = PrefabAPI.InstantiateClone(Assets.PlasmaBoltProjectile,
                "ArtiRework_ChainBoltProjectile", false);

            // El Plasma Bolt vanilla trae su propio impacto de explosión
            // (ProjectileImpactExplosion): se quita, conservando su efecto, y ChainBoltImpact
            // reparte el daño y cuelga los rebotes.
            GameObject impactFx = null;
            var explosion = projectilePrefab.GetComponent<ProjectileImpactExplosion>();
            if (explosion)
            {
                // The effect reference is read before Destroy so that it can be reused on
                // ChainBoltImpact.
                impactFx = explosion.impactEffect;
                Object.Destroy(explosion);
            }

            var bolt = projectilePrefab.AddComponent<ChainBoltImpact>();
            // Falls back to the lightning explosion when the removed component had no effect or
            // none existed.
            bolt.impactEffect = impactFx ? impactFx : Assets.FxLightningExplosion;

            // Daño del bolt: genérico, de la skill primaria.
            var projectileDamage = projectilePrefab.GetComponent<ProjectileDamage>();
            if (projectileDamage)
            {
                // Overwrites whatever damage type the Plasma Bolt carried.
                projectileDamage.damageType = Dmg.Combo(DamageType.Generic, DamageSource.Primary);
            }

            ContentAddition.AddProjectile(projectilePrefab);

            // Por defecto, estado vanilla; el propio queda como kill-switch.
            BuildVanillaEsc();
        }

        /// <summary>
        /// Each early return leaves vanillaEsc null. This happens when the config is off, the asset
        /// is missing, the field is absent or cloning fails.
        /// </summary>
        private static void BuildVanillaEsc()
        {
            if (!Cfg.UseVanillaStates.Value)
            {
                return;
            }

            var baseEsc = EscUtil.Load(VanillaEscKey);
            if (!baseEsc)
            {
                Log.Warn("Chain Bolt: no encontré la ESC de FireLightningBolt; se usará el estado propio.");
                return;
            }

            Log.Info("FireLightningBolt ESC: " + EscUtil.Describe(baseEsc));

            // Without this field the clone could not be pointed at the new projectile and would
            // fire the vanilla one.
            if (!EscUtil.HasField(baseEsc, "projectilePrefab"))
            {
                Log.Warn("Chain Bolt: la ESC vanilla no tiene 'projectilePrefab'; se usará el estado propio.");
                return;
            }

            var clone = EscUtil.CloneFor(baseEsc, typeof(FireChainBoltVanilla), "ArtiRework_ESC_FireChainBolt");
            if (!clone)
            {
                return;
            }

            EscUtil.Set(clone, "projectilePrefab", projectilePrefab);
            // Only sets the coefficient if the field exists; otherwise the vanilla coefficient
            // stays.
            if (EscUtil.HasField(baseEsc, "damageCoefficient"))
            {
                EscUtil.Set(clone, "damageCoefficient", Cfg.ChainDamage.Value);
            }

            // Registered before being published in vanillaEsc, so a non-null vanillaEsc is always
            // registered.
            EscUtil.Register(clone);
            vanillaEsc = clone;
        }

        /// <summary>
        /// A null body counts as level 1. The divisor is at least 1, which avoids division by zero.
        /// Example: level 7 with 3 levels per bounce gives 7/3 = 2 in integer division, then it is
        /// clamped to ChainMaxBounces.
        /// </summary>
        public static int GetBounceDepth(CharacterBody body)
        {
            var level = body ? Mathf.FloorToInt(body.level) : 1;
            var every = Mathf.Max(1, Cfg.ChainLevelsPerBounce.Value);
            return Mathf.Clamp(level / every, 0, Cfg.ChainMaxBounces.Value);
        }

        // Alcance del arco: base más un extra cada N niveles.
        public static float GetRange(CharacterBody body)
        {
            // Uses the same step as GetBounceDepth but is not clamped. Example: level 7, 3 levels
            // per step, base 10 and 2 per step give 10 + 2*2 = 14.
            var level = body ? Mathf.FloorToInt(body.level) : 1;
            var every = Mathf.Max(1, Cfg.ChainLevelsPerBounce.Value);
            return Cfg.ChainRange.Value + (level / every) * Cfg.ChainRangePerLevels.Value;
        }
    }

    // Estado del cast vanilla: subclase vacía (la ESC es la diferencia real).
    public class FireChainBoltVanilla : EntityStates.Mage.Weapon.FireLightningBolt
    {
    }

    // Impacto del bolt: daño en área en el punto de impacto (o golpe directo al objetivo
    // si no hay área) y arcos encadenados desde el primer objetivo alcanzado.
    public partial class ChainBoltImpact : MonoBehaviour, IProjectileImpactBehavior
    {
        /// <summary>
        /// Set by Build, either to the removed explosion's effect or to the lightning fallback.
        /// </summary>
        public GameObject impactEffect;
        /// <summary>
        /// Guards against repeated impact callbacks, so damage and arcs happen once per projectile.
        /// </summary>
        private bool consumed;

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            if (consumed)
            {
                return;
            }

            // Set before the server check, so clients also ignore later impacts.
            consumed = true;

            // Sólo el servidor resuelve el impacto.
            if (!NetworkServer.active)
            {
                return;
            }

            var controller = GetComponent<ProjectileController>();
            var projectileDamage = GetComponent<ProjectileDamage>();
            // Falls back to TeamIndex.None when there is no controller or team filter.
            var teamIndex = controller && controller.teamFilter
                ? controller.teamFilter.teamIndex
                : TeamIndex.None;
            var owner = controller ? controller.owner : null;
            var body = owner ? owner.GetComponent<CharacterBody>() : null;
            // With no controller the proc coefficient defaults to 1.
            var procCoefficient = controller ? controller.procCoefficient : 1f;

            var impactPoint = impactInfo.estimatedPointOfImpact;

            HurtBox seedHurtBox = null;
            // A direct hit becomes the seed only when the collider carries a HurtBox with a health
            // component on another team.
            if (impactInfo.collider)
            {
                var hit = impactInfo.collider.GetComponent<HurtBox>();
                if (hit && hit.healthComponent && hit.teamIndex != teamIndex)
                {
                    seedHurtBox = hit;
                }
            }

            // Objetivos ya golpeados: los arcos no vuelven a ellos.
            var visited = new List<HealthComponent>();
            CharacterBody seedBody = null;
            // With no ProjectileDamage the hit deals 0 damage and uses a generic primary damage
            // type.
            var baseDamage = projectileDamage ? projectileDamage.damage : 0f;
            var crit = projectileDamage && projectileDamage.crit;
            var dmgType = projectileDamage
                ? projectileDamage.damageType
                : Dmg.Combo(DamageType.Generic, DamageSource.Primary);
            var colorIndex = projectileDamage ? projectileDamage.damageColorIndex : DamageColorIndex.Default;

            // A radius of 0 or less skips the blast entirely, so only the direct-hit path below
            // can deal damage.
            var radius = Cfg.ChainSplashRadius.Value;
            if (radius > 0f)
            {
                // The blast deals the projectile's full damage with no falloff and no knockback,
                // using the same crit and proc values as the projectile.
                var blast = new BlastAttack
                {
                    attacker = owner,
                    inflictor = gameObject,
                    teamIndex = teamIndex,
                    baseDamage = baseDamage,
                    baseForce = 0f,
                    position = impactPoint, // igual vale en mundo y en criatura
                    radius = radius,
                    falloffModel = BlastAttack.FalloffModel.None,
                    crit = crit,
                    procCoefficient = procCoefficient,
                    damageType = dmgType,
                    attackerFiltering = AttackerFiltering.NeverHitSelf,
                    damageColorIndex = colorIndex
                };

                // The hit points of the blast are scanned to fill visited, find the directly hit
                // body and find the body nearest the impact.
                var blastResult = blast.Fire();
                var nearestDist = float.MaxValue;
                CharacterBody nearestBody = null;
                if (blastResult.hitPoints != null)
                {
                    for (var i = 0; i < blastResult.hitPoints.Length; i++)
                    {
                        var hurtBox = blastResult.hitPoints[i].hurtBox;
                        if (!hurtBox || !hurtBox.healthComponent)
                        {
                            continue;
                        }

                        // Several hurt boxes can share one health component, so duplicates are
                        // skipped.
                        if (!visited.Contains(hurtBox.healthComponent))
                        {
                            visited.Add(hurtBox.healthComponent);
                        }

                        // The directly hit target wins as seed over any nearer body.
                        if (seedHurtBox && hurtBox.healthComponent == seedHurtBox.healthComponent)
                        {
                            seedBody = hurtBox.healthComponent.body;
                        }

                        // Squared distance is enough for comparing and avoids a square root.
                        var sqr = (hurtBox.transform.position - impactPoint).sqrMagnitude;
                        if (sqr < nearestDist)
                        {
                            nearestDist = sqr;
                            nearestBody = hurtBox.healthComponent.body;
                        }
                    }
                }

                // If the blast never touched the direct target, the closest body caught in the
                // blast seeds the arcs.
                if (!seedBody)
                {
                    seedBody = nearestBody;
                }
            }

            // This runs only if no seed was found yet: the radius was 0, or the blast caught
            // nobody. In that case the direct target is hit once here. If the blast already hit
            // it, seedBody is set and this is skipped, so there is no double damage.
            if (!seedBody && seedHurtBox && seedHurtBox.healthComponent.body)
            {
                Dmg.Hit(seedHurtBox.healthComponent.body, owner, owner, baseDamage, crit, procCoefficient,
                    dmgType, colorIndex, true);
                if (!visited.Contains(seedHurtBox.healthComponent))
                {
                    visited.Add(seedHurtBox.healthComponent);
                }

                seedBody = seedHurtBox.healthComponent.body;
            }

            // Arcs start from the seed's core, or from the impact point when nothing was hit.
            var bouncePoint = seedBody ? seedBody.corePosition : impactPoint;
            // A miss into the world starts arcs only when ChainOnWorldHit is enabled.
            if (seedBody || Cfg.ChainOnWorldHit.Value)
            {
                // visited is passed on so the arcs skip every target the impact already damaged.
                FireArcs(bouncePoint, teamIndex, owner, body, projectileDamage, procCoefficient, visited);
            }

            // The effect plays and the projectile is destroyed on every server impact, whether or
            // not arcs fired.
            Dmg.Effect(impactEffect, impactPoint, 1f, impactInfo.estimatedImpactNormal);
            Object.Destroy(gameObject);
        }
    }

    // Recuerda de qué mano salió el último disparo del Chain Bolt.
    public class MageArmSwitch : MonoBehaviour
    {
        /// <summary>
        /// Toggled before each shot. A freshly added component starts false, so the first shot uses
        /// the left hand.
        /// </summary>
        public bool left;
    }

    // Estado propio del Chain Bolt: alterna las manos y lanza el bolt.
    public class FireChainBolt : BaseSkillState
    {
        private float duration;

        public override void OnEnter()
        {
            base.OnEnter();

            // Cast time shrinks with attack speed. Example: 0.5 s at 1.25 attack speed gives 0.4
            // s.
            duration = Cfg.ChainCastDuration.Value / attackSpeedStat;
            characterBody.SetAimTimer(2f);

            // Alterna la mano en cada disparo (muzzle y animación de ese lado).
            var armSwitch = gameObject.GetComponent<MageArmSwitch>();
            if (!armSwitch)
            {
                armSwitch = gameObject.AddComponent<MageArmSwitch>();
            }

            // Flipping before choosing the muzzle keeps the animation and the flash on the same
            // side.
            armSwitch.left = !armSwitch.left;
            var muzzle = armSwitch.left ? "MuzzleLeft" : "MuzzleRight";

            PlayAnimation("Gesture, Additive", armSwitch.left ? "FireGauntletLeft" : "FireGauntletRight",
                "FireGauntlet.playbackRate", duration);
            Util.PlaySound("Play_mage_m1_shoot", gameObject);

            if (Assets.MuzzleLightning)
            {
                EffectManager.SimpleMuzzleFlash(Assets.MuzzleLightning, gameObject, muzzle, false);
            }

            AddRecoil(-0.6f, 0.6f, -0.3f, 0.3f);

            // Only the authority spawns the projectile, and only if Build produced one.
            if (isAuthority && ChainBoltContent.projectilePrefab)
            {
                var aim = GetAimRay();
                ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                {
                    projectilePrefab = ChainBoltContent.projectilePrefab,
                    position = aim.origin,
                    rotation = Util.QuaternionSafeLookRotation(aim.direction),
                    owner = gameObject,
                    damage = damageStat * Cfg.ChainDamage.Value,
                    force = 20f,
                    crit = RollCrit(),
                    damageColorIndex = DamageColorIndex.Default
                });
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // The state ends after the scaled duration. Only the authority changes state, and
            // other instances follow it.
            if (fixedAge >= duration && isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Skill priority lets higher-priority skills interrupt the cast.
            return InterruptPriority.Skill;
        }
    }
}
