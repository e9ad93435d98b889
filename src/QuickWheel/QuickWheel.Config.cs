/*
 * Declares how the wheel opens and binds every setting of the mod into numbered sections of the
 * BepInEx config file. Bind must run once before any entry is read, because every static entry
 * stays null until then. The plugin reads these entries every frame and rebuilds its slot list
 * whenever the config reports a changed setting.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace QuickWheel;

/// <summary>How the wheel opens.</summary>
public enum OpenMode {
	/// <summary>Open while the key is held; letting go closes it.</summary>
	Hold,
	/// <summary>One press opens, the next closes.</summary>
	Toggle,
}

/// <summary>The mod's settings, bound to the BepInEx config file.</summary>
public static class QuickWheelConfig {
	/// <summary>
	/// Sets the length of Phrases and of the loop in Bind, and is also the default and largest Slot
	/// Count.
	/// </summary>
	public const int MaxSlots = 8;

	const string EditingSection = "1. Editing";
	const string PhrasesSection = "2. Phrases";
	const string ControlsSection = "3. Controls";
	const string DisplaySection = "4. Display";
	const string ChatSection = "5. Chat";

	public static ConfigEntry<bool> ShowWhileEditing;

	/// <summary>
	/// The array exists when the type loads, but each slot's entry stays null until Bind fills it.
	/// </summary>
	public static ConfigEntry<string>[] Phrases = new ConfigEntry<string>[MaxSlots];

	public static ConfigEntry<KeyboardShortcut> OpenKey;
	public static ConfigEntry<OpenMode> Open;
	public static ConfigEntry<SendMode> Send;
	public static ConfigEntry<bool> FreezeAim;

	public static ConfigEntry<float> SelectDistance;
	public static ConfigEntry<float> WheelSize;

	public static ConfigEntry<int> SlotCount;
	public static ConfigEntry<float> PreviewDuration;

	public static ConfigEntry<float> Cooldown;

	public static void Bind(ConfigFile config) {
		ShowWhileEditing = config.Bind(EditingSection, "Show Wheel While Editing", false,
			"Show a faint preview of the wheel while this mod's page is open in Mod Menu, so you can see changes as you make them.");

		// There is one default per slot index from 0 to MaxSlots - 1, so raising MaxSlots also
		// needs more defaults here or defaults[i] throws.
		string[] defaults = ["gg", "nice shot", "push!", "fall back", "I'm low", "they're low", "wait for me", "thanks"];
		for (int i = 0; i < MaxSlots; i++)
			Phrases[i] = config.Bind(PhrasesSection, $"Slot {i + 1}", defaults[i], $"Phrase for wheel slot {i + 1} (slot 1 is at the top, then clockwise). Leave empty to remove the slot.");

		OpenKey = config.Bind(ControlsSection, "Open Wheel", new KeyboardShortcut(KeyCode.Mouse3),
			"Key or mouse button that opens the wheel. Mouse3/Mouse4 are the side buttons.");
		Open = config.Bind(ControlsSection, "Open Mode", OpenMode.Hold,
			"Hold: wheel is open while the key is held. Toggle: press once to open, again to close.");
		Send = config.Bind(ControlsSection, "Send Mode", SendMode.Click,
			"Click: left click sends the highlighted phrase. Release: letting go of the key sends it (Hold mode only).");
		FreezeAim = config.Bind(ControlsSection, "Freeze Aim", true,
			"Stop the camera turning while the wheel is open so mouse movement only picks a slice.");

		// The pointer is clamped to 1.5 times this value, so the default of 40 gives a reach of 60
		// counts beyond the dead zone.
		SelectDistance = config.Bind(ControlsSection, "Select Distance", 40f, new ConfigDescription(
			"How far (in mouse counts, roughly pixels) you need to move to highlight a slice. Shown as the inner circle on the wheel.",
			new AcceptableValueRange<float>(5f, 300f)));

		// Empty phrases are skipped rather than counted, so with a count of 4 and slot 2 empty,
		// slots 1, 3, 4 and 5 are used.
		SlotCount = config.Bind(DisplaySection, "Slot Count", MaxSlots, new ConfigDescription(
			"How many slices the wheel has. Uses the first N phrases.", new AcceptableValueList<int>(2, 3, 4, 6, 8)));
		WheelSize = config.Bind(DisplaySection, "Wheel Size", 360f, new ConfigDescription(
			"Wheel diameter in pixels.", new AcceptableValueRange<float>(200f, 800f)));
		// A value of 0 sets the preview's end to the moment of the change, so no preview shows.
		PreviewDuration = config.Bind(DisplaySection, "Settings Preview", 3f, new ConfigDescription(
			"Seconds a faint preview flashes on this mod's Mod Menu page after changing a setting (when Show Wheel While Editing is off). 0 turns it off.",
			new AcceptableValueRange<float>(0f, 10f)));

		Cooldown = config.Bind(ChatSection, "Cooldown", 0.75f, new ConfigDescription(
			"Minimum seconds between sent messages.", new AcceptableValueRange<float>(0f, 5f)));
	}
}
