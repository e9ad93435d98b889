using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using HeathenEngineering.DEMO;
using ModMenu.Api;
using UnityEngine;
using UnityEngine.InputSystem;

[assembly: IgnoresAccessChecksTo("Assembly-CSharp")]

namespace QuickWheel;

/// <summary>
/// Mod Menu is a soft dependency, so everything that touches it lives here, behind methods nothing calls when the
/// mod is absent. The text box added to this mod's page marks whether that page is currently shown.
/// </summary>
internal static class ModMenuBridge {
	public const string Guid = "kestrel.straftat.modmenu";

	private static Component pageMarker;

	public static void Register() {
		ModMenuCustomisation.RegisterContentBuilder(context => pageMarker = context.PrependTextBox("Turn on Show Wheel While Editing to preview the wheel here as you change settings."));
	}

	public static bool PageOpen => pageMarker != null && pageMarker.gameObject.activeInHierarchy;
}

/// <summary>Phrase wheel. Hold Open Wheel, drag to highlight, release or click to send to lobby chat.</summary>
[BepInPlugin("exampledev.straftat.quickwheel", "QuickWheel", "1.1.0")]
[BepInDependency(ModMenuBridge.Guid, BepInDependency.DependencyFlags.SoftDependency)]
public class Plugin : BaseUnityPlugin {
	internal static ManualLogSource Log;

	const float PreviewAlpha = 0.45f;
	const float PreviewSpinSpeed = 120f;

	readonly List<string> slots = [];
	readonly WheelRenderer wheel = new();
	bool wheelOpen;
	int selected = -1;
	Vector2 pointer;
	float lastSentAt = -999f;

	// Mouse look and fire actions disabled while the wheel is open. Only the ones that were enabled are
	// remembered, so only those get re-enabled.
	readonly List<InputAction> lookDisabled = [];
	readonly List<InputAction> fireDisabled = [];

	// The local player when the wheel opened; once it is gone or inactive, the disabled actions are dropped
	// rather than restored. previewUntil is -1 while no preview is running.
	FirstPersonController owner;
	bool trackOwner;
	float previewUntil = -1f;

	LobbyChatUILogic chat;
	PauseManager pauseManager;
	bool fireRestorePending;

	FileSystemWatcher configWatcher;
	volatile bool configFileChanged;
	float ignoreFileChangesUntil;

	bool hasModMenu;

	bool keyClashChecked;
	string keyClash;

	void Awake() {
		Log = Logger;
		useGUILayout = false;

		QuickWheelConfig.Bind(Config);
		Config.SettingChanged += OnSettingChanged;
		WatchConfigFile();
		RebuildSlots();
		hasModMenu = Chainloader.PluginInfos.ContainsKey(ModMenuBridge.Guid);
		if (hasModMenu) RegisterWithModMenu();
		Log.LogInfo("QuickWheel loaded.");
	}

	void OnDestroy() => configWatcher?.Dispose();

	void Update() {
		if (configFileChanged) ReloadConfigFromDisk();

		if (!keyClashChecked) CheckKeyClash();

		if (fireRestorePending) TryRestoreFire();

		// Cached after the first lookup; FindObjectOfType runs again only while the reference is
		// null, which also covers a destroyed object since Unity's null check treats it as null.
		if (chat == null) chat = LobbyChatUILogic.Instance != null ? LobbyChatUILogic.Instance : FindObjectOfType<LobbyChatUILogic>();
		if (pauseManager == null) pauseManager = PauseManager.Instance != null ? PauseManager.Instance : FindObjectOfType<PauseManager>();
		// All of these must hold for the wheel to open or stay open; losing any of them closes an
		// open wheel on the next frame.
		bool inRun = chat != null && pauseManager != null && !pauseManager.inMainMenu && !pauseManager.pause && !pauseManager.chatting;

		var openKey = QuickWheelConfig.OpenKey.Value;
		bool holdMode = QuickWheelConfig.Open.Value == OpenMode.Hold;

		// Closing when the owner is gone drops the disabled actions instead of re-enabling them on
		// a player that no longer exists.
		if (!inRun || wheelOpen && !OwnerAlive()) {
			if (wheelOpen) Close();
			else if (KeyDown(openKey)) Log.LogInfo($"Wheel not opened: chat={chat != null} pauseManager={pauseManager != null} mainMenu={pauseManager?.inMainMenu} paused={pauseManager?.pause} typing={pauseManager?.chatting}");
			return;
		}

		if (KeyDown(openKey)) {
			if (!wheelOpen) OpenWheel();
			// Toggle mode: pressing the key again closes without opening a new frame.
			else if (!holdMode) { Close(); return; }
		}
		if (!wheelOpen) return;

		// Hold mode: letting go of the key closes the wheel, sending first in Release mode.
		if (holdMode && Input.GetKeyUp(openKey.MainKey)) {
			if (QuickWheelConfig.Send.Value == SendMode.Release) SendSelected(chat);
			Close();
			return;
		}

		// Pin the look this frame: the owner's if known, otherwise every FirstPersonController in the scene.
		if (lookDisabled.Count > 0) {
			// Zeroed every frame because disabling the actions may leave the last look value in
			// place on the controller.
			if (owner != null) owner.mouseInput = Vector2.zero;
			else foreach (var fpc in FindObjectsOfType<FirstPersonController>()) fpc.mouseInput = Vector2.zero;
		}

		var mouse = Mouse.current;
		if (mouse == null) return;

		float selectDistance = QuickWheelConfig.SelectDistance.Value;

		// Relative motion only, clamped so the pointer stays close to the ring.
		pointer = Vector2.ClampMagnitude(pointer + mouse.delta.ReadValue(), selectDistance * 1.5f);
		// Inside the select distance nothing is highlighted, so a click there neither sends nor
		// closes.
		selected = pointer.magnitude < selectDistance ? -1 : SliceAt(pointer, slots.Count);

		if (mouse.rightButton.wasPressedThisFrame) Close();
		else if (mouse.leftButton.wasPressedThisFrame && selected >= 0) {
			SendSelected(chat);
			Close();
		}
	}

	void OnGUI() {
		if (Event.current.type != EventType.Repaint) return;

		// Outside the wheel, a preview is drawn only while this mod's Mod Menu page is open.
		if (!wheelOpen) {
			if (!hasModMenu || !ModMenuPageOpen()) return;
			// With the setting off, the preview shows only until previewUntil; -1 keeps it hidden.
			if (!QuickWheelConfig.ShowWhileEditing.Value && Time.unscaledTime > previewUntil) return;
		}

		int count = slots.Count;
		if (count == 0) return;

		float selectDistance = QuickWheelConfig.SelectDistance.Value;
		float size = QuickWheelConfig.WheelSize.Value;

		if (wheelOpen) {
			wheel.Draw(slots, selected, pointer, selectDistance, size, alpha: 1f, null, null);
			return;
		}

		// Preview pointer orbits the wheel, highlighting each slice in turn.
		float angle = Time.unscaledTime * PreviewSpinSpeed * Mathf.Deg2Rad;
		// The orbit runs at 1.25 times the select distance so the preview pointer always lies
		// outside the dead zone and highlights a slice.
		var orbit = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle)) * selectDistance * 1.25f;

		string info = $"select distance {selectDistance:0}";
		string warning = keyClash == null
			? null
			: $"{QuickWheelConfig.OpenKey.Value.MainKey} is also bound in-game to: {keyClash}";
		wheel.Draw(slots, selected: SliceAt(orbit, count), orbit, selectDistance, size, PreviewAlpha, info, warning);
	}

	// NoInlining keeps the assembly reference out of Plugin, so its absence never arrives as a TypeLoadException.
	[MethodImpl(MethodImplOptions.NoInlining)]
	static bool ModMenuPageOpen() => ModMenuBridge.PageOpen;

	[MethodImpl(MethodImplOptions.NoInlining)]
	static void RegisterWithModMenu() => ModMenuBridge.Register();

	void OnSettingChanged(object sender, SettingChangedEventArgs e) {
		RebuildSlots();
		// A new key needs a fresh clash check, run on the next Update.
		if (ReferenceEquals(e.ChangedSetting, QuickWheelConfig.OpenKey)) keyClashChecked = false;
		// Toggling Show Wheel While Editing itself cancels the timed flash; any other change
		// starts one for PreviewDuration seconds.
		previewUntil = ReferenceEquals(e.ChangedSetting, QuickWheelConfig.ShowWhileEditing) ? -1f
			: Time.unscaledTime + QuickWheelConfig.PreviewDuration.Value;
		// Our own save writes the file; the watcher will report that write shortly and it must not be read back.
		ignoreFileChangesUntil = Time.unscaledTime + 0.5f;
	}

	void RebuildSlots() {
		// Leave the indices of an open wheel alone; the next open picks the change up.
		if (wheelOpen) return;

		slots.Clear();
		int count = QuickWheelConfig.SlotCount.Value;
		foreach (var entry in QuickWheelConfig.Phrases) {
			// Slot count caps the non-empty phrases taken, so blank slots are skipped and later
			// phrases move up to fill them.
			if (slots.Count >= count) break;
			if (!string.IsNullOrWhiteSpace(entry.Value)) slots.Add(entry.Value.Trim());
		}
		// Built now so the first preview frame does not eat the texture build.
		if (slots.Count > 0) wheel.Prepare(slots.Count);
	}

	void WatchConfigFile() {
		try {
			string path = Config.ConfigFilePath;
			configWatcher = new FileSystemWatcher(Path.GetDirectoryName(path), Path.GetFileName(path)) {
				NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.Size,
				EnableRaisingEvents = true,
			};
			// Raised on a worker thread, so it only sets a flag that Update reads on the main
			// thread.
			configWatcher.Changed += (_, _) => configFileChanged = true;
		} catch (Exception e) {
			Log.LogWarning($"Could not watch config file, live reload disabled: {e.Message}");
		}
	}

	// Reloads the config after the file was changed outside the game, skipping changes caused by our own saves.
	void ReloadConfigFromDisk() {
		configFileChanged = false;

		// Within half a second of our own save the event is dropped, not deferred.
		if (Time.unscaledTime < ignoreFileChangesUntil) return;
		// Claimed before the reload, so the file events it causes are skipped.
		ignoreFileChangesUntil = Time.unscaledTime + 0.5f;

		try {
			Config.Reload();
		} catch (IOException) {
			// Still being written, try again next frame instead of losing the edit.
			configFileChanged = true;
			// Cleared so the retry next frame is not swallowed by the window claimed above.
			ignoreFileChangesUntil = 0;
		}
	}

	void OpenWheel() {
		if (slots.Count == 0) {
			Log.LogInfo("Wheel not opened: no phrases set");
			return;
		}
		owner = FindLocalPlayer();
		trackOwner = owner != null;
		previewUntil = -1f;
		pointer = Vector2.zero;
		selected = -1;
		wheelOpen = true;

		var actions = InputManager.inputActions;
		// Without the game's input actions the wheel still opens, but aim and fire stay live and
		// nothing is queued for restore.
		if (actions == null) return;

		var player = actions.Player;
		if (QuickWheelConfig.FreezeAim.Value)
			DisableActions(lookDisabled, player.MouseX, player.MouseY);
		// A new open takes over any restore still pending from the last close; the actions already
		// in fireDisabled stay in the list and are re-enabled on the next restore.
		fireRestorePending = false;
		DisableActions(fireDisabled, player.LeftClick, player.RightClick, player.FireHold);
	}

	void Close() {
		wheelOpen = false;
		selected = -1;

		// Pick up settings changed while the wheel was open.
		RebuildSlots();

		// Actions of a player that is gone are forgotten, not re-enabled.
		if (!OwnerAlive()) {
			lookDisabled.Clear();
			fireDisabled.Clear();
			return;
		}

		foreach (var action in lookDisabled) action.Enable();
		lookDisabled.Clear();

		// Fire stays disabled until the mouse buttons are released, so the click that chose the phrase
		// does not also fire.
		fireRestorePending = fireDisabled.Count > 0;
	}

	void SendSelected(LobbyChatUILogic chat) {
		if (selected < 0 || selected >= slots.Count) return;

		// Time.time is scaled, unlike the unscaledTime used for the preview and file timers.
		if (Time.time - lastSentAt < QuickWheelConfig.Cooldown.Value) return;

		// In quick match, send to the quick match lobby.
		if (chat.inQuickMatch && chat.QuickMatchScript != null) chat.lobbyManager.Lobby = chat.QuickMatchScript.Lobby;

		chat.SendChatMessage(slots[selected]);
		lastSentAt = Time.time;
	}

	// Re-enables the fire actions once both mouse buttons are up; checked every frame while pending.
	void TryRestoreFire() {
		if (!OwnerAlive()) {
			fireDisabled.Clear();
			fireRestorePending = false;
			return;
		}
		var mouse = Mouse.current;
		if (mouse != null && (mouse.leftButton.isPressed || mouse.rightButton.isPressed)) return;
		foreach (var action in fireDisabled) action.Enable();
		fireDisabled.Clear();
		fireRestorePending = false;
	}

	static void DisableActions(List<InputAction> into, params InputAction[] actions) {
		foreach (var action in actions)
			if (action != null && action.enabled && !into.Contains(action)) {
				action.Disable();
				into.Add(action);
			}
	}

	// True when no player was found on opening, or the player found then still exists and is active.
	bool OwnerAlive() => !trackOwner || owner != null && owner.gameObject.activeInHierarchy;

	static FirstPersonController FindLocalPlayer() {
		foreach (var fpc in FindObjectsOfType<FirstPersonController>())
			if (fpc.IsOwner) return fpc;
		return null;
	}

	// Once the game's input actions exist, looks for in-game actions bound to the same key as Open Wheel.
	void CheckKeyClash() {
		if (InputManager.inputActions == null) return;
		keyClashChecked = true;
		keyClash = null;

		string path = KeyPath(QuickWheelConfig.OpenKey.Value.MainKey);
		if (path == null) return;

		var taken = new List<string>();
		foreach (var action in InputManager.inputActions.Player.Get().actions) {
			// "Any" is skipped because it would match any key and always report a clash.
			if (action.name == "Any") continue;
			foreach (var binding in action.bindings)
				if (string.Equals(binding.effectivePath, path, StringComparison.OrdinalIgnoreCase)) {
					taken.Add(action.name);
					break;
				}
		}
		if (taken.Count == 0) return;

		keyClash = string.Join(", ", taken);
		Log.LogWarning($"Open key {QuickWheelConfig.OpenKey.Value.MainKey} is also bound in-game to: {keyClash}");
	}

	/// <summary>The Input System binding path for a KeyCode, or null for keys not covered.</summary>
	static string KeyPath(KeyCode key) {
		switch (key) {
			case KeyCode.Mouse0: return "<Mouse>/leftButton";
			case KeyCode.Mouse1: return "<Mouse>/rightButton";
			case KeyCode.Mouse2: return "<Mouse>/middleButton";
			case KeyCode.Mouse3: return "<Mouse>/backButton";
			case KeyCode.Mouse4: return "<Mouse>/forwardButton";
		}
		if (key >= KeyCode.A && key <= KeyCode.Z) return $"<Keyboard>/{char.ToLowerInvariant((char)key)}";
		// Alpha0-9 are the digit-row keys, whose controls are named by the digit.
		if (key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9) return $"<Keyboard>/{key - KeyCode.Alpha0}";
		if (key >= KeyCode.F1 && key <= KeyCode.F12) return $"<Keyboard>/{key.ToString().ToLowerInvariant()}";
		return null;
	}

	static bool KeyDown(KeyboardShortcut key) {
		if (!Input.GetKeyDown(key.MainKey)) return false;
		foreach (var mod in key.Modifiers)
			if (!Input.GetKey(mod)) return false;
		return true;
	}

	/// <summary>
	/// The slice a direction falls in: slice 0 is "up", then clockwise. Offset by half a slice so each slice is
	/// centred on its angle.
	/// </summary>
	static int SliceAt(Vector2 dir, int count) {
		float angle = Mathf.Atan2(dir.x, dir.y) * Mathf.Rad2Deg; // Atan2 takes (x, y) for up-is-zero
		if (angle < 0) angle += 360f;
		float slice = 360f / count;
		// Example with 4 slices: 100° becomes (100 + 45) / 90 = 1.6, slice 1; 350° becomes 395 /
		// 90 = 4.4, and % 4 wraps it to slice 0.
		return Mathf.FloorToInt((angle + slice / 2f) / slice) % count;
	}
}
