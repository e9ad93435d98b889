// Stand-in for BepInEx's loader: records each plug-in it loads and adds it to the loader's own GameObject, so the
// engine runs its Awake.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace BepInEx.Bootstrap;

public static class Chainloader {
	static GameObject manager;

	/// <summary>The loaded plug-ins by GUID.</summary>
	public static Dictionary<string, BaseUnityPlugin> PluginInfos { get; } = [];

	/// <summary>Where plug-ins' config files go; tests point it at a fresh folder.</summary>
	public static string ConfigFolder { get; set; } = Path.GetFullPath(Path.Combine("BepInEx", "config"));

	public static BaseUnityPlugin LoadPlugin(Type type) {
		// The loader's object went with the last game, so this is a new one.
		if (manager == null) {
			PluginInfos.Clear();
			manager = new GameObject("BepInEx_Manager");
		}
		var guid = type.GetCustomAttribute<BepInPlugin>().GUID;
		// Recorded before its Awake runs, as the loader does.
		PluginInfos[guid] = null;
		return PluginInfos[guid] = (BaseUnityPlugin)manager.AddComponent(type);
	}
}
