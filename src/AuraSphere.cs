/*
 * Builds a sphere primitive with no collider, parented to a given transform, to show an aura
 * radius, and dresses it with a material taken from game prefabs. The material is looked up lazily
 * on the first read of Material. FindMaterial first tries a tinted copy of the first mesh material
 * of one indicator prefab, then the untinted shared material of a second prefab. Whatever it gets
 * is cached, null included. Create reads that cache: when no material was found, the sphere is
 * still built and returned, but its renderer is disabled.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace ArtificerRework
{
    /// <summary>
    /// Esfera sin colisión que dibuja el radio de un aura con un material del juego.
    /// </summary>
    internal static class AuraSphere
    {
        private static Material material;
        /// <summary>
        /// Set before the lookup runs, so a search that found nothing (material null) is not
        /// repeated on later reads.
        /// </summary>
        private static bool searched;

        /// <summary>Material de la esfera; se busca una sola vez.</summary>
        public static Material Material
        {
            get
            {
                if (searched)
                {
                    return material;
                }
                searched = true;
                material = FindMaterial();
                return material;
            }
        }

        private static GameObject LoadPrefab(string key)
        {
            // Returns null when the key does not exist. FirstMeshMaterial accepts that null and
            // turns it into a null material, which moves FindMaterial on to its next source.
            return Assets.Exists(key, null) ? Assets.Load<GameObject>(key) : null;
        }

        private static Material FindMaterial()
        {
            Material source = FirstMeshMaterial(LoadPrefab("RoR2/Base/NearbyDamageBonus/NearbyDamageBonusIndicator.prefab"));
            if (source)
            {
                // The first source is copied before tinting, so the prefab's own material keeps
                // its colour. The second source below is returned as is, still shared with its
                // prefab.
                Material tinted = new Material(source);
                Fx.TintMaterial(tinted, new Color(0.55f, 0.85f, 1f));
                Log.Info("Esfera de escarcha: usando el material de NearbyDamageBonusIndicator teñido.");
                return tinted;
            }

            source = FirstMeshMaterial(LoadPrefab("RoR2/Base/Icicle/IcicleAura.prefab"));
            if (source)
            {
                Log.Info("Esfera de escarcha: usando el material de IcicleAura.");
                return source;
            }

            Log.Warn("Esfera de escarcha: sin material; la esfera no se dibujará.");
            return null;
        }

        private static Material FirstMeshMaterial(GameObject prefab)
        {
            if (!prefab)
            {
                return null;
            }
            // Includes inactive children (true). The first renderer that has a material, in
            // hierarchy order, wins.
            MeshRenderer[] renderers = prefab.GetComponentsInChildren<MeshRenderer>(true);
            foreach (MeshRenderer renderer in renderers)
            {
                if (renderer && renderer.sharedMaterial)
                {
                    return renderer.sharedMaterial;
                }
            }
            return null;
        }

        /// <summary>Crea la esfera como hija de <paramref name="parent"/>.</summary>
        public static GameObject Create(Transform parent, string name)
        {
            GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            sphere.name = name;

            Collider collider = sphere.GetComponent<Collider>();
            if (collider)
            {
                // Removes the collider at once instead of at the end of the frame, so the sphere
                // that is returned never carries one.
                Object.DestroyImmediate(collider);
            }

            sphere.transform.SetParent(parent, false);
            sphere.transform.localPosition = Vector3.zero;
            sphere.transform.localRotation = Quaternion.identity;
            // A primitive sphere has a radius of 0.5, so at unit scale it spans one unit of the
            // parent's space.
            sphere.transform.localScale = Vector3.one;

            MeshRenderer renderer = sphere.GetComponent<MeshRenderer>();
            if (renderer)
            {
                renderer.shadowCastingMode = ShadowCastingMode.Off;
                renderer.receiveShadows = false;
                // Reading Material starts the one-time lookup on the first call to Create.
                if (Material)
                {
                    renderer.sharedMaterial = Material;
                    return sphere;
                }
                // With no material the object is kept but hidden.
                renderer.enabled = false;
            }
            return sphere;
        }
    }
}
