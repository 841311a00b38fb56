/*
 * Provides the charge and throw states for the glacial pillar, built on the Nano-Bomb states, plus
 * a short fallback cast and a frostbite stacking mechanic. While charging, a ground-level aura
 * follows the aim point and grows from SnowRadius toward SnowRadiusMax as the hold lengthens;
 * reaching the maximum hold time forces a full-charge throw. The fallback cast spawns the main
 * pillar projectile itself, and the pillar's controller reads that projectile's damage to choose
 * its size. Frostbite piles timed buff stacks on a victim, keeps a per-body controller slowing it
 * while stacks remain, and shatters into a freeze or slow plus a blast once enough stacks build
 * up.
 */
using EntityStates;
using EntityStates.Mage.Weapon;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace ArtificerRework.Skills.FrostPillar
{
    // Charge: el de Nano-Bomb (boton mantenido + leer dónde miras), con un
    // indicador de ÁREA propio: una aurora congelada pegada al suelo cuyo
    // tamaño refleja la carga ACTUAL (base -> máximo).
    public class ChargeFrostPillarVanilla : ChargeNovabomb
    {
        private float chargeTime;
        private bool fired;
        private GameObject indicator;
        private Transform aura;

        public override void OnEnter()
        {
            base.OnEnter();
            // Charge time shrinks with attack speed: a PillarChargeTime of 2 s at attack speed 2
            // gives 1 s, so the indicator reaches full size twice as fast.
            chargeTime = Cfg.PillarChargeTime.Value / attackSpeedStat;

            // The indicator is a standalone scene object, not parented to the character, so OnExit
            // has to destroy it or it would stay behind after the state ends.
            indicator = new GameObject("ArtiRework_PillarIndicator");
            aura = AuraSphere.Create(indicator.transform, "Aura").transform;
            UpdateIndicator();
        }

        public override void Update()
        {
            base.Update();
            UpdateIndicator();   // visual del indicador: Update da frame ratesafe
        }

        private void UpdateIndicator()
        {
            if (!indicator)
            {
                return;
            }

            // t is the charge fraction from 0 to 1; halfway through chargeTime, t = 0.5 and the
            // radius sits midway between SnowRadius and SnowRadiusMax, the same lerp the pillar
            // uses for its real snow radius.
            float t = Mathf.Clamp01(fixedAge / chargeTime);
            float snowRadius = Mathf.Lerp(Cfg.SnowRadius.Value, Cfg.SnowRadiusMax.Value, t);

            // Snaps to the same ground point the pillar will land on, so the preview matches the
            // landing spot.
            indicator.transform.position = FrostPillarContent.GroundPoint(GetAimRay());
            if (aura)
            {
                aura.localScale = Vector3.one * (2f * snowRadius * Cfg.SnowVisualScale.Value);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // fired stops SetNextState from being called again on later ticks before the
            // transition happens, and only the authority drives the transition.
            if (fired || !isAuthority)
            {
                return;
            }

            // Al pasar el tiempo máximo de mantener, lanza solo a carga completa.
            if (fixedAge >= Cfg.PillarMaxHoldTime.Value)
            {
                fired = true;
                BaseThrowBombState next = GetNextState();
                // Forces the throw to the top of its 0–1 charge range, whatever the actual hold
                // time.
                next.charge = 1f;       // magnitud máxima
                outer.SetNextState(next);
            }
        }

        public override void OnExit()
        {
            if (indicator)
            {
                UnityEngine.Object.Destroy(indicator);
            }
            base.OnExit();
        }

        protected override BaseThrowBombState GetNextState()
        {
            return new FireFrostPillarThrow();
        }
    }

    public class FireFrostPillarThrow : ThrowNovabomb
    {
        public override void OnEnter()
        {
            base.OnEnter();
            Fx.Shake(transform.position, 0.5f, 0.2f, 10f);
        }
    }

    // Fire de respaldo: pilar en el suelo, con estado propio. Acción corta
    // (NO es tu cast principal, que va cargada).
    public class FireFrostPillar : BaseSkillState
    {
        private float duration;
        private bool fired;

        public override void OnEnter()
        {
            base.OnEnter();
            // Both the total duration and the spawn delay are divided by attack speed, so faster
            // attacks shorten the whole cast.
            duration = Cfg.PillarCastDuration.Value / attackSpeedStat;
            characterBody.SetAimTimer(2f);
            PlayAnimation("Gesture, Additive", "PrepWall", "PrepWall.playbackRate", duration);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Runs once, when the scaled delay has passed; the muzzle flash plays on every client,
            // while only the authority spawns the projectile.
            if (!fired && fixedAge >= Cfg.PillarCastDelay.Value / attackSpeedStat)
            {
                fired = true;

                if (Assets.MuzzleIceLarge)
                {
                    EffectManager.SimpleMuzzleFlash(Assets.MuzzleIceLarge, gameObject, "MuzzleBetweenHands", false);
                }

                if (isAuthority && FrostPillarContent.pillarPrefab)
                {
                    Vector3 ground = FrostPillarContent.GroundPoint(GetAimRay());
                    ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                    {
                        projectilePrefab = FrostPillarContent.pillarPrefab,
                        position = ground + Vector3.up * 0.5f,
                        rotation = Util.QuaternionSafeLookRotation(Vector3.down),
                        owner = gameObject,
                        damage = damageStat * Cfg.PillarBurstDamage.Value,
                        force = 0f,                 // sin empuje
                        crit = RollCrit(),
                        damageColorIndex = DamageColorIndex.Default
                    });
                }
            }

            if (fixedAge >= duration && isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}

namespace ArtificerRework.Skills.FrostBolt
{
    // ================== Skill propia: Frostbite ==================
    public class FrostbiteOnHitMarker : MonoBehaviour
    {

    }

    public static class Frostbite
    {
        public static BuffDef Buff;

        public static bool Has(CharacterBody body)
        {
            return body && Buff && body.HasBuff(Buff);
        }

        public static void AddStacks(CharacterBody victim, GameObject attacker, float attackerDamage, int stacks)
        {
            // Stacks are only added on the server, and only when the buff exists and at least one
            // stack is requested.
            if (!NetworkServer.active || !victim || !Buff || stacks <= 0)
            {
                return;
            }

            // No congela ni encadena a un cadáver: si el objetivo ya cayó, no sembramos la marca.
            if (!victim.healthComponent || !victim.healthComponent.alive)
            {
                return;
            }

            // Each pass adds one timed stack with the full FrostbiteDuration.
            for (int i = 0; i < stacks; i++)
            {
                victim.AddTimedBuff(Buff, Cfg.FrostbiteDuration.Value);
            }

            // One controller is kept per victim; repeat hits reuse it and overwrite the attacker
            // and damage with the latest values.
            FrostbiteController controller = victim.GetComponent<FrostbiteController>();
            if (!controller)
            {
                controller = victim.gameObject.AddComponent<FrostbiteController>();
            }
            controller.attacker = attacker;
            controller.lastAttackerDamage = attackerDamage;

            // For example, with 5 stacks needed, a victim at 3 stacks that gains 2 more shatters
            // right away, and the shatter clears all of its stacks.
            if (victim.GetBuffCount(Buff) >= Cfg.FrostbiteStacksToShatter.Value)
            {
                Shatter(victim, attacker, attackerDamage);
            }
        }

        public static void Shatter(CharacterBody victim, GameObject attacker, float attackerDamage)
        {
            if (!victim)
            {
                return;
            }

            // Clearing the stacks makes the controller find zero stacks on its next tick and
            // remove itself.
            victim.ClearTimedBuffs(Buff.buffIndex);

            // Vanilla primero: SetStateOnHurt.SetFrozen -> FrozenState pulsa hielo
            // azul (igual que Snapfreeze); si no puede congelarse,
            // un Slow80 de al menos 1 s.
            SetStateOnHurt freeze = victim.GetComponent<SetStateOnHurt>();
            // The vanilla freeze is used only when the body can be frozen and the configured time
            // is positive; otherwise Slow80 lasts at least 1 s, so a setting of 0 still gives 1 s.
            if (freeze && freeze.canBeFrozen && Cfg.FrostbiteShatterFreeze.Value > 0f)
            {
                freeze.SetFrozen(Cfg.FrostbiteShatterFreeze.Value);
            }
            else
            {
                victim.AddTimedBuff(RoR2Content.Buffs.Slow80, Mathf.Max(1f, Cfg.FrostbiteShatterFreeze.Value));
            }

            Vector3 at = victim.corePosition;
            float radius = Cfg.FrostbiteShatterRadius.Value;
            // The blast is skipped when the radius, the attacker damage or the coefficient is not
            // positive, but the effect below still plays, scaled to at least 1.5.
            if (radius > 0f && attackerDamage > 0f && Cfg.FrostbiteShatterDamage.Value > 0f)
            {
                new BlastAttack
                {
                    attacker = attacker,
                    inflictor = attacker,
                    teamIndex = TeamOf(attacker),
                    baseDamage = attackerDamage * Cfg.FrostbiteShatterDamage.Value,
                    baseForce = 0f,
                    position = at,
                    radius = radius,
                    falloffModel = BlastAttack.FalloffModel.None,
                    crit = false,
                    procCoefficient = 0.5f,
                    damageType = Dmg.Combo(DamageType.Generic, DamageSource.Primary),
                    attackerFiltering = AttackerFiltering.NeverHitSelf,
                    damageColorIndex = DamageColorIndex.Default
                }.Fire();
            }

            Dmg.Effect(Assets.FxIceExplosion, at, Mathf.Max(1.5f, radius));
            Fx.Shake(at, 0.6f, 0.2f, 15f);
        }

        private static TeamIndex TeamOf(GameObject attacker)
        {
            CharacterBody body = attacker ? attacker.GetComponent<CharacterBody>() : null;
            // Falls back to TeamIndex.None when the attacker is missing or has no team component.
            return (body && body.teamComponent) ? body.teamComponent.teamIndex : TeamIndex.None;
        }
    }

    public class FrostbiteController : MonoBehaviour
    {
        public GameObject attacker;
        public float lastAttackerDamage;

        private CharacterBody body;
        private float timer;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
        }

        /// <summary>
        /// Server-only; every 0.25 s it refreshes a 0.4 s slow, so the slow stays unbroken while
        /// stacks remain, and 3 or more stacks give Slow60 instead of Slow50.
        /// </summary>
        private void FixedUpdate()
        {
            if (!NetworkServer.active || !body || !Frostbite.Buff)
            {
                return;
            }

            int count = body.GetBuffCount(Frostbite.Buff);
            if (count <= 0)
            {
                UnityEngine.Object.Destroy(this);
                return;
            }

            timer += Time.fixedDeltaTime;
            if (timer < 0.25f)
            {
                return;
            }
            timer = 0f;

            // Más cargas = más lento: slow base mientras queden.
            if (count >= 3)
            {
                body.AddTimedBuff(RoR2Content.Buffs.Slow60, 0.4f);
            }
            else
            {
                body.AddTimedBuff(RoR2Content.Buffs.Slow50, 0.4f);
            }
        }
    }
}
