using ArtificerRework.Skills.Flamethrower;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace ArtificerRework.Skills.Fireball
{
    /// <summary>
    /// When the Fireball lands directly on a target's hurtbox, applies the Ember to that target (server only,
    /// once per projectile). Skipped when the hurtbox belongs to the projectile's own team or to a dead body.
    /// </summary>
    public class FireballDirectHitEmber : MonoBehaviour, IProjectileImpactBehavior
    {
        private bool done;

        private void OnEnable()
        {
            done = false;
        }

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            // Clients return before the flag is set. On the server the first impact spends the
            // flag, even when it hits the world or is filtered out below.
            if (done || !NetworkServer.active || !Cfg.FireballDirectHitEmber.Value) return;
            done = true;

            HurtBox hurtBox = impactInfo.collider ? impactInfo.collider.GetComponent<HurtBox>() : null;
            if (!hurtBox || !hurtBox.healthComponent || !hurtBox.healthComponent.alive
                || !hurtBox.healthComponent.body) return;

            TeamFilter team = GetComponent<TeamFilter>();
            // Without a TeamFilter, no team check is made.
            if (team && hurtBox.teamIndex == team.teamIndex) return;

            ProjectileController controller = GetComponent<ProjectileController>();
            GameObject owner = controller ? controller.owner : null;
            CharacterBody ownerBody = owner ? owner.GetComponent<CharacterBody>() : null;

            // An owner without a body passes 0 as the owner's damage.
            Ember.Apply(hurtBox.healthComponent.body, owner, ownerBody ? ownerBody.damage : 0f);
        }
    }
}
