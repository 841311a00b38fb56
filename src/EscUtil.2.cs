/*
 * Reads, clones and edits EntityStateConfiguration assets, which hold the serialized field values
 * for an entity state. Fields are stored as name/value pairs in serializedFieldsCollection. The
 * readers scan them in order and use the first exact name match. SetRaw overwrites a match or
 * appends a new pair. CloneFor copies a base configuration and repoints its targetType member at a
 * new state type through reflection, and Register hands the result to R2API. GetTargetType reads
 * that same reflected member, and FindKeyForType finds a state's addressable key by its naming
 * suffix.
 */
using System;
using System.Reflection;
using System.Text;
using System.Globalization;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.AddressableAssets.ResourceLocators;
using HG;
using HG.GeneralSerializer;
using RoR2;
using R2API;

namespace ArtificerRework
{
    /// <summary>Utilidades para leer, clonar y modificar Entity State Configurations.</summary>
    internal static class EscUtil
    {
        // ------------------------------------------------------------------
        // Carga de configuraciones de estado
        // ------------------------------------------------------------------
        /// <summary>
        /// Carga la ESC con la clave de addressables <paramref name="key"/>.
        /// </summary>
        public static EntityStateConfiguration Load(string key)
        {
            return Assets.Load<EntityStateConfiguration>(key);
        }

        /// <summary>
        /// Busca, entre las claves de todos los locators de addressables, la primera que
        /// acaba en <paramref name="stateType"/>.FullName + ".asset".
        /// </summary>
        public static string FindKeyForType(Type stateType)
        {
            // Returns null in three cases: a null type, no matching key, or an exception while
            // enumerating.
            if (stateType == null) return null;
            // For a type whose FullName is "EntityStates.Mage.Weapon.Flamethrower", the suffix is
            // "EntityStates.Mage.Weapon.Flamethrower.asset", which matches whatever folder path
            // precedes it.
            string suffix = stateType.FullName + ".asset";

            try
            {
                // Locators are searched in enumeration order and the first matching key wins, so a
                // duplicate suffix in a later locator is never returned.
                foreach (IResourceLocator locator in Addressables.ResourceLocators)
                {
                    if (locator?.Keys == null) continue;
                    foreach (object o in locator.Keys)
                    {
                        // Non-string keys are skipped, and the suffix comparison is
                        // case-sensitive.
                        if (o is string k && k.EndsWith(suffix, StringComparison.Ordinal))
                            return k;
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are logged as warnings and fall through to the same null as "not
                // found".
                Log.Warn("FindKeyForType falló: " + e.Message);
            }
            return null;
        }

        // ------------------------------------------------------------------
        // Lectura de campos
        // ------------------------------------------------------------------
        public static bool HasField(EntityStateConfiguration esc, string fieldName)
        {
            // Returns false for a missing configuration, a null field array, or no field with
            // exactly this name (case-sensitive).
            if (!esc) return false;
            SerializedField[] fields = esc.serializedFieldsCollection.serializedFields;
            if (fields == null) return false;
            for (int i = 0; i < fields.Length; i++)
                if (fields[i].fieldName == fieldName) return true;
            return false;
        }

        public static UnityEngine.Object GetObject(EntityStateConfiguration esc, string fieldName)
        {
            // Returns the object slot of the first matching field. A field holding a number or
            // text in its string slot yields null, the same as a missing field.
            if (!esc) return null;
            SerializedField[] fields = esc.serializedFieldsCollection.serializedFields;
            if (fields == null) return null;
            for (int i = 0; i < fields.Length; i++)
                if (fields[i].fieldName == fieldName) return fields[i].fieldValue.objectValue;
            return null;
        }

        public static string GetString(EntityStateConfiguration esc, string fieldName)
        {
            // Numbers come back as stored text, which the caller must parse. Values written
            // through Set(float) or Set(int) use invariant-culture formatting.
            if (!esc) return null;
            SerializedField[] fields = esc.serializedFieldsCollection.serializedFields;
            if (fields == null) return null;
            for (int i = 0; i < fields.Length; i++)
                if (fields[i].fieldName == fieldName) return fields[i].fieldValue.stringValue;
            return null;
        }

        /// <summary>
        /// Devuelve el GameObject del primer campo cuyo nombre contenga alguna de las pistas, por orden de pista.
        /// </summary>
        public static GameObject FindGameObjectField(EntityStateConfiguration esc, params string[] nameHints)
        {
            if (!esc) return null;
            SerializedField[] fields = esc.serializedFieldsCollection.serializedFields;
            if (fields == null) return null;

            // Hints are the outer loop, so an earlier hint wins even if a later hint matches an
            // earlier field. For example, with hints ("effect", "prefab") and fields muzzlePrefab
            // and then hitEffectPrefab, "effect" is tried first and hitEffectPrefab is returned.
            for (int h = 0; h < nameHints.Length; h++)
            {
                for (int i = 0; i < fields.Length; i++)
                {
                    // Only object values that are GameObjects count; the `as` cast turns any other
                    // type into null.
                    GameObject go = fields[i].fieldValue.objectValue as GameObject;
                    // ReferenceEquals skips Unity's overloaded null, so a reference to a destroyed
                    // GameObject is not skipped here.
                    if (ReferenceEquals(go, null)) continue;
                    // A hint matches as a case-insensitive substring anywhere in the field name.
                    if (fields[i].fieldName.IndexOf(nameHints[h], StringComparison.OrdinalIgnoreCase) >= 0)
                        return go;
                }
            }
            return null;
        }

        // ------------------------------------------------------------------
        // Creación de configuraciones propias
        // ------------------------------------------------------------------
        public static EntityStateConfiguration CloneFor(
            EntityStateConfiguration vanilla, Type newType, string name)
        {
            if (!vanilla) return null;
            // Instantiate makes a separate copy, so later edits to the clone leave the base
            // configuration untouched. The copy's automatic name is replaced on the next line.
            EntityStateConfiguration esc = UnityEngine.Object.Instantiate(vanilla);
            esc.name = name;
            // When the target type can't be set, the clone is discarded and null is returned
            // instead of a copy still pointing at the base state type.
            if (!SetTargetType(esc, newType))
            {
                Log.Warn("ESC " + name + ": no pude fijar el targetType; se descarta.");
                return null;
            }
            return esc;
        }

        public static void Register(EntityStateConfiguration esc)
        {
            // Null or destroyed configurations are ignored, so a null result from CloneFor can be
            // passed straight in.
            if (esc) ContentAddition.AddEntityStateConfiguration(esc);
        }

        // ------------------------------------------------------------------
        // Modificación de campos
        // ------------------------------------------------------------------
        public static void Set(EntityStateConfiguration esc, string fieldName, UnityEngine.Object value)
            => SetRaw(esc, fieldName, null, value);

        /// <summary>
        /// Invariant culture keeps the text locale-independent, e.g. 2.5f is always stored as "2.5"
        /// and never "2,5".
        /// </summary>
        public static void Set(EntityStateConfiguration esc, string fieldName, float value)
            => SetRaw(esc, fieldName, value.ToString(CultureInfo.InvariantCulture), null);

        public static void Set(EntityStateConfiguration esc, string fieldName, int value)
            => SetRaw(esc, fieldName, value.ToString(CultureInfo.InvariantCulture), null);

        public static void Set(EntityStateConfiguration esc, string fieldName, string value)
            => SetRaw(esc, fieldName, value, null);

        /// <summary>
        /// Both value slots are written every time, so setting a string clears any object
        /// previously held in that field, and vice versa.
        /// </summary>
        private static void SetRaw(EntityStateConfiguration esc, string fieldName,
                                   string stringValue, UnityEngine.Object objectValue)
        {
            if (!esc) return;
            SerializedField[] fields = esc.serializedFieldsCollection.serializedFields;
            if (fields != null)
            {
                for (int i = 0; i < fields.Length; i++)
                {
                    if (fields[i].fieldName != fieldName) continue;
                    fields[i].fieldValue.stringValue = stringValue;
                    fields[i].fieldValue.objectValue = objectValue;
                    // Only the first field with this name is updated.
                    return;
                }
            }

            // El campo no existía todavía: lo añadimos.
            SerializedField field = new SerializedField
            {
                fieldName = fieldName,
                fieldValue = new SerializedValue
                {
                    stringValue = stringValue,
                    objectValue = objectValue,
                }
            };
            // The new pair goes at the end of the same array the readers scan, so it is visible to
            // them straight away.
            ArrayUtils.ArrayAppend(ref esc.serializedFieldsCollection.serializedFields, ref field);
        }

        // ------------------------------------------------------------------
        //  Volcado de contenido de una ESC (para introspección)
        // ------------------------------------------------------------------
        public static string Describe(EntityStateConfiguration esc)
        {
            // Produces one line such as "damageCoefficient=2.5, projectilePrefab=[SomePrefab]",
            // showing object values by name in brackets and everything else as raw text.
            if (!esc) return "(null)";
            SerializedField[] fields = esc.serializedFieldsCollection.serializedFields;
            if (fields == null) return "(sin campos)";
            var sb = new StringBuilder();
            for (int i = 0; i < fields.Length; i++)
            {
                if (i > 0) sb.Append(", ");
                sb.Append(fields[i].fieldName).Append('=');
                // A null or destroyed object slot falls back to printing the string slot.
                if (fields[i].fieldValue.objectValue)
                    sb.Append('[').Append(fields[i].fieldValue.objectValue.name).Append(']');
                else
                    sb.Append(fields[i].fieldValue.stringValue);
            }
            return sb.ToString();
        }

        // ------------------------------------------------------------------
        // targetType vía reflexión
        // ------------------------------------------------------------------
        /// <summary>
        /// Intenta recuperar el tipo de estado que la ESC configura, leyendo su targetType.
        /// </summary>
        public static Type GetTargetType(EntityStateConfiguration esc)
        {
            if (!esc) return null;
            try
            {
                object tt;
                // targetType is looked up as a field first and as a property only when no such
                // field exists, so either shape of the member is handled.
                var f = typeof(EntityStateConfiguration).GetField("targetType",
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                var p = f == null
                    ? typeof(EntityStateConfiguration).GetProperty("targetType",
                        BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                    : null;
                if (f != null) tt = f.GetValue(esc);
                else if (p != null) tt = p.GetValue(esc);
                else return null;
                if (tt == null) return null;

                // The stored value is a wrapper around a type name. Its "_typeName" field is used,
                // or else the first string-typed instance field.
                var ttType = tt.GetType();
                var fld = ttType.GetField("_typeName",
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (fld == null)
                {
                    foreach (var fi in ttType.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                        if (fi.FieldType == typeof(string)) { fld = fi; break; }
                }
                string typeName = fld?.GetValue(tt) as string;
                // Type.GetType resolves assembly-qualified names. A bare name from an assembly
                // other than the calling one or mscorlib yields null.
                return string.IsNullOrEmpty(typeName) ? null : Type.GetType(typeName);
            }
            catch (Exception e) { Log.Warn("GetTargetType falló: " + e.Message); return null; }
        }

        private static bool SetTargetType(EntityStateConfiguration esc, Type type)
        {
            try
            {
                object tt;
                var f = typeof(EntityStateConfiguration).GetField("targetType",
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                var p = f == null
                    ? typeof(EntityStateConfiguration).GetProperty("targetType",
                        BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                    : null;

                // A null wrapper makes the GetType call below throw, which is caught and reported
                // as false.
                if (f != null)      tt = f.GetValue(esc);
                else if (p != null) tt = p.GetValue(esc);
                else return false;

                // Si no hay _typeName, se usa el primer campo string.
                var ttType = tt.GetType();
                var fld = ttType.GetField("_typeName",
                             BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (fld == null)
                {
                    foreach (var fi in ttType.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                        if (fi.FieldType == typeof(string)) { fld = fi; break; }
                }
                // With no string field to write, the configuration can't be retargeted, and
                // CloneFor discards it.
                if (fld == null) return false;

                // Storing the assembly-qualified name lets GetTargetType's Type.GetType resolve
                // the new type from this mod's assembly.
                fld.SetValue(tt, type.AssemblyQualifiedName);
                // If the wrapper is a value type, GetValue returned a boxed copy, so the edited
                // box must be written back to take effect. For a reference type the write-back is
                // harmless.
                if (f != null) f.SetValue(esc, tt);
                else           p.SetValue(esc, tt);
                return true;
            }
            catch (Exception e) { Log.Warn("SetTargetType falló: " + e); return false; }
        }
    }
}
