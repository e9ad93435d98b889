/*
 * Tests that drive the plug-in as a player would, sending text commands to the example program's
 * `Host` and checking three things: what the console printed, what the last frame drew in
 * `Engine.Drawn`, and the config file on disk. Each test points the config folder at a new
 * temporary directory and captures the console. The game starts on the first `Run`, unless a test
 * built its own host first. `Dispose` quits the engine, so the next test's `Host` loads the
 * plug-in into a new loader object with an empty plug-in table.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx.Bootstrap;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// The engine stand-in and the plug-in's settings are static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuickWheel.Tests;

/// <summary>Drives the plug-in through the example program's host, each test in a new game with a fresh config folder.</summary>
public sealed class WheelTests : IDisposable {
	readonly StringWriter output = new();
	/// <summary>
	/// Kept so `Dispose` can hand the console back; otherwise every later write would go into this
	/// test's discarded `StringWriter`.
	/// </summary>
	readonly TextWriter console = Console.Out;
	Host host;

	public WheelTests() {
		// This must happen before any `Host` exists, because the plug-in's constructor builds its
		// config path from `ConfigFolder`; an empty folder means every setting starts at its
		// default.
		Chainloader.ConfigFolder = Directory.CreateTempSubdirectory().FullName;
		Console.SetOut(output);
	}

	public void Dispose() {
		// `Engine.Quit` destroys every `GameObject`, including the loader's, so the next
		// `LoadPlugin` sees it as null and clears `PluginInfos`.
		host?.Dispose();
		Console.SetOut(console);
	}

	/// <summary>Runs the commands, starting the game first if needed, and returns what they printed.</summary>
	string Run(params string[] lines) {
		// Clearing first makes the result only what these lines printed, not what earlier calls
		// did.
		output.GetStringBuilder().Clear();
		// A host the test created itself, as the Mod Menu test does, is kept.
		host ??= new Host(modMenu: false);
		foreach (var line in lines) host.Run(line);
		return output.ToString();
	}

	/// <summary>
	/// `Drawn` is cleared before each frame's `OnGUI` pass, so this reports only the last frame.
	/// </summary>
	static bool WheelShown => Engine.Drawn.Count > 0;

	// The picked slice's label is drawn larger.
	static string Picked => Engine.Drawn.Last(d => d.FontSize == 19).Text;

	/// <summary>
	/// Both label sizes count, and each text is kept once.
	/// </summary>
	static string[] Labels => Engine.Drawn.Where(d => d.FontSize is 16 or 19).Select(d => d.Text).Distinct().ToArray();

	[Fact]
	public void LoadBindsTheSettingsAndWritesTheFile() {
		Assert.Contains("QuickWheel loaded.", Run());
		var text = File.ReadAllText(Directory.GetFiles(Chainloader.ConfigFolder, "*.cfg").Single());
		Assert.Equal(["[1. Editing]", "[2. Phrases]", "[3. Controls]", "[4. Display]", "[5. Chat]"],
			Regex.Matches(text, @"^\[.*\]$", RegexOptions.Multiline).Select(m => m.Value));
		Assert.Equal(8, Regex.Matches(text, @"^Slot \d = ", RegexOptions.Multiline).Count);
	}

	[Fact]
	public void HoldOpensWhileHeldAndToggleOpensAndClosesOnPresses() {
		Run("press Mouse3");
		Assert.True(WheelShown);
		Run("release Mouse3");
		Assert.False(WheelShown);

		Run("set Open Mode = Toggle", "press Mouse3", "release Mouse3");
		Assert.True(WheelShown);
		Run("press Mouse3");
		Assert.False(WheelShown);
	}

	[Fact]
	public void RefusesToOpenOutsideARunOrWithNoPhrasesAndSaysWhy() {
		foreach (var (state, why) in new[] { ("menu", "mainMenu=True"), ("pause", "paused=True"), ("typing", "typing=True") }) {
			// Each state sets all three pause flags, so one iteration's state does not carry into
			// the next.
			Assert.Contains(why, Run($"game {state}", "press Mouse3", "release Mouse3"));
			Assert.False(WheelShown);
		}
		Run("game run");
		// Eight empty assignments blank every slot; `Host.Setting` gives each an empty value after
		// the `=`.
		Assert.Contains("Wheel not opened: no phrases set", Run([.. Enumerable.Range(1, 8).Select(i => $"set Slot {i} ="), "press Mouse3"]));
		Assert.False(WheelShown);
	}

	[Fact]
	public void SendsThePickedSliceOnClickOrReleaseAndRightClickCancels() {
		// With no cooldown, the sends below can follow one another.
		Run("set Cooldown = 0");
		Assert.Equal("[chat] lobby: gg\n", Run("press Mouse3", "move 0 50", "down left", "up left", "release Mouse3"));
		Assert.Equal("[chat] lobby: push!\n", Run("press Mouse3", "move 50 0", "down left", "up left", "release Mouse3"));
		Assert.Equal("[chat] lobby: I'm low\n", Run("set Send Mode = Release", "press Mouse3", "move 0 -50", "release Mouse3"));
		Assert.Equal("", Run("press Mouse3", "move 0 50", "down right", "up right", "release Mouse3"));
	}

	[Fact]
	public void FreezesLookAndFireWhileOpenAndRestoresThem() {
		Run("move 3 4");
		var player = UnityEngine.Object.FindObjectOfType<FirstPersonController>();
		var actions = InputManager.inputActions.Player;
		InputAction[] look = [actions.MouseX, actions.MouseY], fire = [actions.LeftClick, actions.RightClick, actions.FireHold];
		Assert.Equal(new Vector2(3, 4), player.mouseInput);

		Run("press Mouse3");
		Assert.All(look.Concat(fire), a => Assert.False(a.enabled));
		Assert.Equal(Vector2.zero, player.mouseInput);

		// Look comes back at once, fire once both buttons are up.
		Run("move 0 50", "down left", "move 0 0");
		Assert.All(look, a => Assert.True(a.enabled));
		Assert.All(fire, a => Assert.False(a.enabled));
		Run("up left");
		Assert.All(fire, a => Assert.True(a.enabled));

		// A player gone while open closes the wheel and leaves the actions as they are.
		Run("release Mouse3", "press Mouse3", "leave");
		Assert.False(WheelShown);
		// `wait 0.1` runs (int)(0.1 × 60) = 6 frames: five in its loop and one from `Run`.
		Run("release Mouse3", "wait 0.1");
		Assert.All(look.Concat(fire), a => Assert.False(a.enabled));
	}

	[Fact]
	public void DrawsTheRingLabelsInnerCircleDotAndHint() {
		Run("press Mouse3", "move 0 50");
		var textures = Engine.Drawn.Where(d => d.Texture != null).Select(d => (d.Rect.width, d.Rect.height)).ToArray();
		// The ring and the picked slice over it, the inner circle at the select distance, the pointer dot.
		Assert.Equal([(360f, 360f), (360f, 360f), (80f, 80f), (8f, 8f)], textures);
		Assert.Equal(["gg", "nice shot", "push!", "fall back", "I'm low", "they're low", "wait for me", "thanks"], Labels);
		Assert.Equal("gg", Picked);
		Assert.Contains(Engine.Drawn, d => d.Text == "click" && d.FontSize == 12);
	}

	[Fact]
	public void ModMenuPageFlashesAFaintPreviewAfterAChange() {
		host = new Host(modMenu: true);
		Run("set Settings Preview = 0.2");
		Assert.False(WheelShown);

		Run("page open", "set Slot 1 = hey");
		// The alpha is `GUI.color.a` as recorded when drawn, compared exactly.
		Assert.Contains(Engine.Drawn, d => d.Text == "hey" && d.Alpha == 0.45f);
		// 15 frames of 1/60 s: 14 in the loop and 1 from `Run`.
		Run("wait 0.25");
		Assert.False(WheelShown);

		Run("set Show Wheel While Editing = true", "wait 0.25");
		Assert.True(WheelShown);
		Run("page close");
		Assert.False(WheelShown);
	}

	[Fact]
	public void AnOpenKeyAGameActionUsesIsReported() {
		// Both `LeftClick` and `FireHold` bind `<Mouse>/leftButton`, which the host presses as
		// `Mouse0`.
		Assert.Contains("Open key Mouse0 is also bound in-game to: LeftClick, FireHold", Run("set Open Wheel = Mouse0"));
	}

	[Fact]
	public void APhraseEditedOnDiskIsWhatTheNextWheelSends() {
		// The wait's 29 loop frames each sleep 16 ms, about 0.46 s of real time, before the wheel
		// opens.
		Assert.Contains("[chat] lobby: hello", Run("edit Slot 1 = hello", "wait 0.5", "press Mouse3", "move 0 50", "down left"));
	}

	[Fact]
	public void TheDeadZonePicksNothingAndSlicesSplitHalfwayBetweenLabels() {
		// 30 is inside the 40 radius of the 80-wide inner circle that the drawing test puts at the
		// select distance.
		Run("set Slot Count = 4", "press Mouse3", "move 0 30", "down left", "up left");
		Assert.True(WheelShown);
		// `Picked` would throw here, since `Last` finds no size-19 label, so absence is checked
		// directly.
		Assert.DoesNotContain(Engine.Drawn, d => d.FontSize == 19);

		// With four slices the boundary is at 45 degrees, and just left of up wraps to slice 0.
		Run("move 29 10");
		Assert.Equal("gg", Picked);
		Run("move 12 -12");
		Assert.Equal("nice shot", Picked);
		Run("move -50 12");
		Assert.Equal("gg", Picked);
	}

	[Fact]
	public void SendsWaitForTheCooldownAndGoToTheQuickMatchLobbyInQuickMatch() {
		string[] send = ["press Mouse3", "move 0 50", "down left", "up left", "release Mouse3"];
		Assert.Contains("[chat] lobby: gg", Run(send));
		// Sent at once after the last send, so the cooldown still holds it back.
		Assert.Equal("", Run(send));
		// `wait 0.75` is 45 frames, past the cooldown.
		Assert.Contains("[chat] quick match: gg", Run(["wait 0.75", "quickmatch on", .. send]));
	}

	[Fact]
	public void BlankPhrasesAreSkippedPaddedOnesTrimmedAndSlotCountCapsTheRest() {
		Run("set Slot 1 =", "set Slot Count = 3");
		// Set on the entry directly, because `Host.Setting` would trim the spaces this test needs.
		QuickWheelConfig.Phrases[2].Value = "  padded  ";
		Run("press Mouse3");
		// `Slot Count` limits the phrases left after blanks are skipped: slots 2, 3 and 4 here.
		Assert.Equal(["nice shot", "padded", "fall back"], Labels);
	}

	[Fact]
	public void ASettingChangedWhileOpenTakesEffectAtTheNextOpen() {
		Run("press Mouse3", "set Slot 1 = later");
		// The phrase changed while open, yet the open wheel still shows the old one.
		Assert.Contains("gg", Labels);
		Run("release Mouse3", "press Mouse3");
		Assert.Contains("later", Labels);
	}
}
