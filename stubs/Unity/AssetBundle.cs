// Stand-in for the Unity engine: AssetBundle. The mod's bundles are art the repository doesn't hold, so none is ever loaded.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        private static readonly List<AssetBundle> loaded = new List<AssetBundle>();
        private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        private AssetBundle()
        {
        }

        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles()
        {
            return loaded.ToArray();
        }

        // By name, case-insensitive as Unity matches asset names; null when absent or of another type.
        public T LoadAsset<T>(string name) where T : Object
        {
            if (name == null)
            {
                return null;
            }
            return assets.TryGetValue(name.ToLowerInvariant(), out Object asset) ? asset as T : null;
        }
    }
}
