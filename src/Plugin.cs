using BepInEx;
using BepInEx.Configuration;
using ArtificerRework.Skills.Flamethrower;
using ArtificerRework.Skills.Tectonic;

namespace ArtificerRework
{
    /// <summary>
    /// Artificer Rework: reworks de las habilidades del Operador y su lanzallamas.
    ///
    /// Se activa en orden: configuración, assets, Content (estados + buffs),
    /// SkillSetup, eventos de daño (DamageEvents) y tokens. Lo que depende del
    /// contenido ya cargado se aplica en OnGameLoaded.
    /// </summary>
    [BepInDependency("com.bepis.r2api.content_management", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.prefab", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.language", BepInDependency.DependencyFlags.HardDependency)]
    [BepInPlugin(Guid, Name, Version)]
    public sealed class ArtificerReworkPlugin : BaseUnityPlugin
    {
        public const string Guid = "com.ror2.artificer.rework";
        public const string Name = "ArtificerRework";
        public const string Version = "1.3.0";

        internal static BepInEx.Logging.ManualLogSource LogSource;

        private void Awake()
        {
            LogSource = Logger;
            Log.Info($"{Name} {Version} cargando...");

            // One try block: a failing step stops all later ones and leaves the mod partly
            // initialized.
            try
            {
                // Cfg comes first because every later step reads config; Assets precedes Content
                // because RegisterBuffs reads Assets.OnFireIcon.
                Cfg.Init(Config);
                Assets.Init();
                Content.Init();
                SkillSetup.Init();
                DamageEvents.Init();
                Tokens.Init();

                // Lanzallamas: se registra ya (los static se aplican con el
                // contenido cargado, en OnGameLoaded)
                FlamethrowerTweaks.ApplyToEsc();

                // Catalog- and RoR2Content-dependent work waits for onLoad.
                RoR2.RoR2Application.onLoad += OnGameLoaded;

                Log.Info("Listo. Los cambios de Flamethrower y el buff Oil se aplican " +
                         "cuando termine de cargar el juego.");
            }
            catch (System.Exception e)
            {
                Log.Error("Error fatal inicializando el mod: " + e);
            }
        }

        private static void OnGameLoaded()
        {
            try
            {
                // Índices del ProjectileCatalog ya disponibles
                ProjectileFix.SyncCatalogIndices();
                Content.OnGameLoaded();

                FlamethrowerTweaks.ApplyStatics();

                // Runs before TectonicContent.OnGameLoaded, so OilBuff.Def is already resolved
                // when that runs.
                OilBuff.Resolve();
                TectonicContent.OnGameLoaded();
            }
            catch (System.Exception e)
            {
                Log.Error("Error en onLoad: " + e);
            }
        }
    }

    internal static class Log
    {
        /// <summary>
        /// Messages logged before Awake sets LogSource are silently dropped.
        /// </summary>
        public static void Info(string msg) => ArtificerReworkPlugin.LogSource?.LogInfo(msg);
        public static void Warn(string msg) => ArtificerReworkPlugin.LogSource?.LogWarning(msg);
        public static void Error(string msg) => ArtificerReworkPlugin.LogSource?.LogError(msg);
    }
}
