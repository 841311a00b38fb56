using System;
using RoR2;

namespace ArtificerRework
{
    /// <summary>
    /// Buff "Oil" (DLC Seekers of the Storm), aplicado por los golpes marcados
    /// de la Tectónica.
    /// </summary>
    internal static class OilBuff
    {
        public static BuffDef Def;
        private static bool isFallback;

        /// <summary>
        /// Busca el buff original del DLC por nombre. Si no está registrado
        /// (DLC ausente), usa Slow60 como aproximación y lo avisa al iniciar.
        /// </summary>
        public static void Resolve()
        {
            // Reset so that a repeated Resolve starts from scratch.
            Def = null;
            string wanted = Cfg.OilBuffName.Value;
            BuffDef loose = null;

            // Needs a populated BuffCatalog, which is why this runs from onLoad.
            int count = BuffCatalog.buffCount;
            for (int i = 0; i < count; i++)
            {
                var def = BuffCatalog.GetBuffDef((BuffIndex)i);
                if (!def || string.IsNullOrEmpty(def.name))
                    continue;

                // An exact, case-insensitive name match wins and stops the scan; otherwise the
                // first name containing "oil" in catalog order is kept.
                if (string.Equals(def.name, wanted, StringComparison.OrdinalIgnoreCase))
                {
                    Def = def;
                    break;
                }

                if (loose == null && def.name.IndexOf("oil", StringComparison.OrdinalIgnoreCase) >= 0)
                    loose = def;
            }

            if (!Def)
                Def = loose;

            // A loose match also counts as found, so DisplayName says "Oil" for a partial name
            // match too.
            if (Def)
            {
                isFallback = false;
                Log.Info($"Oil: usando buff '{Def.name}'.");
                return;
            }

            isFallback = true;
            // Def is never null after Resolve, as long as RoR2Content is loaded.
            Def = RoR2Content.Buffs.Slow60;
            Log.Warn("Oil: no se encontró ningún buff con 'oil' en el nombre " +
                     "(¿no tienes el DLC Seekers of the Storm?). Los fragmentos " +
                     "aplicarán Slow60 en su lugar. Puedes poner el nombre correcto " +
                     "en la config (OilBuffInternalName).");
        }

        public static void Apply(CharacterBody victim, float duration)
        {
            if (!victim || !Def)
                return;
            victim.AddTimedBuff(Def, duration);
        }

        public static string DisplayName => isFallback ? "Slow" : "Oil";
    }
}
