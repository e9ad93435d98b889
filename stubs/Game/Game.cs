// Stand-in for the game's own assembly (Assembly-CSharp): the player, the pause state and the input actions.
using UnityEngine;
using UnityEngine.InputSystem;

public class FirstPersonController : MonoBehaviour {
	public bool IsOwner;
	public Vector2 mouseInput;

	// Look follows the mouse only while its actions are enabled; otherwise the last value stays.
	void Update() {
		var look = Mouse.current.delta.ReadValue();
		if (InputManager.inputActions.Player.MouseX.enabled) mouseInput.x = look.x;
		if (InputManager.inputActions.Player.MouseY.enabled) mouseInput.y = look.y;
	}
}

public class PauseManager : MonoBehaviour {
	public static PauseManager Instance;
	public bool inMainMenu, pause, chatting;

	void Awake() => Instance = this;
}

public class InputManager {
	public static GameInputActions inputActions;
}

/// <summary>The game's generated input actions: the player's look and fire, enabled as in a run.</summary>
public class GameInputActions {
	public readonly PlayerActions Player = new();

	public class PlayerActions {
		public readonly InputAction MouseX = new("MouseX", "<Mouse>/delta/x"), MouseY = new("MouseY", "<Mouse>/delta/y"),
			LeftClick = new("LeftClick", "<Mouse>/leftButton"), RightClick = new("RightClick", "<Mouse>/rightButton"),
			FireHold = new("FireHold", "<Mouse>/leftButton");

		public PlayerActions() {
			foreach (var action in Get().actions) action.Enable();
		}

		public InputActionMap Get() => new(MouseX, MouseY, LeftClick, RightClick, FireHold);
	}
}
