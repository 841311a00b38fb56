/*
 * Runs the mod's setup as a BepInEx plugin in two phases. Awake initializes config, assets,
 * content, skills, damage hooks and tokens in a fixed order, then subscribes OnGameLoaded to
 * RoR2Application.onLoad to finish the work that needs the game's catalogs. Each phase catches and
 * logs its own exceptions, so one failure skips the rest of that phase without throwing out of
 * Unity.
 */
using BepInEx;

namespace ArtificerRework
{
    /// <summary>
    /// Because these R2API modules are hard dependencies, BepInEx loads them before this plugin and
    /// won't load the plugin without them.
    /// </summary>
    [BepInDependency("com.bepis.r2api.content_management", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.prefab",             BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.language",           BepInDependency.DependencyFlags.HardDependency)]

    [BepInPlugin(Guid, Name, Version)]
    public sealed class ArtificerReworkPlugin : BaseUnityPlugin
    {
        public const string Guid    = "com.ror2.artificer.rework";
        public const string Name    = "ArtificerRework";
        public const string Version = "1.1.3";

        /// <summary>
        /// This is assigned at the start of Awake. Log uses null-conditional calls, so any message
        /// sent before then is dropped.
        /// </summary>
        internal static BepInEx.Logging.ManualLogSource LogSource;

        private void Awake()
        {
            LogSource = Logger;
            Log.Info("ArtificerRework " + Version + " cargando...");

            try
            {
                // Config is bound first because Content.Init and DamageEvents read Cfg entries to
                // decide what to build and hook.
                Cfg.Init(Config);
                Assets.Init();
                Content.Init();
                SkillSetup.Init();
                DamageEvents.Init();
                Tokens.Init();

                // Cambios sobre las configuraciones de estado del Flamethrower.
                Skills.Flamethrower.FlamethrowerTweaks.ApplyToEsc();

                // El resto se aplica cuando el juego ya ha cargado todo.
                RoR2.RoR2Application.onLoad += OnGameLoaded;

                Log.Info("Listo. Los cambios de Flamethrower y el buff Oil se aplican cuando termine de cargar el juego.");
            }
            catch (System.Exception e)
            {
                Log.Error("Error fatal inicializando el mod: " + e);
            }
        }

        /// <summary>
        /// This runs after the game has loaded, so catalogs such as BuffCatalog, which
        /// OilBuff.Resolve scans, are filled by now.
        /// </summary>
        private static void OnGameLoaded()
        {
            try
            {
                Content.OnGameLoaded();
                Skills.Flamethrower.FlamethrowerTweaks.ApplyStatics();
                OilBuff.Resolve();
                Skills.Tectonic.TectonicContent.OnGameLoaded();
            }
            catch (System.Exception e)
            {
                Log.Error("Error en onLoad: " + e);
            }
        }
    }
}
