// Stand-in for Unity's Application, Resources, Screen and Debug (UnityEngine, a host program not rebuilt here):
// scene loading, resources and logging go through UnityHost.Host.
using System;
using UnityHost;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13
	}

	public class AsyncOperation
	{
		internal int scene, frame;
		internal bool done, allow = true;
		internal float progressValue;
		internal AsyncOperation() { }
		public bool isDone { get { return done; } }
		public float progress { get { return progressValue; } }
		public bool allowSceneActivation { set { allow = value; } }
	}

	public static class Application
	{
		internal static bool background;
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static int loadedLevel { get { return Host.LoadedLevel; } }
		public static string loadedLevelName { get { return Host.LoadedLevelName; } }
		public static RuntimePlatform platform { get { return Host.Platform; } }
		/// <summary>
		/// This is write-only here, as are sleepTimeout and allowSceneActivation; in Unity, game
		/// code can read all three.
		/// </summary>
		public static bool runInBackground { set { background = value; } }

		public static void LoadLevel(int index) { Host.RequestLoad(index); }
		public static void LoadLevel(string name) { Host.RequestLoad(Host.SceneIndex(name)); }

		public static AsyncOperation LoadLevelAsync(string levelName)
		{
			var op = new AsyncOperation { scene = Host.SceneIndex(levelName), frame = Time.frameCount };
			if (op.scene < 0)
				op.done = true;
			else
				Host.PendingAsync = op;
			return op;
		}

		/// <summary>
		/// This only writes the URL to the host log and the console, where Unity opens it in the
		/// system's browser.
		/// </summary>
		public static void OpenURL(string url)
		{
			Host.Log.Add("OpenURL: " + url);
			Console.WriteLine("OpenURL: " + url);
		}

		public static void Quit() { Host.Quit = true; }
	}

	public static class Resources
	{
		public static Object Load(string path) { return Host.Resource(path); }
		public static Object Load(string path, Type systemTypeInstance)
		{
			Object o = Host.Resource(path);
			return systemTypeInstance.IsInstanceOfType(o) ? o : null;
		}

		// Scene objects, inactive ones included (registered prefabs and assets are not listed).
		public static Object[] FindObjectsOfTypeAll(Type type) { return Host.Find(type, o => true); }
	}

	public sealed class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		internal static int sleep = SleepTimeout.SystemSetting;
		public static int width { get { return Host.ScreenWidth; } }
		public static int height { get { return Host.ScreenHeight; } }
		public static float dpi { get { return Host.Dpi; } }
		public static int sleepTimeout { set { sleep = value; } }
	}

	public static class Debug
	{
		public static bool isDebugBuild { get { return Host.DebugBuild; } }
		/// <summary>
		/// This is internal here, where Unity's Debug.Log is public, so game code cannot call it.
		/// </summary>
		internal static void Log(object message) { Host.Log.Add(message == null ? "Null" : message.ToString()); }
		public static void LogWarning(object message) { Host.Log.Add("warning: " + message); }
		public static void LogError(object message) { Host.Log.Add("error: " + message); }
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
	}
}
