// Stand-in for Unity's immediate-mode GUI (UnityEngine, a host program not rebuilt here): plain data, no pixels; texts and
// buttons drawn in the Repaint pass are listed in UnityHost.Host.GuiTexts/GuiControls, clicks come as MouseUp events.
using System;
using System.Collections.Generic;
using UnityHost;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's GUI and GUILayout without drawing anything. Texts and controls met in the
	/// Repaint pass go to the host's lists, and group origins and a layout stack place the
	/// rectangles. This per-pass state is dropped whenever the frame or the current event type
	/// changes.
	/// </summary>
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public class GUIContent
	{
		internal string text;
		internal Texture image;
		public GUIContent() { }
		public GUIContent(string text) { this.text = text; }
		public GUIContent(Texture image) { this.image = image; }
		public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
	}

	public class GUIStyleState
	{
		internal GUIStyleState() { }
		public Texture2D background { internal get; set; }
		public Color textColor { internal get; set; }
		internal GUIStyleState Copy() { return (GUIStyleState)MemberwiseClone(); }
	}

	public class GUIStyle
	{
		public GUIStyle() { }
		public GUIStyle(GUIStyle other)
		{
			normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy();
			alignment = other.alignment; border = other.border; font = other.font; fontSize = other.fontSize;
			overflow = other.overflow; wordWrap = other.wordWrap;
		}
		public GUIStyleState normal { get; } = new GUIStyleState();
		public GUIStyleState hover { get; } = new GUIStyleState();
		public GUIStyleState active { get; } = new GUIStyleState();
		public TextAnchor alignment { internal get; set; }
		public RectOffset border { internal get; set; }
		public RectOffset overflow { internal get; set; }
		public Font font { internal get; set; }
		public int fontSize { internal get; set; }
		public bool wordWrap { internal get; set; }
	}

	public static class GUI
	{
		static readonly List<Vector2> groups = new List<Vector2>();
		static long pass = -1;
		public static Color color { get; set; } = Color.white;
		public static int depth { internal get; set; }

		internal static void Clear() { pass = -1; groups.Clear(); GUILayout.Reset(true); color = Color.white; depth = 0; }
		internal static Vector2 Origin { get { Sync(); return groups.Count > 0 ? groups[groups.Count - 1] : Vector2.zero; } }
		internal static void Sync()
		{
			Event e = Event.current;
			long key = Time.frameCount * 64L + (e != null ? (int)e.type : 63);
			if (key == pass) return;
			pass = key;
			groups.Clear();
			GUILayout.Reset(true);
		}
		internal static Rect Abs(Rect r) { Vector2 o = Origin; return new Rect(r.xMin + o.x, r.yMin + o.y, r.width, r.height); }
		internal static void Text(string text)
		{
			Sync();
			Event e = Event.current;
			if (e != null && e.type == EventType.Repaint && !string.IsNullOrEmpty(text)) Host.GuiTexts.Add(text);
		}
		internal static bool Click(Rect abs, string text, Texture image)
		{
			Text(text);
			Event e = Event.current;
			if (e == null) return false;
			if (e.type == EventType.Repaint) Host.GuiControls.Add((string.IsNullOrEmpty(text) && image != null ? image.name : text ?? "", abs));
			// A button reports a click for any MouseUp inside its rectangle, with no press needed
			// on it first, whereas Unity's button also needs the press to begin on that control.
			return e.type == EventType.MouseUp && abs.Contains(e.mousePosition);
		}

		public static void BeginGroup(Rect position) { Rect a = Abs(position); groups.Add(new Vector2(a.xMin, a.yMin)); GUILayout.Reset(false); }
		public static void EndGroup() { Sync(); if (groups.Count > 0) groups.RemoveAt(groups.Count - 1); GUILayout.Reset(false); }
		/// <summary>
		/// Labels and boxes only record their text in the Repaint pass and ignore position and
		/// style, unlike Unity, which draws them.
		/// </summary>
		public static void Label(Rect position, string text) { Text(text); }
		public static void Label(Rect position, string text, GUIStyle style) { Text(text); }
		public static void Box(Rect position, string text) { Text(text); }
		public static void Box(Rect position, GUIContent content, GUIStyle style) { Text(content.text); }
		public static bool Button(Rect position, string text) { return Click(Abs(position), text, null); }
		public static bool Button(Rect position, string text, GUIStyle style) { return Click(Abs(position), text, null); }
		public static bool Button(Rect position, Texture image) { return Click(Abs(position), null, image); }
		public static bool Button(Rect position, Texture image, GUIStyle style) { return Click(Abs(position), null, image); }
		public static void DrawTexture(Rect position, Texture image) { Sync(); }
	}

	public sealed class GUILayoutOption
	{
		internal GUILayoutOption() { }
		internal bool height;
		internal float value;
	}

	public static class GUILayout
	{
		class Group { public bool horiz; public float x, y, w, h, cur, cross, fixedSum; public int stretchy, index; }
		static readonly List<Group> stack = new List<Group>();
		static readonly Dictionary<int, float> gaps = new Dictionary<int, float>();
		static int count;

		internal static void Reset(bool newPass) { stack.Clear(); if (newPass) count = 0; }
		static float? Get(GUILayoutOption[] options, bool height)
		{
			float? v = null;
			foreach (GUILayoutOption o in options)
				if (o.height == height) v = o.value;
			return v;
		}
		static float Gap(Group g) { float v; return gaps.TryGetValue(g.index, out v) ? v : 0f; }
		static Group Top()
		{
			GUI.Sync();
			if (stack.Count == 0)
			{
				Vector2 o = GUI.Origin;
				stack.Add(new Group { x = o.x, y = o.y, index = -1 });
			}
			return stack[stack.Count - 1];
		}
		static Rect Place(GUILayoutOption[] options, bool flexible)
		{
			Group g = Top();
			float? w = Get(options, false), h = Get(options, true);
			float width, height;
			if (g.horiz)
			{
				// With no size options a control here gets a height of 30 and a width of 200 or a
				// share of a sized group's leftover space, where Unity measures it from its
				// content and style.
				width = w ?? (flexible || g.w > 0f ? Gap(g) : 200f);
				height = h ?? (flexible ? 0f : 30f);
				if (w.HasValue) g.fixedSum += width; else g.stretchy++;
			}
			else
			{
				height = h ?? (flexible ? Gap(g) : 30f);
				width = w ?? (flexible ? 0f : g.w > 0f ? g.w : 200f);
				if (flexible && !h.HasValue) g.stretchy++; else g.fixedSum += height;
			}
			Rect r = g.horiz ? new Rect(g.x + g.cur, g.y, width, height) : new Rect(g.x, g.y + g.cur, width, height);
			g.cur += g.horiz ? width : height;
			g.cross = Math.Max(g.cross, g.horiz ? height : width);
			return r;
		}
		static void Begin(bool horiz, GUILayoutOption[] options)
		{
			GUI.Sync();
			float? w = Get(options, false), h = Get(options, true);
			Group g = new Group { horiz = horiz, index = count++ }, p = stack.Count > 0 ? stack[stack.Count - 1] : null;
			if (p == null) { Vector2 o = GUI.Origin; g.x = o.x; g.y = o.y; }
			else { g.x = p.horiz ? p.x + p.cur : p.x; g.y = p.horiz ? p.y : p.y + p.cur; }
			g.w = w ?? (p != null && !p.horiz ? p.w : 0f);
			g.h = h ?? 0f;
			stack.Add(g);
		}
		static void End()
		{
			GUI.Sync();
			if (stack.Count == 0) return;
			Group g = stack[stack.Count - 1];
			stack.RemoveAt(stack.Count - 1);
			float size = g.horiz ? g.w : g.h;
			gaps[g.index] = g.stretchy > 0 && size > 0f ? Math.Max(0f, (size - g.fixedSum) / g.stretchy) : 0f;
			if (stack.Count == 0) return;
			Group p = stack[stack.Count - 1];
			float width = g.w > 0f ? g.w : g.horiz ? g.cur : g.cross, height = g.h > 0f ? g.h : g.horiz ? g.cross : g.cur;
			p.cur += p.horiz ? width : height;
			p.fixedSum += p.horiz ? width : height;
			p.cross = Math.Max(p.cross, p.horiz ? height : width);
		}

		public static GUILayoutOption Width(float width) { return new GUILayoutOption { value = width }; }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption { height = true, value = height }; }
		public static void BeginHorizontal(params GUILayoutOption[] options) { Begin(true, options); }
		public static void EndHorizontal() { End(); }
		public static void BeginVertical(params GUILayoutOption[] options) { Begin(false, options); }
		public static void EndVertical() { End(); }
		public static void FlexibleSpace() { Place(new GUILayoutOption[0], true); }
		public static void Label(string text, params GUILayoutOption[] options) { Place(options, false); GUI.Text(text); }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { Label(text, options); }
		public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Click(Place(options, false), text, null); }
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return Button(text, options); }
	}
}
