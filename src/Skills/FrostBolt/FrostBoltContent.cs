/*
 * Builds the Frost Bolt projectile once, by cloning a vanilla bolt, stripping it to bare logic,
 * and hanging an ice-spear visual and a blue light under a scale-compensating root. It then tunes
 * speed, splash and damage type, registers the prefab, and can clone the FireLightningBolt ESC so
 * the vanilla state fires it. Build must run before either firing state is used, because both read
 * projectilePrefab, and it stays null when no base bolt loads. At runtime, FrostBoltRuntimeGuard
 * logs the first bolt and hides any ghost not named ArtiRework on every bolt.
 */
using EntityStates;
using HG.GeneralSerializer;
using R2API;
using R2API.ContentManagement;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace ArtificerRework.Skills.FrostBolt
{
    /// <summary>
    /// M1 de hielo: se clona un bolt vanilla (plasma o fuego), se le quitan todos sus hijos y toda su VFX
    /// (partículas, estela, luz, malla, ghost) y se le pone el visual de la Nano-Spear de hielo (ThrowIcebomb)
    /// más una luz azul.
    ///
    /// Si UseVanillaStates y FrostBoltUseVanillaState están activos, se clona la ESC de FireLightningBolt para
    /// que el estado vanilla dispare este prefab (FireFrostBoltVanilla). Si no, se usa FireFrostBolt propio.
    ///
    /// Impacto: ProjectileImpactExplosion sin caída de daño, efecto de explosión de hielo y applyDot=false.
    /// </summary>
    public static class FrostBoltContent
    {
        public static GameObject projectilePrefab;
        public static EntityStateConfiguration vanillaEsc;
        public const string VanillaEscKey = "RoR2/Base/Mage/EntityStates.Mage.Weapon.FireLightningBolt.asset";

        public static void Build()
        {
            // The plasma bolt is preferred; the fire bolt is used only when the plasma bolt fails
            // to load.
            GameObject baseProj = Assets.PlasmaBoltProjectile ? Assets.PlasmaBoltProjectile : Assets.FireBoltProjectile;
            if (!baseProj) {
                Log.Warn("Frost Bolt: no se pudo cargar ningún bolt vanilla como base; la skill queda desactivada.");
                return;
            }

            projectilePrefab = PrefabAPI.InstantiateClone(baseProj, "ArtiRework_FrostBoltProjectile", false);

            // 1) FUERA TODO lo que el bolt vanilla traiga: hijos, VFX, luces, mallas.
            for (int i = projectilePrefab.transform.childCount - 1; i >= 0; i--) {
                Object.DestroyImmediate(projectilePrefab.transform.GetChild(i).gameObject);
            }
            // Only components on the root are removed here; components on children went away with
            // the children above.
            foreach (var ps in projectilePrefab.GetComponents<ParticleSystem>()) Object.DestroyImmediate(ps);
            foreach (var tr in projectilePrefab.GetComponents<TrailRenderer>()) Object.DestroyImmediate(tr);
            foreach (var li in projectilePrefab.GetComponents<Light>()) Object.DestroyImmediate(li);
            foreach (var mr in projectilePrefab.GetComponents<MeshRenderer>()) Object.DestroyImmediate(mr);
            foreach (var mf in projectilePrefab.GetComponents<MeshFilter>()) Object.DestroyImmediate(mf);

            // El ProjectileController trae ghostPrefab = el VFX del bolt vanilla; el motor lo instancia.
            var pc = projectilePrefab.GetComponent<ProjectileController>();
            // With the ghost prefab cleared, the visual built next is meant to be the bolt's only
            // look; any other ghost that still appears is hidden by FrostBoltRuntimeGuard.
            if (pc) pc.ghostPrefab = null;

            // This must follow the stripping above, or the child-destroy loop and the
            // Light/MeshRenderer removal would take the new visual with them.
            BuildVisual(projectilePrefab.transform);

            // Velocidad desde la config.
            var simple = projectilePrefab.GetComponent<ProjectileSimple>();
            // A speed of 0 or less keeps the base bolt's own speed.
            if (simple && Cfg.FrostBoltSpeed.Value > 0f) simple.desiredForwardSpeed = Cfg.FrostBoltSpeed.Value;

            var explosion = projectilePrefab.GetComponent<ProjectileImpactExplosion>();
            // If the base bolt has no ProjectileImpactExplosion, the splash, impact effect and
            // applyDot settings are all skipped.
            if (explosion)
            {
                explosion.blastRadius = Cfg.FrostBoltSplashRadius.Value;
                // With coefficient 1 and no falloff, every target inside the radius takes the full
                // projectile damage; for example damageStat 12 times FrostBoltDamage 2 gives 24 at
                // the center and at the edge alike.
                explosion.blastDamageCoefficient = 1f;
                explosion.blastProcCoefficient = 1f;
                explosion.falloffModel = RoR2.BlastAttack.FalloffModel.None;
                if (Assets.FxIceExplosion) explosion.impactEffect = Assets.FxIceExplosion;
                new FieldOverride(explosion, "applyDot", false);   // es hielo — sin ignite
            }

            var pdmg = projectilePrefab.GetComponent<ProjectileDamage>();
            // Whatever damage type the base bolt carried is replaced by Generic tagged as a
            // Primary-source hit.
            if (pdmg) pdmg.damageType = Dmg.Combo(DamageType.Generic, DamageSource.Primary);
            projectilePrefab.AddComponent<FrostbiteOnHitMarker>();
            projectilePrefab.AddComponent<FrostBoltRuntimeGuard>();

            // Registration comes after all prefab edits, so the registered prefab already has its
            // final setup.
            ContentAddition.AddProjectile(projectilePrefab);

            // Traza del prefab (un INFO): componentes + hijos + VFX de impacto — para calibrar.
            {
                // A component that fails Unity's null check is printed as "null", which makes
                // destroyed leftovers easy to spot in the log.
                var sb = new System.Text.StringBuilder("Frost Bolt prefab (base " + baseProj.name + "): componentes=[");
                foreach (var c in projectilePrefab.GetComponents<Component>())
                    sb.Append(c ? c.GetType().Name : "null").Append(", ");
                sb.Append("] hijos=").Append(projectilePrefab.transform.childCount)
                  .Append(" impactEffect=").Append(explosion && explosion.impactEffect ? explosion.impactEffect.name : "null");
                Log.Info(sb.ToString());
            }

            // This comes last because the cloned ESC receives the finished projectilePrefab.
            BuildVanillaEsc();
        }

        /// <summary>
        /// VISUAL: el ghost de la Nano-Spear de hielo (ThrowIcebomb; si no, MageIceBombGhost), instanciado bajo una
        /// raíz propia con escala compensada, sin lógica y escalado por la config; más una luz azul sutil.
        /// </summary>
        private static void BuildVisual(Transform parent)
        {
            // The lossy scale is read before the child exists, so the visual root can cancel it: a
            // bolt with world scale (2,2,2) gets a root of local scale (0.5,0.5,0.5), giving the
            // visual a world scale of 1 before ScaleHierarchy applies the config scale.
            Vector3 ls = parent.lossyScale;
            var vis = new GameObject("ArtiRework_Visual").transform;
            vis.SetParent(parent, false);
            // Mathf.Max keeps a zero-scale axis from dividing by zero.
            vis.localScale = new Vector3(1f / Mathf.Max(0.0001f, ls.x), 1f / Mathf.Max(0.0001f, ls.y),
                                         1f / Mathf.Max(0.0001f, ls.z));

            // The spear is looked for in order: the projectilePrefab of the ThrowIcebomb ESC, a
            // direct asset path, that projectile's ghostPrefab, and finally two ghost paths that
            // differ only in capitalization.
            GameObject iceProj = Assets.EscObject<GameObject>("RoR2/Base/Mage/EntityStates.Mage.Weapon.ThrowIcebomb.asset", "projectilePrefab")
                                 ?? Assets.LoadFirst<GameObject>(new[] { "RoR2/Base/Mage/MageIceBombProjectile.prefab" });
            var ctrl = iceProj ? iceProj.GetComponent<ProjectileController>() : null;
            GameObject spear = ctrl ? ctrl.ghostPrefab : null;
            if (!spear)
                spear = Assets.LoadFirst<GameObject>(new[] { "RoR2/Base/Mage/MageIceBombGhost.prefab",
                            "RoR2/Base/Mage/MageIcebombGhost.prefab" });
            if (!spear)
            {
                Log.Warn("Frost Bolt: no encontré el visual de la Nano-Spear; el bolt queda solo con luz.");
            }
            else
            {
                var visual = Object.Instantiate(spear, vis);
                visual.name = "ArtiRework_IceSpearVisual";
                Visuals.StripLogic(visual);

                var vt = visual.transform;
                // Resetting the local transform puts the spear exactly on the compensated root, so
                // its size comes only from the config scale.
                vt.localPosition = Vector3.zero;
                vt.localRotation = Quaternion.identity;
                vt.localScale = Vector3.one;
                Visuals.ScaleHierarchy(visual, Cfg.FrostBoltVisualScale.Value);
                foreach (var ps in visual.GetComponentsInChildren<ParticleSystem>(true))
                {
                    var main = ps.main;
                    // Particles are set to play on awake so they start when each bolt instance is
                    // spawned from the prefab.
                    main.playOnAwake = true;
                }
                // Activated explicitly in case the ghost prefab's root is inactive.
                visual.SetActive(true);
                Log.Info($"Frost Bolt: visual = '{spear.name}' de '{(iceProj ? iceProj.name : "?")}' a escala {Cfg.FrostBoltVisualScale.Value:0.##} " +
                    $"(renderers={visual.GetComponentsInChildren<Renderer>(true).Length}, escala del bolt base={ls}).");
            }

            // LUZ azul sutil (sin sombras).
            var go = new GameObject("ArtiRework_Light");
            // The light hangs from the visual root and not from the spear, so it exists even when
            // no spear was found.
            go.transform.SetParent(vis, false);
            var li = go.AddComponent<Light>();
            li.type = LightType.Point;
            li.color = new Color(0.6f, 0.85f, 1f);
            li.range = 4f;
            li.intensity = 1f;
            li.shadows = LightShadows.None;
        }

        private static void BuildVanillaEsc()
        {
            // Both flags must be on; otherwise vanillaEsc stays null.
            if (!Cfg.UseVanillaStates.Value || !Cfg.FrostBoltUseVanillaState.Value) return;

            var source = EscUtil.Load(VanillaEscKey);
            if (!source || !EscUtil.HasField(source, "projectilePrefab")) {
                Log.Warn("Frost Bolt: no encontré la ESC de FireLightningBolt con 'projectilePrefab'; se usará el estado propio.");
                return;   // null ESC → FireFrostBolt propio
            }
            // The clone is bound to FireFrostBoltVanilla, so the vanilla firing logic runs with
            // the fields set below.
            var esc = EscUtil.CloneFor(source, typeof(FireFrostBoltVanilla), "ArtiRework_ESC_FireFrostBolt");
            if (!esc) return;

            EscUtil.Set(esc, "projectilePrefab", projectilePrefab);
            // Each optional field is written only if the source ESC already has it, so nothing is
            // added to the clone that the state would not read.
            if (EscUtil.HasField(source, "damageCoefficient")) EscUtil.Set(esc, "damageCoefficient", Cfg.FrostBoltDamage.Value);
            if (EscUtil.HasField(source, "muzzleflashEffectPrefab") && Assets.MuzzleIce) EscUtil.Set(esc, "muzzleflashEffectPrefab", Assets.MuzzleIce);
            if (EscUtil.HasField(source, "attackSoundString")) EscUtil.Set(esc, "attackSoundString", "Play_mage_m1_shoot");
            if (EscUtil.HasField(source, "force")) EscUtil.Set(esc, "force", 300f);
            EscUtil.Register(esc);
            // vanillaEsc is assigned only after Register, so a non-null value always means a
            // registered configuration.
            vanillaEsc = esc;
        }
    }

    /// <summary>Diagnóstico en escena: estado real del ghost del bolt al disparar (tamaño, hijos, visual).</summary>
    public class FrostBoltRuntimeGuard : MonoBehaviour
    {
        /// <summary>
        /// Being static, the flag is shared by all bolts, so the spawn log is written once for the
        /// first bolt only.
        /// </summary>
        static bool logged;
        ProjectileController pc;

        void Awake() { pc = GetComponent<ProjectileController>(); }

        void Start()
        {
            if (logged) return;
            logged = true;
            int idx = ProjectileFix.ReadIndex(pc);
            Log.Info($"Frost Bolt: proyectil '{name}' instanciado. catalogIndex={idx} ({ProjectileFix.NameOf(idx)}), " +
                $"hijos={transform.childCount}, ghost={(pc && pc.ghost ? pc.ghost.gameObject.name : "ninguno")}, escala raíz={transform.lossyScale}");
            // The path matches the names given in BuildVisual; "NO encontrado" means the visual is
            // missing from the spawned instance.
            var vis = transform.Find("ArtiRework_Visual/ArtiRework_IceSpearVisual");
            Log.Info("Frost Bolt visual: " + (vis
                ? "presente, escala mundo=" + vis.lossyScale + ", activo=" + vis.gameObject.activeInHierarchy
                : "NO encontrado"));
        }

        /// <summary>
        /// Caps the hide message at three log lines, shared across all bolts.
        /// </summary>
        static int hideLogs;

        void LateUpdate()
        {
            if (!pc || !pc.ghost) return;
            var g = pc.ghost.gameObject;
            // Objects named with the ArtiRework prefix are the mod's own and are never hidden.
            if (g.name.StartsWith("ArtiRework")) return;       // nuestro visual y su luz
            if (!g.activeSelf) return;                          // ya estaba oculto: nada que hacer
            if (hideLogs < 3) { hideLogs++;
                Log.Info($"Frost Bolt: ghost ajeno '{g.name}' (padre={(g.transform.parent ? g.transform.parent.name : "-")}); se oculta.");
            }
            // Ghost ajeno del bolt (malla/VFX del vanilla que el motor volvió a crear): se oculta.
            g.SetActive(false);
        }
    }

    /// <summary>M1 propio: alterna brazos, anima, suena y dispara el proyectil del Frost Bolt.</summary>
    public class FireFrostBolt : BaseSkillState
    {
        static bool diagnosed;
        float duration;

        public override void OnEnter()
        {
            base.OnEnter();
            // The cast lasts 0.25 s divided by attack speed; at attack speed 1.25 that is 0.2 s,
            // which is also the animation length passed below.
            duration = 0.25f / this.attackSpeedStat;
            this.characterBody.SetAimTimer(2.0f);
            // Alterna izquierda/derecha entre disparos.
            var arm = gameObject.GetComponent<ArtificerRework.Skills.ChainBolt.MageArmSwitch>();
            // The arm component stays on the body between casts, and left is flipped before use,
            // so consecutive casts alternate between the two muzzles.
            if (!arm) arm = gameObject.AddComponent<ArtificerRework.Skills.ChainBolt.MageArmSwitch>();
            arm.left = !arm.left;
            string muzzle = arm.left ? "MuzzleLeft" : "MuzzleRight";
            // Capa additive + animación de disparo del brazo correspondiente.
            string layer = arm.left ? "Gesture Left, Additive" : "Gesture Right, Additive";
            string punch = arm.left ? "FireGauntletLeft" : "FireGauntletRight";
            Diagnose(layer, punch);
            PlayAnimation(layer, punch, "FireGauntlet.playbackRate", duration, 0f);
            PlayAnimation("Gesture, Additive", "HoldGauntletsUp", "FireGauntlet.playbackRate", duration, 0f);
            Util.PlaySound("Play_mage_m1_shoot", base.gameObject);
            if (Assets.MuzzleIce) EffectManager.SimpleMuzzleFlash(Assets.MuzzleIce, base.gameObject, muzzle, false);
            AddRecoil(-0.6f, 0.6f, -0.3f, 0.3f);

            // Animation, sound, flash and recoil run wherever the state runs; only the authority
            // spawns the projectile, and only when Build produced one.
            if (base.isAuthority && FrostBoltContent.projectilePrefab)
            {
                var aim = base.GetAimRay();
                ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                {
                    projectilePrefab = FrostBoltContent.projectilePrefab,
                    position = aim.origin,
                    rotation = Util.QuaternionSafeLookRotation(aim.direction),
                    owner = base.gameObject,
                    damage = this.damageStat * Cfg.FrostBoltDamage.Value,
                    force = 300f,
                    crit = this.RollCrit(),
                    damageColorIndex = DamageColorIndex.Default
                });
            }
        }

        // Diagnóstico del visual del M1: confirma que la capa additive y el estado existen (un INFO).
        void Diagnose(string layerName, string animName)
        {
            // Static, so the animator check runs once for the first cast of any body.
            if (diagnosed) return;
            diagnosed = true;
            try
            {
                var anim = GetModelAnimator();
                if (!anim) { Log.Info("Frost Bolt diag: sin animator."); return; }
                var sb = new System.Text.StringBuilder("Frost Bolt diag anim: ");
                int li = anim.GetLayerIndex(layerName);
                sb.Append($"capa '{layerName}'={li}; ");
                if (li >= 0)
                {
                    // Both the bare state name and the layer-qualified name are hashed, since
                    // either form may match a state in the layer.
                    bool hasState = anim.HasState(li, UnityEngine.Animator.StringToHash(animName))
                                 || anim.HasState(li, UnityEngine.Animator.StringToHash(layerName + "." + animName));
                    sb.Append($"'{animName}' existe={hasState}; ");
                }
                sb.Append("capas=[");
                for (int i = 0; i < anim.layerCount; i++) { if (i > 0) sb.Append(" | "); sb.Append(anim.GetLayerName(i)); }
                sb.Append(']');
                Log.Info(sb.ToString());
            }
            catch (System.Exception e) { Log.Warn("Frost Bolt diag falló: " + e.Message); }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Only the authority ends the state; it returns to the main state once fixedAge
            // reaches duration.
            if (fixedAge >= duration && isAuthority)
                this.outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
    }

    /// <summary>Estado vanilla FireLightningBolt con prefab, daño, muzzle y sonido reemplazados mientras dura.</summary>
    public class FireFrostBoltVanilla : EntityStates.Mage.Weapon.FireLightningBolt
    {
        private FieldOverride[] overrides;
        public override void OnEnter()
        {
            // The overrides are created before base.OnEnter so the vanilla state fires with the
            // Frost Bolt prefab, damage, muzzle and sound in place.
            overrides = new FieldOverride[] {
                new FieldOverride(this, "projectilePrefab", FrostBoltContent.projectilePrefab),
                new FieldOverride(this, "damageCoefficient", Cfg.FrostBoltDamage.Value),
                new FieldOverride(this, "muzzleflashEffectPrefab", Assets.MuzzleIce),
                new FieldOverride(this, "attackSoundString", "Play_mage_m1_shoot"),
            };
            base.OnEnter();
        }
        public override void OnExit()
        {
            base.OnExit();
            // Restore is called on each override after base.OnExit, and the array is cleared so a
            // second exit does nothing.
            if (overrides != null) { for (int i = 0; i < overrides.Length; i++) overrides[i]?.Restore(); overrides = null; }
        }
    }
}
