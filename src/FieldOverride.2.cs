/*
 * A reversible field override. The constructor finds a field by name on the instance's type or any
 * base type, remembers its current value and writes the new one. Restore puts back the remembered
 * value only if that write succeeded. A missing field or a failed write is logged and leaves the
 * object unchanged.
 */
using System;
using System.Reflection;

namespace ArtificerRework
{
    /// <summary>
    /// Sobrescribe un campo (incluso privado, estático o heredado) y permite restaurar
    /// su valor original más tarde.
    /// </summary>
    internal sealed class FieldOverride
    {
        private readonly FieldInfo field;
        private readonly object target;
        private readonly object original;
        /// <summary>
        /// Set only after SetValue succeeds, so Restore on a failed override does nothing.
        /// </summary>
        private readonly bool applied;

        public FieldOverride(object instance, string fieldName, object value)
        {
            // Con DeclaredOnly GetField no sigue la cadena de herencia; se recorren los tipos base.
            for (Type t = instance.GetType(); t != null && field == null; t = t.BaseType)
                field = t.GetField(fieldName, BindingFlags.Instance | BindingFlags.Static
                                            | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);

            if (field == null)
            {
                Log.Warn("FieldOverride: '" + fieldName + "' no existe en "
                    + instance.GetType().Name + "; no se aplicó.");
                return;
            }

            try
            {
                // Static fields use a null target, so overriding one affects every instance until
                // Restore.
                target = field.IsStatic ? null : instance;
                original = field.GetValue(target);
                object v = value;
                // Values not already of the field's type are converted, e.g. an int 3 into a float
                // field becomes 3f. Null is written unchanged, and a failed conversion is caught
                // and logged below.
                if (value != null && !field.FieldType.IsInstanceOfType(value))
                    v = Convert.ChangeType(value, field.FieldType);
                field.SetValue(target, v);
                applied = true;
            }
            catch (Exception e)
            {
                Log.Warn("FieldOverride: no pude escribir '" + fieldName + "': " + e.Message);
            }
        }

        public void Restore()
        {
            if (!applied) return;
            try { field.SetValue(target, original); }
            catch (Exception e) { Log.Warn("FieldOverride: no pude restaurar '" + field.Name + "': " + e.Message); }
        }
    }
}
