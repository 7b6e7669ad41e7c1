// Stand-in for the Unity engine: Resources; the game's stand-in adds what its Resources folders would hold.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        // Not Unity API: the host (the game's stand-in) puts an asset at a Resources path.
        public static void Add(string path, Object asset)
        {
            assets[path] = asset;
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path != null && assets.TryGetValue(path, out Object asset) && asset && systemTypeInstance.IsInstanceOfType(asset))
            {
                return asset;
            }
            return null;
        }
    }
}
