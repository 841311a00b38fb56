/*
 * Edits the vanilla Flamethrower's tuning from config in two ways: by rewriting the
 * string-serialized fields of its EntityStateConfiguration, and by writing any static fields of
 * the state class that share those names. ApplyToEsc also reads the ESC's entry duration into
 * EntryDuration, which FlamethrowerThrust divides by attack speed to decide when air thrust may
 * start. Both entry points do nothing while FlameEnabled is off.
 */
using EntityStates;
using HG.GeneralSerializer;
using R2API;
using RoR2;
using System;
using System.Globalization;
using System.Reflection;

namespace ArtificerRework.Skills.Flamethrower
{
    /// <summary>
    /// Ajustes del Flamethrower sobre su EntityStateConfiguration (un INFO con sus campos): lee la duración
    /// de entrada y escribe alcance, daño total y radio desde la config.
    /// Requiere FlameEnabled.
    /// </summary>
    public static class FlamethrowerTweaks
    {
        private const string EscKey = "RoR2/Base/Mage/EntityStates.Mage.Weapon.Flamethrower.asset";

        /// <summary>
        /// Used only when the ESC has no parsable baseEntryDuration; ApplyToEsc overwrites it
        /// otherwise.
        /// </summary>
        public static float EntryDuration = 0.6f;

        public static void ApplyToEsc()
        {
            if (!Cfg.FlameEnabled.Value) return;
            var esc = Assets.Load<EntityStateConfiguration>(EscKey);
            if (!esc) { Log.Warn("Flamethrower: no se encontró su EntityStateConfiguration; no se pudo cambiar alcance/daño."); return; }
            LogFieldNames(esc);

            // La duración de entrada del ESC, si está, reemplaza el valor por defecto.
            string cur = EscUtil.GetString(esc, "baseEntryDuration");
            // Invariant-culture parsing lets a stored "0.6" parse the same under any locale; an
            // empty or unparsable value leaves the previous EntryDuration.
            if (!string.IsNullOrEmpty(cur) && float.TryParse(cur, NumberStyles.Float, CultureInfo.InvariantCulture, out var d))
                EntryDuration = d;
            SetEsc(esc, "maxDistance", Cfg.FlameRange.Value);
            SetEsc(esc, "totalDamageCoefficient", Cfg.FlameTotalDamage.Value);
            // A radius of 0 or less leaves the ESC's own radius untouched.
            if (Cfg.FlameRadius.Value > 0f) SetEsc(esc, "radius", Cfg.FlameRadius.Value);
        }

        /// <summary>Reescribe por reflexión los campos estáticos de la clase del estado, si existen.</summary>
        public static void ApplyStatics()
        {
            if (!Cfg.FlameEnabled.Value) return;
            var t = typeof(EntityStates.Mage.Weapon.Flamethrower);
            bool any = false;
            any |= TrySetStatic(t, "maxDistance", Cfg.FlameRange.Value);
            any |= TrySetStatic(t, "totalDamageCoefficient", Cfg.FlameTotalDamage.Value);
            if (Cfg.FlameRadius.Value > 0f) any |= TrySetStatic(t, "radius", Cfg.FlameRadius.Value);
            // The info line is written only when none of the three static fields was found and
            // written.
            if (!any) Log.Info("Flamethrower: sus valores son campos de instancia en esta versión; se aplicaron vía EntityStateConfiguration (ver líneas de arriba).");
        }

        private static void SetEsc(EntityStateConfiguration esc, string fieldName, float value)
        {
            // Serialized values are strings, so the float is written invariantly; for example 0.5
            // becomes "0.5" and not "0,5".
            string v = value.ToString(CultureInfo.InvariantCulture);
            var fields = esc.serializedFieldsCollection.serializedFields;
            // Only the first field with a matching name is changed, and objectValue is cleared so
            // the string value is the one that remains.
            if (fields != null) for (int i = 0; i < fields.Length; i++)
                    if (fields[i].fieldName == fieldName) { fields[i].fieldValue.stringValue = v; fields[i].fieldValue.objectValue = null; Log.Info($"Flamethrower ESC: {fieldName} = {v}"); return; }
            // Si el campo no estaba en la configuración, se agrega.
            var sf = new SerializedField { fieldName = fieldName, fieldValue = new SerializedValue { stringValue = v } };
            HG.ArrayUtils.ArrayAppend(ref esc.serializedFieldsCollection.serializedFields, ref sf);
            Log.Info($"Flamethrower ESC: {fieldName} no estaba en la configuración; agregado = {v}");
        }

        private static void LogFieldNames(EntityStateConfiguration esc)
        {
            var fields = esc.serializedFieldsCollection.serializedFields;
            if (fields == null) { Log.Info("Flamethrower ESC: sin campos serializados."); return; }
            var sb = new System.Text.StringBuilder("Flamethrower ESC campos: ");
            for (int i = 0; i < fields.Length; i++) { if (i > 0) sb.Append(", "); sb.Append(fields[i].fieldName); if (!string.IsNullOrEmpty(fields[i].fieldValue.stringValue)) sb.Append('=').Append(fields[i].fieldValue.stringValue); }
            Log.Info(sb.ToString());
        }

        /// <summary>
        /// Convert.ChangeType lets a float config value fill a field of another numeric type; a
        /// fractional value going into an int field is rounded to the nearest integer.
        /// </summary>
        private static bool TrySetStatic(Type type, string fieldName, float value)
        {
            var f = type.GetField(fieldName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            if (f == null) return false;
            try { f.SetValue(null, Convert.ChangeType(value, f.FieldType)); Log.Info($"Flamethrower (estático) {fieldName} = {value}"); return true; }
            catch (Exception e) { Log.Warn($"Flamethrower: no pude escribir el estático '{fieldName}': {e.Message}"); return false; }
        }
    }
}
