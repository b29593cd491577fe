using System.IO;
using UnityEngine;
using UnityHost;
using Xunit;

/// <summary>
/// Tests in this collection run one at a time because they all share the static Host world.
/// </summary>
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
		// Scenes are registered once per process, since the flag is static.
		if (!registered)
		{
			Scenes.Register();
			registered = true;
		}
		Host.Reset();
		// One prefs file per test process, deleted so that every load starts with no save and
		// default settings.
		Host.PrefsPath = Path.Combine(Path.GetTempPath(), "tests-" + System.Environment.ProcessId + ".prefs");
		File.Delete(Host.PrefsPath);
		// A null scene gives only the fresh world, so the caller can prepare statics before
		// loading a scene itself.
		if (scene != null)
			Host.LoadScene(scene);
		Host.Step(frames);
	}

	public static void Hold(KeyCode key, int frames)
	{
		Host.KeyDown(key);
		Host.Step(frames);
		Host.KeyUp(key);
		// One more frame so that the release is seen before the next input.
		Host.Step(1);
	}

	// Holds the arrow key until the cube's cell reaches the coordinate along the key's axis, then lets it come to rest.
	public static void Roll(PlayerController player, KeyCode key, int to)
	{
		// Left and right move along x (index 0); up and down along z (index 2).
		int axis = key == KeyCode.LeftArrow || key == KeyCode.RightArrow ? 0 : 2;
		Host.KeyDown(key);
		// Ends early on death or at the goal; the 1200-frame cap stops a blocked roll from holding
		// forever.
		for (int i = 0; i < 1200 && Mathf.RoundToInt(player.transform.position[axis]) != to && player.Phase == PlayerPhase.Play; i++)
			Host.Step();
		Host.KeyUp(key);
		Settle(player);
	}

	// Steps until the cube has lain still on the ground for a tenth of a second (a roll over an edge goes on by itself).
	public static void Settle(PlayerController player)
	{
		for (int i = 0, still = 0; i < 600 && still < 6 && player.Phase == PlayerPhase.Play; i++)
		{
			Host.Step();
			// Only six frames in a row with no roll, no fall and no push count as rest.
			still = player.Movement.Moving || !player.Grounded || player.Pushed ? 0 : still + 1;
		}
	}
}
