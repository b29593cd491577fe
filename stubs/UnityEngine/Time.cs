// Stand-in for Unity's Time (UnityEngine, a host program not rebuilt here): frame time driven by UnityHost.Host.Step.
using UnityHost;

namespace UnityEngine
{
	public static class Time
	{
		internal static double now, real;
		internal static int frames;
		static float scale = 1f;

		public static float deltaTime { get { return Host.DeltaTime * scale; } }
		public static float time { get { return (float)now; } }
		/// <summary>
		/// Stepped time here; Unity's counts wall-clock time.
		/// </summary>
		public static float realtimeSinceStartup { get { return (float)real; } }
		public static int frameCount { get { return frames; } }
		public static float timeScale { get { return scale; } set { scale = value < 0f ? 0f : value; } }

		internal static void Advance()
		{
			now += deltaTime;
			real += Host.DeltaTime;
		}

		internal static void Clear()
		{
			now = real = 0;
			frames = 0;
			scale = 1f;
		}
	}
}
