// Stand-in for Unity's Addressables (UnityEngine.AddressableAssets): a key → asset registry that
// holds the game's content (built by RoR2's GameContent stand-in on first use), its locators'
// keys, location lookups and loads that complete at once.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.AddressableAssets.ResourceLocators;

namespace UnityEngine.AddressableAssets
{
    public struct AsyncOperationHandle<T>
    {
        private readonly T result;
        internal AsyncOperationHandle(T result) { this.result = result; }
        public T WaitForCompletion() => result;
    }

    public static class Addressables
    {
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        private static bool filled;

        private static Dictionary<string, Object> Assets
        {
            get
            {
                if (!filled) { filled = true; RoR2.GameContent.Fill(assets); }
                return assets;
            }
        }

        public static IEnumerable<IResourceLocator> ResourceLocators
        {
            get { yield return new KeyLocator(Assets.Keys.ToList()); }
        }

        /// <summary>The locations for a key (of the type, when given): empty for a missing key.</summary>
        public static AsyncOperationHandle<IList<string>> LoadResourceLocationsAsync(object key, Type type)
        {
            var list = new List<string>();
            if (key is string k && Assets.TryGetValue(k, out var a) && (type == null || type.IsInstanceOfType(a))) list.Add(k);
            return new AsyncOperationHandle<IList<string>>(list);
        }

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object
        {
            if (!(key is string k) || !Assets.TryGetValue(k, out var a)) throw new KeyNotFoundException("InvalidKeyException: " + key);
            return new AsyncOperationHandle<T>(a as T);
        }

        private sealed class KeyLocator : IResourceLocator
        {
            public KeyLocator(IEnumerable<object> keys) { Keys = keys; }
            public IEnumerable<object> Keys { get; }
        }
    }
}

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public interface IResourceLocator
    {
        IEnumerable<object> Keys { get; }
    }
}
