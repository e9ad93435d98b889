// Stand-in for the Unity engine (UnityEngine.dll). Objects and components, a frame loop that the host drives,
// time, keys, the maths the plug-in computes with, and IMGUI calls that draw nothing but record what a frame drew.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.InputSystem;

namespace UnityEngine;

public class Object {
	bool destroyed;

	// As in Unity, a destroyed object equals null.
	public static bool operator ==(Object a, Object b) => a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);
	public static bool operator !=(Object a, Object b) => !(a == b);

	public static void Destroy(Object obj) {
		if (obj == null) return;
		obj.destroyed = true;
		if (obj is GameObject go) {
			GameObject.all.Remove(go);
			foreach (var component in go.components) Destroy(component);
		} else if (obj is MonoBehaviour behaviour) behaviour.Call("OnDestroy");
	}

	public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

	public static T[] FindObjectsOfType<T>() where T : Object =>
		GameObject.all.Where(go => go.activeInHierarchy).SelectMany(go => go.components).OfType<T>().ToArray();
}

public class GameObject : Object {
	internal static readonly List<GameObject> all = [];
	internal readonly List<Component> components = [];
	bool active = true;

	public GameObject(string name) => all.Add(this);

	public bool activeInHierarchy => active && this != null;

	public void SetActive(bool value) => active = value;

	public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

	public Component AddComponent(Type type) {
		var component = (Component)Activator.CreateInstance(type);
		component.gameObject = this;
		components.Add(component);
		(component as MonoBehaviour)?.Call("Awake");
		return component;
	}
}

public class Component : Object {
	public GameObject gameObject { get; internal set; }
}

public class MonoBehaviour : Component {
	public bool useGUILayout { get; set; } = true;

	// Unity calls a behaviour's messages by name, private or not, and logs what they throw.
	internal void Call(string message) {
		try {
			GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
		} catch (TargetInvocationException e) {
			Console.WriteLine($"[error] {GetType().Name}.{message}: {e.InnerException}");
		}
	}
}

/// <summary>The engine's side of the loop: the host runs each frame and ends the game through it.</summary>
public static class Engine {
	/// <summary>What the last frame drew: the texture (null for a label), where, the label's text and size, and GUI.color's alpha.</summary>
	public static readonly List<(Texture Texture, Rect Rect, string Text, int FontSize, float Alpha)> Drawn = [];

	public static void Frame(float seconds = 1f / 60f) {
		Time.time += seconds;
		Time.unscaledTime += seconds;
		foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>()) behaviour.Call("Update");
		Drawn.Clear();
		Event.current.type = EventType.Repaint;
		foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>()) behaviour.Call("OnGUI");
		Input.EndFrame();
		if (Mouse.current != null) Mouse.current.delta.value = Vector2.zero;
	}

	/// <summary>As when the game quits: every object is destroyed and every key let go.</summary>
	public static void Quit() {
		foreach (var go in GameObject.all.ToList()) Object.Destroy(go);
		Drawn.Clear();
		Input.EndFrame(quit: true);
	}
}

public static class Time {
	// Nothing scales time here, so both move together.
	public static float time { get; internal set; }
	public static float unscaledTime { get; internal set; }
}

public static class Input {
	static readonly HashSet<KeyCode> held = [], down = [], up = [];

	public static bool GetKey(KeyCode key) => held.Contains(key);
	public static bool GetKeyDown(KeyCode key) => down.Contains(key);
	public static bool GetKeyUp(KeyCode key) => up.Contains(key);

	/// <summary>Stand-in calls: a key or mouse button goes down or up for the next frame.</summary>
	public static void Press(KeyCode key) {
		if (held.Add(key)) down.Add(key);
	}

	public static void Release(KeyCode key) {
		if (held.Remove(key)) up.Add(key);
	}

	internal static void EndFrame(bool quit = false) {
		down.Clear();
		up.Clear();
		if (quit) held.Clear();
	}
}

public enum KeyCode {
	None = 0,
	Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
	A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
	F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
	RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
	Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
}

public struct Vector2(float x, float y) {
	public float x = x, y = y;

	public static Vector2 zero => default;
	public readonly float magnitude => Mathf.Sqrt(x * x + y * y);

	public static Vector2 ClampMagnitude(Vector2 vector, float maxLength) =>
		vector.magnitude > maxLength ? vector * (maxLength / vector.magnitude) : vector;

	public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
	public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);

	public override readonly string ToString() => $"({x:0.##}, {y:0.##})";
}

public static class Mathf {
	public const float Deg2Rad = MathF.PI / 180f, Rad2Deg = 180f / MathF.PI;

	public static float Sin(float f) => MathF.Sin(f);
	public static float Cos(float f) => MathF.Cos(f);
	public static float Atan2(float y, float x) => MathF.Atan2(y, x);
	public static float Sqrt(float f) => MathF.Sqrt(f);
	public static float Abs(float f) => MathF.Abs(f);
	public static float Min(float a, float b) => MathF.Min(a, b);
	public static float Clamp01(float value) => MathF.Max(0f, MathF.Min(1f, value));
	public static float Repeat(float t, float length) => t - MathF.Floor(t / length) * length;
	public static int FloorToInt(float f) => (int)MathF.Floor(f);
}

public struct Color(float r, float g, float b, float a = 1f) {
	public float r = r, g = g, b = b, a = a;

	public static Color white => new(1f, 1f, 1f);
}

public struct Color32(byte r, byte g, byte b, byte a) {
	public byte r = r, g = g, b = b, a = a;
}

public struct Rect(float x, float y, float width, float height) {
	public float x = x, y = y, width = width, height = height;
}

/// <summary>A fixed screen, there being no window.</summary>
public static class Screen {
	public static int width => 1920;
	public static int height => 1080;
}

public class Texture : Object {
	public int width { get; protected set; }
	public int height { get; protected set; }
}

public enum TextureFormat { RGBA32 = 4 }

public enum TextureWrapMode { Repeat, Clamp }

public class Texture2D : Texture {
	public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) {
		this.width = width;
		this.height = height;
	}

	public static Texture2D whiteTexture { get; } = new(4, 4, TextureFormat.RGBA32, false);

	public TextureWrapMode wrapMode { get; set; }

	// Nothing renders here, so pixels are not kept or uploaded.
	public void SetPixels32(Color32[] colors) { }
	public void Apply() { }
}

public static class GUI {
	public static int depth { get; set; }
	public static Color color { get; set; } = Color.white;
	public static GUISkin skin { get; } = new();

	public static void DrawTexture(Rect position, Texture image) => Engine.Drawn.Add((image, position, null, 0, color.a));

	public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect, Color color, float borderWidth, float borderRadius) =>
		DrawTexture(position, image);

	public static void Label(Rect position, string text, GUIStyle style) => Engine.Drawn.Add((null, position, text, style.fontSize, color.a));
}

public class GUIStyle {
	public TextAnchor alignment;
	public int fontSize;
	public FontStyle fontStyle;
	public bool wordWrap;
	public readonly GUIStyleState normal = new();

	public GUIStyle() { }

	// The copy has a state of its own, so changing its colour leaves the original alone.
	public GUIStyle(GUIStyle other) {
		alignment = other.alignment;
		fontSize = other.fontSize;
		fontStyle = other.fontStyle;
		wordWrap = other.wordWrap;
		normal.textColor = other.normal.textColor;
	}
}

public class GUIStyleState {
	public Color textColor;
}

public class GUISkin {
	public readonly GUIStyle label = new();
}

public enum TextAnchor { MiddleCenter = 4 }

public enum FontStyle { Normal, Bold }

public enum ScaleMode { StretchToFill }

public class Event {
	public static Event current { get; } = new();
	public EventType type;
}

public enum EventType { Repaint = 7 }
