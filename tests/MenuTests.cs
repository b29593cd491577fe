// The menu and the pause menu, run through the scenes the start program builds.
using System;
using System.Linq;
using UnityEngine;
using UnityHost;
using Xunit;

/// <summary>
/// The "Engine" collection has parallel runs turned off, so the menu's static fields are never
/// shared with a test running at the same time.
/// </summary>
[Collection("Engine")]
public class MenuTests
{
	// A fresh world and prefs (Engine.Load), the menu's statics as at the program's start, then what the test sets
	// before the scene wakes; the scene loaded, past the intro unless asked.
	static void Start(string scene = "Menu", bool intro = false, Action before = null)
	{
		// Loads the scene without stepping, so the statics below and before are set before its
		// first frame.
		Engine.Load(scene, 0);
		Host.Quit = false;
		MenuManager.playIntro = intro;
		MenuManager.startScreen = null;
		MenuManager.levelEnd = false;
		MenuManager.lastCollectedCoins = MenuManager.completedLevelLastScore = -1;
		if (before != null)
			before();
		// The first two frames wake the scene with the statics already set.
		Host.Step(2);
	}

	// The screens MenuManager shows (more than one while one fades into the next).
	static string Showing()
	{
		// Joins the names of the active children of Screens, for example "MainScreen", or
		// "MainScreen,World1Screen" while one screen fades into the other.
		return string.Join(",", GameObject.Find("Screens").transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name));
	}

	static void Click(string screen, string item, int frames = 90)
	{
		// The button is looked up as Screens/screen/Buttons/item; the message names the item that
		// was missing.
		Assert.True(Host.ClickObject(GameObject.Find("Screens/" + screen + "/Buttons/" + item)), "no " + item + " on " + screen);
		Host.Step(frames);
	}

	static int CoinSymbols(string level)
	{
		// Counts the active Coinsymbol children whose material name has CoinSymbol as its first
		// space-separated word, so "CoinSymbol (Instance)" counts as well.
		return GameObject.Find("Screens/World1Screen/Buttons/" + level).transform.Cast<Transform>()
			.Count(t => t.name == "Coinsymbol" && t.gameObject.activeSelf && t.renderer.sharedMaterial.name.Split(' ')[0] == "CoinSymbol");
	}

	[Fact]
	public void StartPlaysIntroThenMainScreenWithSoundOn()
	{
		Start(intro: true);
		Assert.True(MenuManager.playIntro);
		Assert.True(Settings.SoundFx && Settings.Music);
		Host.Step(600);
		Assert.False(MenuManager.playIntro);
		Assert.Equal("MainScreen", Showing());
	}

	[Fact]
	public void ScreenButtonEscapeAndDragMoveBetweenScreens()
	{
		Start();
		Click("MainScreen", "World 1");
		Assert.Equal("World1Screen", Showing());
		// Changing screen moves the main camera onto that screen's own Camera object.
		Assert.True(Vector3.Distance(Camera.main.transform.position, GameObject.Find("Screens/World1Screen/Camera").transform.position) < .01f);
		Host.KeyDown(KeyCode.Escape);
		Host.Step(1);
		Host.KeyUp(KeyCode.Escape);
		Host.Step(90);
		Assert.Equal("MainScreen", Showing());
		// A drag of 300 to the left goes from the main screen to World 1.
		Host.Drag(-300, 0);
		Host.Step(90);
		Assert.Equal("World1Screen", Showing());
	}

	[Fact]
	public void LockedWorldReturnsToMainUntilItsThresholdIsMet()
	{
		Start();
		// On fresh prefs World 2 is locked, so clicking it stays on the main screen and its score
		// reads -1.
		Click("MainScreen", "World 2");
		Assert.Equal("MainScreen", Showing());
		Assert.Equal(-1, SaveGame.GetWorldScore("World 2"));

		// A score of 3 on Level_1_1 gives World 1 a score of 3, which unlocks Level_1_2 (score 0)
		// and, once back on the main screen, World 2.
		SaveGame.SetLevelScore("Level_1_1", 3);
		Click("MainScreen", "World 1");
		Assert.Equal(3, SaveGame.GetWorldScore("World 1"));
		Assert.Equal(0, SaveGame.GetLevelScore("Level_1_2"));
		Assert.Equal(3, CoinSymbols("Level_1_1"));
		Host.KeyDown(KeyCode.Escape);
		Host.Step(90);
		Host.KeyUp(KeyCode.Escape);
		Click("MainScreen", "World 2");
		Assert.Equal("World2Screen", Showing());
		Assert.Equal(0, SaveGame.GetWorldScore("World 2"));
	}

	[Fact]
	public void UnlockedLevelLoadsLockedDoesNothing()
	{
		Start();
		Click("MainScreen", "World 1");
		// Level_1_2 is still locked on fresh prefs, so clicking it leaves the menu scene loaded.
		Click("World1Screen", "Level_1_2", 30);
		Assert.Equal("Menu", Application.loadedLevelName);
		Click("World1Screen", "Level_1_1", 1);
		// Clicking an unlocked level shows the loading screen first; the level is loaded five
		// frames later and saved as the level to continue.
		Assert.Contains("LoadingScreen", Showing());
		Host.Step(5);
		Assert.Equal("Level_1_1", Application.loadedLevelName);
		Assert.Equal("Level_1_1", SaveGame.ContinueLevel);
	}

	[Fact]
	public void ContinueShowsAndLoadsTheSavedLevel()
	{
		Start(before: () => SaveGame.ContinueLevel = "Level_1_2");
		// The continue level, set before the scene woke, is shown as the world and level names of
		// its scene.
		Assert.Equal("World 1", GameObject.Find("Screens/MainScreen/Buttons/Continue/WorldText").GetComponent<TextMesh>().text);
		Assert.Equal("Level 2", GameObject.Find("Screens/MainScreen/Buttons/Continue/LevelText").GetComponent<TextMesh>().text);
		Click("MainScreen", "Continue", 5);
		Assert.Equal("Level_1_2", Application.loadedLevelName);
	}

	[Fact]
	public void SettingsPersistAndResetProgressClearsTheSave()
	{
		Start();
		Click("MainScreen", "Settings", 2);
		Assert.True(Host.ClickGui("SFX: On"));
		Host.Step(2);
		Assert.Contains("SFX: Off", Host.GuiTexts);
		// Reloading the prefs file and running Settings.Init again checks that the change reached
		// the file: SFX is off and Music is untouched.
		Host.ReloadPrefs();
		Settings.Init();
		Assert.False(Settings.SoundFx);
		Assert.True(Settings.Music);

		SaveGame.SetLevelScore("Level_1_1", 2);
		// Reset asks for confirmation: No leaves the score alone, and Yes clears it back to -1.
		Assert.True(Host.ClickGui("Reset"));
		Host.Step(2);
		Assert.True(Host.ClickGui("No"));
		Host.Step(2);
		Assert.Equal(2, SaveGame.GetLevelScore("Level_1_1"));
		Assert.True(Host.ClickGui("Reset"));
		Host.Step(2);
		Assert.True(Host.ClickGui("Yes"));
		Host.Step(2);
		Assert.Equal(-1, SaveGame.GetLevelScore("Level_1_1"));
		Host.ReloadPrefs();
		Settings.Init();
		// Settings survive the progress reset.
		Assert.False(Settings.SoundFx);
	}

	[Fact]
	public void QuitEndsTheProgramAndTheLinkOpensItsUrl()
	{
		Start();
		Click("MainScreen", "Link", 2);
		Assert.Contains(Host.Log, l => l.StartsWith("OpenURL: http"));
		Assert.False(Host.Quit);
		Click("MainScreen", "Quit", 2);
		Assert.True(Host.Quit);
		// Quit is set back so later tests start with it cleared.
		Host.Quit = false;
	}

	[Fact]
	public void AfterALevelTheCoinsFlyToItsButtonAndTheScoresRise()
	{
		// What LevelEnd leaves on the way back: Level_1_1 finished for the first time with all of its 4 coins.
		Start(before: () =>
		{
			SaveGame.ContinueLevel = "Level_1_2";
			// startScreen, the coin count, levelEnd and the last score are what the menu reads on
			// waking to play the level-end sequence.
			MenuManager.startScreen = MenuManager.GetScreenNameForScene("Level_1_1");
			MenuManager.lastCollectedCoins = 4;
			MenuManager.levelEnd = true;
			SaveGame.LastCompletedLevel = "Level_1_1";
			// Read before the new score is written, so it holds the old score, -1 on fresh prefs.
			MenuManager.completedLevelLastScore = SaveGame.GetLevelScore("Level_1_1");
			SaveGame.SetLevelScore("Level_1_1", 3);
			SaveGame.SetMaxCoinsInLevel("Level_1_1", 4);
		});
		// The menu first opens on World 1 with no symbols and a world score of 0; after 200 frames
		// four coins are flying.
		Assert.Equal("World1Screen", Showing());
		Assert.Equal(0, CoinSymbols("Level_1_1"));
		Assert.Equal(0, SaveGame.GetWorldScore("World 1"));
		Host.Step(200);
		Assert.Equal(4, GameObject.FindGameObjectsWithTag("MenuCoin").Length);
		Host.Step(600);
		// Once the coins are gone, the symbols, the world score, the unlock counter and the next
		// level's unlock all show the new score of 3.
		Assert.Empty(GameObject.FindGameObjectsWithTag("MenuCoin"));
		Assert.Equal(3, CoinSymbols("Level_1_1"));
		Assert.Equal(3, SaveGame.GetWorldScore("World 1"));
		Assert.Equal("3 / 6", GameObject.Find("Screens/World1Screen/UnlockCounter").GetComponent<TextMesh>().text);
		Assert.Equal(0, SaveGame.GetLevelScore("Level_1_2"));
		Assert.NotNull(GameObject.Find("Screens/World1Screen/Buttons/Level_1_2/Symbol"));
	}

	[Fact]
	public void PauseStopsTimeAndMainMenuLoadsTheMenu()
	{
		// Loads the level through the menu's Start, so the menu statics are reset too.
		Start("Level_1_1");
		Host.Step(120);
		Host.KeyDown(KeyCode.Escape);
		Host.Step(1);
		Host.KeyUp(KeyCode.Escape);
		Host.Step(30);
		// Pausing sets the time scale to 0; Resume sets it back to 1, so game time moves on again.
		Assert.Equal(0f, Time.timeScale);
		float t = Time.time;
		Assert.True(Host.ClickGui("Resume"));
		Host.Step(30);
		Assert.Equal(1f, Time.timeScale);
		Assert.True(Time.time > t);
		Assert.True(Host.ClickGui("Pause"));
		Host.Step(30);
		Assert.Equal(0f, Time.timeScale);
		Assert.True(Host.ClickGui("Main Menu"));
		Host.Step(3);
		// Main Menu loads the menu and leaves the time scale at 1.
		Assert.Equal("Menu", Application.loadedLevelName);
		Assert.Equal(1f, Time.timeScale);
	}
}
