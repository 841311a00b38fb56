/*
 * Pushes configured flamethrower values into the game's flamethrower state in two ways. ApplyToEsc
 * loads the state's EntityStateConfiguration asset and logs its current serialized fields. It
 * copies the asset's entry duration into EntryDuration, which the air thrust reads, and then
 * overwrites or appends text-encoded range, total damage and radius entries. ApplyStatics tries
 * the same three names as static fields on the state type through reflection and logs a note when
 * none are found. Both do nothing while the flamethrower option is off.
 */
using System;
using System.Globalization;
using System.Reflection;
using EntityStates.Mage.Weapon;
using HG;
using HG.GeneralSerializer;
using RoR2;

namespace ArtificerRework.Skills.Flamethrower
{
    public static class FlamethrowerTweaks
    {
        private const string EscKey = "RoR2/Base/Mage/EntityStates.Mage.Weapon.Flamethrower.asset";

        // Duración de la fase de entrada del chorro; se reemplaza con baseEntryDuration del ESC si existe.
        public static float EntryDuration = 0.6f;

        // El alcance/daño del jugador viven en el ESC del estado (no son estáticos).
        public static void ApplyToEsc()
        {
            if (!Cfg.FlameEnabled.Value) return;

            EntityStateConfiguration esc = Assets.Load<EntityStateConfiguration>(EscKey);
            if (!esc)
            {
                Log.Warn("Flamethrower: no se encontró su EntityStateConfiguration; no se pudo cambiar alcance/daño.");
                return;
            }

            // Logging runs before any write, so the log shows the values the asset held before
            // this method changed them.
            LogFieldNames(esc);

            // baseEntryDuration: si el ESC trae el campo, se usa como duración de la fase de entrada.
            string raw = EscUtil.GetString(esc, "baseEntryDuration");
            // The asset stores values as text, so parsing uses the invariant culture. A missing or
            // unparsable entry keeps the previous EntryDuration, which starts at 0.6 seconds.
            if (!string.IsNullOrEmpty(raw)
                && float.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out float d))
            {
                EntryDuration = d;
            }

            SetEsc(esc, "maxDistance", Cfg.FlameRange.Value);
            SetEsc(esc, "totalDamageCoefficient", Cfg.FlameTotalDamage.Value);
            // A configured radius of zero or less leaves the asset's own radius untouched.
            if (Cfg.FlameRadius.Value > 0f)
            {
                SetEsc(esc, "radius", Cfg.FlameRadius.Value);
            }
        }

        // Por si en código viven como campos estáticos además del ESC.
        public static void ApplyStatics()
        {
            if (!Cfg.FlameEnabled.Value) return;
            Type t = typeof(EntityStates.Mage.Weapon.Flamethrower);
            // The |= operator does not short-circuit, so all three fields are attempted even after
            // one succeeds. any ends true if at least one write worked.
            bool any = false;
            any |= TrySetStatic(t, "maxDistance", Cfg.FlameRange.Value);
            any |= TrySetStatic(t, "totalDamageCoefficient", Cfg.FlameTotalDamage.Value);
            if (Cfg.FlameRadius.Value > 0f) any |= TrySetStatic(t, "radius", Cfg.FlameRadius.Value);
            if (!any)
            {
                Log.Info("Flamethrower: sus valores son campos de instancia en esta versión; se aplicaron vía EntityStateConfiguration (ver líneas de arriba).");
            }
        }

        /// <summary>
        /// Writes the value as invariant-culture text, so 12.5 becomes "12.5" rather than "12,5" in
        /// any locale. Only the first entry with a matching name is changed, and its object
        /// reference is cleared so the text is what that entry carries.
        /// </summary>
        private static void SetEsc(EntityStateConfiguration esc, string fieldName, float value)
        {
            string text = value.ToString(CultureInfo.InvariantCulture);
            SerializedField[] fields = esc.serializedFieldsCollection.serializedFields;
            if (fields != null)
            {
                for (int i = 0; i < fields.Length; i++)
                {
                    if (fields[i].fieldName != fieldName) continue;
                    fields[i].fieldValue.stringValue = text;
                    fields[i].fieldValue.objectValue = null;
                    Log.Info("Flamethrower ESC: " + fieldName + " = " + text);
                    return;
                }
            }
            // When no entry has the name, a new one is appended, so the method always leaves
            // exactly one written entry for the name.
            SerializedField nuevo = new SerializedField
            {
                fieldName = fieldName,
                fieldValue = new SerializedValue { stringValue = text }
            };
            ArrayUtils.ArrayAppend(ref esc.serializedFieldsCollection.serializedFields, ref nuevo);
            Log.Info("Flamethrower ESC: " + fieldName + " no estaba en la configuración; agregado = " + text);
        }

        private static void LogFieldNames(EntityStateConfiguration esc)
        {
            SerializedField[] fields = esc.serializedFieldsCollection.serializedFields;
            if (fields == null)
            {
                Log.Info("Flamethrower ESC: sin campos serializados.");
                return;
            }
            // Builds a single log line listing every field name, adding =value only where the
            // entry has a non-empty string value.
            System.Text.StringBuilder sb = new System.Text.StringBuilder("Flamethrower ESC campos: ");
            for (int i = 0; i < fields.Length; i++)
            {
                if (i > 0) sb.Append(", ");
                sb.Append(fields[i].fieldName);
                if (!string.IsNullOrEmpty(fields[i].fieldValue.stringValue))
                    sb.Append('=').Append(fields[i].fieldValue.stringValue);
            }
            Log.Info(sb.ToString());
        }

        private static bool TrySetStatic(Type type, string fieldName, float value)
        {
            // Both public and non-public static fields are searched. An instance field with the
            // same name does not match, so the method returns false for it.
            FieldInfo fi = type.GetField(fieldName,
                BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            if (fi == null) return false;
            try
            {
                // The float is converted to the field's declared type before it is assigned. Any
                // exception from the conversion or the assignment is logged and reported as not
                // set.
                fi.SetValue(null, Convert.ChangeType(value, fi.FieldType));
                Log.Info(string.Format("Flamethrower (estático) {0} = {1}", fieldName, value));
                return true;
            }
            catch (Exception e)
            {
                Log.Warn("Flamethrower: no pude escribir el estático '" + fieldName + "': " + e.Message);
                return false;
            }
        }
    }
}
