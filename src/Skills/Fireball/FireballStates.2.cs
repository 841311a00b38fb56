/*
 * Provides the fireball's own charge and throw states. ChargeFireball raises charge from 0 to 1
 * over the charge time, scaled by attack speed. On the authority it moves to ThrowFireball when
 * the key is released or the hold limit passes. ThrowFireball fires the projectile with damage and
 * force interpolated by that charge. It also serializes the charge so networked copies of the
 * state see the same value.
 */
using System;
using EntityStates;
using EntityStates.Mage.Weapon;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace ArtificerRework.Skills.Fireball
{
    // Carga al estilo del Nano-Bomb: mantener = carga; soltar = lanza.
    public class ChargeFireball : BaseSkillState
    {
        private float chargeDuration;
        private float charge;
        private GameObject chargeVfx;

        public override void OnEnter()
        {
            base.OnEnter();
            // The aim timer outlasts the charge by a second.
            chargeDuration = Cfg.FireballChargeTime.Value / attackSpeedStat;
            characterBody.SetAimTimer(chargeDuration + 1f);

            PlayAnimation("Gesture, Additive", "PrepBomb", "PrepBomb.playbackRate", chargeDuration);
            Util.PlaySound("Play_mage_m2_charge", gameObject);

            // VFX de carga entre las manos, ajustado a la duración de la carga.
            if (Assets.NovaChargeVfx)
            {
                var muzzle = FindModelChild("MuzzleBetweenHands");
                if (muzzle)
                {
                    // Parenting to the muzzle keeps the effect on the hands. OnExit destroys it.
                    chargeVfx = UnityEngine.Object.Instantiate(Assets.NovaChargeVfx, muzzle.position, muzzle.rotation);
                    chargeVfx.transform.parent = muzzle;
                    var scaleDuration = chargeVfx.GetComponent<ScaleParticleSystemDuration>();
                    if (scaleDuration)
                    {
                        // Stretches the particle effect to the scaled charge time.
                        scaleDuration.newDuration = chargeDuration;
                    }
                }
            }
        }

        public override void Update()
        {
            base.Update();
            // Uses the charge last computed in FixedUpdate, so spread bloom grows with the charge.
            characterBody.SetSpreadBloom(charge, true);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Example: 0.6 s into a 1.2 s charge gives 0.5. Clamp01 holds it at 1 afterwards.
            charge = Mathf.Clamp01(fixedAge / chargeDuration);

            if (!isAuthority)
            {
                return;
            }

            var released = !IsKeyDownAuthority();
            // Compares fixedAge with the raw config value, which is not scaled by attack speed.
            var forced = fixedAge >= Cfg.FireballMaxHoldTime.Value;
            if (released || forced)
            {
                // The charge is handed to the throw state, whose serialization carries it to other
                // instances.
                outer.SetNextState(new ThrowFireball { charge = charge });
            }
        }

        public override void OnExit()
        {
            // Destroyed on any exit, including an interruption.
            if (chargeVfx)
            {
                Destroy(chargeVfx);
            }

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }

    public class ThrowFireball : BaseSkillState
    {
        /// <summary>
        /// Set by ChargeFireball before entering, and sent over the network by OnSerialize.
        /// </summary>
        public float charge;
        private float duration;
        private const float BaseDuration = 0.5f;

        public override void OnEnter()
        {
            base.OnEnter();
            // Example: 0.5 s at 2 attack speed gives 0.25 s.
            duration = BaseDuration / attackSpeedStat;
            characterBody.SetAimTimer(2f);

            PlayAnimation("Gesture, Additive", "ThrowBomb", "ThrowBomb.playbackRate", duration);
            Util.PlaySound("Play_mage_m2_shoot", gameObject);

            if (Assets.MuzzleFireLarge)
            {
                EffectManager.SimpleMuzzleFlash(Assets.MuzzleFireLarge, gameObject, "MuzzleBetweenHands", false);
            }

            AddRecoil(-1f, 1f, -0.5f, 0.5f);

            if (isAuthority && FireballContent.projectilePrefab)
            {
                var aim = GetAimRay();
                // Example: coefficients 2 and 6 at charge 0.5 give 4 times damageStat.
                var dmgCoef = Mathf.Lerp(Cfg.FireballMinDamage.Value, Cfg.FireballMaxDamage.Value, charge);

                // Force runs from 1000 with no charge to 2000 at full charge.
                ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                {
                    projectilePrefab = FireballContent.projectilePrefab,
                    position = aim.origin,
                    rotation = Util.QuaternionSafeLookRotation(aim.direction),
                    owner = gameObject,
                    damage = damageStat * dmgCoef,
                    force = 2000f * Mathf.Lerp(0.5f, 1f, charge),
                    crit = RollCrit(),
                    damageColorIndex = DamageColorIndex.Default
                });
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= duration && isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // Read back in the same order by OnDeserialize.
            writer.Write(charge);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            charge = reader.ReadSingle();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // PrioritySkill means an ordinary skill cannot cut the throw short.
            return InterruptPriority.PrioritySkill;
        }
    }
}
