// Stand-in for Unity's Input, KeyCode, Touch and the GUI Event (UnityEngine, a host program not rebuilt here): fed by UnityHost.Host.
using System.Collections.Generic;
using UnityHost;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Comma = 44, Minus = 45, Period = 46, Slash = 47,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, KeypadEnter = 271,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
	}

	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

	public struct Touch
	{
		internal Vector2 pos, delta;
		internal TouchPhase touchPhase;
		internal Touch(Vector2 position, Vector2 deltaPosition, TouchPhase phase)
		{
			pos = position;
			delta = deltaPosition;
			touchPhase = phase;
		}
		public Vector2 position { get { return pos; } }
		public Vector2 deltaPosition { get { return delta; } }
		public TouchPhase phase { get { return touchPhase; } }
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static readonly List<(KeyCode key, bool press)> queued = new List<(KeyCode, bool)>();
		internal static Vector3 lastMouse, mouseDelta;

		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
		public static bool GetMouseButton(int button) { return held.Contains(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return down.Contains(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return up.Contains(KeyCode.Mouse0 + button); }
		public static Vector3 mousePosition { get { return Host.MousePosition; } }
		public static Vector3 acceleration { get { return Host.Acceleration; } }
		public static Touch[] touches { get { return Host.Touches.ToArray(); } }
		public static int touchCount { get { return Host.Touches.Count; } }

		internal static void Feed(KeyCode key, bool press) { queued.Add((key, press)); }

		// Frame start: presses and releases fed since the last frame take effect now.
		internal static void BeginFrame()
		{
			down.Clear();
			up.Clear();
			foreach (var (key, press) in queued)
			{
				if (press && held.Add(key))
					down.Add(key);
				else if (!press && held.Remove(key))
					up.Add(key);
			}
			queued.Clear();
			mouseDelta = Host.MousePosition - lastMouse;
			lastMouse = Host.MousePosition;
		}

		internal static void Clear()
		{
			held.Clear();
			down.Clear();
			up.Clear();
			queued.Clear();
			lastMouse = mouseDelta = Vector3.zero;
		}
	}

	public enum EventType
	{
		MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6,
		Repaint = 7, Layout = 8, DragUpdated = 9, DragPerform = 10, Ignore = 11, Used = 12
	}

	public class Event
	{
		/// <summary>
		/// Unity's Event has a public constructor, but this one is internal, so scripts cannot
		/// create events, and current and every field can be set only from inside this assembly.
		/// </summary>
		internal Event() { }
		public static Event current { get; internal set; }
		public EventType type { get; internal set; }
		public Vector2 mousePosition { get; internal set; }
		public Vector2 delta { get; internal set; }
	}
}
