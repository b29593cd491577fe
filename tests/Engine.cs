using System.IO;
using UnityEngine;
using UnityHost;
using Xunit;

[CollectionDefinition("Engine", DisableParallelization = true)]
public class EngineCollection
{
}

// Starts a scene of the start program on a fresh world with its own prefs file.
public static class Engine
{
	static bool registered;

	public static void Load(string scene, int frames = 2)
	{
		if (!registered)
		{
			Scenes.Register();
			registered = true;
		}
		Host.Reset();
		Host.PrefsPath = Path.Combine(Path.GetTempPath(), "tests-" + System.Environment.ProcessId + ".prefs");
		File.Delete(Host.PrefsPath);
		if (scene != null)
			Host.LoadScene(scene);
		Host.Step(frames);
	}

	public static void Hold(KeyCode key, int frames)
	{
		Host.KeyDown(key);
		Host.Step(frames);
		Host.KeyUp(key);
		Host.Step(1);
	}
}
