// Stand-in for BepInEx (ships with the game's mod setup): the chainloader's part that starts the plugins of an assembly.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    public static class PluginLoader
    {
        // Puts each plugin class of the assembly on its own GameObject: Awake runs at once, Start on the next frame.
        // Plugins that name another plugin of the same assembly as a dependency come after it.
        public static List<BaseUnityPlugin> Load(Assembly asm)
        {
            List<Type> pending = asm.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && typeof(BaseUnityPlugin).IsAssignableFrom(t))
                .OrderBy(t => t.FullName, StringComparer.Ordinal)
                .ToList();
            List<BaseUnityPlugin> plugins = new List<BaseUnityPlugin>();
            HashSet<string> loaded = new HashSet<string>();
            while (pending.Count > 0)
            {
                HashSet<string> waiting = new HashSet<string>(pending.Select(Guid));
                Type next = pending.FirstOrDefault(t => t.GetCustomAttributes<BepInDependency>()
                    .All(d => loaded.Contains(d.DependencyGUID) || !waiting.Contains(d.DependencyGUID)));
                next = next ?? pending[0];
                pending.Remove(next);
                GameObject host = new GameObject(Guid(next));
                UnityEngine.Object.DontDestroyOnLoad(host);
                plugins.Add((BaseUnityPlugin)host.AddComponent(next));
                loaded.Add(Guid(next));
            }
            return plugins;
        }

        private static string Guid(Type t)
        {
            BepInPlugin info = t.GetCustomAttribute<BepInPlugin>();
            return info != null ? info.GUID : t.FullName;
        }
    }
}
