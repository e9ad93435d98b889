using System.Collections.Generic;
using UnityEngine;

namespace QuickWheel;

/// <summary>
/// The wheel drawn in IMGUI. The ring and the slice highlights are textures built once per slice count, so
/// drawing costs only a few DrawTexture and Label calls.
/// </summary>
public class WheelRenderer {
	const int TexSize = 256;
	const float InnerRadius = 0.38f;
	const float LabelRadius = 0.69f;

	static readonly Color32 BaseColor = new(15, 15, 20, 170);
	static readonly Color32 LineColor = new(255, 255, 255, 60);
	static readonly Color32 HighlightColor = new(255, 190, 40, 200);
	static readonly Color32 ThresholdColor = new(255, 255, 255, 110);

	Texture2D ringTex, circleTex;
	Texture2D[] highlightTex;
	/// <summary>
	/// -1 means no textures built yet; any real slice count differs, so the first Prepare always
	/// builds.
	/// </summary>
	int builtFor = -1;

	GUIStyle labelStyle, labelSelectedStyle, centerStyle, warningStyle;

	/// <summary>Builds the textures for a slice count before the wheel is first shown, so opening it costs nothing.</summary>
	public void Prepare(int count) {
		if (builtFor != count) Build(count);
		if (circleTex == null) circleTex = MakeCircle();
	}

	/// <summary>Draws the wheel centred on the screen; called from OnGUI during Repaint.</summary>
	public void Draw(List<string> slots, int selected, Vector2 pointer, float selectDistance, float size, float alpha, string info, string warning) {
		int count = slots.Count;
		Prepare(count);
		if (labelStyle == null) BuildStyles();

		// Drawn in front of other IMGUI.
		GUI.depth = -1000;

		var centre = new Vector2(Screen.width / 2f, Screen.height / 2f);

		// Modulated rather than recoloured, so one set of textures serves every alpha the preview is drawn at.
		var prevColor = GUI.color;
		GUI.color = new Color(1f, 1f, 1f, alpha);

		var rect = new Rect(centre.x - size / 2f, centre.y - size / 2f, size, size);
		// Ring of empty slices underneath, then only the selected slice drawn over the top of it.
		GUI.DrawTexture(rect, ringTex);
		// Indexing assumes selected is below the slice count the textures were built for, which
		// Prepare on the line above matches to slots.Count.
		if (selected >= 0) GUI.DrawTexture(rect, highlightTex[selected]);

		// Labels at the slice centres: slice 0 at the top, then clockwise.
		float slice = 360f / count;
		for (int i = 0; i < count; i++) {
			float angle = i * slice * Mathf.Deg2Rad;
			// Y is negated because GUI coordinates grow downward, so slice 0 sits at the top like
			// in SliceAt.
			var dir = new Vector2(Mathf.Sin(angle), -Mathf.Cos(angle));
			var pos = centre + dir * (size / 2f * LabelRadius);

			var r = new Rect(pos.x - 70f, pos.y - 20f, 140f, 40f);
			var style = i == selected ? labelSelectedStyle : labelStyle;
			DrawShadowed(r, slots[i], style);
		}

		// The inner circle IS the select distance: pointer inside it selects nothing.
		var inner = selectDistance * 2f;
		GUI.DrawTexture(new Rect(centre.x - inner / 2f, centre.y - inner / 2f, inner, inner), circleTex);

		// Where the pointer is, as a small rounded dot.
		var dot = centre + new Vector2(pointer.x, -pointer.y);
		GUI.DrawTexture(new Rect(dot.x - 4f, dot.y - 4f, 8f, 8f), Texture2D.whiteTexture, ScaleMode.StretchToFill, alphaBlend: true, 0f, new Color(1f, 1f, 1f, alpha), borderWidth: 0f, borderRadius: 4f);

		string hint = info
			?? (selected < 0 ? "RMB cancel"
				: QuickWheelConfig.Send.Value == SendMode.Release && QuickWheelConfig.Open.Value == OpenMode.Hold ? "release" : "click");
		DrawShadowed(new Rect(centre.x - 80f, centre.y + selectDistance + 4f, 160f, 24f), hint, centerStyle);

		if (warning != null) {
			// Reset to full opacity so the warning stays readable on the faint preview.
			GUI.color = Color.white;
			DrawShadowed(new Rect(centre.x - 200f, centre.y + size / 2f + 8f, 400f, 40f), warning, warningStyle);
		}
		GUI.color = prevColor;
	}

	// A dark copy one pixel down and right, then the text itself.
	static void DrawShadowed(Rect r, string text, GUIStyle style) {
		var prev = style.normal.textColor;
		// The shared style is changed only for the shadow and restored before the real label.
		style.normal.textColor = new Color(0f, 0f, 0f, 0.8f);
		GUI.Label(new Rect(r.x + 1f, r.y + 1f, r.width, r.height), text, style);
		style.normal.textColor = prev;
		GUI.Label(r, text, style);
	}

	void BuildStyles() {
		// Based on the current skin's label style.
		labelStyle = new GUIStyle(GUI.skin.label) {
			alignment = TextAnchor.MiddleCenter,
			fontSize = 16,
			fontStyle = FontStyle.Bold,
			wordWrap = true,
		};
		labelStyle.normal.textColor = Color.white;

		labelSelectedStyle = new GUIStyle(labelStyle) { fontSize = 19 };
		labelSelectedStyle.normal.textColor = new Color(0.1f, 0.08f, 0.02f);

		centerStyle = new GUIStyle(labelStyle) { fontSize = 12, fontStyle = FontStyle.Normal };
		centerStyle.normal.textColor = new Color(1f, 1f, 1f, 0.6f);

		warningStyle = new GUIStyle(labelStyle) { fontSize = 14 };
		warningStyle.normal.textColor = new Color(1f, 0.5f, 0.38f);
	}

	void Build(int count) {
		// Old textures are destroyed first; Texture2D is not freed by garbage collection alone.
		Destroy();
		builtFor = count;
		ringTex = MakeTexture(count, slice: -1);
		highlightTex = new Texture2D[count];
		for (int i = 0; i < count; i++) highlightTex[i] = MakeTexture(count, i);
	}

	void Destroy() {
		if (ringTex != null) Object.Destroy(ringTex);
		if (highlightTex != null) foreach (var t in highlightTex) if (t != null) Object.Destroy(t);
	}

	/// <summary>
	/// One slice (or all of them) as a texture: an annular sector between the two radii, split at slice boundaries,
	/// anti-aliased over a 1px band at the inner and outer edges.
	/// </summary>
	static Texture2D MakeTexture(int count, int slice) {
		var tex = new Texture2D(TexSize, TexSize, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
		var px = new Color32[TexSize * TexSize];
		float c = TexSize / 2f;
		float sliceDeg = 360f / count;

		for (int y = 0; y < TexSize; y++)
			for (int x = 0; x < TexSize; x++) {
				// Normalised so the outer edge is radius 1; the +0.5 samples pixel centres.
				float dx = (x + 0.5f - c) / c, dy = (y + 0.5f - c) / c;
				float r = Mathf.Sqrt(dx * dx + dy * dy);
				if (r > 1f || r < InnerRadius) continue;

				float angle = Mathf.Atan2(dx, dy) * Mathf.Rad2Deg; // 0 = up, clockwise
				if (angle < 0) angle += 360f;
				float within = Mathf.Repeat(angle + sliceDeg / 2f, sliceDeg); // 0 at one boundary of the slice, sliceDeg at the next
				// Same formula as SliceAt, so highlights line up with what the pointer selects.
				int mine = Mathf.FloorToInt((angle + sliceDeg / 2f) / sliceDeg) % count;

				// Soft inner and outer edges of the annulus.
				float edge = Mathf.Clamp01(Mathf.Min(1f - r, r - InnerRadius) * c);
				Color32 col;
				if (slice < 0) {
					// The ring itself, with separator lines between slices.
					float arc = Mathf.Min(within, sliceDeg - within) * Mathf.Deg2Rad * r * c;
					col = count > 1 && arc < 1f ? LineColor : BaseColor;
				} else {
					if (mine != slice) continue;
					col = HighlightColor;
				}
				col.a = (byte)(col.a * edge);
				px[y * TexSize + x] = col;
			}

		tex.SetPixels32(px);
		tex.Apply();
		return tex;
	}

	/// <summary>The select-distance threshold: a hairline circle the radius of the inner dead zone.</summary>
	static Texture2D MakeCircle() {
		var tex = new Texture2D(TexSize, TexSize, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
		var px = new Color32[TexSize * TexSize];
		// Inset 3 pixels so the 2-pixel fade band still fits inside the texture.
		float c = TexSize / 2f, radius = c - 3f;

		for (int y = 0; y < TexSize; y++)
			for (int x = 0; x < TexSize; x++) {
				float dx = x + 0.5f - c, dy = y + 0.5f - c;
				float r = Mathf.Abs(Mathf.Sqrt(dx * dx + dy * dy) - radius);
				if (r > 2f) continue;
				var col = ThresholdColor;
				col.a = (byte)(col.a * Mathf.Clamp01(2f - r));
				px[y * TexSize + x] = col;
			}

		tex.SetPixels32(px);
		tex.Apply();
		return tex;
	}
}
