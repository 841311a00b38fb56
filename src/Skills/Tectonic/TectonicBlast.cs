/*
 * Defines a two-state hold-and-release skill. ChargeTectonicBlast raises charge from 0 to 1 over
 * the configured charge time divided by attack speed. On the authority only, it hands over to
 * FireTectonicBlast when the key is released or, with auto-fire on, once that time has passed.
 * FireTectonicBlast plays the animation, muzzle flash and recoil on every instance, but only the
 * authority fires the shard fan and applies self-knockback through TectonicLogic. charge travels
 * in the state's serialization.
 */
using EntityStates;
using HG;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace ArtificerRework.Skills.Tectonic
{
    /// <summary>Estado 1: carga. El jugador mantiene pulsado el botón.</summary>
    public class ChargeTectonicBlast : BaseSkillState
    {
        private float chargeDuration;
        private float charge;

        public override void OnEnter()
        {
            base.OnEnter();
            this.chargeDuration = Cfg.TectonicChargeTime.Value / this.attackSpeedStat;
            this.characterBody.SetAimTimer(this.chargeDuration + 1f);
            this.PlayAnimation("Gesture, Additive", "PrepWall", "PrepWall.playbackRate", this.chargeDuration, 0f);
        }

        public override void Update()
        {
            base.Update();
            this.characterBody.SetSpreadBloom(this.charge, true);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Example: with a 1 s charge time and attack speed 2, chargeDuration is 0.5 s, so at
            // fixedAge 0.25 charge is 0.5. It stays clamped at 1 after that.
            this.charge = Mathf.Clamp01(this.fixedAge / this.chargeDuration);

            if (!this.isAuthority)
            {
                return;
            }

            bool releasedEarly = !this.IsKeyDownAuthority();
            // Without auto-fire, a full charge holds at 1 until the key is released.
            bool chargedFully = Cfg.TectonicAutoFire.Value && this.fixedAge >= this.chargeDuration;

            if (releasedEarly || chargedFully)
            {
                this.outer.SetNextState(new FireTectonicBlast { charge = this.charge });
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
    }

    /// <summary>Estado 2: dispara las rocas.</summary>
    public class FireTectonicBlast : BaseSkillState
    {
        public float charge;
        private float duration;
        private const float BaseDuration = 0.4f;

        public override void OnEnter()
        {
            base.OnEnter();
            // Attack speed shortens how long the state locks: 0.4 s at attack speed 1, 0.2 s at
            // attack speed 2.
            this.duration = BaseDuration / this.attackSpeedStat;
            this.characterBody.SetAimTimer(2f);
            this.PlayAnimation("Gesture, Additive", "ThrowBomb", "ThrowBomb.playbackRate", this.duration, 0f);

            if (Assets.MuzzleIceLarge)
            {
                EffectManager.SimpleMuzzleFlash(Assets.MuzzleIceLarge, this.gameObject, "MuzzleBetweenHands", false);
            }
            base.AddRecoil(-2f, 2f, -1f, 1f);

            if (!this.isAuthority)
            {
                return;
            }

            Ray aimRay = base.GetAimRay();
            // includeCenter is true because these states fire every shard themselves, the centre
            // one included.
            TectonicLogic.FireShards(aimRay, this.gameObject, this.damageStat * Cfg.TectonicShardDamage.Value, base.RollCrit(), this.charge, includeCenter: true);
            TectonicLogic.SelfKnockback(this.characterMotor, aimRay.direction, this.charge);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (this.fixedAge >= this.duration && this.isAuthority)
            {
                this.outer.SetNextStateToMain();
            }
        }

        /// <summary>
        /// charge is written after the base data and read back in the same position, so the value
        /// round-trips to other peers.
        /// </summary>
        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(this.charge);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            this.charge = reader.ReadSingle();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}
