/*
 * Marks and detonates the flamethrower's Ember. Apply runs only on the server: it gives the victim
 * a single Ember buff stack and creates or updates an EmberController holding the latest attacker
 * and that attacker's base damage. Detonate works out who gets credit and which damage to use,
 * fires a radius blast centred on the victim and plays a fire effect. It can then mark every other
 * body the blast hit through Apply, and finally removes the victim's controller. Spreading only
 * marks bodies; it never detonates anything by itself.
 */
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace ArtificerRework.Skills.Flamethrower
{
    // Ember del Flamethrower: Apply pone el buff y recuerda al atacante; Detonate hace
    // explotar al enemigo en un radio y, si está activado, propaga el Ember a los alcanzados.
    public static class Ember
    {
        // Recibe una brasa nueva (o la renueva si ya estaba). attackerDamage = daño base
        // del atacante, para calcular la explosión.
        public static void Apply(CharacterBody victim, GameObject attacker, float attackerDamage)
        {
            // Only the server marks. A missing victim, a missing buff definition or a dead victim
            // leaves everything unchanged.
            if (!NetworkServer.active || !victim || !Content.EmberBuff) return;
            if (!victim.healthComponent || !victim.healthComponent.alive) return;

            // Checking first keeps the buff at one stack, so marking an already marked body only
            // refreshes the attacker data stored below.
            if (!victim.HasBuff(Content.EmberBuff))
            {
                victim.AddBuff(Content.EmberBuff);
            }
            EmberController controller = victim.GetComponent<EmberController>();
            // The controller is created on the first mark and reused afterwards. The last call
            // wins, so a later attacker takes credit for the ticks and for the explosion.
            if (!controller) controller = victim.gameObject.AddComponent<EmberController>();
            controller.attacker = attacker;
            controller.lastAttackerDamage = attackerDamage;
        }

        public static void Detonate(CharacterBody victim, DamageReport report)
        {
            EmberController emberController = victim.GetComponent<EmberController>();
            // Credit goes to the attacker stored on the controller, or to the report's attacker if
            // none is stored. Damage comes from that attacker's current body, or from the stored
            // snapshot when it has no body.
            GameObject attacker = emberController && emberController.attacker ? emberController.attacker : report.attacker;
            CharacterBody attackerBody = attacker ? attacker.GetComponent<CharacterBody>() : null;
            float baseDamage = attackerBody ? attackerBody.damage : (emberController ? emberController.lastAttackerDamage : 0f);
            // With no usable damage nothing fires, and the controller is left in place because
            // this returns before the Destroy at the end.
            if (baseDamage <= 0f) return;

            float radius = Cfg.EmberExplosionRadius.Value;
            Vector3 position = victim.corePosition;
            TeamIndex teamIndex = attackerBody && attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.None;

            // Falloff is off and crit is forced off, so every enemy in the radius takes the same
            // amount. For example, base damage 12 with an explosion coefficient of 3 deals a flat
            // 36.
            BlastAttack.Result result = new BlastAttack
            {
                attacker = attacker,
                inflictor = attacker,
                teamIndex = teamIndex,
                baseDamage = baseDamage * Cfg.EmberExplosionDamage.Value,
                baseForce = 0f,
                position = position,
                radius = radius,
                falloffModel = BlastAttack.FalloffModel.None,
                crit = false,
                procCoefficient = Cfg.EmberExplosionProc.Value,
                damageType = Dmg.Combo(DamageType.IgniteOnHit, DamageSource.Special),
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                damageColorIndex = DamageColorIndex.Item
            }.Fire();

            Dmg.Effect(Assets.FxGasolineExplosion ? Assets.FxGasolineExplosion : Assets.FxFireExplosion,
                position, radius);

            // los alcanzados por la explosión también reciben Ember (la cadena sigue)
            if (Cfg.EmberExplosionSpreadsEmber.Value && result.hitPoints != null)
            {
                foreach (BlastAttack.HitPoint hitPoint in result.hitPoints)
                {
                    HurtBox hurtBox = hitPoint.hurtBox;
                    if (hurtBox && hurtBox.healthComponent && hurtBox.healthComponent.body
                        && hurtBox.healthComponent.body != victim)
                    {
                        // Each other body the blast hit is marked with the same base damage
                        // snapshot. The detonated victim is skipped so it is not marked again just
                        // before its controller is removed.
                        Apply(hurtBox.healthComponent.body, attacker, baseDamage);
                    }
                }
            }

            if (emberController) Object.Destroy(emberController);
        }
    }
}
