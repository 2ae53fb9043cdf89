// Stand-in for BepInEx: the plug-in attribute, the plug-in base class and the loader that starts plug-ins. Not BepInEx's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }
    }

    public sealed class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public string Location { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
    }

    /// A plug-in: its log, its settings file under the game folder's BepInEx/config, and what the loader knows of it.
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
        public PluginInfo Info { get; }

        protected BaseUnityPlugin()
        {
            var meta = GetType().GetCustomAttribute<BepInPlugin>();
            Info = Bootstrap.Chainloader.PluginInfos[meta.GUID];
            Logger = new ManualLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", meta.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new();
        private static GameObject manager;

        /// The host's call: loads a plug-in type as the loader does — its PluginInfo first, then the
        /// plug-in on the manager object, where its Awake runs.
        public static BaseUnityPlugin Load(Type type)
        {
            var meta = type.GetCustomAttribute<BepInPlugin>();
            var info = new PluginInfo { Metadata = meta, Location = type.Assembly.Location };
            PluginInfos[meta.GUID] = info;
            if (manager == null)
            {
                manager = new GameObject("BepInEx_Manager");
                UnityEngine.Object.DontDestroyOnLoad(manager);
            }
            info.Instance = (BaseUnityPlugin)manager.AddComponent(type);
            return info.Instance;
        }
    }
}
