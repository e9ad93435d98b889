// Stand-in for the BepInEx mod loader: the plug-in base class and the attributes the loader reads.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx;

public abstract class BaseUnityPlugin : MonoBehaviour {
	protected BaseUnityPlugin() {
		var metadata = GetType().GetCustomAttribute<BepInPlugin>();
		Logger = new ManualLogSource(metadata.Name);
		Config = new ConfigFile(Path.Combine(Chainloader.ConfigFolder, metadata.GUID + ".cfg"));
	}

	public ManualLogSource Logger { get; }

	/// <summary>Public so the host can change a setting as Mod Menu's page does.</summary>
	public ConfigFile Config { get; }
}

[AttributeUsage(AttributeTargets.Class)]
public class BepInPlugin(string GUID, string Name, string Version) : Attribute {
	public string GUID { get; } = GUID;
	public string Name { get; } = Name;
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class BepInDependency(string DependencyGUID, BepInDependency.DependencyFlags Flags) : Attribute {
	public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
}
