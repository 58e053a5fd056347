// Stand-in for BepInEx (BaseUnityPlugin, plug-in attributes, Paths): the plug-in base with its config and log.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    public static class Paths
    {
        /// <summary>Folder of the plug-ins' .cfg files; the host sets it before the plug-in starts.</summary>
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2
        }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute
    {
        public BepInProcess(string ProcessName)
        {
        }
    }

    /// <summary>
    /// Base of a plug-in. Config (Paths.ConfigPath/&lt;GUID&gt;.cfg) and Logger (named after the plug-in)
    /// are made in the constructor, so they are ready before Awake.
    /// </summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var meta = GetType().GetCustomAttribute<BepInPlugin>();
            string guid = meta != null ? meta.GUID : GetType().FullName;
            Logger = new ManualLogSource(meta != null ? meta.Name : GetType().Name);
            Directory.CreateDirectory(Paths.ConfigPath);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, guid + ".cfg"), true);
        }

        public ConfigFile Config { get; }

        protected ManualLogSource Logger { get; }
    }
}
