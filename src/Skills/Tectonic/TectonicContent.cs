/*
 * Prepares the shard projectile and the state configurations that the Tectonic skill code relies
 * on. Build first looks for a shard among mage state assets that are not in the known list, when
 * configured to. Otherwise it falls back to a 0.6-scaled plasma bolt. It then tunes speed,
 * lifetime, blast and damage source on a clone, registers it, and derives charge and fire
 * configurations from the Nova bomb ones. The statics it fills (shardPrefab, BaseSpeed,
 * vanillaSkill, vanillaStateType) are read later by TectonicLogic and by OnGameLoaded.
 * OnGameLoaded retries finding the skill definition once the game has loaded and passes it to
 * SkillSetup.
 */
using System;
using HG;
using R2API;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace ArtificerRework.Skills.Tectonic
{
    public static class TectonicContent
    {
        /// <summary>El fragmento base, escalado al tamaño/alcance configurados.</summary>
        public static GameObject shardPrefab;

        /// <summary>SkillDef vanilla de Tectonic Blast.</summary>
        public static SkillDef vanillaSkill;
        /// <summary>
        /// Target state type of the configuration whose shard was picked. It is used to match skill
        /// definitions by their activation state.
        /// </summary>
        public static Type vanillaStateType;

        /// <summary>True si se usa el fragmento propio del Artificer.</summary>
        public static bool usingVanillaShard;

        /// <summary>ESC construidas a partir de las del Nano-Bomb vanilla.</summary>
        public static EntityStateConfiguration chargeEsc;
        /// <summary>
        /// chargeEsc and fireEsc stay null unless BuildVanillaEsc finishes. Its locals shadow them
        /// until the final assignment.
        /// </summary>
        public static EntityStateConfiguration fireEsc;

        public static void Build()
        {
            GameObject baseShard = null;

            // 1) Intentar reutilizar el fragmento del propio Tectonic Blast vanilla.
            if (Cfg.TectonicUseVanillaShard.Value)
            {
                try
                {
                    baseShard = DiscoverVanilla();
                }
                catch (Exception e)
                {
                    Log.Warn("Tectonic Blast: error buscando el vanilla: " + e);
                }
            }

            float scale = 1f;
            // A discovered shard only counts if it has a ProjectileController. Otherwise, or when
            // discovery was off or threw, the fallback path runs.
            if (baseShard && baseShard.GetComponent<ProjectileController>())
            {
                usingVanillaShard = true;
                Log.Info("Tectonic Blast: usando el fragmento vanilla '" + baseShard.name + "'.");
            }
            else
            {
                // 2) Respaldo: el Plasma Bolt reducido.
                baseShard = Assets.PlasmaBoltProjectile;
                scale = 0.6f;
                usingVanillaShard = false;
                // With no fallback either, Build returns before cloning, so shardPrefab stays
                // null. FireShards and OnGameLoaded check for that and do nothing.
                if (!baseShard)
                {
                    Log.Warn("Tectonic Blast: sin proyectil base; la skill queda desactivada.");
                    return;
                }
                Log.Info("Tectonic Blast: usando fragmento de respaldo (Plasma Bolt pequeño).");
            }

            // Every change below goes to this clone, so the source prefab is left as it was.
            shardPrefab = PrefabAPI.InstantiateClone(baseShard, "ArtiRework_TectonicShard", false);

            if (scale != 1f)
            {
                // Multiplies the existing scale, so (1, 1, 1) becomes (0.6, 0.6, 0.6).
                shardPrefab.transform.localScale *= scale;
            }

            ProjectileSimple simple = shardPrefab.GetComponent<ProjectileSimple>();
            if (simple)
            {
                // Only the fallback's speed is overwritten. A discovered shard keeps its own
                // speed.
                if (!usingVanillaShard)
                {
                    simple.desiredForwardSpeed = Cfg.TectonicShardSpeed.Value;   // SIEMPRE constante
                }
                // A speed of 1 or less is replaced by the configured one, but only for the
                // lifetime and BaseSpeed. desiredForwardSpeed itself is left unchanged.
                float speed = (simple.desiredForwardSpeed > 1f) ? simple.desiredForwardSpeed : Cfg.TectonicShardSpeed.Value;
                // Lifetime is range divided by speed; for example, a range of 60 at speed 70 gives
                // about 0.857 s. FireShards later raises the launch speed with charge while this
                // lifetime stays fixed, so at a maximum multiplier m a full-charge shard travels m
                // times the base range.
                simple.lifetime = Cfg.TectonicBaseRange.Value / speed;
                BaseSpeed = speed;
            }

            ProjectileImpactExplosion impact = shardPrefab.GetComponent<ProjectileImpactExplosion>();
            if (impact)
            {
                // Blast settings are imposed only on the fallback. A discovered shard keeps its
                // own explosion tuning.
                if (!usingVanillaShard)
                {
                    impact.blastRadius = Cfg.TectonicShardBlastRadius.Value;
                    impact.blastDamageCoefficient = 1f;            // el daño real lo calcula TectonicLogic
                    impact.blastProcCoefficient = 1f;
                    impact.falloffModel = RoR2.BlastAttack.FalloffModel.None;
                    impact.destroyOnEnemy = true;
                    impact.destroyOnWorld = true;
                }
                if (simple)
                {
                    // Keeps the impact explosion's lifetime in step with the flight lifetime
                    // derived from range.
                    impact.lifetime = simple.lifetime;
                }
            }

            ProjectileDamage damage = shardPrefab.GetComponent<ProjectileDamage>();
            if (damage)
            {
                // Tags the shard's damage as coming from the utility slot, on both paths.
                damage.damageType.damageSource = DamageSource.Utility;
            }

            ProjectileController controller = shardPrefab.GetComponent<ProjectileController>();
            // Only the scaled fallback needs a smaller ghost. The ghost is cloned first, so the
            // original ghost prefab keeps its size.
            if (controller && controller.ghostPrefab && scale != 1f)
            {
                GameObject ghost = PrefabAPI.InstantiateClone(controller.ghostPrefab, "ArtiRework_TectonicShardGhost", false);
                Visuals.ScaleHierarchy(ghost, scale);
                controller.ghostPrefab = ghost;
            }

            // The marker component is added at most once.
            if (!shardPrefab.GetComponent<OilOnHitMarker>())
            {
                shardPrefab.AddComponent<OilOnHitMarker>();
            }

            // Registration comes before BuildVanillaEsc, which stores shardPrefab in the fire
            // configuration.
            ContentAddition.AddProjectile(shardPrefab);

            BuildVanillaEsc();
        }

        // --------------------------------------------------------------------------------
        // Busca el Tectonic Blast vanilla y su fragmento: mira los estados y las SkillDefs
        // del mago en Addressables, para no depender de que el SkillDef mantenga su nombre
        // entre versiones del juego.
        // --------------------------------------------------------------------------------
        private static readonly string[] KnownMageStates = new string[] {
            "EntityStates.Mage.Weapon.FireFireBolt",
            "EntityStates.Mage.Weapon.FireLightningBolt",
            "EntityStates.Mage.Weapon.ChargeNovabomb",
            "EntityStates.Mage.Weapon.ThrowNovabomb",
            "EntityStates.Mage.Weapon.ChargeIcebomb",
            "EntityStates.Mage.Weapon.ThrowIcebomb",
            "EntityStates.Mage.Weapon.PrepWall",
            "EntityStates.Mage.Weapon.Flamethrower",
            "EntityStates.Mage.FlyUpState",
            "EntityStates.Mage.MageCharacterMain",
            "EntityStates.Mage.Weapon.BaseChargeBombState",
            "EntityStates.Mage.Weapon.BaseThrowBombState"
        };

        /// <summary>
        /// Skill asset names that are skipped when listing the mage's skill definitions. Every
        /// other SkillDef found becomes a candidate.
        /// </summary>
        private static readonly string[] KnownMageSkills = new string[] {
            "MageBodyFireFirebolt",
            "MageBodyFireLightningBolt",
            "MageBodyNovaBomb",
            "MageBodyIceBomb",
            "MageBodyWall",
            "MageBodyFlamethrower",
            "MageBodyFlyUp"
        };

        private static GameObject DiscoverVanilla()
        {
            // 1) Estados de tipo Mage que NO sean los ya conocidos: descubrimiento por inspección.
            System.Collections.Generic.List<string> mageStates = Assets.FindKeys("EntityStates.Mage", ".asset");
            Log.Info("Estados de Artificer en Addressables: " + string.Join(" | ", mageStates));

            GameObject shard = null;
            // Each unrecognised state configuration is logged. The first one whose GameObject
            // field (found with the given name hints) has a ProjectileController becomes the
            // shard, and later matches are only logged.
            foreach (string key in mageStates)
            {
                bool known = false;
                foreach (string knownName in KnownMageStates)
                {
                    // Matching on "/" + name + ".asset" keeps a known name from also matching as
                    // the tail of a longer name.
                    if (key.EndsWith("/" + knownName + ".asset", StringComparison.Ordinal))
                    {
                        known = true;
                        break;
                    }
                }
                if (known)
                {
                    continue;
                }
                EntityStateConfiguration esc = EscUtil.Load(key);
                if (!esc)
                {
                    continue;
                }
                Log.Info("Estado desconocido " + key + ": " + EscUtil.Describe(esc));
                GameObject candidate = EscUtil.FindGameObjectField(esc, "shard", "projectile", "prefab");
                if (candidate && candidate.GetComponent<ProjectileController>() && !shard)
                {
                    shard = candidate;
                    vanillaStateType = EscUtil.GetTargetType(esc);
                    Log.Info("Tectonic Blast: estado vanilla = " + (vanillaStateType?.FullName ?? "?") +
                             ", fragmento = " + candidate.name);
                }
            }

            // 2) SkillDefs del mago: encontrar la que usa el estado vanilla Y, aparte, una
            //    cuyo nombre suene a roca/Tectonic por si el juego le cambió el estado.
            System.Collections.Generic.List<string> defKeys = Assets.FindKeys("/MageBody", ".asset");
            System.Collections.Generic.List<SkillDef> unknownDefs = new System.Collections.Generic.List<SkillDef>();
            foreach (string key in defKeys)
            {
                bool known = false;
                foreach (string knownName in KnownMageSkills)
                {
                    if (key.EndsWith("/" + knownName + ".asset", StringComparison.Ordinal))
                    {
                        known = true;
                        break;
                    }
                }
                // The type filter in Exists drops assets under the same prefix that are not
                // SkillDefs.
                if (known || !Assets.Exists(key, typeof(SkillDef)))
                {
                    continue;
                }
                SkillDef sd = Assets.Load<SkillDef>(key);
                if (!sd)
                {
                    continue;
                }
                unknownDefs.Add(sd);
                Log.Info("SkillDef desconocida de Artificer " + key + ": skillName='" + sd.skillName +
                         "', token='" + sd.skillNameToken + "', estado=" + (sd.activationState.stateType?.FullName ?? "?"));
            }

            // Matching by activation state takes priority. The name test runs only when no state
            // match was found, and in each pass the first hit in key order wins.
            foreach (SkillDef sd in unknownDefs)
            {
                if (vanillaStateType != null && sd.activationState.stateType == vanillaStateType)
                {
                    vanillaSkill = sd;
                    break;
                }
            }
            if (!vanillaSkill)
            {
                foreach (SkillDef sd in unknownDefs)
                {
                    if (NameLooksTectonic(sd))
                    {
                        vanillaSkill = sd;
                        break;
                    }
                }
            }

            if (vanillaSkill)
            {
                Log.Info($"Tectonic Blast: SkillDef vanilla = '{vanillaSkill.skillName}' ({vanillaSkill.skillNameToken}), cooldown={vanillaSkill.baseRechargeInterval}s");
            }
            else
            {
                Log.Warn("Tectonic Blast: no identifiqué su SkillDef en Addressables; lo reintento al terminar de cargar el juego.");
            }

            return shard;
        }

        /// <summary>
        /// Case-insensitive substring test on both skillName and skillNameToken. A null string
        /// becomes empty and matches nothing.
        /// </summary>
        private static bool NameLooksTectonic(SkillDef sd)
        {
            if (!sd)
            {
                return false;
            }
            string[] words = { "tectonic", "quake", "shard", "earth", "rock", "oil" };
            string name = sd.skillName ?? "";
            string token = sd.skillNameToken ?? "";
            foreach (string word in words)
            {
                if (name.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0 ||
                    token.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reintento al terminar de cargar el juego: busca la SkillDef vanilla en la familia
        /// utility, por su estado o por su nombre, y le aplica el rework.
        /// </summary>
        public static void OnGameLoaded()
        {
            // Nothing to do when the skill is disabled in config or Build produced no shard.
            if (!Cfg.TectonicEnabled.Value || !shardPrefab)
            {
                return;
            }

            // Reintento: familia actual, con los tokens ya resueltos.
            SkillFamily family = Assets.UtilityFamily;
            if (family && family.variants != null)
            {
                for (int i = 0; i < family.variants.Length; i++)
                {
                    SkillDef sd = family.variants[i].skillDef;
                    if (!sd)
                    {
                        continue;
                    }
                    // Resolves the token to display text, so the displayed name can also be tested
                    // for "tectonic".
                    string local = Language.GetString(sd.skillNameToken ?? "");
                    Log.Info($"Utility[{i}]: skillName='{sd.skillName}', token='{sd.skillNameToken}', nombre='{local}', estado={sd.activationState.stateType?.Name ?? "?"}");
                    // Once a skill is known, each remaining variant is still logged but no longer
                    // matched.
                    if (vanillaSkill)
                    {
                        continue;
                    }
                    bool byState = vanillaStateType != null && sd.activationState.stateType == vanillaStateType;
                    bool byName = NameLooksTectonic(sd) ||
                                  (local != null && local.IndexOf("tectonic", StringComparison.OrdinalIgnoreCase) >= 0);
                    if (byState || byName)
                    {
                        if (sd == Assets.SdSnapfreeze)
                        {
                            continue;          // esa es la de Snapfreeze, no tocarla
                        }
                        if ((sd.skillName ?? "").StartsWith("ArtiRework", StringComparison.Ordinal))
                        {
                            continue;          // ya es nuestra
                        }
                        // The first qualifying variant wins, because on later iterations the
                        // vanillaSkill check above skips matching.
                        vanillaSkill = sd;
                    }
                }
            }

            // The rework is applied only while SkillSetup.tectonicApplied is false. If it is
            // already set and a skill is known, the method ends with no warning.
            if (vanillaSkill && !SkillSetup.tectonicApplied)
            {
                Log.Info("Tectonic Blast: aplicando rework tardío a '" + vanillaSkill.skillName + "'.");
                SkillSetup.ApplyTectonicInPlace(vanillaSkill);
                return;
            }

            if (!vanillaSkill)
            {
                Log.Warn("Tectonic Blast: no encontré la skill vanilla ni siquiera al terminar la carga. Queda solo la variante propia.");
            }
        }

        /// <summary>Construye las ESC clonables a partir de las del Nano-Bomb vanilla.</summary>
        private static void BuildVanillaEsc()
        {
            // Skipped entirely when vanilla states are turned off in config, and chargeEsc and
            // fireEsc then stay null.
            if (!Cfg.UseVanillaStates.Value)
            {
                return;
            }

            EntityStateConfiguration chargeVanilla = EscUtil.Load("RoR2/Base/Mage/EntityStates.Mage.Weapon.ChargeNovabomb.asset");
            EntityStateConfiguration fireVanilla = EscUtil.Load("RoR2/Base/Mage/EntityStates.Mage.Weapon.ThrowNovabomb.asset");

            // projectilePrefab is the one field that must exist, since the shard is injected
            // through it. The other fields are set only when the source has them.
            if (!chargeVanilla || !fireVanilla || !EscUtil.HasField(fireVanilla, "projectilePrefab"))
            {
                Log.Warn("Tectonic Blast: no pude clonar las ESC de Nano-Bomb; se usarán los estados propios.");
                return;
            }

            // Each copy is made for one of the subclasses defined next to TectonicLogic and gets
            // its own asset name.
            EntityStateConfiguration chargeEsc = EscUtil.CloneFor(chargeVanilla, typeof(ChargeTectonicVanilla), "ArtiRework_ESC_ChargeTectonic");
            EntityStateConfiguration fireEsc = EscUtil.CloneFor(fireVanilla, typeof(FireTectonicVanilla), "ArtiRework_ESC_FireTectonic");
            if (!chargeEsc || !fireEsc)
            {
                return;
            }

            if (EscUtil.HasField(chargeVanilla, "baseDuration"))
            {
                EscUtil.Set(chargeEsc, "baseDuration", Cfg.TectonicChargeTime.Value);
            }

            EscUtil.Set(fireEsc, "projectilePrefab", shardPrefab);
            // Min and max damage coefficients both get the same configured value, so these two
            // fields leave no range for charge to scale damage across.
            if (EscUtil.HasField(fireVanilla, "minDamageCoefficient"))
            {
                EscUtil.Set(fireEsc, "minDamageCoefficient", Cfg.TectonicShardDamage.Value);
            }
            if (EscUtil.HasField(fireVanilla, "maxDamageCoefficient"))
            {
                EscUtil.Set(fireEsc, "maxDamageCoefficient", Cfg.TectonicShardDamage.Value);
            }
            if (EscUtil.HasField(fireVanilla, "force"))
            {
                EscUtil.Set(fireEsc, "force", Cfg.TectonicShardForce.Value);
            }
            if (EscUtil.HasField(fireVanilla, "selfForce"))
            {
                EscUtil.Set(fireEsc, "selfForce", 0f);   // el empuje propio lo calcula la lógica compartida
            }

            // Registered before the statics are published. Publishing happens only when every
            // earlier step succeeded.
            EscUtil.Register(chargeEsc);
            EscUtil.Register(fireEsc);

            TectonicContent.chargeEsc = chargeEsc;
            TectonicContent.fireEsc = fireEsc;
        }

        /// <summary>Velocidad base del fragmento; la usa la lógica compartida.</summary>
        public static float BaseSpeed = 70f;
    }
}
