/*
 * Assembles an inactive template with networking, team, damage, kinematic rigidbody and projectile
 * controller components, and lets the caller customise it through configure. It then clones the
 * template into the projectile prefab, registers that, and destroys the template. Because the
 * template stays inactive, components added to it do not run Awake on it.
 */
using System;
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace ArtificerRework
{
    /// <summary>Construye proyectiles estáticos (zonas) y los registra en el contenido.</summary>
    internal static class ZonePrefab
    {
        public static GameObject Build(string name, GameObject ghostPrefab, DamageTypeCombo damageType, float procCoefficient, Action<GameObject> configure)
        {
            GameObject template = new GameObject(name + "Tmp");
            template.SetActive(false);
            template.layer = LayerIndex.projectile.intVal;
            template.AddComponent<NetworkIdentity>();
            template.AddComponent<TeamFilter>();
            template.AddComponent<ProjectileDamage>().damageType = damageType;

            Rigidbody body = template.AddComponent<Rigidbody>();
            // Kinematic and without gravity, so physics does not move the zone.
            body.isKinematic = true;
            body.useGravity = false;

            ProjectileController controller = template.AddComponent<ProjectileController>();
            controller.procCoefficient = procCoefficient;
            controller.ghostPrefab = ghostPrefab;

            configure?.Invoke(template);

            GameObject prefab = PrefabAPI.InstantiateClone(template, name, false);
            // Only the clone is activated. The template is destroyed while still inactive.
            prefab.SetActive(true);
            UnityEngine.Object.Destroy(template);
            ContentAddition.AddProjectile(prefab);
            return prefab;
        }
    }
}
