/*
 * Swaps a field's value by reflection and later restores the value read before the swap. The field
 * is looked up on the runtime type and then on each base type. Restore only acts if the write
 * succeeded.
 */
using System;
using System.Reflection;

namespace ArtificerRework
{
    /// <summary>
    /// Escribe un campo privado (aunque sea de una clase base) y lo restaura después.
    /// </summary>
    internal sealed class FieldOverride
    {
        private readonly FieldInfo field;
        private readonly object target;
        private readonly object original;
        private readonly bool applied;

        public FieldOverride(object instance, string fieldName, object value)
        {
            Type type = instance.GetType();

            // DeclaredOnly plus walking BaseType lets private fields declared on base classes be
            // found.
            while (type != null && field == null)
            {
                field = type.GetField(fieldName,
                    BindingFlags.Instance | BindingFlags.Static |
                    BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                type = type.BaseType;
            }

            if (field == null)
            {
                Log.Warn($"FieldOverride: '{fieldName}' no existe en {instance.GetType().Name}; no se aplicó.");
                return;
            }

            try
            {
                // Static fields use a null target, so the override affects every instance.
                target = field.IsStatic ? null : instance;
                original = field.GetValue(target);

                object converted = value;
                // An int 5 passed for a float field is converted to 5f. Null is written
                // unconverted.
                if (value != null && !field.FieldType.IsInstanceOfType(value))
                    converted = Convert.ChangeType(value, field.FieldType);

                field.SetValue(target, converted);
                // Set only after a successful write, so a missing field or failed write makes
                // Restore do nothing.
                applied = true;
            }
            catch (Exception e)
            {
                Log.Warn($"FieldOverride: no pude escribir '{fieldName}': {e.Message}");
            }
        }

        public void Restore()
        {
            if (!applied)
                return;
            try
            {
                field.SetValue(target, original);
            }
            catch (Exception e)
            {
                Log.Warn($"FieldOverride: no pude restaurar '{field.Name}': {e.Message}");
            }
        }
    }
}
