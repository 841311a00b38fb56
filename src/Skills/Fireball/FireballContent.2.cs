/*
 * Builds the fireball projectile and fire patch, and optionally cloned Nano-Bomb cast
 * configurations. Build picks a base projectile from config, strips its homing and single-target
 * parts, and sets up flight, explosion, damage and visual scale. It then adds arc gravity, charge
 * scaling and the impact components, and registers the result. BuildPatch only runs when patches
 * are enabled, and it must set patchPrefab for FirePatchSpawner to do anything. BuildVanillaEsc
 * runs last because it stores the new projectile in the throw ESC. ChargeFireballVanilla and
 * ThrowFireballVanilla add a full-charge cue, screen shake and recoil to the Nano-Bomb states.
 */
using System;
using EntityStates;
using HG;
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace ArtificerRework.Skills.Fireball
{
    public static class FireballContent
    {
        /// <summary>
        /// Stays null if no base projectile loads.
        /// </summary>
        public static GameObject projectilePrefab;
        /// <summary>
        /// Null when fire patches are disabled, and FirePatchSpawner then does nothing.
        /// </summary>
        public static GameObject patchPrefab;

        // Keys de los proyectiles vanilla que sirven de base.
        private const string ElderKey = "RoR2/Base/LemurianBruiser/LemurianBigFireball.prefab";
        /// <summary>
        /// Used when FireballBaseProjectile is "Lemurian". Any other unrecognised value falls
        /// through to the Fire Bolt fallback.
        /// </summary>
        private const string LemurianKey = "RoR2/Base/Lemurian/Fireball.prefab";

        // VFX de carga recoloreado para la ESC de carga.
        public static GameObject fireChargeVfx;

        // cache para el cast vanilla.
        public static EntityStateConfiguration chargeEsc;
        /// <summary>
        /// Null unless BuildVanillaEsc fully succeeds, and it is always set together with
        /// chargeEsc.
        /// </summary>
        public static EntityStateConfiguration throwEsc;
        public const string ChargeEscKey = "RoR2/Base/Mage/EntityStates.Mage.Weapon.ChargeNovabomb.asset";
        public const string ThrowEscKey = "RoR2/Base/Mage/EntityStates.Mage.Weapon.ThrowNovabomb.asset";

        public static void Build()
        {
            GameObject basePrefab = null;
            var visualScale = Cfg.FireballVisualScale.Value;
            // A null setting means ElderLemurian. Matching is trimmed and case-insensitive.
            var skin = (Cfg.FireballBaseProjectile.Value ?? "ElderLemurian").Trim();
            if (skin.Equals("ElderLemurian", StringComparison.OrdinalIgnoreCase))
            {
                basePrefab = Assets.LoadFirst<GameObject>(ElderKey);
            }
            else if (skin.Equals("Lemurian", StringComparison.OrdinalIgnoreCase))
            {
                basePrefab = Assets.LoadFirst<GameObject>(LemurianKey);
            }

            if (!basePrefab)
            {
                // Fallback when the chosen key fails or is unknown. Example: a visual scale of 1.5
                // becomes 4.5.
                basePrefab = Assets.FireBoltProjectile;
                visualScale *= 3f; // la bolita de fuego es chica: se agranda.
                if (!basePrefab)
                {
                    Log.Warn("Fireball: sin proyectil base; la skill queda desactivada.");
                    return;
                }
            }

            Log.Info($"Fireball: proyectil base '{basePrefab.name}', escala visual {visualScale:0.##}.");

            // The clone is edited, so the vanilla prefab keeps its components.
            projectilePrefab = PrefabAPI.InstantiateClone(basePrefab, "ArtiRework_FireballProjectile", false);

            // Se quita sólo lo que persigue al objetivo; el resto de componentes se queda.
            RemoveAll<ProjectileSteerTowardTarget>(projectilePrefab);
            RemoveAll<ProjectileDirectionalTargetFinder>(projectilePrefab);
            RemoveAll<ProjectileTargetComponent>(projectilePrefab);
            RemoveAll<ProjectileSingleTargetImpact>(projectilePrefab); // muere al chocar, no al llegar a nadie.

            // Reused if present, otherwise added, so speed and lifetime always apply.
            var simple = projectilePrefab.GetComponent<ProjectileSimple>();
            if (!simple)
            {
                simple = projectilePrefab.AddComponent<ProjectileSimple>();
            }

            simple.desiredForwardSpeed = Cfg.FireballSpeed.Value;
            simple.lifetime = Cfg.FireballLifetime.Value;

            var rigidbody = projectilePrefab.GetComponent<Rigidbody>();
            if (rigidbody)
            {
                rigidbody.useGravity = false; // ArcGravity la curva.
            }

            // The blast coefficient of 1 makes the explosion deal exactly the damage the throw
            // state assigned.
            var explosion = projectilePrefab.GetComponent<ProjectileImpactExplosion>();
            if (!explosion)
            {
                explosion = projectilePrefab.AddComponent<ProjectileImpactExplosion>();
            }

            explosion.blastRadius = Cfg.FireballBlastRadius.Value;
            explosion.blastDamageCoefficient = 1f;
            explosion.blastProcCoefficient = 1f;
            explosion.falloffModel = BlastAttack.FalloffModel.None;
            explosion.lifetime = Cfg.FireballLifetime.Value;
            // Explodes on both enemies and world, with no child projectiles.
            explosion.destroyOnEnemy = true;
            explosion.destroyOnWorld = true;
            explosion.fireChildren = false;
            // An existing impact effect from the base prefab is kept.
            if (!explosion.impactEffect && Assets.FxGasolineExplosion)
            {
                explosion.impactEffect = Assets.FxGasolineExplosion;
            }

            var projectileDamage = projectilePrefab.GetComponent<ProjectileDamage>();
            if (!projectileDamage)
            {
                projectileDamage = projectilePrefab.AddComponent<ProjectileDamage>();
            }

            // Every fireball ignites on hit and counts as secondary-skill damage.
            projectileDamage.damageType = Dmg.Combo(DamageType.IgniteOnHit, DamageSource.Secondary);

            // Se clona el ghost antes de escalarlo.
            var controller = projectilePrefab.GetComponent<ProjectileController>();
            // The ghost is cloned before scaling so the vanilla ghost is untouched. Without a
            // ghost, the projectile hierarchy itself is scaled.
            if (controller && controller.ghostPrefab)
            {
                var ghost = PrefabAPI.InstantiateClone(controller.ghostPrefab, "ArtiRework_FireballGhost", false);
                Visuals.ScaleHierarchy(ghost, visualScale);
                controller.ghostPrefab = ghost;
            }
            else
            {
                Visuals.ScaleHierarchy(projectilePrefab, visualScale);
            }

            var arc = projectilePrefab.AddComponent<ArcGravity>();
            arc.gravityScale = Cfg.FireballGravity.Value;

            // Uses the same min and max coefficients as the throw, so its scale follows the damage
            // dealt.
            var chargeScale = projectilePrefab.AddComponent<ChargeScale>();
            chargeScale.minScale = Cfg.FireballMinChargeScale.Value;
            chargeScale.maxScale = Cfg.FireballMaxChargeScale.Value;
            chargeScale.minDamageCoef = Cfg.FireballMinDamage.Value;
            chargeScale.maxDamageCoef = Cfg.FireballMaxDamage.Value;

            projectilePrefab.AddComponent<FireballImpactFx>();

            if (Cfg.FirePatchEnabled.Value)
            {
                projectilePrefab.AddComponent<FirePatchSpawner>();
                BuildPatch();
            }

            // Registered only after every component is attached.
            ContentAddition.AddProjectile(projectilePrefab);

            // Por defecto, estados vanilla de Nano-Bomb; los propios quedan como kill-switch.
            BuildVanillaEsc();
        }

        /// <summary>
        /// DestroyImmediate removes components at once, so later GetComponent calls in Build no
        /// longer find them, as a deferred Destroy would still.
        /// </summary>
        private static void RemoveAll<T>(GameObject go) where T : Component
        {
            foreach (var component in go.GetComponents<T>())
            {
                Object.DestroyImmediate(component);
            }
        }

        private static void BuildPatch()
        {
            // Parche propio sin Explode.
            var radius = Cfg.FirePatchRadius.Value;
            // The lambda fills in each patch instance. The radius read before it is shared by the
            // zone, the visual scale and the fallback emitter.
            patchPrefab = ZonePrefab.Build("ArtiRework_FirePatch",
                null,
                Dmg.Combo(DamageType.IgniteOnHit, DamageSource.Secondary),
                Cfg.FirePatchProcCoefficient.Value,
                patch =>
                {
                    var zone = patch.AddComponent<FirePatchZone>();
                    zone.radius = radius;
                    zone.lifetime = Cfg.FirePatchDuration.Value;
                    zone.tickInterval = Cfg.FirePatchTickInterval.Value;

                    var fade = patch.AddComponent<FadeOut>();
                    fade.lifetime = Cfg.FirePatchDuration.Value;
                    fade.fadeTime = Cfg.FadeOutTime.Value;

                    // Example: radius 3 and visual scale 1 give 3/1.5*1 = 2.
                    var scale = radius / 1.5f * Cfg.FirePatchVisualScale.Value;
                    // If neither prefab visual attaches, a runtime particle emitter sized to the
                    // radius is used instead.
                    if (!Visuals.AttachPrefabVisual(patch.transform, scale,
                            "RoR2/Base/EliteFire/FireTrailSegment.prefab",
                            "RoR2/Base/LemurianBruiser/LemurianBigFireballGhost.prefab"))
                    {
                        RuntimeVfx.AddEmitter(patch.transform, "FireEmitter", RuntimeVfx.FirePatchSpec(radius));
                    }
                });
        }

        /// <summary>
        /// Any early return leaves chargeEsc and throwEsc null, and nothing is registered.
        /// </summary>
        private static void BuildVanillaEsc()
        {
            if (!Cfg.UseVanillaStates.Value)
            {
                return;
            }

            var chargeBase = EscUtil.Load(ChargeEscKey);
            var throwBase = EscUtil.Load(ThrowEscKey);
            // Both assets are required, because the charge state chains into the throw state.
            if (!chargeBase || !throwBase)
            {
                Log.Warn("Fireball: faltan las ESC de Nano-Bomb; se usarán los estados propios.");
                return;
            }

            if (!EscUtil.HasField(throwBase, "projectilePrefab"))
            {
                // Sin esto el cast nuevo no lanzaría la bola: se usan los estados propios.
                Log.Warn("Fireball: la ESC de ThrowNovabomb no tiene 'projectilePrefab'; se usarán los estados propios.");
                return;
            }

            var chargeEsc = EscUtil.CloneFor(chargeBase, typeof(ChargeFireballVanilla), "ArtiRework_ESC_ChargeFireball");
            var throwEsc = EscUtil.CloneFor(throwBase, typeof(ThrowFireballVanilla), "ArtiRework_ESC_ThrowFireball");
            // If either clone fails, neither is registered.
            if (!chargeEsc || !throwEsc)
            {
                return;
            }

            // The vanilla charge time is replaced with the configured one, which
            // ChargeFireballVanilla also uses for its full-charge cue.
            if (EscUtil.HasField(chargeBase, "baseDuration"))
            {
                EscUtil.Set(chargeEsc, "baseDuration", Cfg.FireballChargeTime.Value);
            }

            // The vanilla charge effect gets an orange-tinted copy; if recoloring fails, the
            // vanilla effect stays in the clone.
            var vanillaCharge = EscUtil.GetObject(chargeBase, "chargeEffectPrefab") as GameObject;
            if (vanillaCharge)
            {
                fireChargeVfx = Fx.RecoloredClone(vanillaCharge, "ArtiRework_ChargeFireballVfx",
                    new Color(1f, 0.45f, 0.08f));
                if (fireChargeVfx)
                {
                    EscUtil.Set(chargeEsc, "chargeEffectPrefab", fireChargeVfx);
                }
            }

            EscUtil.Set(throwEsc, "projectilePrefab", projectilePrefab);
            if (EscUtil.HasField(throwBase, "minDamageCoefficient"))
            {
                EscUtil.Set(throwEsc, "minDamageCoefficient", Cfg.FireballMinDamage.Value);
            }

            if (EscUtil.HasField(throwBase, "maxDamageCoefficient"))
            {
                EscUtil.Set(throwEsc, "maxDamageCoefficient", Cfg.FireballMaxDamage.Value);
            }

            if (EscUtil.HasField(throwBase, "force"))
            {
                // Matches the force ThrowFireball uses at full charge.
                EscUtil.Set(throwEsc, "force", 2000f);
            }

            if (EscUtil.HasField(throwBase, "selfForce"))
            {
                EscUtil.Set(throwEsc, "selfForce", 0f); // el retroceso lo aplica ThrowFireballVanilla.
            }

            if (EscUtil.HasField(throwBase, "muzzleflashEffectPrefab") && Assets.MuzzleFireLarge)
            {
                EscUtil.Set(throwEsc, "muzzleflashEffectPrefab", Assets.MuzzleFireLarge);
            }

            // Both are registered before being published, so non-null fields always mean
            // registered ESCs.
            EscUtil.Register(chargeEsc);
            EscUtil.Register(throwEsc);

            // Qualified with the class name because the locals share the fields' names.
            FireballContent.chargeEsc = chargeEsc;
            FireballContent.throwEsc = throwEsc;
        }
    }

    // Estados del cast vanilla: subclases de los de Nano-Bomb que usan las ESC clonadas.
    public class ChargeFireballVanilla : EntityStates.Mage.Weapon.ChargeNovabomb
    {
        /// <summary>
        /// Full charge is reached after the configured time divided by attack speed.
        /// </summary>
        private float fullChargeTime;
        /// <summary>
        /// Makes the full-charge cue fire once per charge.
        /// </summary>
        private bool announcedFull;

        public override void OnEnter()
        {
            base.OnEnter();
            // Example: 1.2 s at 1.5 attack speed is a full charge at 0.8 s.
            fullChargeTime = Cfg.FireballChargeTime.Value / attackSpeedStat;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Aviso de carga completa: muzzle flash + clic + sacudida de pantalla
            // (la sacudida sólo en el dueño).
            if (!announcedFull && fixedAge >= fullChargeTime)
            {
                announcedFull = true;
                if (Assets.MuzzleFireLarge)
                {
                    EffectManager.SimpleMuzzleFlash(Assets.MuzzleFireLarge, gameObject, "MuzzleBetweenHands", false);
                }

                Util.PlaySound("Play_mage_m1_cast_fire", gameObject);
                // The sound and flash play on every instance, but the shake plays only for the
                // owner.
                if (Cfg.FireballScreenShake.Value && isAuthority)
                {
                    Fx.Shake(transform.position, 0.4f, 0.15f, 6f);
                }
            }
        }

        /// <summary>
        /// Chaining to the subclass keeps the recoil and shake of ThrowFireballVanilla in the cast.
        /// </summary>
        protected override EntityStates.Mage.Weapon.BaseThrowBombState GetNextState()
        {
            return new ThrowFireballVanilla();
        }
    }

    public class ThrowFireballVanilla : EntityStates.Mage.Weapon.ThrowNovabomb
    {
        public override void OnEnter()
        {
            base.OnEnter();

            // Sacudida de pantalla al disparar, proporcional a la carga.
            if (Cfg.FireballScreenShake.Value)
            {
                // Not limited to the authority here. Example: charge 0.5 gives strength 0.75.
                Fx.Shake(transform.position, Mathf.Lerp(0.3f, 1.2f, charge), 0.25f, 8f);
            }

            // Patada atrás proporcional a la carga, contraria a la dirección de apuntado.
            if (isAuthority && characterMotor)
            {
                // Example: recoil 20 with no charge gives 20*0.25 = 5.
                var kick = Cfg.FireballRecoil.Value * Mathf.Lerp(0.25f, 1f, charge);
                if (kick > 0f)
                {
                    var direction = -GetAimRay().direction;
                    var kickVelocity = direction * kick;
                    // Only an upward kick above 0.5 on a grounded character needs ungrounding.
                    if (characterMotor.isGrounded && kickVelocity.y > 0.5f)
                    {
                        // sin desanclar, el motor lo vuelve a pegar al suelo.
                        characterMotor.Motor.ForceUnground(0.1f);
                    }

                    // The kick is added to the current velocity rather than replacing it.
                    characterMotor.velocity += kickVelocity;
                }
            }
        }
    }
}
