// Stand-in for the game's (Risk of Rain 2) Artificer states in EntityStates.Mage and
// EntityStates.Mage.Weapon, doing their plain job with the fields their configurations set:
// the bolts fire their projectile, the bomb charge hands its charge to the throw, the throw fires
// with damage by charge and pushes its user, the Flamethrower channels igniting ticks, and
// FlyUpState blasts and launches upward.
using System.Linq;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace EntityStates.Mage
{
    public class MageCharacterMain : GenericCharacterMain { }

    public class FlyUpState : BaseSkillState
    {
        public GameObject blastAttackEffect;
        public float blastDamageCoefficient = 4f;
        public float blastRadius = 8f;
        public float blastProcCoefficient = 1f;
        public float duration = 0.8f;
        public float launchSpeed = 30f;

        public override void OnEnter()
        {
            base.OnEnter();
            if (characterBody)
                new BlastAttack
                {
                    attacker = gameObject, inflictor = gameObject,
                    teamIndex = teamComponent ? teamComponent.teamIndex : TeamIndex.None,
                    baseDamage = damageStat * blastDamageCoefficient, position = transform.position, radius = blastRadius,
                    procCoefficient = blastProcCoefficient, damageType = new DamageTypeCombo { damageType = DamageType.Stun1s, damageSource = DamageSource.Special },
                    attackerFiltering = AttackerFiltering.NeverHitSelf
                }.Fire();
            EffectManager.SpawnEffect(blastAttackEffect, new EffectData { origin = transform.position, scale = blastRadius }, true);
            if (characterMotor)
            {
                characterMotor.Motor.ForceUnground();
                characterMotor.velocity = new Vector3(characterMotor.velocity.x, launchSpeed, characterMotor.velocity.z);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= duration) outer.SetNextStateToMain();
        }
    }
}

namespace EntityStates.Mage.Weapon
{
    public class FireFireBolt : BaseSkillState
    {
        public GameObject projectilePrefab;
        public GameObject muzzleflashEffectPrefab;
        public float damageCoefficient = 2.2f;
        public float force = 20f;
        public float baseDuration = 0.25f;
        public string attackSoundString;
        private float duration;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / attackSpeedStat;
            Util.PlaySound(attackSoundString, gameObject);
            // Always flashes the right muzzle, whereas the game's bolt alternates between the left
            // and right gauntlets.
            if (muzzleflashEffectPrefab) EffectManager.SimpleMuzzleFlash(muzzleflashEffectPrefab, gameObject, "MuzzleRight", false);
            if (!isAuthority || !projectilePrefab) return;
            var aim = GetAimRay();
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = projectilePrefab, position = aim.origin, rotation = Util.QuaternionSafeLookRotation(aim.direction),
                owner = gameObject, damage = damageStat * damageCoefficient, force = force, crit = RollCrit()
            });
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= duration && isAuthority) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
    }

    public class FireLightningBolt : FireFireBolt { }

    public abstract class BaseChargeBombState : BaseSkillState
    {
        public GameObject chargeEffectPrefab;
        public string chargeSoundString;
        public float baseDuration = 1.5f;
        protected float duration;
        private GameObject chargeEffect;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / attackSpeedStat;
            Util.PlaySound(chargeSoundString, gameObject);
            if (chargeEffectPrefab) chargeEffect = Object.Instantiate(chargeEffectPrefab, transform.position, transform.rotation);
        }

        /// <summary>Charges until the key is released or the full duration passes, then hands the charge on.</summary>
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            float charge = Mathf.Clamp01(fixedAge / duration);
            if (!isAuthority || (IsKeyDownAuthority() && fixedAge < duration)) return;
            var next = GetNextState();
            next.charge = charge;
            outer.SetNextState(next);
        }

        public override void OnExit()
        {
            if (chargeEffect) Object.Destroy(chargeEffect);
            base.OnExit();
        }

        protected abstract BaseThrowBombState GetNextState();

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
    }

    public class ChargeNovabomb : BaseChargeBombState
    {
        protected override BaseThrowBombState GetNextState() => new ThrowNovabomb();
    }

    public abstract class BaseThrowBombState : BaseSkillState
    {
        public GameObject projectilePrefab;
        public GameObject muzzleflashEffectPrefab;
        public string attackSoundString;
        public float baseDuration = 0.4f;
        public float minDamageCoefficient = 4f;
        public float maxDamageCoefficient = 20f;
        public float force = 2000f;
        public float selfForce;
        public float charge;
        private float duration;

        /// <summary>Fires the projectile with damage lerped by the charge, and pushes the user back by selfForce.</summary>
        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / attackSpeedStat;
            Util.PlaySound(attackSoundString, gameObject);
            if (muzzleflashEffectPrefab) EffectManager.SimpleMuzzleFlash(muzzleflashEffectPrefab, gameObject, "MuzzleBetweenHands", false);
            if (!isAuthority) return;
            var aim = GetAimRay();
            if (projectilePrefab)
                ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                {
                    projectilePrefab = projectilePrefab, position = aim.origin, rotation = Util.QuaternionSafeLookRotation(aim.direction),
                    owner = gameObject, damage = damageStat * Mathf.Lerp(minDamageCoefficient, maxDamageCoefficient, charge),
                    force = force, crit = RollCrit()
                });
            if (characterMotor && selfForce != 0f) characterMotor.velocity -= aim.direction * (selfForce * charge / 100f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= duration && isAuthority) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }

    public class ThrowNovabomb : BaseThrowBombState { }

    /// <summary>Channels for its duration: each tick hits the enemies in a cylinder of radius along the aim up to maxDistance.</summary>
    public class Flamethrower : BaseSkillState
    {
        public float maxDistance = 20f;
        public float totalDamageCoefficient = 20f;
        public float radius = 2f;
        public float baseEntryDuration = 0.6f;
        public float baseFlamethrowerDuration = 2f;
        public float tickFrequency = 8f;
        public float procCoefficientPerTick = 1f;
        public float ignitePercentChance = 50f;
        private float entryDuration, flamethrowerDuration, tickStopwatch;

        public override void OnEnter()
        {
            base.OnEnter();
            entryDuration = baseEntryDuration / attackSpeedStat;
            flamethrowerDuration = baseFlamethrowerDuration;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // For example, with the defaults at attack speed 1: entry lasts 0.6 s, then 8 ticks
            // per second for 2 s make 16 ticks, each worth 20 / 16 = 1.25 of damage.
            if (fixedAge >= entryDuration && fixedAge < entryDuration + flamethrowerDuration)
            {
                tickStopwatch += Time.fixedDeltaTime;
                float interval = 1f / tickFrequency;
                while (tickStopwatch >= interval)
                {
                    tickStopwatch -= interval;
                    Tick(totalDamageCoefficient / (tickFrequency * flamethrowerDuration));
                }
            }
            if (fixedAge >= entryDuration + flamethrowerDuration && isAuthority) outer.SetNextStateToMain();
        }

        private void Tick(float coefficient)
        {
            var aim = GetAimRay();
            var team = teamComponent ? teamComponent.teamIndex : TeamIndex.None;
            // Targets are found by a cylinder test on core positions with no obstruction check,
            // unlike the game's Flamethrower, which fires bullet attacks.
            var victims = CharacterBody.readOnlyInstancesList.Where(b => b && b.gameObject != gameObject && b.healthComponent
                && b.healthComponent.alive && FriendlyFireManager.ShouldDirectHitProceed(b.healthComponent, team)).ToList();
            foreach (var victim in victims)
            {
                Vector3 to = victim.corePosition - aim.origin;
                float along = Vector3.Dot(to, aim.direction);
                if (along < 0f || along > maxDistance + victim.radius) continue;
                if ((to - aim.direction * along).magnitude > radius + victim.radius) continue;
                bool ignite = Util.CheckRoll(ignitePercentChance, characterBody ? characterBody.master : null);
                var info = new DamageInfo
                {
                    attacker = gameObject, inflictor = gameObject, damage = damageStat * coefficient, crit = RollCrit(),
                    position = victim.corePosition, procCoefficient = procCoefficientPerTick,
                    damageType = new DamageTypeCombo { damageType = ignite ? DamageType.IgniteOnHit : DamageType.Generic, damageSource = DamageSource.Special }
                };
                victim.healthComponent.TakeDamage(info);
                GlobalEventManager.instance?.OnHitEnemy(info, victim.gameObject);
                GlobalEventManager.instance?.OnHitAll(info, victim.gameObject);
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
    }
}
