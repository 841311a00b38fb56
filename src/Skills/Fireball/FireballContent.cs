/*
 * Builds the Fireball projectile prefab, its optional fire patch and, when enabled, two entity
 * state configurations that make the Nano-Bomb charge and throw fire it. Build picks a base
 * projectile from config, strips its targeting and single-target hit, sets speed, gravity,
 * explosion and damage type, scales its visual, and adds the charge, impact and patch behaviours
 * before registering it. BuildVanillaEsc runs last because the throw configuration points at
 * projectilePrefab. If no base projectile loads, Build returns early: projectilePrefab stays null,
 * and no patch or configurations are built.
 */
using System;
using System.Collections.Generic;
using ArtificerRework.Skills.Flamethrower;
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace ArtificerRework.Skills.Fireball
{
    /// <summary>
    /// Builds the Fireball: a large fireball projectile cloned from a Lemurian fireball (or the Fire Bolt as
    /// fallback), scaled by its charge, that explodes on impact and can leave a burning ground patch.
    /// Optionally also builds entity state configurations cloned from the Nano-Bomb's.
    /// </summary>
    public static class FireballContent
    {
        public static GameObject projectilePrefab;
        public static GameObject patchPrefab;

        /// <summary>Selectable base projectiles.</summary>
        private const string ElderKey = "RoR2/Base/LemurianBruiser/LemurianBigFireball.prefab";
        private const string LemurianKey = "RoR2/Base/Lemurian/Fireball.prefab";

        public static GameObject fireChargeVfx;
        public static EntityStateConfiguration chargeEsc;
        public static EntityStateConfiguration throwEsc;

        public const string ChargeEscKey = "RoR2/Base/Mage/EntityStates.Mage.Weapon.ChargeNovabomb.asset";
        public const string ThrowEscKey = "RoR2/Base/Mage/EntityStates.Mage.Weapon.ThrowNovabomb.asset";

        public static void Build()
        {
            // ---------- base projectile ----------
            GameObject baseProjectile = null;
            // Config visual scale; the Fire Bolt fallback below triples it, so a value of 1.5
            // becomes 4.5.
            float visualScale = Cfg.FireballVisualScale.Value;

            // A null setting counts as "ElderLemurian". The comparison ignores case and
            // surrounding spaces, so " lemurian " selects the Lemurian key. Any other value loads
            // nothing and falls through to the Fire Bolt.
            string flavor = (Cfg.FireballBaseProjectile.Value ?? "ElderLemurian").Trim();
            if (flavor.Equals("ElderLemurian", StringComparison.OrdinalIgnoreCase))
                baseProjectile = Assets.LoadFirst<GameObject>(ElderKey);
            else if (flavor.Equals("Lemurian", StringComparison.OrdinalIgnoreCase))
                baseProjectile = Assets.LoadFirst<GameObject>(LemurianKey);

            // Also reached when the chosen key is known but its asset fails to load.
            if (!baseProjectile)
            {
                // Fallback: the Fire Bolt, scaled up three times.
                baseProjectile = Assets.FireBoltProjectile;
                visualScale *= 3f;
                if (!baseProjectile)
                {
                    // Nothing has been assigned yet, so every public field keeps its previous
                    // value and ThrowFireball, which checks projectilePrefab, does not fire.
                    Log.Warn("Fireball: sin proyectil base; la skill queda desactivada.");
                    return;
                }
            }
            Log.Info($"Fireball: proyectil base '{baseProjectile.name}', escala visual {visualScale:0.##}.");

            // Works on a clone, so the edits below leave the shared base asset unchanged.
            projectilePrefab = PrefabAPI.InstantiateClone(baseProjectile, "ArtiRework_FireballProjectile", false);

            // No steering or targeting, and no single-target impact: the explosion below handles hits.
            RemoveAll<ProjectileSteerTowardTarget>(projectilePrefab);
            RemoveAll<ProjectileDirectionalTargetFinder>(projectilePrefab);
            RemoveAll<ProjectileTargetComponent>(projectilePrefab);
            RemoveAll<ProjectileSingleTargetImpact>(projectilePrefab);

            // Reuses the base's mover when it has one and only overrides speed and lifetime.
            ProjectileSimple simple = projectilePrefab.GetComponent<ProjectileSimple>();
            if (!simple) simple = projectilePrefab.AddComponent<ProjectileSimple>();
            simple.desiredForwardSpeed = Cfg.FireballSpeed.Value;
            simple.lifetime = Cfg.FireballLifetime.Value;

            // Built-in gravity is switched off; the ArcGravity added below supplies the pull at
            // the configured scale.
            if (projectilePrefab.GetComponent<Rigidbody>() is Rigidbody rb) rb.useGravity = false;

            // Impact explosion: any enemy or world hit detonates it.
            ProjectileImpactExplosion explosion = projectilePrefab.GetComponent<ProjectileImpactExplosion>();
            if (!explosion) explosion = projectilePrefab.AddComponent<ProjectileImpactExplosion>();
            // A coefficient of 1 with no falloff makes every target in the radius take the full
            // damage the projectile carries. The explosion's lifetime is set to the mover's
            // lifetime.
            explosion.blastRadius = Cfg.FireballBlastRadius.Value;
            explosion.blastDamageCoefficient = 1f;
            explosion.blastProcCoefficient = 1f;
            explosion.falloffModel = BlastAttack.FalloffModel.None;
            explosion.lifetime = Cfg.FireballLifetime.Value;
            explosion.destroyOnEnemy = true;
            explosion.destroyOnWorld = true;
            explosion.fireChildren = false;
            // The base projectile's own impact effect is kept; the gasoline explosion is used only
            // when the base has none.
            if (!explosion.impactEffect && Assets.FxGasolineExplosion)
                explosion.impactEffect = Assets.FxGasolineExplosion;

            ProjectileDamage damage = projectilePrefab.GetComponent<ProjectileDamage>();
            if (!damage) damage = projectilePrefab.AddComponent<ProjectileDamage>();
            // Overwrites whatever damage type the base carried, so every variant ignites and
            // counts as a secondary-skill hit.
            damage.damageType = Dmg.Combo(DamageType.IgniteOnHit, DamageSource.Secondary);

            // Scale the visual: the ghost if there is one, otherwise the projectile itself.
            ProjectileController controller = projectilePrefab.GetComponent<ProjectileController>();
            // The ghost is cloned before scaling so the base ghost stays untouched.
            // GhostScaleMemory later captures this already-scaled size and multiplies the charge
            // factor on top of it.
            if (controller && controller.ghostPrefab)
            {
                GameObject ghost = PrefabAPI.InstantiateClone(controller.ghostPrefab, "ArtiRework_FireballGhost", false);
                Visuals.ScaleHierarchy(ghost, visualScale);
                controller.ghostPrefab = ghost;
            }
            else
            {
                // Without a ghost the projectile itself is scaled. ChargeScale reads this scaled
                // size as its base in Awake.
                Visuals.ScaleHierarchy(projectilePrefab, visualScale);
            }

            // Gravity pull, tunable by config.
            ArcGravity gravity = projectilePrefab.AddComponent<ArcGravity>();
            gravity.gravityScale = Cfg.FireballGravity.Value;

            // Charge → scale, applied on the projectile instance itself.
            ChargeScale charge = projectilePrefab.AddComponent<ChargeScale>();
            // ChargeScale recovers the charge by reversing ThrowFireball's damage formula, so
            // these must be the same coefficients. Example: min 4, max 20 and charge 0.5 give 12 ×
            // body damage. InverseLerp(4, 20, 12) returns 0.5, and with the default 0.6..1.3 range
            // the scale is 0.95.
            charge.minScale = Cfg.FireballMinChargeScale.Value;
            charge.maxScale = Cfg.FireballMaxChargeScale.Value;
            charge.minDamageCoef = Cfg.FireballMinDamage.Value;
            charge.maxDamageCoef = Cfg.FireballMaxDamage.Value;

            projectilePrefab.AddComponent<FireballImpactFx>();
            projectilePrefab.AddComponent<FireballDirectHitEmber>();

            // The spawner and the patch prefab are added only together, and only when the patch is
            // enabled.
            if (Cfg.FirePatchEnabled.Value)
            {
                projectilePrefab.AddComponent<FirePatchSpawner>();
                BuildPatch();
            }

            ContentAddition.AddProjectile(projectilePrefab);
            // Must follow the assignment of projectilePrefab, which the throw configuration
            // references.
            BuildVanillaEsc();
        }

        private static void RemoveAll<T>(GameObject go) where T : Component
        {
            // GetComponents returns an array, so destroying inside the loop is safe.
            // DestroyImmediate is used because a prefab never reaches the end of a frame.
            foreach (T c in go.GetComponents<T>()) UnityEngine.Object.DestroyImmediate(c);
        }

        private static void BuildPatch()
        {
            // The fire patch: a ticking damage zone that fades out, with the Molotov's zone visual
            // (or a fallback emitter) in a child that grows with the charge.
            float radius = Cfg.FirePatchRadius.Value;
            // The callback configures the zone object this builder creates.
            patchPrefab = ZonePrefab.Build("ArtiRework_FirePatch",
                null,
                Dmg.Combo(DamageType.IgniteOnHit, DamageSource.Secondary),
                Cfg.FirePatchProcCoefficient.Value,
                go =>
                {
                    FirePatchZone zone = go.AddComponent<FirePatchZone>();
                    zone.radius = radius;
                    zone.lifetime = Cfg.FirePatchDuration.Value;
                    zone.tickInterval = Cfg.FirePatchTickInterval.Value;

                    // The fade lifetime matches the zone lifetime, so the visual fades out while
                    // the damage stops.
                    FadeOut fade = go.AddComponent<FadeOut>();
                    fade.lifetime = Cfg.FirePatchDuration.Value;
                    fade.fadeTime = Cfg.FadeOutTime.Value;

                    // The visual lives in a child so it can grow with the charge.
                    Transform visualRoot = new GameObject("ArtiRework_PatchVisual").transform;
                    visualRoot.SetParent(go.transform, false);
                    FirePatchVisualScaler scaler = go.AddComponent<FirePatchVisualScaler>();
                    scaler.visualRoot = visualRoot;

                    // The Molotov's own zone visual first; the emitter below is only the fallback.
                    if (AttachMolotovVisual(visualRoot, out float nativeRadius))
                    {
                        // Maps the Molotov's native size to this patch's radius. Example: radius
                        // 5, native 2.5 and visual scale 1 give 2. FirePatchVisualScaler then
                        // multiplies that by the charge radius multiplier.
                        scaler.baseVisualScale = radius / nativeRadius * Cfg.FirePatchVisualScale.Value;
                        Log.Info($"Fireball: charco con el visual del Molotov (radio nativo {nativeRadius:0.##} m " +
                                 $"-> {radius:0.##} m, x{Cfg.FirePatchMaxChargeRadiusMult.Value:0.##} con carga completa).");
                        return;
                    }
                    // The fallback emitter is built for the patch radius directly, so it needs no
                    // extra scale.
                    scaler.baseVisualScale = 1f;
                    RuntimeVfx.AddEmitter(visualRoot, "FireEmitter", RuntimeVfx.FirePatchSpec(radius));
                    Log.Warn("Fireball: no encontré la zona del Molotov; el charco usa el emisor de respaldo.");
                });
        }

        /// <summary>
        /// Attaches the Molotov's zone visual under <paramref name="parent"/>, measures its native radius from
        /// its hitboxes, sphere colliders or meshes, and strips every gameplay component from the copy.
        /// </summary>
        private static bool AttachMolotovVisual(Transform parent, out float nativeRadius)
        {
            // Placeholder value; callers read it only when the method returns true.
            nativeRadius = 1f;
            GameObject source = Assets.LoadFirst<GameObject>(
                "RoR2/DLC1/Molotov/MolotovProjectileDotZone.prefab",
                "RoR2/Base/Molotov/MolotovProjectileDotZone.prefab");
            // If neither known path loads, tries each Molotov prefab key containing "Zone", in any
            // case, and stops at the first one that loads.
            if (!source)
            {
                // Lookup by key fragment, whatever the path.
                List<string> keys = Assets.FindKeys("Molotov", ".prefab");
                Log.Info("Fireball: llaves de Molotov encontradas: " + string.Join(" | ", keys));
                foreach (string key in keys)
                {
                    if (key.IndexOf("Zone", StringComparison.OrdinalIgnoreCase) < 0) continue;
                    source = Assets.Load<GameObject>(key);
                    if (source) break;
                }
            }
            if (!source) return false;

            float hitboxRadius = 0f;
            // Reads each hitbox's horizontal world scale as the box's width, so its radius is half
            // the larger of x and z.
            foreach (HitBox box in source.GetComponentsInChildren<HitBox>(true))
            {
                Vector3 s = box.transform.lossyScale;
                hitboxRadius = Mathf.Max(hitboxRadius, Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z)) * 0.5f);
            }
            // A sphere's radius is multiplied by the larger horizontal world scale.
            foreach (SphereCollider sphere in source.GetComponentsInChildren<SphereCollider>(true))
            {
                Vector3 s = sphere.transform.lossyScale;
                hitboxRadius = Mathf.Max(hitboxRadius, sphere.radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z)));
            }
            float meshRadius = 0f;
            // Used only as a second choice: half the mesh bounds, in world scale, on the larger
            // horizontal axis.
            foreach (MeshFilter f in source.GetComponentsInChildren<MeshFilter>(true))
            {
                if (!f.sharedMesh) continue;
                Vector3 ext = Vector3.Scale(f.sharedMesh.bounds.extents, f.transform.lossyScale);
                meshRadius = Mathf.Max(meshRadius, Mathf.Max(Mathf.Abs(ext.x), Mathf.Abs(ext.z)));
            }
            // Hitboxes win over meshes; values of 0.1 or less count as missing; 4 is the last
            // resort. Example: hitbox 0 and mesh 3.2 give 3.2.
            nativeRadius = hitboxRadius > 0.1f ? hitboxRadius : (meshRadius > 0.1f ? meshRadius : 4f);
            Log.Info($"Fireball: Molotov '{source.name}' radio hitbox={hitboxRadius:0.##} malla={meshRadius:0.##}.");

            GameObject visual = UnityEngine.Object.Instantiate(source, parent);
            visual.name = "ArtiRework_MolotovVisual";
            // The local transform is reset so the copy sits at the patch centre at unit scale; the
            // scaler sizes its parent later.
            visual.transform.localPosition = Vector3.zero;
            visual.transform.localRotation = Quaternion.identity;
            visual.transform.localScale = Vector3.one;

            StripGameplay(visual);
            // Makes sure the copy is active.
            visual.SetActive(true);
            return true;
        }

        private static void StripGameplay(GameObject go)
        {
            // Several passes, because a component that another component depends on can survive a
            // pass while its dependent still exists. NetworkIdentity is only taken from the second
            // pass, after the network behaviours that require it are gone.
            for (int pass = 0; pass < 3; pass++)
            {
                foreach (Component c in go.GetComponentsInChildren<Component>(true))
                {
                    // Skips components already destroyed earlier in this pass, and keeps
                    // Transforms.
                    if (!c || c is Transform) continue;
                    Type type = c.GetType();
                    if ((type.Namespace ?? "") == "RoR2.Projectile"
                        || c is NetworkBehaviour
                        || c is HitBoxGroup || c is HitBox
                        || c is TeamFilter || c is Collider || c is Rigidbody
                        || type.Name.StartsWith("DestroyOn")
                        || (pass > 0 && c is NetworkIdentity))
                    {
                        // A removal that throws is ignored, so one failure does not stop the rest
                        // of the strip.
                        try { UnityEngine.Object.DestroyImmediate(c); } catch { }
                    }
                }
            }
        }

        private static void BuildVanillaEsc()
        {
            // When disabled, chargeEsc and throwEsc stay null.
            if (!Cfg.UseVanillaStates.Value) return;

            EntityStateConfiguration nova = EscUtil.Load(ChargeEscKey);
            EntityStateConfiguration novaThrow = EscUtil.Load(ThrowEscKey);
            if (!nova || !novaThrow)
            {
                Log.Warn("Fireball: faltan las ESC de Nano-Bomb; se usarán los estados propios.");
                return;
            }
            // Without this field the throw cannot be pointed at the Fireball, so cloning would be
            // pointless.
            if (!EscUtil.HasField(novaThrow, "projectilePrefab"))
            {
                // Without that field there is nothing to point at our projectile: use our own states.
                Log.Warn("Fireball: la ESC de ThrowNovabomb no tiene 'projectilePrefab'; se usarán los estados propios.");
                return;
            }

            // The clones target the subclasses in FireballStates, so the Nano-Bomb states run with
            // the Fireball's additions.
            EntityStateConfiguration charge = EscUtil.CloneFor(nova, typeof(ChargeFireballVanilla), "ArtiRework_ESC_ChargeFireball");
            EntityStateConfiguration thrown = EscUtil.CloneFor(novaThrow, typeof(ThrowFireballVanilla), "ArtiRework_ESC_ThrowFireball");
            if (!charge || !thrown) return;

            // Each field is written only where the original configuration has it, so a missing
            // field is skipped instead of added.
            if (EscUtil.HasField(nova, "baseDuration"))
                EscUtil.Set(charge, "baseDuration", Cfg.FireballChargeTime.Value);

            if (EscUtil.GetObject(nova, "chargeEffectPrefab") is GameObject chargeVfx)
            {
                // The charge effect is given a fire-coloured tint; if the recolour fails, the
                // clone keeps the Nano-Bomb effect.
                fireChargeVfx = Fx.RecoloredClone(chargeVfx, "ArtiRework_ChargeFireballVfx", new Color(1.0f, 0.45f, 0.08f));
                if (fireChargeVfx) EscUtil.Set(charge, "chargeEffectPrefab", fireChargeVfx);
            }

            // The throw state fires our fireball.
            EscUtil.Set(thrown, "projectilePrefab", projectilePrefab);

            if (EscUtil.HasField(novaThrow, "minDamageCoefficient"))
                EscUtil.Set(thrown, "minDamageCoefficient", Cfg.FireballMinDamage.Value);
            if (EscUtil.HasField(novaThrow, "maxDamageCoefficient"))
                EscUtil.Set(thrown, "maxDamageCoefficient", Cfg.FireballMaxDamage.Value);
            if (EscUtil.HasField(novaThrow, "force"))
                EscUtil.Set(thrown, "force", 2000f);
            if (EscUtil.HasField(novaThrow, "selfForce"))
                EscUtil.Set(thrown, "selfForce", 0f); // the Nano-Bomb launch recoil is stripped — own recoil in the custom throw
            if (EscUtil.HasField(novaThrow, "muzzleflashEffectPrefab") && Assets.MuzzleFireLarge)
                EscUtil.Set(thrown, "muzzleflashEffectPrefab", Assets.MuzzleFireLarge);

            EscUtil.Register(charge);
            EscUtil.Register(thrown);
            // Published only after registration succeeds; every earlier return leaves both fields
            // null.
            chargeEsc = charge;
            throwEsc = thrown;
        }
    }
}
