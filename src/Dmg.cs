using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace ArtificerRework
{
    /// <summary>
    /// Helpers de daño y efecto, reutilizados por todas las habilidades.
    /// </summary>
    internal static class Dmg
    {
        /// <summary>
        /// DamageType + DamageSource: conserva el tipo dado y lo etiqueta con
        /// la fuente indicada.
        /// </summary>
        public static DamageTypeCombo Combo(DamageType type, DamageSource source)
        {
            // The cast keeps the type bits; damageSource is assigned afterwards and replaces
            // whatever the conversion set.
            var combo = (DamageTypeCombo)type;
            combo.damageSource = source;
            return combo;
        }

        /// <summary>
        /// Aplica daño a una víctima y, si procede, ejecuta OnHitEnemy/OnHitAll
        /// para que disparen los efectos on-hit.
        /// </summary>
        public static void Hit(CharacterBody victim, GameObject attacker, GameObject inflictor,
            float damage, bool crit, float procCoefficient, DamageTypeCombo damageType,
            DamageColorIndex color, bool triggerOnHit = true)
        {
            // No health component means no damage and no on-hit procs either.
            if (!victim || !victim.healthComponent)
                return;

            // Zero force at the victim's core position: these hits never knock back.
            var info = new DamageInfo
            {
                attacker = attacker,
                inflictor = inflictor,
                damage = damage,
                crit = crit,
                position = victim.corePosition,
                force = Vector3.zero,
                procCoefficient = procCoefficient,
                damageType = damageType,
                damageColorIndex = color
            };

            victim.healthComponent.TakeDamage(info);

            // On-hit runs after TakeDamage even when that hit killed the victim; pass triggerOnHit
            // false for damage that must not proc items.
            if (triggerOnHit && GlobalEventManager.instance)
            {
                GlobalEventManager.instance.OnHitEnemy(info, victim.gameObject);
                GlobalEventManager.instance.OnHitAll(info, victim.gameObject);
            }
        }

        public static void Effect(GameObject prefab, Vector3 position, float scale,
            Vector3? normal = null)
        {
            if (!prefab)
                return;
            var data = new EffectData { origin = position, scale = scale };
            if (normal != null)
                data.rotation = Util.QuaternionSafeLookRotation(normal.Value);
            // transmit: true sends the effect to clients as well.
            EffectManager.SpawnEffect(prefab, data, transmit: true);
        }
    }
}
