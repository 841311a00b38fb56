/*
 * Helpers for dealing damage and spawning effects. Combo builds a DamageTypeCombo carrying a
 * damage source. Hit applies damage straight to a body's HealthComponent and can fire the global
 * on-hit events. Effect spawns an effect prefab and transmits it to clients.
 */
using RoR2;
using UnityEngine;

namespace ArtificerRework
{
    /// <summary>Utilidades de creación de daño y efectos.</summary>
    internal static class Dmg
    {
        public static DamageTypeCombo Combo(DamageType type, DamageSource source)
        {
            // The cast sets the type flags, then the source is stamped on. For example,
            // Combo(DamageType.Generic, DamageSource.Special) yields a Special-source hit, which
            // DamageEvents accepts for Ember.
            DamageTypeCombo c = (DamageTypeCombo)type;
            c.damageSource = source;
            return c;
        }

        /// <summary>Aplica un golpe directo sobre un cuerpo y avisa a los listeners de OnHit.</summary>
        public static void Hit(CharacterBody victim, GameObject attacker, GameObject inflictor,
                               float damage, bool crit, float procCoefficient,
                               DamageTypeCombo damageType, DamageColorIndex color,
                               bool triggerOnHit = true)
        {
            if (!victim || !victim.healthComponent) return;
            // Damage lands at the body's corePosition with zero force, so these hits cause no
            // knockback.
            DamageInfo info = new DamageInfo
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

            // These two calls run the global on-hit processing for the built DamageInfo. Passing
            // triggerOnHit false applies the damage without it.
            if (triggerOnHit && GlobalEventManager.instance)
            {
                GlobalEventManager.instance.OnHitEnemy(info, victim.gameObject);
                GlobalEventManager.instance.OnHitAll(info, victim.gameObject);
            }
        }

        public static void Effect(GameObject prefab, Vector3 position, float scale, Vector3? normal = null)
        {
            if (!prefab) return;
            EffectData data = new EffectData { origin = position, scale = scale };
            // Without a normal, the effect keeps the default rotation of EffectData.
            if (normal.HasValue)
                data.rotation = Util.QuaternionSafeLookRotation(normal.Value);
            // The true argument asks EffectManager to transmit the effect over the network.
            EffectManager.SpawnEffect(prefab, data, true);
        }
    }
}
