using R2API;
using RoR2;
using ArtificerRework.Skills.ChainBolt;
using ArtificerRework.Skills.FrostBolt;
using ArtificerRework.Skills.Fireball;
using ArtificerRework.Skills.Tectonic;
using ArtificerRework.Skills.FrostPillar;
using ArtificerRework.Skills.IonGlide;
using UnityEngine;

namespace ArtificerRework
{
    /// <summary>
    /// Registro de entidades del mod: estados y buffs. Las habilidades se activan en
    /// SkillSetup.
    /// </summary>
    internal static class Content
    {
        public static BuffDef EmberBuff;

        public static void Init()
        {
            // States and buffs are registered regardless of config, so every state type exists
            // even when its skill's Build is skipped.
            RegisterStates();
            RegisterBuffs();

            // Habilidades reconstruidas desde cero
            if (Cfg.ChainEnabled.Value)
                ChainBoltContent.Build();
            if (Cfg.FrostBoltEnabled.Value)
                FrostBoltContent.Build();
            if (Cfg.FireballEnabled.Value)
                FireballContent.Build();
            if (Cfg.TectonicEnabled.Value)
                TectonicContent.Build();
            if (Cfg.PillarEnabled.Value)
                FrostPillarContent.Build();
            if (Cfg.IonEnabled.Value)
                IonGlideContent.Build();
        }

        private static void RegisterStates()
        {
            // Habilidades reconstruidas
            ContentAddition.AddEntityState<FireChainBolt>(out _);
            ContentAddition.AddEntityState<ChargeFireball>(out _);
            ContentAddition.AddEntityState<ThrowFireball>(out _);
            ContentAddition.AddEntityState<ChargeTectonicBlast>(out _);
            ContentAddition.AddEntityState<FireTectonicBlast>(out _);
            ContentAddition.AddEntityState<FireFrostPillar>(out _);
            ContentAddition.AddEntityState<IonGlideState>(out _);
            ContentAddition.AddEntityState<IonLandingBlast>(out _);

            // Variantes vanilla de cada habilidad
            ContentAddition.AddEntityState<FireChainBoltVanilla>(out _);
            ContentAddition.AddEntityState<ChargeFireballVanilla>(out _);
            ContentAddition.AddEntityState<ThrowFireballVanilla>(out _);
            ContentAddition.AddEntityState<ChargeTectonicVanilla>(out _);
            ContentAddition.AddEntityState<FireTectonicVanilla>(out _);
            ContentAddition.AddEntityState<ChargeFrostPillarVanilla>(out _);
            ContentAddition.AddEntityState<FireFrostPillarThrow>(out _);
            ContentAddition.AddEntityState<IonGlideVanilla>(out _);

            // Escarcha
            ContentAddition.AddEntityState<FireFrostBolt>(out _);
            ContentAddition.AddEntityState<FireFrostBoltVanilla>(out _);
        }

        private static void RegisterBuffs()
        {
            // Marca de ignición. Reutilizamos el ícono de OnFire; si no está aún,
            // se pone en OnGameLoaded.
            EmberBuff = ScriptableObject.CreateInstance<BuffDef>();
            EmberBuff.name = "bdArtiReworkEmber";
            EmberBuff.buffColor = new Color(0.95f, 0.12f, 0.05f);
            // Non-stacking: the mark is either present or absent, and OnCharacterDeath only checks
            // HasBuff.
            EmberBuff.canStack = false;
            EmberBuff.isDebuff = true;
            EmberBuff.isHidden = false;
            EmberBuff.isCooldown = false;
            // Assets must be initialized before this runs; the field is read once here and only
            // copied into the BuffDef.
            EmberBuff.iconSprite = Assets.OnFireIcon; // puede venir null al registrarlo; se rellena después
            ContentAddition.AddBuffDef(EmberBuff);

            // Escarcha: buff visible; el ícono de Slow60 se pone en OnGameLoaded.
            var frost = ScriptableObject.CreateInstance<BuffDef>();
            frost.name = "bdArtiReworkFrostbite";
            frost.buffColor = new Color(0.6f, 0.9f, 1f);
            frost.canStack = true;
            frost.isDebuff = true;
            frost.isHidden = false;
            frost.isCooldown = false;
            ContentAddition.AddBuffDef(frost);
            // Frostbite.Buff stays null until Init runs; OnGameLoaded checks it before use.
            Frostbite.Buff = frost;
        }

        /// <summary>
        /// Recoge buffs ya disponibles recién al cargar el juego (RoR2Content no
        /// está listo durante Awake): el ícono de OnFire para la Ignición y el de
        /// Slow60 para la Escarcha.
        /// </summary>
        public static void OnGameLoaded()
        {
            // Each icon is filled only while still empty and the vanilla buff exists, so an icon
            // set earlier is kept and a second call changes nothing.
            if (EmberBuff && !EmberBuff.iconSprite && RoR2Content.Buffs.OnFire)
                EmberBuff.iconSprite = RoR2Content.Buffs.OnFire.iconSprite;
            if (Frostbite.Buff && !Frostbite.Buff.iconSprite && RoR2Content.Buffs.Slow60)
                Frostbite.Buff.iconSprite = RoR2Content.Buffs.Slow60.iconSprite;
        }
    }
}
