using UnityEngine;

namespace ArtificerRework.Skills.Fireball
{
    /// <summary>
    /// Carries a charge value (0..1) on a patch's rotation: the charge is encoded as a Y angle of 0..180°
    /// and read back from it. Also maps the charge to the patch's radius multiplier.
    /// </summary>
    internal static class PatchCharge
    {
        /// <summary>
        /// Example: charge 0.5 is encoded as 90°.
        /// </summary>
        public static Quaternion Encode(float charge) => Quaternion.Euler(0f, Mathf.Clamp01(charge) * 180f, 0f);

        public static float Decode(Transform t)
        {
            float angle = t.eulerAngles.y;
            if (angle > 270f) angle = 0f; // small negative angles read back as zero charge
            // Angles between 180° and 270° read as full charge.
            return Mathf.Clamp01(angle / 180f);
        }

        public static float RadiusMultiplier(float charge)
        {
            // Settings below 1 count as 1, so charge never shrinks a patch. Example: multiplier 2
            // at charge 0.5 gives 1.5.
            return Mathf.Lerp(1f, Mathf.Max(1f, Cfg.FirePatchMaxChargeRadiusMult.Value), charge);
        }
    }
}
