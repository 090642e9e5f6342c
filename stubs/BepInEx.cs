// Stand-in for BepInEx, the mod loader that loads the plug-in: its plug-in attributes, log source and
// IL2CPP plug-in base class.
using System;
using System.Reflection;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin(string guid, string name, string version) : Attribute
    {
        public string GUID { get; } = guid;
        public string Name { get; } = name;
        public string Version { get; } = version;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency(string dependencyGuid) : Attribute
    {
        public string DependencyGUID { get; } = dependencyGuid;
    }
}

namespace BepInEx.Logging
{
    /// <summary>Writes each message as one console line with its level and source.</summary>
    public class ManualLogSource(string sourceName)
    {
        public string SourceName { get; } = sourceName;

        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);

        private void Write(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName}] {data}");
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        protected BasePlugin()
        {
            Log = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>()?.Name ?? GetType().Name);
        }

        public ManualLogSource Log { get; }

        public abstract void Load();
    }
}
