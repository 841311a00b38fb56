/*
 * Reads, edits and clones EntityStateConfiguration assets, whose state settings live in a
 * serialized array of name/value pairs. The getters scan that array for an exact, case-sensitive
 * name match and return the first hit. SetRaw either overwrites a match or appends a new entry.
 * CloneFor instantiates a copy and points it at a new state type through reflection. Callers then
 * Set fields on it and call Register. GetTargetType and SetTargetType use the same reflection
 * path: a targetType field or property whose struct holds the type name as a string.
 */
using System;
using System.Reflection;
using System.Text;
using HG;
using HG.GeneralSerializer;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.AddressableAssets.ResourceLocators;

namespace ArtificerRework
{
    /// <summary>
    /// Acceso y clonado de EntityStateConfiguration.
    ///
    /// Todos los accesos iteran el array de serializedFields entero buscando el
    /// fieldName; si falta, Set lo añade al final.
    /// </summary>
    internal static class EscUtil
    {
        public static EntityStateConfiguration Load(string key)
        {
            // Delegates to Assets.Load with the given addressables key. What comes back for an
            // unknown key is decided there.
            return Assets.Load<EntityStateConfiguration>(key);
        }

        /// <summary>Clave de addressables del ESC del tipo dado: se busca la que termina en "Type.FullName.asset".</summary>
        public static string FindKeyForType(System.Type stateType)
        {
            if (stateType == null) return null;
            // For a type whose FullName is "A.B.C", the suffix is "A.B.C.asset". The match is
            // ordinal and case-sensitive, and the first matching key from the first locator that
            // has one is returned.
            string suffix = stateType.FullName + ".asset";
            try
            {
                foreach (var locator in Addressables.ResourceLocators)
                {
                    var keys = locator?.Keys;
                    if (keys == null) continue;
                    foreach (var k in keys)
                        if (k is string ks && ks.EndsWith(suffix, StringComparison.Ordinal))
                            return ks;
                }
            }
            catch (Exception e) { Log.Warn($"FindKeyForType falló: {e.Message}"); }
            return null;
        }

        /// <summary>¿Tiene el ESC un campo con ese nombre?</summary>
        public static bool HasField(EntityStateConfiguration esc, string fieldName)
        {
            if (!esc)
                return false;
            var arr = esc.serializedFieldsCollection.serializedFields;
            if (arr == null)
                return false;
            for (int i = 0; i < arr.Length; i++)
                if (arr[i].fieldName == fieldName)
                    return true;
            return false;
        }

        public static UnityEngine.Object GetObject(EntityStateConfiguration esc, string fieldName)
        {
            if (!esc)
                return null;
            var arr = esc.serializedFieldsCollection.serializedFields;
            if (arr == null)
                return null;
            for (int i = 0; i < arr.Length; i++)
                if (arr[i].fieldName == fieldName)
                    return arr[i].fieldValue.objectValue;
            return null;
        }

        public static string GetString(EntityStateConfiguration esc, string fieldName)
        {
            if (!esc)
                return null;
            var arr = esc.serializedFieldsCollection.serializedFields;
            if (arr == null)
                return null;
            for (int i = 0; i < arr.Length; i++)
                if (arr[i].fieldName == fieldName)
                    return arr[i].fieldValue.stringValue;
            return null;
        }

        /// <summary>Primer GameObject del ESC cuyo nombre de campo contiene alguna de las pistas dadas.</summary>
        public static GameObject FindGameObjectField(EntityStateConfiguration esc, params string[] nameHints)
        {
            if (!esc)
                return null;
            var arr = esc.serializedFieldsCollection.serializedFields;
            if (arr == null)
                return null;
            // Hints are the outer loop, so hint order sets priority, not array order. With hints
            // ("effect", "prefab"), a field containing "effect" wins even if a "prefab" field
            // comes first. Matching is a case-insensitive substring test, entries whose object is
            // not a GameObject are skipped, and no hints yields null.
            for (int h = 0; h < nameHints.Length; h++)
                for (int i = 0; i < arr.Length; i++)
                    if (arr[i].fieldValue.objectValue is GameObject go
                        && arr[i].fieldName.IndexOf(nameHints[h], StringComparison.OrdinalIgnoreCase) >= 0)
                        return go;
            return null;
        }

        /// <summary>
        /// ESC nuevo con los campos del vanilla (referencias a assets de juego,
        /// no se copian) y el targetType del estado nuevo.
        /// No queda registrado; el llamador hace Register si lo usa.
        /// </summary>
        public static EntityStateConfiguration CloneFor(EntityStateConfiguration vanilla,
            System.Type newType, string name)
        {
            if (!vanilla)
                return null;
            // Instantiate copies the asset, so edits on the clone leave the vanilla ESC untouched.
            var clone = UnityEngine.Object.Instantiate(vanilla);
            // Replaces the name Unity gives the instantiated copy.
            clone.name = name;
            if (!SetTargetType(clone, newType))
            {
                Log.Warn($"ESC {name}: no pude fijar el targetType; se descarta.");
                return null;
            }
            return clone;
        }

        public static void Register(EntityStateConfiguration esc)
        {
            // A null or destroyed ESC is silently skipped.
            if (esc)
                ContentAddition.AddEntityStateConfiguration(esc);
        }

        /// <summary>Set a un campo (busca en el array entero, añade si falta).</summary>
        public static void Set(EntityStateConfiguration esc, string fieldName,
            UnityEngine.Object value)
            => SetRaw(esc, fieldName, null, value);

        /// <summary>
        /// Invariant culture keeps the decimal point, so 1.5 is stored as "1.5" and not "1,5" on
        /// machines with a comma locale.
        /// </summary>
        public static void Set(EntityStateConfiguration esc, string fieldName, float value)
            => SetRaw(esc, fieldName,
                value.ToString(System.Globalization.CultureInfo.InvariantCulture), null);

        public static void Set(EntityStateConfiguration esc, string fieldName, int value)
            => SetRaw(esc, fieldName,
                value.ToString(System.Globalization.CultureInfo.InvariantCulture), null);

        public static void Set(EntityStateConfiguration esc, string fieldName, string value)
            => SetRaw(esc, fieldName, value, null);

        private static void SetRaw(EntityStateConfiguration esc, string fieldName,
            string stringValue, UnityEngine.Object objectValue)
        {
            if (!esc)
                return;
            var arr = esc.serializedFieldsCollection.serializedFields;
            if (arr != null)
                for (int i = 0; i < arr.Length; i++)
                    if (arr[i].fieldName == fieldName)
                    {
                        // Both slots are always overwritten, so writing a string clears any object
                        // reference and writing an object clears the string.
                        arr[i].fieldValue.stringValue = stringValue;
                        arr[i].fieldValue.objectValue = objectValue;
                        return;
                    }

            // Reached when no entry has this name or the array is null.
            var field = new SerializedField
            {
                fieldName = fieldName,
                fieldValue = new SerializedValue
                {
                    stringValue = stringValue,
                    objectValue = objectValue
                }
            };
            // Passed by ref so the grown array replaces the one stored in the collection.
            ArrayUtils.ArrayAppend(ref esc.serializedFieldsCollection.serializedFields, ref field);
        }

        /// <summary>Lista de campos del ESC para diagnóstico.</summary>
        public static string Describe(EntityStateConfiguration esc)
        {
            if (!esc)
                return "(null)";
            var arr = esc.serializedFieldsCollection.serializedFields;
            if (arr == null)
                return "(sin campos)";
            // The output looks like "duration=0.5, effectPrefab=[SomeFx]".
            var sb = new StringBuilder();
            for (int i = 0; i < arr.Length; i++)
            {
                if (i > 0)
                    sb.Append(", ");
                sb.Append(arr[i].fieldName).Append('=');
                // Unity truthiness is used here, so a destroyed object falls back to printing the
                // string slot.
                if (arr[i].fieldValue.objectValue)
                    sb.Append('[').Append(arr[i].fieldValue.objectValue.name).Append(']');
                else
                    sb.Append(arr[i].fieldValue.stringValue);
            }
            return sb.ToString();
        }

        /// <summary>
        /// El type del estado que usará este ESC: el targetType de su
        /// SerializableEntityStateType.
        /// targetType puede ser un campo o una propiedad; el nombre del type se
        /// lee del campo '_typeName' o, si no existe, del primer campo string.
        /// </summary>
        public static System.Type GetTargetType(EntityStateConfiguration esc)
        {
            if (!esc)
                return null;
            try
            {
                const BindingFlags F = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
                object tt;
                // A field named targetType is preferred; the property is only looked up when no
                // such field exists.
                var fi = typeof(EntityStateConfiguration).GetField("targetType", F);
                var pi = fi == null ? typeof(EntityStateConfiguration).GetProperty("targetType", F) : null;
                if (fi != null) tt = fi.GetValue(esc);
                else if (pi != null) tt = pi.GetValue(esc);
                else return null;
                if (tt == null)
                    return null;

                var ttType = tt.GetType();
                var nameField = ttType.GetField("_typeName", F);
                // The fallback takes the first string field that GetFields returns.
                if (nameField == null)
                    foreach (var f in ttType.GetFields(F))
                        if (f.FieldType == typeof(string))
                        {
                            nameField = f;
                            break;
                        }

                string typeName = nameField?.GetValue(tt) as string;
                // Type.GetType returns null when the name cannot be resolved, so an unknown or
                // unloaded type yields null rather than an exception.
                return string.IsNullOrEmpty(typeName) ? null : System.Type.GetType(typeName);
            }
            catch (Exception e)
            {
                Log.Warn($"GetTargetType falló: {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Fija el targetType vía reflexión: SerializableEntityStateType,
        /// por el campo privado '_typeName' (assembly qualified name) o el
        /// primer campo string.
        /// </summary>
        private static bool SetTargetType(EntityStateConfiguration esc, System.Type type)
        {
            try
            {
                const BindingFlags F = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
                object tt;
                var fi = typeof(EntityStateConfiguration).GetField("targetType", F);
                var pi = fi == null ? typeof(EntityStateConfiguration).GetProperty("targetType", F) : null;
                if (fi != null) tt = fi.GetValue(esc);
                else if (pi != null) tt = pi.GetValue(esc);
                else return false;
                // If targetType reads as null, GetType throws here; the catch below turns that
                // into false.
                var ttType = tt.GetType();

                var nameField = ttType.GetField("_typeName", F);
                if (nameField == null)
                {
                    // otras versiones pueden tener otro nombre de campo
                    foreach (var f in ttType.GetFields(F))
                        if (f.FieldType == typeof(string))
                        {
                            nameField = f;
                            break;
                        }
                }
                if (nameField == null)
                    return false;

                // The assembly-qualified name lets GetTargetType resolve the type even when it
                // lives in this mod's assembly.
                nameField.SetValue(tt, type.AssemblyQualifiedName);

                // tt is a boxed copy of the struct: the name was written into that box, and only
                // this write-back stores it in the ESC.
                if (fi != null) fi.SetValue(esc, tt);   // struct por valor
                else pi.SetValue(esc, tt);
                return true;
            }
            catch (Exception e)
            {
                // Logs the full exception, including the stack trace.
                Log.Warn($"SetTargetType falló: {e}");
                return false;
            }
        }
    }
}
