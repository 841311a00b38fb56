// Stand-in for the R2API modding library (R2API, R2API.ContentManagement): ContentAddition
// collects what a mod adds for the game's catalogs, PrefabAPI makes prefab copies outside the
// world, LanguageAPI registers texts per language.
using System;
using System.Collections.Generic;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace R2API
{
    /// <summary>
    /// Stub list: each ContentAddition call only stores its argument in one of these static lists
    /// and returns false on null or a duplicate.
    /// </summary>
    public static class ContentAddition
    {
        internal static readonly List<Type> entityStates = new List<Type>();
        internal static readonly List<GameObject> projectiles = new List<GameObject>();
        internal static readonly List<BuffDef> buffDefs = new List<BuffDef>();
        internal static readonly List<SkillDef> skillDefs = new List<SkillDef>();
        internal static readonly List<EntityStateConfiguration> entityStateConfigurations = new List<EntityStateConfiguration>();

        private static bool Add<T>(List<T> list, T item)
        {
            if (item == null || list.Contains(item)) return false;
            list.Add(item);
            return true;
        }

        public static Type AddEntityState<T>(out bool wasAdded) where T : EntityStates.EntityState
        {
            wasAdded = Add(entityStates, typeof(T));
            return typeof(T);
        }

        public static bool AddProjectile(GameObject projectilePrefab) =>
            projectilePrefab && projectilePrefab.GetComponent<RoR2.Projectile.ProjectileController>() && Add(projectiles, projectilePrefab);
        public static bool AddBuffDef(BuffDef buffDef) => buffDef && Add(buffDefs, buffDef);
        public static bool AddSkillDef(SkillDef skillDef) => skillDef && Add(skillDefs, skillDef);
        public static bool AddEntityStateConfiguration(EntityStateConfiguration esc) => esc && Add(entityStateConfigurations, esc);
    }

    public static class PrefabAPI
    {
        /// <summary>A copy of the prefab under the new name, kept out of the world like an asset.</summary>
        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork)
        {
            var copy = (GameObject)Copier.Copy(g, null);
            copy.name = nameToSet;
            Copier.MakeAsset(copy);
            return copy;
        }
    }

    public static class LanguageAPI
    {
        public static void Add(string key, string value) => Add(key, value, "en");

        public static void Add(string key, string value, string language)
        {
            if (!Language.strings.TryGetValue(language, out var table)) Language.strings[language] = table = new Dictionary<string, string>();
            table[key] = value;
        }
    }
}

namespace R2API.ContentManagement
{
    internal static class ContentManagementNamespace { }
}
