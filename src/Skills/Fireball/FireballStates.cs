/*
 * Holds two versions of the Fireball skill. In the first, ChargeFireball measures charge from its
 * age, and the authority passes it to ThrowFireball on release or timeout. ThrowFireball carries
 * the charge over the network and fires projectilePrefab with a damage coefficient interpolated
 * from it, which ChargeScale later reads back. The second version subclasses the Nano-Bomb charge
 * and throw states, which the configurations from FireballContent point at, and adds a full-charge
 * cue, a charge-scaled shake and a backwards push.
 */
using System;
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace ArtificerRework.Skills.Fireball
{
    /// <summary>
    /// Own charge state: charges while the key is held (up to the maximum hold time), with the Nano-Bomb
    /// charge animation, sound and charge effect, then hands the charge to ThrowFireball.
    /// </summary>
    public class ChargeFireball : BaseSkillState
    {
        private float chargeDuration;
        private float charge;
        private GameObject chargeVfx;

        public override void OnEnter()
        {
            base.OnEnter();
            // Faster attacks charge faster: 2 s at attack speed 1.25 gives 1.6 s. The aim timer
            // lasts one second past the charge.
            chargeDuration = Cfg.FireballChargeTime.Value / attackSpeedStat;
            characterBody.SetAimTimer(chargeDuration + 1f);
            base.PlayAnimation("Gesture, Additive", "PrepBomb", "PrepBomb.playbackRate", chargeDuration, 0f);
            Util.PlaySound("Play_mage_m2_charge", gameObject);

            if (Assets.NovaChargeVfx)
            {
                Transform muzzle = FindModelChild("MuzzleBetweenHands");
                if (muzzle)
                {
                    // Parented to the muzzle so the effect follows the hands. Its particle
                    // duration is stretched to the charge time.
                    chargeVfx = UnityEngine.Object.Instantiate(Assets.NovaChargeVfx, muzzle.position, muzzle.rotation);
                    chargeVfx.transform.parent = muzzle;
                    ScaleParticleSystemDuration scaler = chargeVfx.GetComponent<ScaleParticleSystemDuration>();
                    if (scaler) scaler.newDuration = chargeDuration;
                }
            }
        }

        public override void Update()
        {
            base.Update();
            characterBody.SetSpreadBloom(charge, true);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Runs on every instance, so the bloom shows the charge everywhere; only the authority
            // decides when to throw. Example: 0.8 s into a 1.6 s charge gives 0.5.
            charge = Mathf.Clamp01(fixedAge / chargeDuration);

            if (!isAuthority) return;
            bool released = !IsKeyDownAuthority();
            // The maximum hold time is not divided by attack speed. If it is shorter than
            // chargeDuration, the throw happens at partial charge.
            bool timedOut = fixedAge >= Cfg.FireballMaxHoldTime.Value;
            if (released || timedOut)
            {
                // Charge is passed through the initializer; OnSerialize on ThrowFireball sends it
                // to other clients.
                outer.SetNextState(new ThrowFireball { charge = charge });
            }
        }

        public override void OnExit()
        {
            if (chargeVfx) UnityEngine.Object.Destroy(chargeVfx);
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
        /// Charge is in the range 0..1, set by ChargeFireball or read from the network.
        /// </summary>
        public float charge;
        private float duration;

        /// <summary>Throw duration at base attack speed.</summary>
        private const float BaseDuration = 0.50f;

        public override void OnEnter()
        {
            base.OnEnter();
            // 0.5 s at attack speed 1, or 0.25 s at attack speed 2.
            duration = BaseDuration / attackSpeedStat;
            characterBody.SetAimTimer(2f);
            base.PlayAnimation("Gesture, Additive", "ThrowBomb", "ThrowBomb.playbackRate", duration, 0f);
            Util.PlaySound("Play_mage_m2_shoot", gameObject);
            if (Assets.MuzzleFireLarge)
                EffectManager.SimpleMuzzleFlash(Assets.MuzzleFireLarge, gameObject, "MuzzleBetweenHands", false);

            base.AddRecoil(-1f, 1f, -0.5f, 0.5f);

            // Only the authority spawns the projectile. A null prefab, left by a failed Build,
            // skips firing.
            if (isAuthority && FireballContent.projectilePrefab)
            {
                Ray aim = base.GetAimRay();
                // Example: coefficients 4 and 20 with charge 0.25 give 8, so the projectile
                // carries 8 × damageStat.
                float damage = Mathf.Lerp(Cfg.FireballMinDamage.Value, Cfg.FireballMaxDamage.Value, charge);
                ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                {
                    projectilePrefab = FireballContent.projectilePrefab,
                    position = aim.origin,
                    rotation = Util.QuaternionSafeLookRotation(aim.direction),
                    owner = gameObject,
                    damage = damageStat * damage,
                    force = 2000f * Mathf.Lerp(0.5f, 1f, charge),
                    crit = base.RollCrit(),
                    damageColorIndex = DamageColorIndex.Default
                });
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= duration && isAuthority) outer.SetNextStateToMain();
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // Must be written in the same order OnDeserialize reads it.
            writer.Write(charge);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            charge = reader.ReadSingle();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // A higher priority than the charge state, so ordinary skills cannot cut the throw
            // short.
            return InterruptPriority.PrioritySkill;
        }
    }

    /// <summary>Nano-Bomb charge state that flashes, plays a sound and shakes once full charge is reached.</summary>
    public class ChargeFireballVanilla : EntityStates.Mage.Weapon.ChargeNovabomb
    {
        private float fullChargeTime;
        private bool announcedFull;

        public override void OnEnter()
        {
            base.OnEnter();
            // Uses the same scaled charge time as the own charge state. The base Nano-Bomb state
            // keeps its own timing.
            fullChargeTime = Cfg.FireballChargeTime.Value / attackSpeedStat;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // announcedFull makes the cue fire once per charge.
            if (!announcedFull && fixedAge >= fullChargeTime)
            {
                announcedFull = true;
                if (Assets.MuzzleFireLarge)
                    EffectManager.SimpleMuzzleFlash(Assets.MuzzleFireLarge, gameObject, "MuzzleBetweenHands", false);
                Util.PlaySound("Play_mage_m1_cast_fire", gameObject);
                // The shake plays only for the controlling player.
                if (Cfg.FireballScreenShake.Value && isAuthority)
                    Fx.Shake(transform.position, 0.4f, 0.15f, 6f);
            }
        }

        protected override EntityStates.Mage.Weapon.BaseThrowBombState GetNextState()
        {
            // This makes the cloned charge configuration lead into the Fireball throw instead of
            // the Nano-Bomb throw.
            return new ThrowFireballVanilla();
        }
    }

    /// <summary>Nano-Bomb throw state with a charge-scaled screen shake and a backwards recoil push.</summary>
    public class ThrowFireballVanilla : EntityStates.Mage.Weapon.ThrowNovabomb
    {
        public override void OnEnter()
        {
            base.OnEnter();
            if (Cfg.FireballScreenShake.Value)
                Fx.Shake(transform.position, Mathf.Lerp(0.3f, 1.2f, charge), 0.25f, 8f);

            if (isAuthority && base.characterMotor)
            {
                Vector3 aim = base.GetAimRay().direction;
                // Scales from a quarter to the full configured value. Example: a value of 30 at
                // charge 0 gives 7.5.
                float recoil = Cfg.FireballRecoil.Value * Mathf.Lerp(0.25f, 1f, charge);
                if (recoil > 0f)
                {
                    Vector3 push = -aim * recoil;
                    // A strongly upward push first lifts a grounded motor off the ground, so the
                    // added vertical velocity takes effect.
                    if (base.characterMotor.isGrounded && push.y > 0.5f)
                        base.characterMotor.Motor.ForceUnground(0.1f);
                    base.characterMotor.velocity += push;
                }
            }
        }
    }
}
