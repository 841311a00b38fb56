/*
 * Reuses game prefabs as pure visuals. AttachPrefabVisual loads the first key that exists and
 * instantiates it under the parent. It then strips its behaviour with StripLogic, resets its local
 * transform, and sizes it with ScaleHierarchy. Finally it forces its particles to loop. If no key
 * resolves, it logs a warning and returns null.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ArtificerRework
{
    internal static class Visuals
    {
        /// <summary>
        /// Escala el objeto y sus hijos. Las particulas se fuerzan a scalingMode Hierarchy.
        /// </summary>
        public static void ScaleHierarchy(GameObject root, float scale)
        {
            // A null or destroyed root, or a scale approximately equal to 1, leaves everything
            // untouched.
            if (!root || Mathf.Approximately(scale, 1f))
                return;

            // Multiplies the existing scale. Hierarchy mode makes particles follow transform
            // scale, while trail width and light range do not follow it, so they are multiplied
            // directly.
            root.transform.localScale *= scale;
            foreach (var ps in root.GetComponentsInChildren<ParticleSystem>(true))
            {
                var main = ps.main;
                main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            }

            foreach (var trail in root.GetComponentsInChildren<TrailRenderer>(true))
                trail.widthMultiplier *= scale;

            foreach (var light in root.GetComponentsInChildren<Light>(true))
                light.range *= scale;
        }

        /// <summary>Quita toda la lógica dejando sólo meshes y partículas.</summary>
        public static void StripLogic(GameObject go)
        {
            // Inactive children are included, and DestroyImmediate removes components at once.
            // Renderers, meshes and particle systems are not MonoBehaviours, so they remain.
            foreach (var script in go.GetComponentsInChildren<MonoBehaviour>(true))
                if (script) Object.DestroyImmediate(script);
            foreach (var anim in go.GetComponentsInChildren<Animator>(true))
                if (anim) Object.DestroyImmediate(anim);
            foreach (var col in go.GetComponentsInChildren<Collider>(true))
                if (col) Object.DestroyImmediate(col);
            foreach (var rb in go.GetComponentsInChildren<Rigidbody>(true))
                if (rb) Object.DestroyImmediate(rb);
        }

        /// <summary>
        /// Instancia el primer prefab que exista, despojado de lógica.
        /// </summary>
        public static GameObject AttachPrefabVisual(Transform parent, float scale, params string[] keys)
        {
            for (var i = 0; i < keys.Length; i++)
            {
                // Keys are tried in order. A missing key, or one that loads as null, moves on to
                // the next.
                if (!Assets.Exists(keys[i], null)) continue;
                var prefab = Assets.Load<GameObject>(keys[i]);
                if (!prefab) continue;

                var go = Object.Instantiate(prefab, parent);
                go.name = "Visual_" + prefab.name;
                StripLogic(go);
                // The prefab's own local offset, rotation and scale are discarded, so
                // ScaleHierarchy scales from 1.
                go.transform.localPosition = Vector3.zero;
                go.transform.localRotation = Quaternion.identity;
                go.transform.localScale = Vector3.one;
                ScaleHierarchy(go, scale);
                // Forcing loop and playOnAwake keeps one-shot effects playing for as long as the
                // visual stays attached.
                foreach (var ps in go.GetComponentsInChildren<ParticleSystem>(true))
                {
                    var main = ps.main;
                    main.loop = true;
                    main.playOnAwake = true;
                }
                go.SetActive(true);

                Log.Info($"Visual: usando '{prefab.name}' (escala {scale:0.##}).");
                return go;
            }

            Log.Warn("Visual: ninguna de estas llaves existe: " + string.Join(" | ", keys));
            return null;
        }
    }
}
