using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace ArtificerRework.Skills.Fireball
{
    // Cuanto más cargada se dispara la Fireball, más grande es la bola (y su ghost).
    public class ChargeScale : MonoBehaviour
    {
        public float minScale = 0.6f, maxScale = 1.3f;
        public float minDamageCoef = 4f, maxDamageCoef = 20f; // 400 % (carga mínima) a 2000 % (carga máxima)
        private ProjectileController controller;
        private ProjectileDamage damage;
        private float factor = 1f;
        private bool appliedSelf, appliedGhost;

        private void Awake()
        {
            controller = GetComponent<ProjectileController>();
            damage = GetComponent<ProjectileDamage>();
        }

        // 0 = disparo mínimo (400 %), 1 = carga máxima (2000 %).
        public float Charge
        {
            get
            {
                // If charge can't be computed, it counts as full charge.
                if (!controller || !controller.owner || !damage) return 1f;
                CharacterBody ownerBody = controller.owner.GetComponent<CharacterBody>();
                if (!ownerBody || ownerBody.damage <= 0f) return 1f;
                // Example: owner damage 10 with 120 projectile damage gives (120-40)/(200-40) =
                // 0.5.
                return Mathf.InverseLerp(minDamageCoef * ownerBody.damage, maxDamageCoef * ownerBody.damage, damage.damage);
            }
        }

        private void Update()
        {
            // Waits until the owner is set, so the scale is applied once only.
            if (!appliedSelf && controller && controller.owner)
            {
                appliedSelf = true;
                factor = Mathf.Lerp(minScale, maxScale, Charge);
                transform.localScale *= factor;   // la bola del server
            }
            // The ghost may spawn later; it gets the same factor once it exists.
            if (appliedSelf && !appliedGhost && controller && controller.ghost)
            {
                appliedGhost = true;
                Visuals.ScaleHierarchy(controller.ghost.gameObject, factor); // el ghost, mesh y halo
            }
        }
    }
}
