// Stand-in for BepInEx's configuration: settings bound by section and key, kept in a plain text file that is
// written whenever a value is set and read back on Reload.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration;

public class ConfigFile {
	readonly List<ConfigEntryBase> entries = [];
	Dictionary<(string, string), string> values;
	bool loading;

	public ConfigFile(string path) {
		ConfigFilePath = path;
		values = File.Exists(path) ? Read() : [];
	}

	public string ConfigFilePath { get; }
	public IReadOnlyList<ConfigEntryBase> Entries => entries;
	public event EventHandler<SettingChangedEventArgs> SettingChanged;

	public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
		Bind(section, key, defaultValue, new ConfigDescription(description));

	/// <summary>The entry takes the value already in the file, else the default.</summary>
	public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description) {
		var entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
		entries.Add(entry);
		Load(entry);
		Save();
		return entry;
	}

	/// <summary>Reads the file back into the entries; an IOException reaches the caller.</summary>
	public void Reload() {
		values = Read();
		foreach (var entry in entries) Load(entry);
	}

	// A value read from the file is not written back.
	void Load(ConfigEntryBase entry) {
		if (!values.TryGetValue((entry.Section, entry.Key), out var text)) return;
		loading = true;
		try {
			entry.SetSerializedValue(text);
		} finally {
			loading = false;
		}
	}

	internal void OnSet(ConfigEntryBase entry, bool changed) {
		if (!loading) Save();
		if (changed) SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry));
	}

	Dictionary<(string, string), string> Read() {
		var read = new Dictionary<(string, string), string>();
		string section = "";
		foreach (var raw in File.ReadAllLines(ConfigFilePath)) {
			var line = raw.Trim();
			int eq = line.IndexOf('=');
			if (line.StartsWith("[") && line.EndsWith("]")) section = line[1..^1];
			else if (!line.StartsWith("#") && eq > 0) read[(section, line[..eq].Trim())] = line[(eq + 1)..].Trim();
		}
		return read;
	}

	// Sections in name order, each entry under its description.
	void Save() {
		var text = new StringBuilder();
		foreach (var section in entries.GroupBy(entry => entry.Section).OrderBy(group => group.Key, StringComparer.Ordinal)) {
			text.Append($"[{section.Key}]\n\n");
			foreach (var entry in section) text.Append($"## {entry.Description.Description}\n{entry.Key} = {entry.GetSerializedValue()}\n\n");
		}
		Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
		File.WriteAllText(ConfigFilePath, text.ToString());
	}
}

public abstract class ConfigEntryBase(ConfigFile configFile, string section, string key, ConfigDescription description) {
	public ConfigFile ConfigFile { get; } = configFile;
	public string Section { get; } = section;
	public string Key { get; } = key;
	public ConfigDescription Description { get; } = description;
	public abstract object BoxedValue { get; set; }

	public string GetSerializedValue() => Text(BoxedValue);

	/// <summary>Sets the value from its text; text that does not parse leaves the value as it was.</summary>
	public void SetSerializedValue(string text) {
		var type = BoxedValue.GetType();
		try {
			BoxedValue = type.IsEnum ? Enum.Parse(type, text, true)
				: type == typeof(KeyboardShortcut) ? KeyboardShortcut.Parse(text)
				: Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		} catch (Exception e) when (e is FormatException or ArgumentException or OverflowException) {
		}
	}

	internal static string Text(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);
}

public sealed class ConfigEntry<T>(ConfigFile configFile, string section, string key, T defaultValue, ConfigDescription description)
	: ConfigEntryBase(configFile, section, key, description) {
	T value = defaultValue;

	/// <summary>Kept within the acceptable values. A set writes the file; a change raises SettingChanged.</summary>
	public T Value {
		get => value;
		set {
			if (Description.AcceptableValues != null) value = (T)Description.AcceptableValues.Clamp(value);
			// Compared as the file holds them.
			bool changed = Text(value) != Text(this.value);
			this.value = value;
			ConfigFile.OnSet(this, changed);
		}
	}

	public override object BoxedValue { get => Value; set => Value = (T)value; }
}

public class ConfigDescription(string description, AcceptableValueBase acceptableValues = null) {
	public string Description { get; } = description;
	public AcceptableValueBase AcceptableValues { get; } = acceptableValues;
}

public abstract class AcceptableValueBase {
	public abstract object Clamp(object value);
}

public class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase where T : IComparable {
	public override object Clamp(object value) => minValue.CompareTo(value) > 0 ? minValue : maxValue.CompareTo(value) < 0 ? maxValue : value;
}

/// <summary>A value not in the list falls back to the first.</summary>
public class AcceptableValueList<T>(params T[] acceptableValues) : AcceptableValueBase where T : IEquatable<T> {
	public override object Clamp(object value) => acceptableValues.Contains((T)value) ? value : acceptableValues[0];
}

public class SettingChangedEventArgs(ConfigEntryBase changedSetting) : EventArgs {
	public ConfigEntryBase ChangedSetting { get; } = changedSetting;
}

public readonly struct KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers) {
	public KeyCode MainKey { get; } = mainKey;
	public IEnumerable<KeyCode> Modifiers { get; } = modifiers;

	// Written like "R + LeftControl".
	public override string ToString() => string.Join(" + ", Modifiers.Prepend(MainKey));

	public static KeyboardShortcut Parse(string text) {
		var keys = text.Split('+').Select(key => Enum.Parse<KeyCode>(key.Trim(), true)).ToArray();
		return new(keys[0], keys[1..]);
	}
}
