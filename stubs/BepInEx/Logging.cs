// Stand-in for BepInEx's log source: each line goes to the console with its level and source.
using System;

namespace BepInEx.Logging;

public class ManualLogSource(string sourceName) {
	public void LogInfo(object data) => Console.WriteLine($"[Info: {sourceName}] {data}");
	public void LogWarning(object data) => Console.WriteLine($"[Warning: {sourceName}] {data}");
}
