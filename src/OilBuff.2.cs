/*
 * Picks the BuffDef used as "Oil" once the buff catalog has loaded, and applies it as a timed
 * buff. Def stays null, and Apply does nothing, until Resolve has run. DisplayName reports whether
 * the real buff or the fallback was chosen.
 */
using RoR2;
using UnityEngine;

namespace ArtificerRework
{
    /// <summary>Resuelve y aplica el buff "Oil" (del DLC Seekers of the Storm).</summary>
    internal static class OilBuff
    {
        public static BuffDef Def;
        private static bool isFallback;

        public static void Resolve()
        {
            Def = null;
            string wanted = Cfg.OilBuffName.Value;
            BuffDef fuzzy = null;

            // A case-insensitive match on the configured name stops the search. Otherwise the
            // first catalog buff whose name contains "oil" is kept as a fallback.
            for (int i = 0, count = BuffCatalog.buffCount; i < count; i++)
            {
                BuffDef def = BuffCatalog.GetBuffDef((BuffIndex)i);
                if (!def || string.IsNullOrEmpty(def.name)) continue;

                if (string.Equals(def.name, wanted, System.StringComparison.OrdinalIgnoreCase))
                {
                    Def = def;
                    break;
                }
                if (fuzzy == null && def.name.IndexOf("oil", System.StringComparison.OrdinalIgnoreCase) >= 0)
                    fuzzy = def;
            }

            if (!Def) Def = fuzzy;

            if (Def)
            {
                isFallback = false;
                Log.Info("Oil: usando buff '" + Def.name + "'.");
            }
            else
            {
                isFallback = true;
                // When neither is found, Slow60 stands in and isFallback makes DisplayName return
                // "Slow".
                Def = RoR2Content.Buffs.Slow60;
                Log.Warn("Oil: no se encontró ningún buff con 'oil' en el nombre (¿no tienes el DLC Seekers of the Storm?). " +
                         "Los fragmentos aplicarán Slow60 en su lugar. Puedes poner el nombre correcto en la config (OilBuffInternalName).");
            }
        }

        public static void Apply(CharacterBody victim, float duration)
        {
            if (!victim || !Def) return;
            // The duration comes from the caller, e.g. Cfg.OilDuration in DamageEvents.
            victim.AddTimedBuff(Def, duration);
        }

        public static string DisplayName => isFallback ? "Slow" : "Oil";
    }
}
