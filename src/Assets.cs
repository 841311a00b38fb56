/*
 * Loads the base-game Mage assets the mod works with through Addressables, waiting on each load
 * with WaitForCompletion. These include the body prefab, its skill families and skill definitions,
 * projectile prefabs, muzzle flashes, explosion effects and a buff icon. Init fills the public
 * static fields in one pass. The helpers below it check that a key exists before loading, fall
 * back across alternative keys and read fields from entity state configuration assets. Failures
 * are logged and give null instead of throwing.
 */
using System.Collections.Generic;
using UnityEngine;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;

namespace ArtificerRework
{
    internal static partial class Assets
    {
        public static GameObject MageBody;
        public static SkillFamily PrimaryFamily, SecondaryFamily, UtilityFamily, SpecialFamily;
        public static SkillDef SdFireBolt, SdPlasmaBolt, SdNanoBomb, SdNanoSpear, SdSnapfreeze, SdFlamethrower, SdIonSurge;

        public static GameObject PlasmaBoltProjectile, FireBoltProjectile, NanoBombProjectile, IceWallPillarProjectile;

        public static GameObject MuzzleLightning, MuzzleLightningLarge;
        public static GameObject MuzzleFire, MuzzleFireLarge;
        public static GameObject MuzzleIce, MuzzleIceLarge;

        public static GameObject FxLightningExplosion, FxFireExplosion, FxIceExplosion, FxGasolineExplosion, FxIceRing;
        public static GameObject NovaChargeVfx;
        public static Sprite OnFireIcon;

        /// <summary>
        /// Everything loads synchronously in one pass. The explosion effects near the end are read
        /// from projectile prefabs, so the projectile loads must come first. An asset that cannot
        /// be found stays null and logs a warning without stopping the rest.
        /// </summary>
        public static void Init()
        {
            MageBody = Load<GameObject>("RoR2/Base/Mage/MageBody.prefab");
            PrimaryFamily = Load<SkillFamily>("RoR2/Base/Mage/MageBodyPrimaryFamily.asset");
            SecondaryFamily = Load<SkillFamily>("RoR2/Base/Mage/MageBodySecondaryFamily.asset");
            UtilityFamily = Load<SkillFamily>("RoR2/Base/Mage/MageBodyUtilityFamily.asset");
            SpecialFamily = Load<SkillFamily>("RoR2/Base/Mage/MageBodySpecialFamily.asset");

            SdFireBolt = Load<SkillDef>("RoR2/Base/Mage/MageBodyFireFirebolt.asset");
            SdPlasmaBolt = Load<SkillDef>("RoR2/Base/Mage/MageBodyFireLightningBolt.asset");
            SdNanoBomb = Load<SkillDef>("RoR2/Base/Mage/MageBodyNovaBomb.asset");
            SdNanoSpear = Load<SkillDef>("RoR2/Base/Mage/MageBodyIceBomb.asset");
            SdSnapfreeze = Load<SkillDef>("RoR2/Base/Mage/MageBodyWall.asset");
            SdFlamethrower = Load<SkillDef>("RoR2/Base/Mage/MageBodyFlamethrower.asset");
            SdIonSurge = Load<SkillDef>("RoR2/Base/Mage/MageBodyFlyUp.asset");

            // Two key spellings are tried in turn. If neither loads, the prefab is taken through
            // EscObject from the projectilePrefab field of the firing state's configuration asset.
            PlasmaBoltProjectile = LoadFirst<GameObject>(
                "RoR2/Base/Mage/MageLightningboltBasic.prefab",
                "RoR2/Base/Mage/MageLightningBoltBasic.prefab");
            if (!PlasmaBoltProjectile)
                PlasmaBoltProjectile = EscObject<GameObject>("RoR2/Base/Mage/EntityStates.Mage.Weapon.FireLightningBolt.asset", "projectilePrefab");

            FireBoltProjectile = LoadFirst<GameObject>(
                "RoR2/Base/Mage/MageFireboltBasic.prefab",
                "RoR2/Base/Mage/MageFirebolt.prefab");
            if (!FireBoltProjectile)
                FireBoltProjectile = EscObject<GameObject>("RoR2/Base/Mage/EntityStates.Mage.Weapon.FireFireBolt.asset", "projectilePrefab");

            NanoBombProjectile = Load<GameObject>("RoR2/Base/Mage/MageLightningBombProjectile.prefab");
            IceWallPillarProjectile = Load<GameObject>("RoR2/Base/Mage/MageIcewallPillarProjectile.prefab");

            Log.Info("Proyectiles: plasma=" + (PlasmaBoltProjectile ? PlasmaBoltProjectile.name : "NO") +
                ", fire=" + (FireBoltProjectile ? FireBoltProjectile.name : "NO") +
                ", nanobomb=" + (NanoBombProjectile ? NanoBombProjectile.name : "NO") +
                ", pilar=" + (IceWallPillarProjectile ? IceWallPillarProjectile.name : "NO"));

            MuzzleLightning = Load<GameObject>("RoR2/Base/Mage/MuzzleflashMageLightning.prefab");
            // A large muzzle flash falls back to the regular one when its key is absent. The ice
            // pair lists the same two keys in opposite order, so each field prefers its own
            // variant and takes the other if needed.
            MuzzleLightningLarge = LoadFirst<GameObject>("RoR2/Base/Mage/MuzzleflashMageLightningLarge.prefab", "RoR2/Base/Mage/MuzzleflashMageLightning.prefab");
            MuzzleFire = Load<GameObject>("RoR2/Base/Mage/MuzzleflashMageFire.prefab");
            MuzzleFireLarge = LoadFirst<GameObject>("RoR2/Base/Mage/MuzzleflashMageFireLarge.prefab", "RoR2/Base/Mage/MuzzleflashMageFire.prefab");
            MuzzleIceLarge = LoadFirst<GameObject>("RoR2/Base/Mage/MuzzleflashMageIceLarge.prefab", "RoR2/Base/Mage/MuzzleflashMageIce.prefab");
            MuzzleIce = LoadFirst<GameObject>("RoR2/Base/Mage/MuzzleflashMageIce.prefab", "RoR2/Base/Mage/MuzzleflashMageIceLarge.prefab");

            FxGasolineExplosion = Load<GameObject>("RoR2/Base/IgniteOnKill/IgniteExplosionVFX.prefab");
            FxIceRing = Load<GameObject>("RoR2/Base/ElementalRings/IceRingExplosion.prefab");

            // If the nano bomb prefab or its ProjectileImpactExplosion is missing, ImpactEffectOf
            // returns null and the plasma bolt's impact effect is used instead.
            FxLightningExplosion = ImpactEffectOf(NanoBombProjectile) ?? ImpactEffectOf(PlasmaBoltProjectile);
            FxFireExplosion = ImpactEffectOf(FireBoltProjectile);
            FxIceExplosion = ImpactEffectOf(IceWallPillarProjectile);

            NovaChargeVfx = EscObject<GameObject>("RoR2/Base/Mage/EntityStates.Mage.Weapon.ChargeNovabomb.asset", "chargeEffectPrefab");
            OnFireIcon = Load<Sprite>("RoR2/Base/Common/texBuffOnFireIcon.tif");

            Log.Info("Assets cargados. Faltantes (si hay) aparecen arriba como warnings.");
        }

        /// <summary>
        /// Looks up resource locations synchronously without loading the asset. Finding no
        /// locations and throwing an exception both give false.
        /// </summary>
        public static bool Exists(string key, System.Type type = null)
        {
            try
            {
                var handle = UnityEngine.AddressableAssets.Addressables.LoadResourceLocationsAsync(key, type);
                var res = handle.WaitForCompletion();
                return res != null && res.Count > 0;
            }
            catch { return false; }
        }

        /// <summary>
        /// Scans the keys of every registered resource locator. It keeps string keys that contain
        /// the given text and, if a suffix is given, end with it, using case-sensitive ordinal
        /// matching. A key listed by several locators is added only once. An exception ends the
        /// scan, but the keys gathered so far are still returned.
        /// </summary>
        public static List<string> FindKeys(string contains, string endsWith = null)
        {
            List<string> result = new List<string>();
            try
            {
                foreach (var locator in UnityEngine.AddressableAssets.Addressables.ResourceLocators)
                {
                    if (locator == null || locator.Keys == null) continue;
                    foreach (var key in locator.Keys)
                    {
                        string s = key as string;
                        if (s == null) continue;
                        if (s.IndexOf(contains, System.StringComparison.Ordinal) < 0) continue;
                        if (endsWith != null && !s.EndsWith(endsWith, System.StringComparison.Ordinal)) continue;
                        if (!result.Contains(s)) result.Add(s);
                    }
                }
            }
            catch (System.Exception e) { Log.Warn("FindKeys falló: " + e.Message); }
            return result;
        }

        public static T Load<T>(string key) where T : Object
        {
            try
            {
                // Checking Exists first turns a missing key into a warning and a null result. A
                // key that exists but loads as null is returned with its own warning.
                if (!Exists(key)) { Log.Warn("Addressable no encontrado: " + key); return null; }
                var handle = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<T>(key);
                T val = handle.WaitForCompletion();
                if (!val) Log.Warn("Addressable vacío: " + key);
                return val;
            }
            catch (System.Exception e)
            {
                Log.Warn("Addressable falló: " + key + " -> " + e.GetType().Name + ": " + e.Message);
                return null;
            }
        }

        /// <summary>Intenta cargar la primera llave existente y cargable.</summary>
        public static T LoadFirst<T>(params string[] keys) where T : Object
        {
            // Keys are tried in the order given, and the first non-null asset wins. Missing keys
            // are skipped silently and failing loads with a warning. Only when every key fails is
            // the combined warning logged and null returned, so LoadFirst(large, regular) quietly
            // returns the regular asset when the large key is absent.
            for (int i = 0; i < keys.Length; i++)
            {
                if (!Exists(keys[i])) continue;
                try
                {
                    var handle = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<T>(keys[i]);
                    T val = handle.WaitForCompletion();
                    if (val) return val;
                }
                catch (System.Exception e) { Log.Warn("Addressable falló: " + keys[i] + " -> " + e.Message); }
            }
            Log.Warn("Ninguna de estas llaves existe: " + string.Join(" | ", keys));
            return null;
        }

        private static GameObject ImpactEffectOf(GameObject projectile)
        {
            // Returns null for a missing prefab or for one without a ProjectileImpactExplosion.
            if (!projectile) return null;
            var impact = projectile.GetComponent<ProjectileImpactExplosion>();
            return impact ? impact.impactEffect : null;
        }

        public static string EscString(string escKey, string fieldName)
        {
            try
            {
                // Returns the string value of the first serialized field whose name matches
                // exactly. A missing asset, a null field array, no match or an exception all give
                // null.
                var esc = Load<EntityStateConfiguration>(escKey);
                if (!esc) return null;
                var fields = esc.serializedFieldsCollection.serializedFields;
                if (fields == null) return null;
                for (int i = 0; i < fields.Length; i++)
                    if (fields[i].fieldName == fieldName) return fields[i].fieldValue.stringValue;
            }
            catch (System.Exception e) { Log.Warn("ESC " + escKey + "." + fieldName + " falló: " + e.Message); }
            return null;
        }
    }
}
