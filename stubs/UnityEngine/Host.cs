// Stand-in for the Unity player around the scripts (a host program not rebuilt here): the frame loop, scenes, resources,
// input feeding, messages and coroutines. The start program (example/) and the tests drive the game through Host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Example")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace UnityHost
{
	/// <summary>
	/// Drives scripts through an imitated player frame loop. Each frame that Step runs loads any
	/// requested scene, calls Start, FixedUpdate, Update, resumed coroutines, LateUpdate, render
	/// callbacks and the OnGUI passes. It then carries out due delayed destroys and drops dead
	/// entries from the shared lists before time advances. Scenes and resources are registered by
	/// name up front, the input helpers feed keys and clicks for the next frame, and Reset clears
	/// the world but keeps those registrations.
	/// </summary>
	public static class Host
	{
		public static float DeltaTime = 1f / 60f;
		public static int ScreenWidth = 1280, ScreenHeight = 720;
		public static float Dpi = 96f;
		public static RuntimePlatform Platform = RuntimePlatform.LinuxPlayer;
		public static bool DebugBuild = true;
		public static bool Quit;
		public static readonly List<string> Log = new List<string>();
		public static readonly List<string> GuiTexts = new List<string>();
		public static readonly List<(string text, Rect rect)> GuiControls = new List<(string, Rect)>();
		public static Vector3 MousePosition;
		public static Vector3 Acceleration;
		public static readonly List<Touch> Touches = new List<Touch>();

		static string prefsPath = Environment.GetEnvironmentVariable("UNITY_PREFS") ?? "game.prefs";
		public static string PrefsPath { get { return prefsPath; } set { prefsPath = value; PlayerPrefs.Drop(); } }
		public static void ReloadPrefs() { PlayerPrefs.Drop(); }

		internal static readonly List<GameObject> Objects = new List<GameObject>();
		internal static readonly List<Component> Components = new List<Component>();
		internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
		internal static readonly Dictionary<int, string> Layers = new Dictionary<int, string> { { 0, "Default" }, { 1, "TransparentFX" }, { 2, "Ignore Raycast" }, { 4, "Water" } };
		static readonly List<(Object obj, double due)> doomed = new List<(Object, double)>();
		static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
		static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
		static int pendingScene = -1;
		internal static AsyncOperation PendingAsync;
		internal static int LoadedLevel;
		internal static string LoadedLevelName = "";

		public static void SetLayerName(int layer, string name) { Layers[layer] = name; }

		// Scenes: Application.LoadLevel(index) counts in the order of registration (Unity's build settings).
		public static void RegisterScene(string name, Action build)
		{
			int i = SceneIndex(name);
			if (i >= 0)
				scenes[i] = (name, build);
			else
				scenes.Add((name, build));
		}
		internal static int SceneIndex(string name) { return scenes.FindIndex(s => s.name == name); }
		public static void LoadScene(string name) { RequestLoad(SceneIndex(name)); }
		internal static void RequestLoad(int index)
		{
			if (index < 0 || index >= scenes.Count)
			{
				Debug.LogError("Level " + index + " couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			pendingScene = index;
			PendingAsync = null;
		}

		// Resources.Load(path) hands these out; a GameObject becomes a prefab asset (out of the scene, no messages).
		public static void RegisterResource(string path, Object obj)
		{
			if (obj is GameObject go)
				MarkPrefab(go);
			resources[path] = obj;
		}
		public static void MarkPrefab(GameObject go)
		{
			GameObject root = go.transform.root.go;
			root.prefab = true;
			root.active = true;
			root.Refresh();
		}
		internal static Object Resource(string path) { return resources.TryGetValue(path, out Object o) && Object.Alive(o) ? o : null; }

		// Input, fed for the next frame.
		public static void KeyDown(KeyCode key) { Input.Feed(key, true); }
		public static void KeyUp(KeyCode key) { Input.Feed(key, false); }
		public static void MouseDown(int button = 0) { Input.Feed(KeyCode.Mouse0 + button, true); }
		public static void MouseUp(int button = 0) { Input.Feed(KeyCode.Mouse0 + button, false); }

		// Clicks the GUI control drawn last with this text (exact, else the first containing it).
		public static bool ClickGui(string text)
		{
			var hits = GuiControls.Where(c => c.text == text).Concat(GuiControls.Where(c => c.text != null && c.text.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0));
			if (!hits.Any())
				return false;
			Rect r = hits.First().rect;
			MousePosition = new Vector3((r.xMin + r.xMax) * 0.5f, ScreenHeight - (r.yMin + r.yMax) * 0.5f, 0f);
			MouseDown();
			MouseUp();
			return true;
		}

		// Clicks where the main camera sees the object (its collider's centre if it has one).
		public static bool ClickObject(GameObject target)
		{
			Camera cam = Camera.main;
			if (cam == null || target == null)
				return false;
			Collider col = target.GetComponent<Collider>();
			Vector3 p = col != null ? col.bounds.center : target.transform.position;
			Vector3 v = Quaternion.Inverse(cam.transform.rotation) * (p - cam.transform.position);
			Matrix4x4 m = cam.projectionMatrix;
			float z = -v.z;
			float x = m.m00 * v.x + m.m01 * v.y + m.m02 * z + m.m03, y = m.m10 * v.x + m.m11 * v.y + m.m12 * z + m.m13;
			float w = m.m30 * v.x + m.m31 * v.y + m.m32 * z + m.m33;
			if (Mathf.Abs(w) < 1e-6f)
				return false;
			MousePosition = new Vector3((x / w + 1f) * 0.5f * ScreenWidth, (y / w + 1f) * 0.5f * ScreenHeight, 0f);
			MouseDown();
			MouseUp();
			return true;
		}

		// Presses the left button at the screen centre, moves by (dx, dy) pixels over the frames, releases; runs frames + 2.
		public static void Drag(float dx, float dy, int frames = 10)
		{
			frames = Math.Max(frames, 1);
			MousePosition = new Vector3(ScreenWidth * 0.5f, ScreenHeight * 0.5f, 0f);
			MouseDown();
			Step(1);
			for (int i = 0; i < frames; i++)
			{
				MousePosition += new Vector3(dx / frames, dy / frames, 0f);
				Step(1);
			}
			MouseUp();
			Step(1);
		}

		public static void Step(int frames = 1)
		{
			for (int i = 0; i < frames; i++)
				Frame();
		}

		static void Frame()
		{
			Time.frames++;
			Input.BeginFrame();
			if (pendingScene >= 0)
			{
				int scene = pendingScene;
				pendingScene = -1;
				Load(scene);
			}
			else if (PendingAsync != null && Time.frameCount > PendingAsync.frame)
			{
				AsyncOperation op = PendingAsync;
				op.progressValue = 0.9f;
				if (op.allow)
				{
					PendingAsync = null;
					Load(op.scene);
					op.progressValue = 1f;
					op.done = true;
				}
			}
			Each(null, true);
			if (Time.timeScale > 0f)
			{
				// FixedUpdate and trigger checks run exactly once per frame here, whatever
				// DeltaTime is, whereas Unity runs them as many times as its fixed timestep fits
				// into the elapsed time, possibly zero.
				Each("FixedUpdate", false);
				Physics.CheckTriggers();
			}
			Each("Update", true);
			ResumeCoroutines();
			Each("LateUpdate", false);
			foreach (Component c in Components.ToArray())
				if (!c.destroyed && c.go.activeNow && c.IsOn)
					try { c.EngineTick(DeltaTime); }
					catch (Exception e) { Report(e); }
			WillRender();
			Gui();
			for (int i = 0; i < doomed.Count; i++)
				if (doomed[i].due <= Time.now)
				{
					Object o = doomed[i].obj;
					doomed.RemoveAt(i--);
					Object.DestroyImmediate(o);
				}
			Purge();
			Time.Advance();
		}

		static void Purge()
		{
			Objects.RemoveAll(g => g.destroyed);
			Components.RemoveAll(c => c.destroyed);
			Coroutines.RemoveAll(c => c.done);
		}

		// Calls the message on enabled behaviours of active objects; withStart: Start first where not yet run
		// (message null: only that); without it, behaviours not yet started are skipped.
		static void Each(string message, bool withStart)
		{
			foreach (Component c in Components.ToArray())
			{
				if (!(c is MonoBehaviour b) || b.destroyed || !b.go.activeNow || !b.enabled)
					continue;
				if (!b.startDone)
				{
					if (!withStart)
						continue;
					b.startDone = true;
					Invoke(b, "Start");
					if (b.destroyed || !b.go.activeNow || !b.enabled)
						continue;
				}
				if (message != null)
					Invoke(b, message);
			}
		}

		static void Load(int index)
		{
			foreach (GameObject go in Objects.ToArray())
				if (!go.destroyed && go.transform.parentT == null && !go.prefab && !go.keepOnLoad && (go.hideFlags & HideFlags.DontSave) == 0)
					go.Kill();
			Purge();
			LoadedLevel = index;
			LoadedLevelName = scenes[index].name;
			try { scenes[index].build(); }
			catch (Exception e) { Report(e); }
			foreach (Component c in Components.ToArray())
				if (c is MonoBehaviour b && !b.destroyed && b.go.activeNow)
					Invoke(b, "OnLevelWasLoaded", index, true);
		}

		// Rendering: each enabled camera (Camera.current) sends OnWillRenderObject to the scripts of objects with an enabled renderer.
		static void WillRender()
		{
			var cams = Components.OfType<Camera>().Where(c => !c.destroyed && c.go.activeNow && c.enabled).ToList();
			var scripts = Components.OfType<MonoBehaviour>().Where(b => FindMethod(b.GetType(), "OnWillRenderObject", false) != null).ToList();
			foreach (Camera cam in cams)
			{
				Camera.rendering = cam;
				foreach (MonoBehaviour b in scripts)
					if (!b.destroyed && b.go.activeNow && b.enabled && b.GetComponent<Renderer>() is Renderer r && r.enabled)
						Invoke(b, "OnWillRenderObject");
			}
			Camera.rendering = null;
		}

		// OnGUI passes: the mouse event fed this frame (each after a Layout pass), then Layout + Repaint.
		static void Gui()
		{
			Vector2 mouse = new Vector2(MousePosition.x, ScreenHeight - MousePosition.y);
			Vector2 delta = new Vector2(Input.mouseDelta.x, -Input.mouseDelta.y);
			var events = new List<EventType>();
			if (Input.GetMouseButtonDown(0))
				events.Add(EventType.MouseDown);
			else if (Input.GetMouseButton(0) && Input.mouseDelta != Vector3.zero)
				events.Add(EventType.MouseDrag);
			if (Input.GetMouseButtonUp(0))
				events.Add(EventType.MouseUp);
			var guis = Components.OfType<MonoBehaviour>().Where(b => FindMethod(b.GetType(), "OnGUI", false) != null).ToList();
			foreach (EventType type in events)
			{
				GuiPass(guis, EventType.Layout, mouse, delta);
				GuiPass(guis, type, mouse, delta);
			}
			GuiPass(guis, EventType.Layout, mouse, delta);
			GuiTexts.Clear();
			GuiControls.Clear();
			GuiPass(guis, EventType.Repaint, mouse, delta);
		}

		static void GuiPass(List<MonoBehaviour> guis, EventType type, Vector2 mouse, Vector2 delta)
		{
			Event.current = new Event { type = type, mousePosition = mouse, delta = delta };
			foreach (MonoBehaviour b in guis)
				if (!b.destroyed && b.go.activeNow && b.enabled)
					Invoke(b, "OnGUI");
		}

		internal static void QueueDestroy(Object obj, float delay) { doomed.Add((obj, Time.now + delay)); }

		// Live objects of a type (scene only, prefab assets left out) as an array of that type.
		internal static Object[] Find(Type type, Func<Object, bool> keep)
		{
			IEnumerable<Object> all = type.IsAssignableFrom(typeof(GameObject))
				? Objects.Where(g => !g.destroyed && g.InScene)
				: Components.Where(c => !c.destroyed && type.IsInstanceOfType(c) && c.go.InScene);
			return GameObject.Typed<Object>(all.Where(keep), type == typeof(object) ? typeof(Object) : type);
		}

		// Messages, found by reflection on the runtime type (any access, inherited); a one-argument form takes the value.
		static readonly Dictionary<(Type, string, bool), MethodInfo> methods = new Dictionary<(Type, string, bool), MethodInfo>();

		internal static MethodInfo FindMethod(Type type, string name, bool withArg)
		{
			if (methods.TryGetValue((type, name, withArg), out MethodInfo found))
				return found;
			MethodInfo best = null;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && best == null; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					int n = m.GetParameters().Length;
					if (m.Name != name || n > 1 || m.IsGenericMethodDefinition)
						continue;
					if ((n == 1) == withArg)
					{
						best = m;
						break;
					}
					best = best ?? m;
				}
			return methods[(type, name, withArg)] = best;
		}

		internal static bool Invoke(MonoBehaviour b, string name, object arg = null, bool withArg = false)
		{
			MethodInfo m = FindMethod(b.GetType(), name, withArg);
			if (m == null)
				return false;
			if (Call(b, m, arg) is IEnumerator routine)
				StartCoroutine(b, routine, null);
			return true;
		}

		internal static object Call(MonoBehaviour b, MethodInfo m, object arg)
		{
			ParameterInfo[] ps = m.GetParameters();
			object[] args = null;
			if (ps.Length == 1)
			{
				Type t = ps[0].ParameterType;
				if (arg == null || !t.IsInstanceOfType(arg))
					arg = arg is IConvertible && typeof(IConvertible).IsAssignableFrom(t) ? Convert.ChangeType(arg, t) : t.IsValueType ? Activator.CreateInstance(t) : null;
				args = new[] { arg };
			}
			try { return m.Invoke(b, args); }
			catch (TargetInvocationException e) { Report(e.InnerException); }
			catch (Exception e) { Report(e); }
			return null;
		}

		internal static void Report(Exception e)
		{
			string at = e.StackTrace?.Split('\n').FirstOrDefault()?.Trim() ?? "";
			Log.Add("exception: " + e.GetType().Name + ": " + e.Message + " " + at);
			Console.Error.WriteLine(e);
		}

		// Coroutines: run to the first yield at once, then resumed after Update when what they wait for is over.
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
		{
			if (!owner.go.activeNow)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { owner = owner, routine = routine, method = method };
			Coroutines.Add(c);
			Advance(c);
			return c;
		}

		static void Advance(Coroutine c)
		{
			if (c.owner.destroyed || !c.owner.go.activeNow)
			{
				c.done = true;
				return;
			}
			bool more;
			try { more = c.routine.MoveNext(); }
			catch (Exception e)
			{
				Report(e);
				more = false;
			}
			if (c.done)
				return;
			if (!more)
			{
				c.done = true;
				foreach (Coroutine waiting in Coroutines.ToArray())
					if (!waiting.done && waiting.wait == c)
						Advance(waiting);
				return;
			}
			c.wait = c.routine.Current;
			c.frame = Time.frameCount;
			if (c.wait is WaitForSeconds w)
				c.until = Time.now + w.seconds;
		}

		static void ResumeCoroutines()
		{
			foreach (Coroutine c in Coroutines.ToArray())
			{
				if (c.done)
					continue;
				// Any other yielded value, such as WaitForEndOfFrame or WaitForFixedUpdate, just
				// resumes after Update in a later frame, whereas Unity resumes those at the end of
				// the same frame or after the next FixedUpdate.
				bool ready = c.wait is Coroutine inner ? inner.done
					: c.wait is AsyncOperation op ? op.isDone
					: Time.frameCount > c.frame && (!(c.wait is WaitForSeconds) || Time.now >= c.until);
				if (ready || c.owner.destroyed || !c.owner.go.activeNow)
					Advance(c);
			}
		}

		// A fresh world: every scene object destroyed, time, input, coroutines, log and GUI lists cleared.
		// Registered scenes and resources and the settings above stay.
		public static void Reset()
		{
			foreach (GameObject go in Objects.ToArray())
				if (!go.destroyed && go.InScene && go.transform.parentT == null)
					go.Kill();
			Purge();
			Coroutines.Clear();
			doomed.Clear();
			pendingScene = -1;
			PendingAsync = null;
			LoadedLevel = 0;
			LoadedLevelName = "";
			Physics.Clear();
			Time.Clear();
			Input.Clear();
			Event.current = null;
			MousePosition = Acceleration = Vector3.zero;
			Touches.Clear();
			Log.Clear();
			GuiTexts.Clear();
			GuiControls.Clear();
			Quit = false;
			PlayerPrefs.Drop();
		}
	}
}
