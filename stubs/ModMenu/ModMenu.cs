// Stand-in for the Mod Menu plug-in: its plug-in class, the hook that adds to a mod's page, and that page, which
// the host opens and closes.
using System;
using System.Collections.Generic;
using BepInEx;
using UnityEngine;

namespace ModMenu.Api;

[BepInPlugin("kestrel.straftat.modmenu", "Mod Menu", "1.0.0")]
public class ModMenuPlugin : BaseUnityPlugin {
}

public static class ModMenuCustomisation {
	static readonly List<Action<PageContext>> builders = [];
	static GameObject page;

	public static void RegisterContentBuilder(Action<PageContext> builder) => builders.Add(builder);

	/// <summary>Shows the page, building its content the first time.</summary>
	public static void OpenPage() {
		if (page == null) {
			page = new GameObject("Mod page");
			foreach (var build in builders) build(new PageContext(page));
		}
		page.SetActive(true);
	}

	public static void ClosePage() {
		if (page != null) page.SetActive(false);
	}
}

public class PageContext(GameObject page) {
	public Component PrependTextBox(string text) {
		var box = page.AddComponent<TextBox>();
		box.text = text;
		return box;
	}
}

public class TextBox : MonoBehaviour {
	public string text;
}
