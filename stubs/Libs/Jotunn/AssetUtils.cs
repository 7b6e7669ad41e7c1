// Replacement for Jotunn: Utils.AssetUtils.LoadAssetBundleFromResources, an asset bundle embedded in an assembly.
using System;
using System.Reflection;
using UnityEngine;

namespace Jotunn.Utils
{
    public static class AssetUtils
    {
        // The bundle embedded in resourceAssembly as a resource whose name ends with bundleName; null when there is none
        // (the mod embeds none).
        public static AssetBundle LoadAssetBundleFromResources(string bundleName, Assembly resourceAssembly)
        {
            if (resourceAssembly == null)
            {
                throw new ArgumentNullException(nameof(resourceAssembly));
            }
            string resourceName = null;
            foreach (string name in resourceAssembly.GetManifestResourceNames())
            {
                if (name == bundleName || name.EndsWith("." + bundleName, StringComparison.Ordinal))
                {
                    resourceName = name;
                    break;
                }
            }
            if (resourceName == null)
            {
                return null;
            }
            // The engine stand-in cannot read Unity's bundle format: such a bundle is reported, not loaded.
            Debug.LogError("[AssetUtils] " + resourceAssembly.GetName().Name + " embeds " + resourceName
                + ", but asset bundles cannot be loaded here");
            // Jotunn instead loads the found resource with AssetBundle.LoadFromStream and returns
            // that bundle.
            return null;
        }
    }
}
