// Stand-in for BepInEx (ships with the game's mod setup): the base class of every plugin.
using System;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            string name = info != null ? info.Name : GetType().Name;
            Logger = new ManualLogSource(name);
            Config = new ConfigFile((info != null ? info.GUID : GetType().FullName) + ".cfg");
        }

        protected ManualLogSource Logger { get; }

        public ConfigFile Config { get; }
    }
}
