/*
 * Holds the shot and recoil maths shared by both state pairs, plus two subclasses of the Nova bomb
 * charge and throw states that route into that maths. FireShards spreads a fan of shardPrefab
 * projectiles evenly across plus and minus the configured angle around the aim, with random
 * jitter, and launches them all at BaseSpeed scaled by charge. SelfKnockback sets the motor's
 * velocity opposite the aim: stronger in the air as charge grows, and with a minimum upward part
 * on the ground. The subclass pair skips the centre shard.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace ArtificerRework.Skills.Tectonic
{
    /// <summary>
    /// Lógica de disparo y retroceso de Tectonic Blast, compartida por los estados
    /// propios y por el reclonaje de las ESC vanilla.
    /// </summary>
    internal static class TectonicLogic
    {
        /// <summary>
        /// Lanza el abanico. Todos los fragmentos salen con la misma velocidad, que
        /// crece con la carga, y con una pequeña dispersión aleatoria.
        /// </summary>
        public static void FireShards(Ray aimRay, GameObject owner, float damagePerShard, bool crit, float charge, bool includeCenter)
        {
            if (!TectonicContent.shardPrefab)
            {
                return;
            }

            // At least one shard is fired, even when the configured count is zero or negative.
            int count = Mathf.Max(1, Cfg.TectonicShardCount.Value);
            float spread = Cfg.TectonicSpreadAngle.Value;
            float vertical = Cfg.TectonicVerticalSpread.Value;
            // Example: BaseSpeed 70, maximum range multiplier 2 and charge 0.5 give 70 × 1.5 =
            // 105.
            float speed = TectonicContent.BaseSpeed * Mathf.Lerp(1f, Cfg.TectonicMaxRangeMult.Value, charge);
            Quaternion aimRotation = Util.QuaternionSafeLookRotation(aimRay.direction);

            for (int i = 0; i < count; i++)
            {
                // t spaces the shards evenly from -1 to 1. With 5 shards it is -1, -0.5, 0, 0.5,
                // 1, and with one shard it is 0.
                float t = (count > 1) ? (i / (float)(count - 1) * 2f - 1f) : 0f;   // -1..1
                // An odd count has a middle shard with t = 0. An even count has none, so index
                // count/2 counts as the centre; with 4 shards that is index 2, where t = 1/3.
                bool isCenter = (count == 1) || Mathf.Abs(t) < 0.01f || (count % 2 == 0 && i == count / 2);
                if (!includeCenter && isCenter)
                {
                    continue;   // el central lo dispara el estado vanilla
                }

                // Yaw is the fan offset plus up to 3 degrees of jitter, and pitch is random within
                // the vertical spread. Multiplying on the right applies the offset in the aim's
                // local frame.
                float yaw = t * spread + Random.Range(-3f, 3f);
                float pitch = Random.Range(-vertical, vertical);
                Quaternion shotRotation = aimRotation * Quaternion.Euler(pitch, yaw, 0f);

                FireProjectileInfo info = new FireProjectileInfo
                {
                    projectilePrefab = TectonicContent.shardPrefab,
                    position = aimRay.origin,
                    rotation = shotRotation,
                    owner = owner,
                    damage = damagePerShard,
                    force = Cfg.TectonicShardForce.Value,
                    crit = crit,
                    damageColorIndex = DamageColorIndex.Default,
                    useSpeedOverride = true,
                    speedOverride = speed
                };
                ProjectileManager.instance.FireProjectile(info);
            }
        }

        /// <summary>Retroceso del Artificer en la dirección contraria al disparo.</summary>
        public static void SelfKnockback(CharacterMotor motor, Vector3 forward, float charge)
        {
            if (!motor)
            {
                return;
            }
            // Charge adds force only while airborne. On the ground, the base force alone applies.
            bool airborne = !motor.isGrounded;
            float magnitude = Cfg.TectonicBaseSelfForce.Value;
            if (airborne)
            {
                magnitude += charge * Cfg.TectonicChargedSelfForce.Value;
            }
            if (magnitude <= 0f)
            {
                return;
            }

            // Velocity is replaced rather than added to, so existing momentum is discarded.
            Vector3 velocity = -forward * magnitude;
            if (!airborne)
            {
                // Example: aiming level on the ground gives velocity.y 0, which is raised to the
                // configured minimum. Aiming downward already pushes upward. ForceUnground
                // releases the motor from the ground so the upward velocity can take effect.
                velocity.y = Mathf.Max(velocity.y, Cfg.TectonicGroundedMinUpward.Value);   // no quedarse pegado al suelo
                motor.Motor.ForceUnground(0.1f);
            }
            motor.velocity = velocity;
        }
    }

    // ------------------------------------------------------------------------------------
    // ESC clones of the vanilla NovaBomb states.
    // ------------------------------------------------------------------------------------
    public class ChargeTectonicVanilla : EntityStates.Mage.Weapon.ChargeNovabomb
    {
        private float fullChargeTime;
        private bool fired;

        public override void OnEnter()
        {
            base.OnEnter();
            // Full-charge time uses the same formula as the custom charge state: charge time
            // divided by attack speed.
            this.fullChargeTime = Cfg.TectonicChargeTime.Value / this.attackSpeedStat;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // fired stops the state from handing over a second time while it waits for the switch.
            if (this.fired || !this.isAuthority || !Cfg.TectonicAutoFire.Value)
            {
                return;
            }
            if (this.fixedAge >= this.fullChargeTime)
            {
                this.fired = true;
                EntityStates.Mage.Weapon.BaseThrowBombState next = this.GetNextState();
                // Auto-fire always throws at full charge.
                next.charge = 1f;
                this.outer.SetNextState(next);
            }
        }

        protected override EntityStates.Mage.Weapon.BaseThrowBombState GetNextState() => new FireTectonicVanilla();
    }

    public class FireTectonicVanilla : EntityStates.Mage.Weapon.ThrowNovabomb
    {
        public override void OnEnter()
        {
            base.OnEnter();
            if (!this.isAuthority)
            {
                return;
            }
            Ray aim = this.GetAimRay();
            // Runs after the base OnEnter. includeCenter false leaves out the centre shard.
            TectonicLogic.FireShards(aim, this.gameObject, this.damageStat * Cfg.TectonicShardDamage.Value, this.RollCrit(), this.charge, includeCenter: false);
            TectonicLogic.SelfKnockback(this.characterMotor, aim.direction, this.charge);
        }
    }
}
