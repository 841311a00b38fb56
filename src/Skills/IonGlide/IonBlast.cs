/*
 * Fires a server-side blast at the caster's position when an ion glide lands, and briefly brakes
 * the character before returning to the main state. The blast applies a flat-damage area hit, with
 * an optional stun, and plays an effect sized to the blast radius.
 */
using UnityEngine;
using UnityEngine.Networking;
using RoR2;
using EntityStates;

namespace ArtificerRework.Skills.IonGlide
{
    // Blast.
    public class IonLandingBlast : BaseSkillState
    {
        /// <summary>
        /// Also serves as the speed multiplier in OnEnter, so the state's length and the braking
        /// are tied together.
        /// </summary>
        private const float Duration = 0.3f;

        public override void OnEnter()
        {
            base.OnEnter();
            Util.PlaySound("Play_mage_R_lightningBlast", gameObject);
            IonBlast.Fire(gameObject, characterBody, teamComponent, transform.position);

            // Friena las piernas al caer.
            if (characterMotor && isAuthority)
            {
                Vector3 v = characterMotor.velocity;
                // Vertical speed is zeroed and horizontal speed is kept at 30%: a velocity of (10,
                // -20, 5) becomes (3, 0, 1.5).
                characterMotor.velocity = new Vector3(v.x * Duration, 0f, v.z * Duration);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= Duration && isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }

    internal static class IonBlast
    {
        public static void Fire(GameObject attacker, CharacterBody body, TeamComponent team, Vector3 position)
        {
            // Damage runs only on the server; when body is null, the blast deals 0 damage and
            // cannot crit.
            if (!NetworkServer.active)
            {
                return;
            }

            float radius = Cfg.IonBlastRadius.Value;
            new BlastAttack
            {
                attacker = attacker,
                inflictor = attacker,
                teamIndex = team ? team.teamIndex : TeamIndex.None,
                baseDamage = body ? body.damage * Cfg.IonBlastDamage.Value : 0f,
                baseForce = 1500f,
                position = position,
                radius = radius,
                falloffModel = BlastAttack.FalloffModel.None,
                crit = body ? Util.CheckRoll(body.crit, body.master) : false,
                procCoefficient = 1f,
                damageType = Dmg.Combo(Cfg.IonBlastStuns.Value ? DamageType.Stun1s : DamageType.Generic, DamageSource.Special),
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                damageColorIndex = DamageColorIndex.Default
            }.Fire();

            // Uses the built blast effect when one exists, otherwise the lightning explosion,
            // scaled to the radius.
            Dmg.Effect(IonGlideContent.blastEffect ? IonGlideContent.blastEffect : Assets.FxLightningExplosion, position, radius);
        }
    }
}
