/*
 * Builds particle visuals at runtime and rewires skill definitions. RuntimeVfx takes a particle
 * material from existing explosion prefabs and caches it, then uses an EmitterSpec to set up a
 * looping world-space cone emitter. It can also wrap that emitter in a projectile ghost prefab,
 * and its three spec factories scale the emission rate with zone radius. SkillSetup.Init checks
 * each skill's config and content flags and picks one of two entity-state types for each. It sends
 * each edit through Rework, which either changes the vanilla SkillDef directly or appends a
 * registered clone as a new variant. Tectonic Blast is changed in place when its vanilla def is
 * known, and the tectonicApplied flag makes that happen at most once.
 */
using System;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Skills;
using ArtificerRework.Skills.Tectonic;
using ArtificerRework.Skills.Fireball;
using ArtificerRework.Skills.ChainBolt;
using ArtificerRework.Skills.FrostBolt;
using ArtificerRework.Skills.FrostPillar;
using ArtificerRework.Skills.IonGlide;
using RoR2.Projectile;
using UnityEngine;

namespace ArtificerRework {
  /// <summary>
  /// Capas de VFX creadas en tiempo de ejecución: emisores de partículas con materiales
  /// sacados de efectos existentes y prefabs de ghost propios por zona.
  /// </summary>
  internal static class RuntimeVfx {
    /// <summary>
    /// The cached materials are filled on first read. They are looked up again whenever the cached
    /// value tests false, either because nothing was found or because the object was destroyed.
    /// </summary>
    private static Material _fire;
    private static Material _ice;

    /// <summary>
    /// Returns the sharedMaterial of the first particle renderer that has one, searching inactive
    /// children too. Returns null when the prefab is missing or no renderer has a material.
    /// </summary>
    public static Material FindParticleMaterial(GameObject prefab) {
      if (!prefab) {
        return null;
      }
      ParticleSystemRenderer[] renderers = prefab.GetComponentsInChildren<ParticleSystemRenderer>(true);
      for (int i = 0; i < renderers.Length; i++) {
        if (renderers[i] && renderers[i].sharedMaterial) {
          return renderers[i].sharedMaterial;
        }
      }
      return null;
    }

    /// <summary>Material de fuego sacado de FxFireExplosion; si no, el de Gasoline.</summary>
    public static Material FireMaterial {
      get {
        if (!_fire) {
          // FindParticleMaterial returns a plain C# null when it finds nothing, so ?? falls
          // through to the second prefab.
          _fire = FindParticleMaterial(Assets.FxFireExplosion) ?? FindParticleMaterial(Assets.FxGasolineExplosion);
        }
        return _fire;
      }
    }

    /// <summary>Material de hielo sacado de FxIceExplosion; si no, el del IceRing.</summary>
    public static Material IceMaterial {
      get {
        if (!_ice) {
          _ice = FindParticleMaterial(Assets.FxIceExplosion) ?? FindParticleMaterial(Assets.FxIceRing);
        }
        return _ice;
      }
    }

    /// <summary>
    /// Un emisor de partículas en bucle, sin física, colgado del padre.
    /// </summary>
    public static GameObject AddEmitter(Transform parent, string name, EmitterSpec spec) {
      GameObject go = new GameObject(name);
      go.transform.SetParent(parent, false);
      // Unity cones emit along local +Z. An X rotation of 90 turns that to straight down, for
      // falling emitters placed spec.height above the parent. An X rotation of -90 turns it
      // straight up, for rising emitters placed at the parent's origin.
      go.transform.localPosition = spec.falling ? Vector3.up * spec.height : Vector3.zero;
      go.transform.localRotation = Quaternion.Euler(spec.falling ? 90f : -90f, 0f, 0f);
      ParticleSystem particles = go.AddComponent<ParticleSystem>();
      ParticleSystem.MainModule main = particles.main;
      main.loop = true;
      main.playOnAwake = true;
      // With world simulation space, particles already emitted stay where they were when the
      // parent moves.
      main.simulationSpace = ParticleSystemSimulationSpace.World;
      // The ranges are ±30% for lifetime and ±40% for speed and size. For example, FirePatchSpec's
      // lifetime of 0.9 gives 0.63 to 1.17 seconds.
      main.startLifetime = new ParticleSystem.MinMaxCurve(spec.lifetime * 0.7f, spec.lifetime * 1.3f);
      main.startSpeed = new ParticleSystem.MinMaxCurve(spec.speed * 0.6f, spec.speed * 1.4f);
      main.startSize = new ParticleSystem.MinMaxCurve(spec.size * 0.6f, spec.size * 1.4f);
      main.startColor = new ParticleSystem.MinMaxGradient(spec.colorA, spec.colorB);
      main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
      main.maxParticles = 600;
      // Falling particles get a slight downward pull. Rising ones get a slight lift.
      main.gravityModifier = spec.falling ? 0.15f : -0.05f;
      ParticleSystem.EmissionModule emission = particles.emission;
      emission.rateOverTime = spec.rate;
      ParticleSystem.ShapeModule shape = particles.shape;
      shape.shapeType = ParticleSystemShapeType.Cone;
      // An angle of 0 gives a straight column. The radius is clamped to at least 0.1 so a zero or
      // negative zone radius still gives a usable shape, and a thickness of 1 emits over the whole
      // disc.
      shape.angle = 0f;
      shape.radius = Mathf.Max(0.1f, spec.radius);
      shape.radiusThickness = 1f;
      ParticleSystem.ColorOverLifetimeModule col = particles.colorOverLifetime;
      col.enabled = true;
      // Alpha fades in over the first 15% of lifetime, holds until 60%, then fades to 0. The white
      // color keys leave startColor unchanged.
      Gradient fade = new Gradient();
      fade.SetKeys(
        new GradientColorKey[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
        new GradientAlphaKey[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.15f), new GradientAlphaKey(1f, 0.6f), new GradientAlphaKey(0f, 1f) }
      );
      col.color = new ParticleSystem.MinMaxGradient(fade);
      ParticleSystemRenderer rend = go.GetComponent<ParticleSystemRenderer>();
      rend.renderMode = ParticleSystemRenderMode.Billboard;
      // Without a material the renderer is turned off, but the object is still returned with its
      // particle system attached.
      if (spec.material) {
        rend.material = spec.material;
      } else {
        Log.Warn("RuntimeVfx: sin material para '" + name + "', el emisor queda apagado.");
        rend.enabled = false;
      }
      return go;
    }

    /// <summary>
    /// Prefab de ghost para zonas: crea un objeto inactivo con ProjectileGhostController y
    /// el emisor, lo clona como prefab y destruye el temporal.
    /// </summary>
    public static GameObject BuildZoneGhost(string name, EmitterSpec spec) {
      // The template is built while inactive, so component Awake and playOnAwake do not run on the
      // temporary scene object. PrefabAPI.InstantiateClone with false makes a copy without network
      // registration, and the temporary is then destroyed.
      GameObject go = new GameObject(name + "Tmp");
      go.SetActive(false);
      go.AddComponent<ProjectileGhostController>();
      AddEmitter(go.transform, "Emitter", spec);
      GameObject clone = PrefabAPI.InstantiateClone(go, name, false);
      clone.SetActive(true);
      UnityEngine.Object.Destroy(go);
      return clone;
    }

    /// <summary>
    /// Holds the settings AddEmitter reads. height is used only when falling is true.
    /// </summary>
    public struct EmitterSpec {
      public Material material;
      public Color colorA;
      public Color colorB;
      public float radius;
      /// <summary>Partículas por segundo sobre toda la zona.</summary>
      public float rate;
      public float size;
      public float lifetime;
      public float speed;
      public bool falling;
      public float height;
    }

    /// <summary>
    /// Fire patch settings. The cone radius is 90% of the zone radius and the rate is 18 per unit
    /// of radius. For example, radius 5 gives a 4.5 cone at 90 particles per second.
    /// </summary>
    public static EmitterSpec FirePatchSpec(float radius) {
      return new EmitterSpec {
        material = FireMaterial,
        colorA = new Color(1f, 0.55f, 0.1f, 0.9f),
        colorB = new Color(1f, 0.15f, 0.02f, 0.9f),
        radius = radius * 0.9f,
        rate = 18f * radius,
        size = 1.6f,
        lifetime = 0.9f,
        speed = 2.5f,
        falling = false
      };
    }

    /// <summary>
    /// Snow settings. Snow falls from 7 units above the zone at 10 particles per second per unit of
    /// radius. For example, radius 4 gives 40 particles per second.
    /// </summary>
    public static EmitterSpec SnowSpec(float radius) {
      return new EmitterSpec {
        material = IceMaterial,
        colorA = new Color(0.85f, 0.95f, 1f, 0.9f),
        colorB = new Color(0.55f, 0.8f, 1f, 0.9f),
        radius = radius,
        rate = 10f * radius,
        size = 0.7f,
        lifetime = 2.2f,
        speed = 3f,
        falling = true,
        height = 7f
      };
    }

    /// <summary>
    /// Ember settings. The rate is a base of 10 plus 6 per unit of radius. For example, radius 3
    /// gives 28 particles per second.
    /// </summary>
    public static EmitterSpec EmberSpec(float radius) {
      return new EmitterSpec {
        material = FireMaterial,
        colorA = new Color(1f, 0.6f, 0.1f, 0.8f),
        colorB = new Color(1f, 0.2f, 0.05f, 0.8f),
        radius = radius,
        rate = 10f + 6f * radius,
        size = 0.7f,
        lifetime = 0.7f,
        speed = 1.5f,
        falling = false
      };
    }
  }

  internal static class SkillSetup {
    /// <summary>
    /// Set by ApplyTectonicInPlace. Nothing shown resets it.
    /// </summary>
    public static bool tectonicApplied;

    public static void Init() {
      // The configured mode applies only to Chain Bolt, Glacial Pillar and Ion Glide. Frost Bolt,
      // Fireball and the Tectonic fallback always add a variant.
      ReworkMode mode = Cfg.Mode.Value;
      if (Cfg.ChainEnabled.Value && ChainBoltContent.projectilePrefab) {
        bool escOk = ChainBoltContent.vanillaEsc;
        // When the content reports its vanilla state is usable, the *Vanilla state type is used.
        // Otherwise the mod's own state type is used.
        Type chainState = escOk ? typeof(FireChainBoltVanilla) : typeof(FireChainBolt);
        Log.Info("Chain Bolt usa estado: " + chainState.Name);
        Rework(Assets.PrimaryFamily, Assets.SdPlasmaBolt, mode, "ArtiRework_ChainBolt", def => {
          def.activationState = new SerializableEntityStateType(chainState);
          def.activationStateMachineName = "Weapon";
          def.skillNameToken = Tokens.ChainName;
          def.skillDescriptionToken = Tokens.ChainDesc;
          def.keywordTokens = Array.Empty<string>();
        });
      }

      if (Cfg.FrostBoltEnabled.Value && FrostBoltContent.projectilePrefab) {
        // The vanilla-based state needs both the config switch and the content flag.
        bool useVanilla = Cfg.FrostBoltUseVanillaState.Value && FrostBoltContent.vanillaEsc;
        Type frostState = useVanilla ? typeof(FireFrostBoltVanilla) : typeof(FireFrostBolt);
        Log.Info("Frost Bolt usa estado: " + frostState.Name);
        Rework(Assets.PrimaryFamily, Assets.SdFireBolt, ReworkMode.AddVariant, "ArtiRework_FrostBolt", def => {
          def.activationState = new SerializableEntityStateType(frostState);
          def.activationStateMachineName = "Weapon";
          def.skillNameToken = Tokens.FrostBoltName;
          def.skillDescriptionToken = Tokens.FrostBoltDesc;
          def.keywordTokens = new[] { Tokens.FrostbiteKeyword, "KEYWORD_FREEZING" };
          // Charges come from config, clamped to at least 1. Each cast consumes one charge and
          // each recharge restores one.
          def.baseMaxStock = Mathf.Max(1, Cfg.FrostBoltCharges.Value);
          def.rechargeStock = 1;
          def.requiredStock = 1;
          def.stockToConsume = 1;
          // The icon is borrowed only when SdNanoSpear and its icon both exist. Otherwise the
          // clone keeps the icon copied from SdFireBolt.
          if (Assets.SdNanoSpear && Assets.SdNanoSpear.icon) {
            def.icon = Assets.SdNanoSpear.icon;
          }
        });
      }

      if (Cfg.FireballEnabled.Value && FireballContent.projectilePrefab) {
        // The vanilla-based state is used only when both the charge and throw flags hold.
        bool fireballEscOk = FireballContent.chargeEsc && FireballContent.throwEsc;
        Type fireballState = fireballEscOk ? typeof(ChargeFireballVanilla) : typeof(ChargeFireball);
        Log.Info("Fireball usa estado: " + fireballState.Name);
        Rework(Assets.SecondaryFamily, Assets.SdNanoBomb, ReworkMode.AddVariant, "ArtiRework_Fireball", def => {
          def.activationState = new SerializableEntityStateType(fireballState);
          def.activationStateMachineName = "Weapon";
          def.skillNameToken = Tokens.FireballName;
          def.skillDescriptionToken = Tokens.FireballDesc;
          // The Ember keyword is listed only when direct-hit ember is enabled in config.
          def.keywordTokens = Cfg.FireballDirectHitEmber.Value
            ? new[] { "KEYWORD_IGNITE", Tokens.EmberKeyword }
            : new[] { "KEYWORD_IGNITE" };
          def.baseRechargeInterval = Cfg.FireballCooldown.Value;
          def.baseMaxStock = 1;
          def.rechargeStock = 1;
          def.requiredStock = 1;
          def.stockToConsume = 1;
          def.mustKeyPress = true;
          // The cooldown starts when the charge-and-throw sequence ends, not when the skill is
          // pressed.
          def.beginSkillCooldownOnSkillEnd = true;
          if (Assets.SdFireBolt && Assets.SdFireBolt.icon) {
            def.icon = Assets.SdFireBolt.icon;
          }
        });
      }

      if (Cfg.TectonicEnabled.Value && TectonicContent.shardPrefab) {
        // This state is used only by the fallback variant. ApplyTectonicInPlace works out its own
        // state.
        Type tectonicState = TectonicState();
        Log.Info("Tectonic Blast usa estado: " + tectonicState.Name);
        SkillDef vanillaTectonic = TectonicContent.vanillaSkill;
        // When the vanilla SkillDef is found it is changed in place; otherwise a variant cloned
        // from SdSnapfreeze stands in. This block runs before Glacial Pillar, which may edit
        // SdSnapfreeze in place under Replace, so the clone is taken from the unedited skill.
        if (vanillaTectonic) {
          ApplyTectonicInPlace(vanillaTectonic);
        } else {
          Log.Warn("Tectonic Blast vanilla todavía no localizada; creo una variante propia y reintento al terminar la carga.");
          Rework(Assets.UtilityFamily, Assets.SdSnapfreeze, ReworkMode.AddVariant, "ArtiRework_TectonicBlast", def => {
            def.activationState = new SerializableEntityStateType(tectonicState);
            def.activationStateMachineName = "Weapon";
            def.skillNameToken = Tokens.TectonicName;
            def.skillDescriptionToken = Tokens.TectonicDesc;
            def.keywordTokens = Array.Empty<string>();
            // Only the fallback variant takes its cooldown from config. The in-place path keeps
            // the vanilla baseRechargeInterval.
            def.baseRechargeInterval = Cfg.TectonicFallbackCooldown.Value;
            def.baseMaxStock = 1;
            def.rechargeStock = 1;
            def.requiredStock = 1;
            def.stockToConsume = 1;
            def.mustKeyPress = true;
            def.beginSkillCooldownOnSkillEnd = true;
            // Sprinting neither stops this skill nor is stopped by it.
            def.cancelSprintingOnActivation = false;
            def.canceledFromSprinting = false;
          });
        }
      }

      if (Cfg.PillarEnabled.Value && FrostPillarContent.pillarPrefab) {
        bool pillarEscOk = FrostPillarContent.chargeEsc && FrostPillarContent.throwEsc;
        // Without the vanilla flags, the fallback is FireFrostPillar, not a charge state.
        Type pillarState = pillarEscOk ? typeof(ChargeFrostPillarVanilla) : typeof(FireFrostPillar);
        Log.Info("Pilar Glacial usa estado: " + pillarState.Name);
        // Under Replace this changes SdSnapfreeze itself. Under AddVariant it appends another
        // variant to the utility family.
        Rework(Assets.UtilityFamily, Assets.SdSnapfreeze, mode, "ArtiRework_GlacialPillar", def => {
          def.activationState = new SerializableEntityStateType(pillarState);
          def.activationStateMachineName = "Weapon";
          def.skillNameToken = Tokens.PillarName;
          def.skillDescriptionToken = Tokens.PillarDesc;
          def.keywordTokens = new[] { "KEYWORD_FREEZING" };
          def.mustKeyPress = true;
        });
      }

      // Flamethrower: descripción + keyword Ember + ágil.
      if (Cfg.FlameEnabled.Value && Assets.SdFlamethrower) {
        // The Flamethrower is always changed in place, whatever the mode. Only its description and
        // keywords change, and its name token is left as is.
        Assets.SdFlamethrower.skillDescriptionToken = Tokens.FlameDesc;
        Assets.SdFlamethrower.keywordTokens = Cfg.FlameAgile.Value
          ? new[] { "KEYWORD_AGILE", "KEYWORD_IGNITE", Tokens.EmberKeyword }
          : new[] { "KEYWORD_IGNITE", Tokens.EmberKeyword };
        // An agile Flamethrower can be used while sprinting without ending the sprint.
        if (Cfg.FlameAgile.Value) {
          Assets.SdFlamethrower.canceledFromSprinting = false;
          Assets.SdFlamethrower.cancelSprintingOnActivation = false;
        }
      }

      // Unlike the other skills, Ion Glide depends only on config and does not check for a content
      // prefab.
      if (Cfg.IonEnabled.Value) {
        bool ionEscOk = IonGlideContent.vanillaEsc;
        Type ionState = ionEscOk ? typeof(IonGlideVanilla) : typeof(IonGlideState);
        Log.Info("Ion Glide usa estado: " + ionState.Name);
        Rework(Assets.SpecialFamily, Assets.SdIonSurge, mode, "ArtiRework_IonGlide", def => {
          def.activationState = new SerializableEntityStateType(ionState);
          // Ion Glide runs on the "Body" state machine, unlike the other skills, which use
          // "Weapon".
          def.activationStateMachineName = "Body";
          def.skillNameToken = Tokens.IonName;
          def.skillDescriptionToken = Tokens.IonDesc;
          // The Stunning keyword is listed only when the config makes the blast stun.
          def.keywordTokens = Cfg.IonBlastStuns.Value ? new[] { "KEYWORD_STUNNING" } : Array.Empty<string>();
          def.interruptPriority = InterruptPriority.Skill;
          def.mustKeyPress = true;
          def.canceledFromSprinting = false;
          def.cancelSprintingOnActivation = false;
          def.forceSprintDuringState = false;
          def.beginSkillCooldownOnSkillEnd = true;
        });
      }
    }

    /// <summary>
    /// Returns the mod's own charge state unless both the charge and fire flags hold.
    /// </summary>
    private static Type TectonicState() {
      if (!TectonicContent.chargeEsc || !TectonicContent.fireEsc) {
        return typeof(ChargeTectonicBlast);
      }
      return typeof(ChargeTectonicVanilla);
    }

    /// <summary>
    /// Aplica el rework directamente sobre el Tectonic Blast vanilla, una sola vez.
    /// </summary>
    public static void ApplyTectonicInPlace(SkillDef vanilla) {
      // A missing def, or a second call, does nothing. The flag is set before the edits.
      if (!vanilla || tectonicApplied) {
        return;
      }
      tectonicApplied = true;
      Type tectonicState = TectonicState();
      vanilla.activationState = new SerializableEntityStateType(tectonicState);
      vanilla.activationStateMachineName = "Weapon";
      // Only the description token changes. The name token and cooldown stay as they are in
      // vanilla, and the cooldown is logged for reference.
      vanilla.skillDescriptionToken = Tokens.TectonicDesc;
      vanilla.mustKeyPress = true;
      vanilla.beginSkillCooldownOnSkillEnd = true;
      Log.Info($"Tectonic Blast: rework aplicado a '{vanilla.skillName}' (estado {tectonicState.Name}, cooldown {vanilla.baseRechargeInterval}s).");
    }

    /// <summary>
    /// Replace mutates the shared vanilla SkillDef. Otherwise a clone is named before edit
    /// runs, is registered, and is appended with no unlockable required.
    /// </summary>
    private static void Rework(SkillFamily family, SkillDef vanilla, ReworkMode mode, string newName, Action<SkillDef> edit) {
      // If the family or the vanilla def is missing, the edit delegate never runs and nothing is
      // registered.
      if (!family || !vanilla) {
        Log.Warn(newName + ": falta la familia o el SkillDef vanilla; se omite.");
        return;
      }
      // Replace registers nothing and adds no variant. The edits land on the shared vanilla def
      // that the family already lists.
      if (mode == ReworkMode.Replace) {
        edit(vanilla);
        Log.Info(newName + ": reemplazada en su lugar (vanilla: " + vanilla.skillName + ").");
      } else {
        // Instantiate copies the ScriptableObject, and the new name is set before edit runs. This
        // leaves vanilla untouched.
        SkillDef copy = UnityEngine.Object.Instantiate(vanilla);
        copy.name = newName;
        copy.skillName = newName;
        edit(copy);
        // The clone is registered with ContentAddition before it is offered as a variant.
        ContentAddition.AddSkillDef(copy);
        SkillFamily.Variant variant = new SkillFamily.Variant {
          skillDef = copy,
          unlockableDef = null,
          viewableNode = new ViewablesCatalog.Node(copy.skillNameToken, false, null)
        };
        // ArrayAppend replaces family.variants with a longer array that ends in the new variant.
        // With a null unlockable the variant is available without unlocking, and its viewable node
        // is keyed on the name token that edit set.
        HG.ArrayUtils.ArrayAppend(ref family.variants, ref variant);
        Log.Info(newName + ": agregada como variante nueva.");
      }
    }
  }
}
