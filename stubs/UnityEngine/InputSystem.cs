// Stand-in for Unity's Input System: actions with their bindings, and a mouse that the host moves and clicks.
using System.Linq;

namespace UnityEngine.InputSystem;

public class InputAction(string name, params string[] paths) {
	public string name { get; } = name;
	public InputBinding[] bindings { get; } = paths.Select(path => new InputBinding { effectivePath = path }).ToArray();
	public bool enabled { get; private set; }

	public void Enable() => enabled = true;
	public void Disable() => enabled = false;
}

public struct InputBinding {
	public string effectivePath { get; set; }
}

public class InputActionMap(params InputAction[] actions) {
	public InputAction[] actions { get; } = actions;
}

public class Mouse {
	/// <summary>Null until the host plugs one in.</summary>
	public static Mouse current { get; set; }

	public readonly Vector2Control delta = new();
	// The buttons are the keys Mouse0 and Mouse1, which the host presses through Input.
	public readonly ButtonControl leftButton = new(KeyCode.Mouse0), rightButton = new(KeyCode.Mouse1);
}

public class Vector2Control {
	/// <summary>This frame's motion, set by the host and cleared when the frame ends.</summary>
	public Vector2 value;

	public Vector2 ReadValue() => value;
}

public class ButtonControl(KeyCode key) {
	public bool isPressed => Input.GetKey(key);
	public bool wasPressedThisFrame => Input.GetKeyDown(key);
}
