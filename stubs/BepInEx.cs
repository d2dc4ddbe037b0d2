// Stand-in for BepInEx, the loader that runs plug-ins in the game: only what the plug-in calls.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin(string guid, string name, string version) : Attribute
    {
        public string GUID { get; } = guid;
        public string Name { get; } = name;
        public Version Version { get; } = Version.Parse(version);
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency(string guid, BepInDependency.DependencyFlags flags) : Attribute
    {
        public enum DependencyFlags { HardDependency = 1 }

        public string DependencyGUID { get; } = guid;
        public DependencyFlags Flags { get; } = flags;
    }

    public abstract class BaseUnityPlugin
    {
        protected BaseUnityPlugin()
        {
            // Without the attribute, this stub falls back to the type name, whereas BepInEx throws
            // an InvalidOperationException.
            Logger = new PluginLogger(GetType().GetCustomAttribute<BepInPlugin>()?.Name ?? GetType().Name);
        }

        protected PluginLogger Logger { get; }
    }

    public sealed class PluginLogger(string source)
    {
        /// <summary>
        /// Writes straight to the console, whereas BepInEx's log source sends messages to its log
        /// listeners.
        /// </summary>
        public void LogInfo(object message) => Console.WriteLine($"[Info : {source}] {message}");
        public void LogError(object message) => Console.WriteLine($"[Error: {source}] {message}");
    }

    public sealed class PluginInfo(BepInPlugin metadata, BaseUnityPlugin instance)
    {
        public BepInPlugin Metadata { get; } = metadata;
        public BaseUnityPlugin Instance { get; } = instance;
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>The loaded plug-ins by GUID.</summary>
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new();
    }
}
