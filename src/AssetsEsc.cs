using UnityEngine;
using RoR2;

namespace ArtificerRework
{
    internal static partial class Assets
    {
        /// <summary>
        /// Returns the object value of the first serialized field with that exact name, as T. Any
        /// missing piece (configuration, field array, field, or a value of another type) gives a
        /// real null, so callers can chain ?? to the next lookup.
        /// </summary>
        public static T EscObject<T>(string escKey, string fieldName) where T : Object
        {
            try
            {
                var esc = Load<EntityStateConfiguration>(escKey);
                if (!esc) return null;
                var fields = esc.serializedFieldsCollection.serializedFields;
                if (fields == null) return null;
                for (int i = 0; i < fields.Length; i++)
                    if (fields[i].fieldName == fieldName)
                    {
                        // Un objeto destruido también cuenta como ausente.
                        var value = fields[i].fieldValue.objectValue as T;
                        return value ? value : null;
                    }
            }
            catch (System.Exception e) { Log.Warn("ESC " + escKey + "." + fieldName + " falló: " + e.Message); }
            return null;
        }
    }
}
