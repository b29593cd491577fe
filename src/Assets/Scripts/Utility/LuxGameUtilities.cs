using UnityEngine;

// Level scenes are named Level_<world>_<level> (e.g. Level_1_2: world 1, second level).
public static class LuxGameUtilities
{
	// Display names: "World 1" (also the key of the world's score in SaveGame) and "Level 2".
	// A scene name of another form gives empty names.
	public static void GetWorldAndLevelNameFromSceneName(string scene, out string world, out string level)
	{
		world = level = string.Empty;
		string[] parts = SplitSceneName(scene);
		if(parts == null)
			return;
		world = "World " + parts[1];
		level = "Level " + parts[2];
	}

	// World and level numbers (both counted from 1); 0 where the name does not hold them.
	public static void ParseSceneName(string scene, out int world, out int level)
	{
		world = level = 0;
		string[] parts = SplitSceneName(scene);
		if(parts == null)
			return;
		if(!int.TryParse(parts[1], out world))
			world = 0;
		if(!int.TryParse(parts[2], out level))
			level = 0;
	}

	// The coin symbols a finished level earns: 1 for finishing, 2 for at least half of its coins, 3 for all of them.
	// A level without coins counts as all collected; an unknown maximum (-1) earns only the finish.
	public static int GetScore(int collected, int max)
	{
		if(max == 0)
			return 3;
		if(max < 0)
			return 1;
		if(collected >= max)
			return 3;
		if(collected * 2 >= max)
			return 2;
		return 1;
	}

	static string[] SplitSceneName(string scene)
	{
		if(string.IsNullOrEmpty(scene))
			return null;
		string[] parts = scene.Split('_');
		if(parts.Length != 3 || parts[0] != "Level")
			return null;
		return parts;
	}
}
