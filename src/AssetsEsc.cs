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
            // Un objeto destruido también cuenta como ausente.
            var value = EscUtil.GetObject(Load<EntityStateConfiguration>(escKey), fieldName) as T;
            return value ? value : null;
        }
    }
}
