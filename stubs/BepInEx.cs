// Stand-in for BepInEx, the mod loader: the plug-in attributes, the plug-in base class and its log.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class)]
public sealed class BepInPlugin : Attribute {
    public BepInPlugin(string GUID, string Name, string Version) => (this.GUID, this.Name) = (GUID, Name);

    public string GUID { get; }
    public string Name { get; }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class BepInDependency : Attribute {
    /// <summary>
    /// Both arguments are dropped here; BepInEx itself checks them and does not load a plug-in
    /// whose dependency is missing or older.
    /// </summary>
    public BepInDependency(string DependencyGUID, string MinimumDependencyVersion) { }
}

public abstract class BaseUnityPlugin : MonoBehaviour {
    protected BaseUnityPlugin() {
        var info = GetType().GetCustomAttribute<BepInPlugin>();
        Config = new ConfigFile(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", info.GUID + ".cfg"));
        Logger = new ManualLogSource(info.Name);
    }

    public ConfigFile Config { get; }
    protected ManualLogSource Logger { get; }
}

public sealed class ManualLogSource(string sourceName) {
    public void LogInfo(object data) => Log("Info", data);
    public void LogError(object data) => Log("Error", data);
    void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{sourceName,10}] {data}");
}
