/*
 * Spawns a ground fire patch where a fireball lands, once and only on the server. It recovers the
 * fireball's charge by placing its damage between the owner's minimum and maximum fireball damage.
 * It then drops the impact point onto the ground below and fires the patch prefab, carrying the
 * charge in the rotation and scaling the tick damage by the charge. FirePatchZone adds nothing to
 * AreaZone.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace ArtificerRework.Skills.Fireball
{
    // Zona de fuego del impacto.
    public partial class FirePatchZone : AreaZone
    {
    }

    // Impacto del proyectil de fuego: el parche sale del punto de impacto.
    public class FirePatchSpawner : MonoBehaviour, IProjectileImpactBehavior
    {
        /// <summary>
        /// Set only after all guard checks pass, so a client impact or a missing patch prefab does
        /// not consume it.
        /// </summary>
        private bool done;

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            if (done || !NetworkServer.active || !FireballContent.patchPrefab)
            {
                return;
            }

            done = true;

            var controller = GetComponent<ProjectileController>();
            var projectileDamage = GetComponent<ProjectileDamage>();
            var owner = controller ? controller.owner : null;
            var body = owner ? owner.GetComponent<CharacterBody>() : null;
            var baseDamage = body ? body.damage : 0f;

            // Defaults to full charge when damage info or the owner's base damage is unavailable.
            var charge = 1f;
            if (projectileDamage && baseDamage > 0f)
            {
                // InverseLerp clamps to 0..1. Example: coefficients 2 and 6 with base damage 10
                // give a 20..60 range, so 40 damage gives charge 0.5.
                charge = Mathf.InverseLerp(
                    Cfg.FireballMinDamage.Value * baseDamage,
                    Cfg.FireballMaxDamage.Value * baseDamage,
                    projectileDamage.damage);
            }

            // Se busca el suelo bajo el impacto para que el parche quede apoyado en él.
            var impactPoint = impactInfo.estimatedPointOfImpact;
            // Casts from 1.5 units above down to 12 units, against world geometry only and
            // ignoring triggers. If nothing is hit, the original impact point is kept.
            var rayStart = impactPoint + Vector3.up * 1.5f;
            if (Physics.Raycast(rayStart, Vector3.down, out var hit, 12f,
                    LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                impactPoint = hit.point;
            }

            // The rotation carries the charge through PatchCharge.Encode. Tick damage scales from
            // half to full with charge, so charge 0.5 gives a factor of 0.75.
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = FireballContent.patchPrefab,
                position = impactPoint,
                rotation = PatchCharge.Encode(charge),
                owner = owner,
                damage = baseDamage * Cfg.FirePatchTickDamage.Value * Mathf.Lerp(0.5f, 1f, charge),
                force = 0f,
                crit = projectileDamage && projectileDamage.crit,
                damageColorIndex = DamageColorIndex.Default
            });
        }
    }
}
