// Stand-in for the game's lobby chat: it prints each message with the lobby it went to.
using System;
using UnityEngine;

namespace HeathenEngineering.DEMO;

public class LobbyChatUILogic : MonoBehaviour {
	public static LobbyChatUILogic Instance;
	public bool inQuickMatch;
	public QuickMatch QuickMatchScript;
	public LobbyManager lobbyManager;

	void Awake() => Instance = this;

	public void SendChatMessage(string message) => Console.WriteLine($"[chat] {lobbyManager.Lobby}: {message}");
}

public class QuickMatch {
	public string Lobby;
}

public class LobbyManager {
	public string Lobby;
}
