using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace ArtificerRework.Skills.Fireball
{
    /// <summary>
    /// Sizes the thrown fireball by its charge: between minScale and maxScale, read back from the damage
    /// it carries. Applied once, on the first Update after the owner is known, and passed on to the ghost.
    /// </summary>
    public class ChargeScale : MonoBehaviour
    {
        public float minScale = 0.6f;
        public float maxScale = 1.3f;
        public float minDamageCoef = 4f;
        public float maxDamageCoef = 20f;

        private ProjectileController controller;
        private ProjectileDamage damage;
        private Vector3 baseScale;
        private bool appliedSelf;
        private GhostScaleMemory ghostMemory;
        private float factor = 1f;

        private void Awake()
        {
            controller = GetComponent<ProjectileController>();
            damage = GetComponent<ProjectileDamage>();
            baseScale = transform.localScale;
        }

        private void OnEnable()
        {
            // The projectile instance may be reused — reset for the next throw.
            appliedSelf = false;
            ghostMemory = null;
            transform.localScale = baseScale;
        }

        private void OnDisable()
        {
            // Put the ghost back to its captured size before it is released.
            if (ghostMemory) ghostMemory.Apply(1f);
            ghostMemory = null;
        }

        /// <summary>Charge read from the damage being thrown, relative to the owner's base damage.</summary>
        public float Charge
        {
            get
            {
                // Without an owner body or a damage component the charge reads as 1, so the
                // fireball takes maxScale.
                if (!controller || !controller.owner || !damage) return 1f;
                CharacterBody body = controller.owner.GetComponent<CharacterBody>();
                if (!body || body.damage <= 0f) return 1f;
                // Inverts the throw's damage lerp. InverseLerp clamps to 0..1 and gives 0 when
                // both coefficients are equal. Example: base damage 12, coefficients 4 and 20,
                // damage 144 → (144 − 48) / 192 = 0.5.
                return Mathf.InverseLerp(minDamageCoef * body.damage, maxDamageCoef * body.damage, damage.damage);
            }
        }

        private void Update()
        {
            // The owner is not known on the first frames, so sizing waits for it. appliedSelf
            // keeps this to one pass per throw.
            if (!appliedSelf && controller && controller.owner)
            {
                appliedSelf = true;
                // Example: charge 0.5 with scales 0.6..1.3 gives a factor of 0.95.
                factor = Mathf.Lerp(minScale, maxScale, Charge);
                transform.localScale = baseScale * factor;
            }

            // The ghost can appear after the owner. It is then scaled by the factor already
            // computed.
            if (appliedSelf && !ghostMemory && controller && controller.ghost)
            {
                ghostMemory = GhostScaleMemory.For(controller.ghost.gameObject);
                ghostMemory.Apply(factor);
            }
        }
    }
}
