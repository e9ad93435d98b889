// The start: does the part of BepInEx and the game in a real run. It loads the plug-in, sets up the game's objects
// from the stand-ins, and runs one frame after each command typed on standard input.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using BepInEx;
using BepInEx.Bootstrap;
using HeathenEngineering.DEMO;
using ModMenu.Api;
using QuickWheel;
using UnityEngine;
using UnityEngine.InputSystem;

using var host = new Host(args.Contains("--modmenu"));
for (string line; (line = Console.ReadLine()) != null;) host.Run(line);

public sealed class Host : IDisposable {
	readonly BaseUnityPlugin plugin;
	readonly FirstPersonController player;
	readonly PauseManager pauseManager;
	readonly LobbyChatUILogic chat;

	public Host(bool modMenu) {
		if (modMenu) Chainloader.LoadPlugin(typeof(ModMenuPlugin));
		plugin = Chainloader.LoadPlugin(typeof(Plugin));

		player = new GameObject("Player").AddComponent<FirstPersonController>();
		player.IsOwner = true;
		pauseManager = new GameObject("PauseManager").AddComponent<PauseManager>();
		chat = new GameObject("LobbyChat").AddComponent<LobbyChatUILogic>();
		chat.lobbyManager = new() { Lobby = "lobby" };
		chat.QuickMatchScript = new() { Lobby = "quick match" };
		InputManager.inputActions = new();
		Mouse.current = new();
	}

	/// <summary>Runs one command, then one frame; a line it does not understand is reported and skipped.</summary>
	public void Run(string line) {
		line = line.Trim();
		if (line == "" || line.StartsWith('#')) return;
		var words = line.Split(' ', 2);
		bool done;
		try {
			done = Do(words[0], words.Length > 1 ? words[1].Trim() : "");
		} catch (Exception e) when (e is FormatException or ArgumentException or InvalidOperationException or IndexOutOfRangeException) {
			done = false;
		}
		if (done) Engine.Frame();
		else Console.WriteLine($"not understood: {line}");
	}

	bool Do(string verb, string arg) {
		switch (verb, arg) {
			case ("press", _):
				Input.Press(Enum.Parse<KeyCode>(arg, true));
				break;
			case ("release", _):
				Input.Release(Enum.Parse<KeyCode>(arg, true));
				break;
			case ("down" or "up", "left" or "right"):
				var button = arg == "left" ? KeyCode.Mouse0 : KeyCode.Mouse1;
				if (verb == "down") Input.Press(button);
				else Input.Release(button);
				break;
			case ("move", _):
				var counts = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(Number).ToArray();
				Mouse.current.delta.value = new Vector2(counts[0], counts[1]);
				break;
			case ("wait", _):
				// Real time passes too, so the config file watcher can report.
				for (int frames = (int)(Number(arg) * 60f); frames > 1; frames--) {
					Thread.Sleep(16);
					Engine.Frame();
				}
				break;
			case ("game", "run" or "menu" or "pause" or "typing"):
				pauseManager.inMainMenu = arg == "menu";
				pauseManager.pause = arg == "pause";
				pauseManager.chatting = arg == "typing";
				break;
			case ("quickmatch", "on" or "off"):
				chat.inQuickMatch = arg == "on";
				// A quick match over, the game is back in its own lobby.
				if (arg == "off") chat.lobbyManager.Lobby = "lobby";
				break;
			case ("leave", ""):
				player.gameObject.SetActive(false);
				break;
			case ("set", _): {
				// As Mod Menu's page does: through the entry, which saves and raises SettingChanged.
				var (key, value) = Setting(arg);
				plugin.Config.Entries.First(entry => entry.Key == key).SetSerializedValue(value);
				break;
			}
			case ("edit", _): {
				// As a text editor does: the line changes on disk.
				var (key, value) = Setting(arg);
				var lines = File.ReadAllLines(plugin.Config.ConfigFilePath);
				lines[Array.FindIndex(lines, l => l.Split('=')[0].Trim() == key)] = $"{key} = {value}";
				File.WriteAllLines(plugin.Config.ConfigFilePath, lines);
				break;
			}
			case ("page", "open"):
				ModMenuCustomisation.OpenPage();
				break;
			case ("page", "close"):
				ModMenuCustomisation.ClosePage();
				break;
			case ("look", ""):
				foreach (var (texture, r, text, size, alpha) in Engine.Drawn)
					Console.WriteLine($"{(texture == null ? $"label \"{text}\" size {size}" : $"texture {texture.width}x{texture.height}")} at {r.x:0},{r.y:0} {r.width:0}x{r.height:0} alpha {alpha:0.##}");
				break;
			case ("actions", ""):
				foreach (var action in InputManager.inputActions.Player.Get().actions)
					Console.WriteLine($"{action.name} {(action.enabled ? "enabled" : "disabled")}");
				Console.WriteLine($"mouseInput {player.mouseInput}");
				break;
			default:
				return false;
		}
		return true;
	}

	static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

	static (string Key, string Value) Setting(string arg) {
		int eq = arg.IndexOf('=');
		return (arg[..eq].Trim(), arg[(eq + 1)..].Trim());
	}

	/// <summary>As when the game quits: the loader's object and the rest are destroyed.</summary>
	public void Dispose() => Engine.Quit();
}
