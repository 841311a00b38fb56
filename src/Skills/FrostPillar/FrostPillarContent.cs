/*
 * Builds the hand-cast Glacial Pillar at load time and defines the states that fire it. Build
 * clones the Snapfreeze pillar projectile into a main pillar and, optionally, upright ring
 * pillars, then builds a snow zone prefab. When vanilla states are enabled, it clones the
 * Nano-Bomb charge and throw configurations so they fire the pillar. The states read the static
 * prefabs, so Build has to run first; if the source pillar fails to load, nothing is built and the
 * prefab fields stay null. GroundPoint is shared by the charge indicator and the direct cast, so
 * both aim at the same spot.
 */
using System;
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace ArtificerRework.Skills.FrostPillar
{
    /// <summary>
    /// Pilar Glacial: el pilar de Snapfreeze casteado a mano. Clon del
    /// prefab del pilar vanilla sin su explosion de impacto, con daño que
    /// congela y un desvanecido al final, mas una zona de nieve.
    /// </summary>
    public static class FrostPillarContent
    {
        /// <summary>
        /// Stays null when Build exits early; FireFrostPillar checks it before firing, and
        /// BuildVanillaEsc hands it to the throw state.
        /// </summary>
        public static GameObject pillarPrefab;
        public static GameObject ringPillarPrefab;
        public static GameObject snowZonePrefab;
        /// <summary>
        /// Filled once, from the impact explosion of the first pillar cloned, or else from
        /// Assets.FxIceExplosion.
        /// </summary>
        public static GameObject burstEffect;
        public static GameObject iceChargeVfx;
        /// <summary>
        /// chargeEsc and throwEsc stay null when vanilla states are disabled or any load or clone
        /// step fails.
        /// </summary>
        public static EntityStateConfiguration chargeEsc;
        public static EntityStateConfiguration throwEsc;

        public const string AuraKey = "RoR2/Base/Icicle/IcicleAura.prefab";

        public static void Build()
        {
            if (!Assets.IceWallPillarProjectile)
            {
                Log.Warn("Pilar Glacial: no se pudo cargar el pilar de Snapfreeze; la skill queda desactivada.");
                return;
            }
            // Writes only a diagnostic list of the source pillar's components to the log.
            LogPrefabStructure(Assets.IceWallPillarProjectile);

            pillarPrefab = MakePillar("ArtiRework_GlacialPillar", 1f, Cfg.PillarDuration.Value, false);
            pillarPrefab.AddComponent<GlacialPillarController>();
            ContentAddition.AddProjectile(pillarPrefab);

            // With zero ring pillars configured, ringPillarPrefab is never built and stays null.
            if (Cfg.SnowRingPillars.Value > 0)
            {
                ringPillarPrefab = MakePillar("ArtiRework_RingPillar", Cfg.SnowRingPillarScale.Value, Cfg.SnowDuration.Value, true);
                // Los pilares de la snow zone duran lo mismo que la zona
                var timer = ringPillarPrefab.GetComponent<DestroyOnTimer>();
                if (!timer) timer = ringPillarPrefab.AddComponent<DestroyOnTimer>();
                // Replaces the duration + 1 that MakePillar set, so a ring pillar is destroyed at
                // exactly SnowDuration; the timer is added when the clone lacks one.
                timer.duration = Cfg.SnowDuration.Value;
                ContentAddition.AddProjectile(ringPillarPrefab);
            }

            // BuildVanillaEsc reads pillarPrefab, so it must run after the main pillar exists.
            BuildSnowZone();
            BuildVanillaEsc();
        }

        private static GameObject MakePillar(string name, float scale, float duration, bool upright)
        {
            // Each call makes an independent copy of the vanilla pillar, so the main and ring
            // pillars can get different scale, lifetime and components.
            var go = PrefabAPI.InstantiateClone(Assets.IceWallPillarProjectile, name, false);
            if (scale != 1f) go.transform.localScale *= scale;

            // Se quita la explosion de impacto del pilar vanilla; su FX se
            // guarda para el burst
            var impact = go.GetComponent<ProjectileImpactExplosion>();
            if (impact)
            {
                if (!burstEffect) burstEffect = impact.impactEffect;
                // Removed immediately rather than at end of frame, so the component is already
                // gone when the prefab is registered and later instantiated.
                UnityEngine.Object.DestroyImmediate(impact);
            }
            if (!burstEffect) burstEffect = Assets.FxIceExplosion;

            // Que dure de verdad, alineado con el fade
            var timer = go.GetComponent<DestroyOnTimer>();
            // The timer outlives the fade by one second; with a duration of 5 the fade runs out at
            // 5 and the object is destroyed at 6. A clone without a timer gets none here.
            if (timer) timer.duration = duration + 1f;

            var dmg = go.GetComponent<ProjectileDamage>();
            // Hits from the pillar freeze for two seconds and are tagged as Utility damage.
            if (dmg) dmg.damageType = Dmg.Combo(DamageType.Freeze2s, DamageSource.Utility);

            // La columna se desvanece entera en vez de terminarse de golpe
            var fader = go.AddComponent<FadeOut>();
            fader.lifetime = duration;
            // The fade is capped at 0.6 s; a configured FadeOutTime of 1.5 gives 0.6, while 0.4
            // stays 0.4.
            fader.fadeTime = Mathf.Min(Cfg.FadeOutTime.Value, 0.6f);

            if (upright) go.AddComponent<UprightOnAwake>();
            return go;
        }

        private static void BuildSnowZone()
        {
            // Read once here and captured by the setup callback, so every snow zone built from
            // this prefab uses the same radius.
            var radius = Cfg.SnowRadius.Value;
            snowZonePrefab = ZonePrefab.Build("ArtiRework_SnowZone", null,
                Dmg.Combo(damageSource: DamageSource.Utility),
                0.2f, go =>
                {
                    var zone = go.AddComponent<SnowZone>();
                    zone.radius = radius;
                    zone.lifetime = Cfg.SnowDuration.Value;
                    zone.tickInterval = Cfg.SnowTickInterval.Value;
                    // The sphere's scale is a diameter: radius 6 with a visual scale of 1 gives a
                    // sphere 12 units across.
                    AuraSphere.Create(go.transform, "Aura").transform.localScale = Vector3.one *
                        (2f * radius * Cfg.SnowVisualScale.Value);
                    RuntimeVfx.AddEmitter(go.transform, "Snow", RuntimeVfx.SnowSpec(radius));
                    var fader = go.AddComponent<FadeOut>();
                    fader.lifetime = Cfg.SnowDuration.Value;
                    fader.fadeTime = Cfg.FadeOutTime.Value;
                });
        }

        private static void BuildVanillaEsc()
        {
            if (!Cfg.UseVanillaStates.Value) return;
            var upEsc = EscUtil.Load("RoR2/Base/Mage/EntityStates.Mage.Weapon.ChargeNovabomb.asset");
            var throwUp = EscUtil.Load("RoR2/Base/Mage/EntityStates.Mage.Weapon.ThrowNovabomb.asset");
            // The pillar can only be fired through the cloned throw state if the throw
            // configuration has a projectilePrefab field.
            if (!upEsc || !throwUp || !EscUtil.HasField(throwUp, "projectilePrefab"))
            {
                Log.Warn("Pilar Glacial: no pude clonar las ESC de Nano-Bomb; se usará el estado propio.");
                return;
            }

            var up = EscUtil.CloneFor(upEsc, typeof(ChargeFrostPillarVanilla), "ArtiRework_ESC_ChargeGlacialPillar");
            var fire = EscUtil.CloneFor(throwUp, typeof(FireFrostPillarThrow), "ArtiRework_ESC_ThrowGlacialPillar");
            if (!up || !fire) return;

            // Tiempo de carga y sonido del pilar
            if (EscUtil.HasField(upEsc, "baseDuration")) EscUtil.Set(up, "baseDuration", Cfg.PillarChargeTime.Value);
            if (EscUtil.HasField(upEsc, "chargeSoundString")) EscUtil.Set(up, "chargeSoundString", "Play_mage_m2_charge");

            // La burbuja del charge, recoloreada a hielo
            if (EscUtil.GetObject(upEsc, "chargeEffectPrefab") is GameObject chargeVfx)
            {
                iceChargeVfx = Fx.RecoloredClone(chargeVfx, "ArtiRework_ChargeGlacialPillarVfx",
                    new Color(0.7f, 0.9f, 1f));
                // The ice-blue clone replaces the charge bubble only if recoloring produced an
                // object; otherwise the original bubble stays.
                if (iceChargeVfx) EscUtil.Set(up, "chargeEffectPrefab", iceChargeVfx);
            }

            EscUtil.Set(fire, "projectilePrefab", pillarPrefab);
            // The minimum and maximum damage coefficients come from config.
            if (EscUtil.HasField(throwUp, "minDamageCoefficient")) EscUtil.Set(fire, "minDamageCoefficient", Cfg.PillarBurstDamage.Value);
            if (EscUtil.HasField(throwUp, "maxDamageCoefficient")) EscUtil.Set(fire, "maxDamageCoefficient", Cfg.PillarBurstDamageMax.Value);
            // Zero force and self-force mean the throw pushes neither the target nor the caster.
            if (EscUtil.HasField(throwUp, "force")) EscUtil.Set(fire, "force", 0f);
            if (EscUtil.HasField(throwUp, "selfForce")) EscUtil.Set(fire, "selfForce", 0f);
            if (EscUtil.HasField(throwUp, "attackSoundString")) EscUtil.Set(fire, "attackSoundString", "Play_mage_shift_stop");
            if (EscUtil.HasField(throwUp, "muzzleflashEffectPrefab") && Assets.MuzzleIceLarge)
                EscUtil.Set(fire, "muzzleflashEffectPrefab", Assets.MuzzleIceLarge);
            // Both are registered before they are published in the static fields.
            EscUtil.Register(up);
            EscUtil.Register(fire);
            chargeEsc = up;
            throwEsc = fire;
        }

        /// <summary>
        /// Casts along the aim up to PillarRange and keeps the first world hit, or else the point
        /// at full range. A second ray then drops from 2 units above that point, up to 120 units,
        /// to snap it to the floor. For example, with range 30 and level aim into open air, the
        /// first ray misses, the point is 30 units ahead in midair, and the downward ray moves it
        /// to the ground below. If neither ray hits, the midair point is returned.
        /// </summary>
        public static Vector3 GroundPoint(Ray aimRay)
        {
            var range = Cfg.PillarRange.Value;
            var point = aimRay.origin + aimRay.direction * range;
            if (Physics.Raycast(aimRay, out var mid, range, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                point = mid.point;
            if (Physics.Raycast(point + Vector3.up * 2f, Vector3.down, out var hit, 120f,
                LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                point = hit.point;
            return point;
        }

        private static void LogPrefabStructure(GameObject prefab)
        {
            // Any exception while logging is swallowed, so this diagnostic cannot stop Build.
            try
            {
                var sb = new System.Text.StringBuilder("Pilar vanilla '" + prefab.name + "': ");
                var comps = prefab.GetComponents<Component>();
                for (int i = 0; i < comps.Length; i++)
                {
                    if (i > 0) sb.Append(", ");
                    sb.Append(comps[i] ? comps[i].GetType().Name : "null");
                }
                var rb = prefab.GetComponent<Rigidbody>();
                if (rb) sb.Append($" | rb: kinematic={rb.isKinematic}, gravity={rb.useGravity}");
                Log.Info(sb.ToString());
            }
            catch { }
        }
    }

    /// <summary>
    /// El charge del pilar: la burbuja en la mano del Nano-Bomb, con un
    /// indicador del area en el suelo. Al llegar al tiempo maximo lanza a
    /// carga completa.
    /// </summary>
    public class ChargeFrostPillarVanilla : EntityStates.Mage.Weapon.ChargeNovabomb
    {
        /// <summary>
        /// Charge time is scaled by attack speed; a PillarChargeTime of 1 at attack speed 2 gives
        /// 0.5 s.
        /// </summary>
        private float chargeTime;
        private bool fired;
        private GameObject indicator;
        private Transform aura;

        public override void OnEnter()
        {
            base.OnEnter();
            chargeTime = Cfg.PillarChargeTime.Value / attackSpeedStat;
            // The indicator is a standalone scene object, not parented to the character, and is
            // destroyed in OnExit.
            indicator = new GameObject("ArtiRework_PillarIndicator");
            aura = AuraSphere.Create(indicator.transform, "Aura").transform;
            UpdateIndicator();
        }

        public override void Update()
        {
            base.Update();
            UpdateIndicator();
        }

        private void UpdateIndicator()
        {
            if (!indicator) return;
            // t climbs from 0 to 1 over chargeTime, growing the indicator from SnowRadius to
            // SnowRadiusMax; after that it stays at the maximum.
            var t = Mathf.Clamp01(fixedAge / chargeTime);
            var radius = Mathf.Lerp(Cfg.SnowRadius.Value, Cfg.SnowRadiusMax.Value, t);
            indicator.transform.position = FrostPillarContent.GroundPoint(GetAimRay());
            if (aura) aura.localScale = Vector3.one * (2f * radius * Cfg.SnowVisualScale.Value);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Only the authority forces the release, and fired keeps it to a single state change.
            if (fired || !isAuthority) return;
            // The hold limit is compared against raw fixedAge and is not scaled by attack speed,
            // unlike chargeTime.
            if (fixedAge >= Cfg.PillarMaxHoldTime.Value)
            {
                fired = true;
                var next = GetNextState();
                next.charge = 1f;
                outer.SetNextState(next);
            }
        }

        public override void OnExit()
        {
            // The indicator has no parent, so it is destroyed here when the state ends.
            if (indicator) Destroy(indicator);
            base.OnExit();
        }

        protected override EntityStates.Mage.Weapon.BaseThrowBombState GetNextState()
            => new FireFrostPillarThrow();
    }

    /// <summary>
    /// El disparo del pilar: el ThrowNovabomb vanilla con una sacudida de
    /// camara al lanzar.
    /// </summary>
    public class FireFrostPillarThrow : EntityStates.Mage.Weapon.ThrowNovabomb
    {
        public override void OnEnter()
        {
            base.OnEnter();
            Fx.Shake(transform.position, 0.5f, 0.2f, 10f);
        }
    }

    /// <summary>
    /// A standalone cast without a charge: it plays the wall-prep gesture and, after a delay, drops
    /// the pillar at the ground point.
    /// </summary>
    public class FireFrostPillar : EntityStates.BaseSkillState
    {
        private float duration;
        private bool fired;

        public override void OnEnter()
        {
            base.OnEnter();
            // Both the total duration and the cast delay shrink with attack speed.
            duration = Cfg.PillarCastDuration.Value / attackSpeedStat;
            characterBody.SetAimTimer(2f);
            // La mano al frente del player
            PlayAnimation("Gesture, Additive", "PrepWall", "PrepWall.playbackRate", duration, 0f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // The pillar fires once, after the delay. The muzzle flash plays on every instance,
            // but only the authority spawns the projectile, and only if the prefab was built.
            if (!fired && fixedAge >= Cfg.PillarCastDelay.Value / attackSpeedStat)
            {
                fired = true;
                if (Assets.MuzzleIceLarge) EffectManager.SimpleMuzzleFlash(Assets.MuzzleIceLarge, gameObject, "MuzzleBetweenHands", false);
                if (isAuthority && FrostPillarContent.pillarPrefab)
                {
                    var point = FrostPillarContent.GroundPoint(GetAimRay());
                    ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                    {
                        projectilePrefab = FrostPillarContent.pillarPrefab,
                        position = point + Vector3.up * 0.5f,
                        rotation = Util.QuaternionSafeLookRotation(Vector3.down),
                        owner = gameObject,
                        damage = damageStat * Cfg.PillarBurstDamage.Value,
                        force = 0f,
                        crit = RollCrit(),
                        damageColorIndex = DamageColorIndex.Default
                    });
                }
            }
            // Only the authority returns to the main state, once the full duration has passed.
            if (fixedAge >= duration && isAuthority) outer.SetNextStateToMain();
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
            => EntityStates.InterruptPriority.Skill;
    }
}
