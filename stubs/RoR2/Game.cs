// Stand-in for the game's (Risk of Rain 2) shared services in RoR2: layers, Util, effects,
// buffs and the buff catalog, RoR2Content's buffs, Language, the application's load event, and
// small components the mod reads (DestroyOnTimer, ShakeEmitter, ScaleParticleSystemDuration,
// HitBox, HitBoxGroup, UnlockableDef, ViewablesCatalog).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public struct LayerIndex
    {
        public int intVal;
        public LayerMask mask => 1 << intVal;
        public static readonly LayerIndex world = new LayerIndex { intVal = 11 };
        public static readonly LayerIndex projectile = new LayerIndex { intVal = 14 };
        public static readonly LayerIndex entityPrecise = new LayerIndex { intVal = 22 };
    }

    public static class Util
    {
        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) =>
            forward.sqrMagnitude > 1e-10f ? Quaternion.LookRotation(forward) : Quaternion.identity;

        /// <summary>
        /// Plays nothing and always returns 0 in this stub, unlike the game, which posts the sound
        /// event.
        /// </summary>
        public static uint PlaySound(string soundString, GameObject gameObject) => 0;

        /// <summary>True with the given percent chance.</summary>
        public static bool CheckRoll(float percentChance, CharacterMaster master = null) =>
            percentChance > 0f && UnityEngine.Random.value * 100f < percentChance;
    }

    public class EffectData
    {
        public Vector3 origin;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
    }

    public static class EffectManager
    {
        /// <summary>Spawns a copy of the effect at the origin, which goes after a few seconds.</summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            if (!effectPrefab) return;
            var fx = UnityEngine.Object.Instantiate(effectPrefab, effectData.origin, effectData.rotation);
            fx.transform.localScale = Vector3.one * effectData.scale;
            // This stub ignores transmit and always removes the copy after 2 seconds, unlike the
            // game, which networks the effect and leaves its lifetime to the effect itself.
            UnityEngine.Object.Destroy(fx, 2f);
        }

        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject obj, string muzzleName, bool transmit)
        {
            if (!obj) return;
            var model = obj.GetComponent<ModelLocator>();
            var locator = model && model.modelTransform ? model.modelTransform.GetComponent<ChildLocator>() : null;
            var muzzle = locator ? locator.FindChild(muzzleName) : null;
            SpawnEffect(effectPrefab, new EffectData { origin = muzzle ? muzzle.position : obj.transform.position }, transmit);
        }
    }

    public enum BuffIndex { None = -1 }

    public class BuffDef : ScriptableObject
    {
        public BuffIndex buffIndex = BuffIndex.None;
        public Color buffColor = Color.white;
        public bool canStack;
        public bool isDebuff;
        public bool isHidden;
        public bool isCooldown;
        public Sprite iconSprite;
    }

    public static class BuffCatalog
    {
        private static BuffDef[] buffDefs = new BuffDef[0];
        public static int buffCount => buffDefs.Length;

        public static BuffDef GetBuffDef(BuffIndex index) =>
            index >= 0 && (int)index < buffDefs.Length ? buffDefs[(int)index] : null;

        /// <summary>Orders the buffs by name and gives each its index.</summary>
        internal static void Init(IEnumerable<BuffDef> defs)
        {
            buffDefs = defs.Where(d => d).Distinct().OrderBy(d => d.name, StringComparer.Ordinal).ToArray();
            for (int i = 0; i < buffDefs.Length; i++) buffDefs[i].buffIndex = (BuffIndex)i;
        }
    }

    public static class RoR2Content
    {
        public static class Buffs
        {
            public static BuffDef OnFire, Slow50, Slow60, Slow80;
        }
    }

    public static class Language
    {
        internal static readonly Dictionary<string, Dictionary<string, string>> strings = new Dictionary<string, Dictionary<string, string>>();
        public static string GetString(string token) => GetString(token, "en");

        /// <summary>The text of the token in that language, else in English, else the token itself.</summary>
        public static string GetString(string token, string language)
        {
            if (strings.TryGetValue(language, out var table) && table.TryGetValue(token, out var s)) return s;
            if (strings.TryGetValue("en", out var en) && en.TryGetValue(token, out s)) return s;
            return token;
        }
    }

    /// <summary>The game's application object: at its first frame it builds the catalogs and raises onLoad.</summary>
    public class RoR2Application : MonoBehaviour
    {
        public static event Action onLoad;

        private void Awake()
        {
            gameObject.AddComponent<GlobalEventManager>();
        }

        private void Start()
        {
            GameContent.InitCatalogs();
            onLoad?.Invoke();
        }
    }

    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration = 1f;
        private float age;

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= duration) Destroy(gameObject);
        }
    }

    public class ShakeEmitter : MonoBehaviour
    {
        [Serializable]
        public struct Wave
        {
            public float amplitude, frequency, cycleOffset;
        }

        public Wave wave;
        public float duration, radius;
        public bool amplitudeTimeDecay, shakeOnStart;
    }

    public class ScaleParticleSystemDuration : MonoBehaviour
    {
        public float newDuration = 1f;
    }

    public class HitBox : MonoBehaviour { }
    public class HitBoxGroup : MonoBehaviour { }
    public class UnlockableDef : ScriptableObject { }

    public static class ViewablesCatalog
    {
        public class Node
        {
            public readonly string name;
            /// <summary>
            /// This stub keeps only the name and ignores isFolder and parent, unlike the game,
            /// which attaches the node to its parent.
            /// </summary>
            public Node(string name, bool isFolder, Node parent = null) { this.name = name; }
        }
    }
}
