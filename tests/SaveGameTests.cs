/*
 * Writes a level score and the continue level, reloads the prefs file, and reads both back, while
 * an unset level gives -1.
 */
using UnityHost;
using Xunit;

[Collection("Engine")]
public class SaveGameTests
{
	[Fact]
	public void LevelScoreIsKeptInThePrefsFile()
	{
		Engine.Load(null, 1);
		SaveGame.SetLevelScore("Level_1_1", 2);
		SaveGame.ContinueLevel = "Level_1_2";
		Host.ReloadPrefs();
		Assert.Equal(2, SaveGame.GetLevelScore("Level_1_1"));
		Assert.Equal("Level_1_2", SaveGame.ContinueLevel);
		Assert.Equal(-1, SaveGame.GetLevelScore("Level_1_3"));
	}
}
