// Stand-in for the game's (Risk of Rain 2) helper library HG: ArrayUtils and the
// HG.GeneralSerializer field records that an EntityStateConfiguration holds.
using System;

namespace HG
{
    public static class ArrayUtils
    {
        public static void ArrayAppend<T>(ref T[] array, in T value)
        {
            int n = array?.Length ?? 0;
            Array.Resize(ref array, n + 1);
            array[n] = value;
        }
    }
}

namespace HG.GeneralSerializer
{
    [Serializable]
    public struct SerializedValue
    {
        public string stringValue;
        public UnityEngine.Object objectValue;
    }

    [Serializable]
    public struct SerializedField
    {
        public string fieldName;
        public SerializedValue fieldValue;
    }

    [Serializable]
    public struct SerializedFieldCollection
    {
        public SerializedField[] serializedFields;
    }
}
