using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace ArtificerRework.Skills.Fireball
{
    /// <summary>
    /// Impact feedback for the Fireball: a camera shake and, on the server, the fire explosion effect,
    /// both sized by the charge.
    /// </summary>
    public class FireballImpactFx : MonoBehaviour, IProjectileImpactBehavior
    {
        private bool done;

        private void OnEnable()
        {
            done = false;
        }

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            // Only the first impact reported for a projectile produces effects. OnEnable rearms
            // this for reuse.
            if (done) return;
            done = true;

            ChargeScale charge = GetComponent<ChargeScale>();
            // A projectile without ChargeScale is treated as fully charged. Example: charge 0.5
            // gives shake 1.5 and explosion effect scale 2.75.
            float magnitude = charge ? charge.Charge : 1f;
            Vector3 point = impactInfo.estimatedPointOfImpact;

            // The shake grows with the charge.
            if (Cfg.FireballScreenShake.Value)
            {
                Fx.Shake(point, Mathf.Lerp(0.8f, 2.2f, magnitude), 0.35f, 30f);
            }

            // The shake runs on every instance, but only the server requests the explosion effect.
            if (NetworkServer.active && Assets.FxFireExplosion)
            {
                Dmg.Effect(Assets.FxFireExplosion, point, Mathf.Lerp(1.5f, 4f, magnitude),
                    impactInfo.estimatedImpactNormal);
            }
        }
    }
}
