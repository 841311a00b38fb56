// Stand-in for the game's (Risk of Rain 2) own content, the part that src/ loads by key: the
// Artificer body and its skill families and SkillDefs, the enemy bodies, the Artificer's state
// configurations, projectiles, ghosts, effects, buffs and icons. Art is blank placeholders; the
// numbers are set where src/ reads them. Addressables fills its registry from here on first use,
// and RoR2Application builds the catalogs from here and from R2API's ContentAddition.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EntityStates;
using EntityStates.Mage;
using EntityStates.Mage.Weapon;
using HG.GeneralSerializer;
using R2API;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace RoR2
{
    public static class GameContent
    {
        private static readonly List<BuffDef> buffs = new List<BuffDef>();
        private static readonly List<GameObject> projectiles = new List<GameObject>();
        private static readonly List<EntityStateConfiguration> escs = new List<EntityStateConfiguration>();
        private const string Mage = "RoR2/Base/Mage/";

        /// <summary>Takes the game's content with these keys out of the registry and the catalogs (for a test).</summary>
        public static void Remove(params string[] keys)
        {
            var d = Addressables.assets;
            if (d.Count == 0) Addressables.ResourceLocators.ToList();
            foreach (var key in keys)
            {
                if (!d.TryGetValue(key, out var asset)) continue;
                d.Remove(key);
                buffs.Remove(asset as BuffDef);
                escs.Remove(asset as EntityStateConfiguration);
                foreach (var fam in d.Values.OfType<SkillFamily>())
                    fam.variants = fam.variants.Where(v => v.skillDef != asset).ToArray();
            }
        }

        internal static void Fill(Dictionary<string, UnityEngine.Object> d)
        {
            var icon = Asset(new Sprite(), "texBuffOnFireIcon");
            d["RoR2/Base/Common/texBuffOnFireIcon.tif"] = icon;
            d["RoR2/Base/Common/bdOnFire.asset"] = Buff("bdOnFire", false, icon);
            d["RoR2/Base/Common/bdSlow50.asset"] = Buff("bdSlow50", false, Asset(new Sprite(), "texBuffSlow50Icon"));
            d["RoR2/Base/Common/bdSlow60.asset"] = Buff("bdSlow60", false, Asset(new Sprite(), "texBuffSlow60Icon"));
            d["RoR2/Base/Common/bdSlow80.asset"] = Buff("bdSlow80", false, Asset(new Sprite(), "texBuffSlow80Icon"));
            d["RoR2/DLC2/Chef/bdOiled.asset"] = Buff("bdOiled", false, Asset(new Sprite(), "texBuffOiledIcon"));

            var fireFx = Effect("OmniExplosionVFXFire", "matFireParticle");
            var lightningFx = Effect("OmniImpactVFXLightningMage", "matLightningParticle");
            var iceFx = Effect("MageIceExplosion", "matIceParticle");
            d["RoR2/Base/IgniteOnKill/IgniteExplosionVFX.prefab"] = Effect("IgniteExplosionVFX", "matGasolineFire");
            d["RoR2/Base/ElementalRings/IceRingExplosion.prefab"] = Effect("IceRingExplosion", "matIceRing");
            foreach (var n in new[] { "MuzzleflashMageLightning", "MuzzleflashMageFire", "MuzzleflashMageIce" })
                d[Mage + n + ".prefab"] = Effect(n, "mat" + n);
            var chargeFx = Effect("ChargeMageLightningBomb", "matChargeLightning");
            chargeFx.AddComponent<ScaleParticleSystemDuration>();
            d["RoR2/Base/NearbyDamageBonus/NearbyDamageBonusIndicator.prefab"] = Indicator("NearbyDamageBonusIndicator", "matNearbyDamageBonusRangeIndicator");
            d["RoR2/Base/Icicle/IcicleAura.prefab"] = Indicator("IcicleAura", "matIcicleAura");

            var lightningBolt = Projectile("MageLightningboltBasic", 80f, 2f, 1f, lightningFx, Ghost("MageLightningboltGhost"));
            var fireBolt = Projectile("MageFireboltBasic", 80f, 2f, 1f, fireFx, Ghost("MageFireboltGhost"));
            fireBolt.GetComponent<ProjectileDamage>().damageType = DamageType.IgniteOnHit;
            var nanoBomb = Projectile("MageLightningBombProjectile", 40f, 4f, 8f, lightningFx, Ghost("MageLightningBombGhost"));
            var iceBomb = Projectile("MageIceBombProjectile", 80f, 3f, 2f, iceFx, Ghost("MageIceBombGhost"));
            var pillar = Projectile("MageIcewallPillarProjectile", 0f, 5f, 3f, iceFx, Ghost("MageIcewallPillarGhost"));
            pillar.GetComponent<Rigidbody>().isKinematic = true;
            pillar.GetComponent<ProjectileSimple>().lifetime = 20f;
            pillar.AddComponent<DestroyOnTimer>().duration = 6f;
            pillar.GetComponent<ProjectileDamage>().damageType = DamageType.Freeze2s;
            var shard = Projectile("MageTectonicShardProjectile", 70f, 1f, 2f, Effect("TectonicShardImpact", "matRock"), Ghost("MageTectonicShardGhost"));
            var bigFireball = Projectile("LemurianBigFireball", 40f, 5f, 6f, fireFx, Ghost("LemurianBigFireballGhost"));
            bigFireball.GetComponent<ProjectileDamage>().damageType = DamageType.IgniteOnHit;
            var fireball = Projectile("Fireball", 60f, 5f, 1f, fireFx, Ghost("FireballGhost"));
            // Fireball also keeps the ProjectileImpactExplosion that Projectile adds, so here it
            // blasts in a radius of 1 on impact. ProjectileSingleTargetImpact is empty in this
            // stub, while the game's Lemurian fireball damages only the body it hits, through that
            // component.
            fireball.AddComponent<ProjectileSingleTargetImpact>();
            d[Mage + "MageLightningboltBasic.prefab"] = lightningBolt;
            d[Mage + "MageFireboltBasic.prefab"] = fireBolt;
            d[Mage + "MageLightningBombProjectile.prefab"] = nanoBomb;
            d[Mage + "MageIceBombProjectile.prefab"] = iceBomb;
            d[Mage + "MageIcewallPillarProjectile.prefab"] = pillar;
            d["RoR2/DLC2/Mage/MageTectonicShardProjectile.prefab"] = shard;
            d["RoR2/Base/LemurianBruiser/LemurianBigFireball.prefab"] = bigFireball;
            d["RoR2/Base/Lemurian/Fireball.prefab"] = fireball;
            d["RoR2/DLC1/Molotov/MolotovProjectileDotZone.prefab"] = MolotovZone();

            d[Mage + "EntityStates.Mage.Weapon.FireFireBolt.asset"] = Esc<FireFireBolt>(
                ("projectilePrefab", fireBolt), ("damageCoefficient", 2.2f), ("force", 20f), ("baseDuration", 0.25f),
                ("muzzleflashEffectPrefab", d[Mage + "MuzzleflashMageFire.prefab"]), ("attackSoundString", "Play_mage_m1_shoot"));
            d[Mage + "EntityStates.Mage.Weapon.FireLightningBolt.asset"] = Esc<FireLightningBolt>(
                ("projectilePrefab", lightningBolt), ("damageCoefficient", 2.8f), ("force", 20f), ("baseDuration", 0.25f),
                ("muzzleflashEffectPrefab", d[Mage + "MuzzleflashMageLightning.prefab"]), ("attackSoundString", "Play_mage_m1_cast_lightning"));
            d[Mage + "EntityStates.Mage.Weapon.ChargeNovabomb.asset"] = Esc<ChargeNovabomb>(
                ("baseDuration", 2f), ("chargeEffectPrefab", chargeFx), ("chargeSoundString", "Play_mage_m2_charge"));
            d[Mage + "EntityStates.Mage.Weapon.ThrowNovabomb.asset"] = Esc<ThrowNovabomb>(
                ("projectilePrefab", nanoBomb), ("minDamageCoefficient", 4f), ("maxDamageCoefficient", 20f), ("force", 2000f),
                ("selfForce", 1000f), ("baseDuration", 0.4f), ("attackSoundString", "Play_mage_m2_shoot"));
            d[Mage + "EntityStates.Mage.Weapon.ThrowIcebomb.asset"] = Esc<ThrowIcebomb>(("projectilePrefab", iceBomb));
            d[Mage + "EntityStates.Mage.Weapon.Flamethrower.asset"] = Esc<Flamethrower>(
                ("maxDistance", 20f), ("totalDamageCoefficient", 20f), ("radius", 2f), ("baseEntryDuration", 0.6f),
                ("baseFlamethrowerDuration", 2f), ("tickFrequency", 8f), ("ignitePercentChance", 50f));
            d[Mage + "EntityStates.Mage.FlyUpState.asset"] = Esc<FlyUpState>(
                ("blastAttackEffect", d[Mage + "MuzzleflashMageLightning.prefab"]), ("blastDamageCoefficient", 8f), ("blastRadius", 8f));
            d["RoR2/DLC2/Mage/EntityStates.Mage.Weapon.FireShards.asset"] = Esc<FireShards>(
                ("projectilePrefab", shard), ("minDamageCoefficient", 1f), ("maxDamageCoefficient", 1f));

            var primary = Family("MageBodyPrimaryFamily",
                d[Mage + "MageBodyFireFirebolt.asset"] = Skill<FireFireBolt>("MageBodyFireFirebolt", "MAGE_PRIMARY_FIRE_NAME", 1.3f, 4),
                d[Mage + "MageBodyFireLightningBolt.asset"] = Skill<FireLightningBolt>("MageBodyFireLightningBolt", "MAGE_PRIMARY_LIGHTNING_NAME", 1.3f, 4));
            var secondary = Family("MageBodySecondaryFamily",
                d[Mage + "MageBodyNovaBomb.asset"] = Skill<ChargeNovabomb>("MageBodyNovaBomb", "MAGE_SECONDARY_LIGHTNING_NAME", 5f, 1),
                d[Mage + "MageBodyIceBomb.asset"] = Skill<ThrowIcebomb>("MageBodyIceBomb", "MAGE_SECONDARY_ICE_NAME", 5f, 1));
            var utility = Family("MageBodyUtilityFamily",
                d[Mage + "MageBodyWall.asset"] = Skill<ThrowIcebomb>("MageBodyWall", "MAGE_UTILITY_ICE_NAME", 12f, 1),
                d["RoR2/DLC2/Mage/MageBodyTectonicBlast.asset"] = Skill<FireShards>("MageBodyTectonicBlast", "MAGE_UTILITY_TECTONIC_NAME", 8f, 1));
            var special = Family("MageBodySpecialFamily",
                d[Mage + "MageBodyFlamethrower.asset"] = Skill<Flamethrower>("MageBodyFlamethrower", "MAGE_SPECIAL_FIRE_NAME", 5f, 1),
                d[Mage + "MageBodyFlyUp.asset"] = Skill<FlyUpState>("MageBodyFlyUp", "MAGE_SPECIAL_LIGHTNING_NAME", 8f, 1));
            ((SkillDef)d[Mage + "MageBodyFlyUp.asset"]).activationStateMachineName = "Body";
            ((SkillDef)d[Mage + "MageBodyFlamethrower.asset"]).canceledFromSprinting = true;
            d[Mage + "MageBodyPrimaryFamily.asset"] = primary;
            d[Mage + "MageBodySecondaryFamily.asset"] = secondary;
            d[Mage + "MageBodyUtilityFamily.asset"] = utility;
            d[Mage + "MageBodySpecialFamily.asset"] = special;
            LanguageAPI.Add("MAGE_UTILITY_TECTONIC_NAME", "Tectonic Blast");
            foreach (var (token, text) in new[] {
                ("MAGE_PRIMARY_FIRE_NAME", "Flame Bolt"), ("MAGE_PRIMARY_LIGHTNING_NAME", "Plasma Bolt"),
                ("MAGE_SECONDARY_LIGHTNING_NAME", "Charged Nano-Bomb"), ("MAGE_SECONDARY_ICE_NAME", "Cast Nano-Spear"),
                ("MAGE_UTILITY_ICE_NAME", "Snapfreeze"), ("MAGE_SPECIAL_FIRE_NAME", "Flamethrower"), ("MAGE_SPECIAL_LIGHTNING_NAME", "Ion Surge"),
                ("KEYWORD_IGNITE", "<style=cKeywordName>Ignite</style><style=cSub>Deal damage over time.</style>"),
                ("KEYWORD_FREEZING", "<style=cKeywordName>Freezing</style><style=cSub>Freeze enemies in place.</style>"),
                ("KEYWORD_AGILE", "<style=cKeywordName>Agile</style><style=cSub>The skill can be used while sprinting.</style>"),
                ("KEYWORD_STUNNING", "<style=cKeywordName>Stunning</style><style=cSub>Interrupt enemies.</style>") })
                LanguageAPI.Add(token, text);

            d[Mage + "MageBody.prefab"] = MageBody(primary, secondary, utility, special);
            d["RoR2/Base/Lemurian/LemurianBody.prefab"] = Enemy("LemurianBody", 80f, true);
            d["RoR2/Base/Titan/TitanBody.prefab"] = Enemy("TitanBody", 2100f, false);
        }

        /// <summary>The catalogs at load: the game's content and what mods added through ContentAddition.</summary>
        internal static void InitCatalogs()
        {
            BuffCatalog.Init(buffs.Concat(ContentAddition.buffDefs));
            RoR2Content.Buffs.OnFire = buffs.FirstOrDefault(b => b.name == "bdOnFire");
            RoR2Content.Buffs.Slow50 = buffs.FirstOrDefault(b => b.name == "bdSlow50");
            RoR2Content.Buffs.Slow60 = buffs.FirstOrDefault(b => b.name == "bdSlow60");
            RoR2Content.Buffs.Slow80 = buffs.FirstOrDefault(b => b.name == "bdSlow80");
            ProjectileCatalog.Init(projectiles.Concat(ContentAddition.projectiles));
            var gameStates = typeof(EntityState).Assembly.GetTypes().Where(t => typeof(EntityState).IsAssignableFrom(t) && !t.IsAbstract);
            EntityStateCatalog.Init(gameStates.Concat(ContentAddition.entityStates), escs.Concat(ContentAddition.entityStateConfigurations));
        }

        private static T Asset<T>(T asset, string name) where T : UnityEngine.Object
        {
            asset.name = name;
            return asset;
        }

        private static GameObject Prefab(string name, Transform parent = null)
        {
            var go = new GameObject(name, false);
            if (parent) go.transform.SetParent(parent, false);
            return go;
        }

        private static BuffDef Buff(string name, bool canStack, Sprite icon)
        {
            var b = ScriptableObject.CreateInstance<BuffDef>();
            b.name = name;
            b.canStack = canStack;
            b.isDebuff = true;
            b.iconSprite = icon;
            buffs.Add(b);
            return b;
        }

        private static GameObject Effect(string name, string material)
        {
            var go = Prefab(name);
            var ps = go.AddComponent<ParticleSystem>();
            ps.GetComponent<ParticleSystemRenderer>().sharedMaterial = Asset(new Material(), material);
            var light = Prefab("Point Light", go.transform).AddComponent<Light>();
            light.range = 6f;
            return go;
        }

        private static GameObject Indicator(string name, string material)
        {
            var go = Prefab(name);
            var mat = Asset(new Material(), material);
            mat.SetColor("_TintColor", new Color(1f, 0.5f, 0.2f, 0.5f));
            Prefab("Sphere", go.transform).AddComponent<MeshRenderer>().sharedMaterial = mat;
            return go;
        }

        private static GameObject Ghost(string name)
        {
            var go = Prefab(name);
            go.AddComponent<ProjectileGhostController>();
            go.AddComponent<TrailRenderer>().widthMultiplier = 0.5f;
            go.AddComponent<Light>().range = 4f;
            var mesh = Prefab("Mesh", go.transform);
            mesh.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            mesh.AddComponent<MeshRenderer>().sharedMaterial = Asset(new Material(), "mat" + name);
            return go;
        }

        private static GameObject Projectile(string name, float speed, float lifetime, float blastRadius, GameObject impactEffect, GameObject ghost)
        {
            var go = Prefab(name);
            go.layer = LayerIndex.projectile.intVal;
            go.AddComponent<NetworkIdentity>();
            go.AddComponent<TeamFilter>();
            go.AddComponent<ProjectileController>().ghostPrefab = ghost;
            go.AddComponent<ProjectileDamage>();
            var simple = go.AddComponent<ProjectileSimple>();
            simple.desiredForwardSpeed = speed;
            simple.lifetime = lifetime;
            go.AddComponent<Rigidbody>().useGravity = false;
            go.AddComponent<SphereCollider>().radius = 0.3f;
            var impact = go.AddComponent<ProjectileImpactExplosion>();
            impact.blastRadius = blastRadius;
            impact.lifetime = lifetime;
            impact.impactEffect = impactEffect;
            go.AddComponent<TrailRenderer>();
            Prefab("Flare", go.transform).AddComponent<ParticleSystem>();
            projectiles.Add(go);
            return go;
        }

        /// <summary>
        /// This is only the shape of the game's Molotov fire zone. It gets no ProjectileDotZone,
        /// the component that deals the game's damage ticks to bodies inside its hit box, so this
        /// prefab damages nothing.
        /// </summary>
        private static GameObject MolotovZone()
        {
            var go = Prefab("MolotovProjectileDotZone");
            go.AddComponent<ProjectileController>();
            go.AddComponent<TeamFilter>();
            go.AddComponent<HitBoxGroup>();
            var box = Prefab("HitBox", go.transform);
            box.AddComponent<HitBox>();
            box.transform.localScale = new Vector3(8f, 2f, 8f);
            Prefab("Fire", go.transform).AddComponent<ParticleSystem>().GetComponent<ParticleSystemRenderer>().sharedMaterial =
                Asset(new Material(), "matMolotovFire");
            return go;
        }

        private static EntityStateConfiguration Esc<T>(params (string field, object value)[] fields) where T : EntityState
        {
            var esc = ScriptableObject.CreateInstance<EntityStateConfiguration>();
            esc.name = typeof(T).FullName;
            esc.targetType = new SerializableEntityStateType(typeof(T));
            esc.serializedFieldsCollection.serializedFields = fields.Select(f => new SerializedField
            {
                fieldName = f.field,
                fieldValue = f.value is UnityEngine.Object o
                    ? new SerializedValue { objectValue = o }
                    : new SerializedValue { stringValue = Convert.ToString(f.value, CultureInfo.InvariantCulture) }
            }).ToArray();
            escs.Add(esc);
            return esc;
        }

        private static SkillDef Skill<T>(string name, string token, float cooldown, int stock) where T : EntityState
        {
            var sd = ScriptableObject.CreateInstance<SkillDef>();
            sd.name = sd.skillName = name;
            sd.skillNameToken = token;
            sd.skillDescriptionToken = token.Replace("_NAME", "_DESCRIPTION");
            sd.activationState = new SerializableEntityStateType(typeof(T));
            sd.baseRechargeInterval = cooldown;
            sd.baseMaxStock = stock;
            sd.icon = Asset(new Sprite(), "tex" + name + "Icon");
            return sd;
        }

        private static SkillFamily Family(string name, params UnityEngine.Object[] defs)
        {
            var f = ScriptableObject.CreateInstance<SkillFamily>();
            f.name = name;
            f.variants = defs.Cast<SkillDef>().Select(sd => new SkillFamily.Variant
            {
                skillDef = sd, viewableNode = new ViewablesCatalog.Node(sd.skillNameToken, false)
            }).ToArray();
            return f;
        }

        private static GameObject Body(string name, float health, TeamIndex team, bool canBeFrozen, Type mainState)
        {
            var go = Prefab(name);
            go.AddComponent<NetworkIdentity>();
            var body = go.AddComponent<CharacterBody>();
            body.baseMaxHealth = health;
            body.levelMaxHealth = health * 0.3f;
            go.AddComponent<HealthComponent>();
            go.AddComponent<TeamComponent>().teamIndex = team;
            go.AddComponent<CharacterMotor>();
            go.AddComponent<CharacterDirection>();
            go.AddComponent<InputBankTest>();
            go.AddComponent<SetStateOnHurt>().canBeFrozen = canBeFrozen;
            var esm = go.AddComponent<EntityStateMachine>();
            esm.customName = "Body";
            esm.mainStateType = new SerializableEntityStateType(mainState);
            var hurt = Prefab("HurtBox", go.transform);
            hurt.layer = LayerIndex.entityPrecise.intVal;
            var capsule = hurt.AddComponent<CapsuleCollider>();
            capsule.center = new Vector3(0f, 1f, 0f);
            capsule.radius = body.radius;
            hurt.AddComponent<HurtBox>().healthComponent = go.GetComponent<HealthComponent>();
            return go;
        }

        private static GameObject Enemy(string name, float health, bool canBeFrozen)
        {
            var go = Body(name, health, TeamIndex.Monster, canBeFrozen, typeof(GenericCharacterMain));
            go.GetComponent<CharacterBody>().baseDamage = 11f;
            return go;
        }

        private static GameObject MageBody(params SkillFamily[] families)
        {
            var go = Body("MageBody", 110f, TeamIndex.Player, true, typeof(MageCharacterMain));
            var body = go.GetComponent<CharacterBody>();
            body.baseDamage = 12f;
            body.levelDamage = 2.4f;
            body.baseCrit = 0f;
            var weapon = go.AddComponent<EntityStateMachine>();
            weapon.customName = "Weapon";
            weapon.mainStateType = new SerializableEntityStateType(typeof(Idle));
            var skills = families.Select(f => { var s = go.AddComponent<GenericSkill>(); s.skillFamily = f; return s; }).ToArray();
            var locator = go.AddComponent<SkillLocator>();
            locator.primary = skills[0];
            locator.secondary = skills[1];
            locator.utility = skills[2];
            locator.special = skills[3];
            var model = Prefab("mdlMage", Prefab("ModelBase", go.transform).transform);
            model.AddComponent<Animator>();
            var children = model.AddComponent<ChildLocator>();
            children.transformPairs = new[] { ("MuzzleLeft", -0.4f), ("MuzzleRight", 0.4f), ("MuzzleBetweenHands", 0f) }
                .Select(m =>
                {
                    var t = Prefab(m.Item1, model.transform).transform;
                    t.localPosition = new Vector3(m.Item2, 1.4f, 0.4f);
                    return new ChildLocator.NameTransformPair { name = m.Item1, transform = t };
                }).ToArray();
            go.AddComponent<ModelLocator>().modelTransform = model.transform;
            return go;
        }
    }
}

namespace EntityStates.Mage.Weapon
{
    /// <summary>The game's Nano-Spear throw and Snapfreeze cast stand here as one plain throw.</summary>
    public class ThrowIcebomb : BaseThrowBombState { }

    /// <summary>The game's Tectonic Blast: throws its shard projectile.</summary>
    public class FireShards : BaseThrowBombState { }
}
