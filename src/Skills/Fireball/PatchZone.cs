using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace ArtificerRework.Skills.Fireball
{
    /// <summary>
    /// The fire patch's damage zone. Its radius is set once when the zone starts, widened by the charge
    /// carried on its rotation, and every tick damages whoever is inside.
    /// </summary>
    public partial class FirePatchZone : AreaZone
    {
        /// <summary>The radius the zone was given before the charge is applied.</summary>
        [System.NonSerialized] public float baseRadius = -1f;

        protected override void OnZoneStart()
        {
            // Captured on the first start only, so a reused zone scales from its unscaled radius
            // instead of compounding the multiplier.
            if (baseRadius < 0f) baseRadius = radius;
            // Charged patch = wider area.
            radius = baseRadius * PatchCharge.RadiusMultiplier(PatchCharge.Decode(transform));
        }

        protected override void OnTick(CharacterBody victim, float secondsInside)
        {
            float damage = BaseTickDamage;
            // No hit is dealt when the tick damage is zero or less.
            if (damage <= 0f) return;
            // The proc coefficient comes from the projectile controller when there is one,
            // otherwise from the setting.
            Dmg.Hit(victim, owner, gameObject, damage, IsCrit,
                controller ? controller.procCoefficient : Cfg.FirePatchProcCoefficient.Value,
                Dmg.Combo(DamageType.IgniteOnHit, DamageSource.Secondary),
                DamageColorIndex.Default, true);
        }
    }

    /// <summary>
    /// Scales the patch's visual child once, at start, by its base scale and the charge multiplier,
    /// and keeps it upright regardless of the rotation that carries the charge.
    /// </summary>
    public class FirePatchVisualScaler : MonoBehaviour
    {
        /// <summary>The visual child of the patch.</summary>
        public Transform visualRoot;
        public float baseVisualScale = 1f;

        private void Start()
        {
            if (!visualRoot) return;
            // Example: base visual scale 1.5 with multiplier 1.5 gives 2.25.
            visualRoot.localScale = Vector3.one
                * baseVisualScale
                * PatchCharge.RadiusMultiplier(PatchCharge.Decode(transform));
            // An identity world rotation cancels the parent's Y turn that carries the charge.
            visualRoot.rotation = Quaternion.identity;
        }
    }
}
