using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace ArtificerRework.Skills.Fireball
{
    // Al impactar la bola: sacude la cámara (si está activado) y, en el server, spawnea
    // una explosión de fuego escalada por la carga.
    public class FireballImpactFx : MonoBehaviour, IProjectileImpactBehavior
    {
        private bool done;

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            // Only the first impact produces effects.
            if (done) return;
            done = true;

            ChargeScale charge = GetComponent<ChargeScale>();
            float chargeAmount = charge ? charge.Charge : 1f;

            Vector3 p = impactInfo.estimatedPointOfImpact;
            if (Cfg.FireballScreenShake.Value)
            {
                Fx.Shake(p, Mathf.Lerp(0.8f, 2.2f, chargeAmount), 0.35f, 30f);
            }

            // Explosión de fuego orientada según la normal del impacto.
            if (NetworkServer.active && Assets.FxFireExplosion)
            {
                // Explosion size ranges from 1.5 to 4 with charge.
                Dmg.Effect(Assets.FxFireExplosion, p, Mathf.Lerp(1.5f, 4f, chargeAmount), impactInfo.estimatedImpactNormal);
            }
        }
    }
}
