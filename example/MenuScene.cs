// The "Menu" scene (where the game starts; its Unity scene file is missing), built in code with only what the menu
// uses; art is blank. MenuManager moves Camera.main between the screens under "Screens" (each a MenuScreen with its "Camera"
// anchor and its clickable "Buttons" on the MenuItems layer) and keeps their visible parts under "ScreensVisible" (same
// names; a button's "Voxel" chunk, the world screen's "Player" cube on its ground). Screens lie side by side along +x:
//   MainScreen (x 0): Continue (top), World 1, World 2, Settings, Quit (bottom row), Link (top right); the centre is free for drags
//   World1Screen (x 40): Level_1_1 (left), Level_1_2 (right, the boss level, unlocked by 2 coin symbols), the cube below
//   World2Screen (x 80): no level button (the game's files hold no level of world 2); the world is locked until world 1
//   holds 3 coin symbols
//   LoadingScreen (y -40): the loading bar shown while a level loads
// Also a line telling what the menu shows (MenuStatus).
using System.Collections.Generic;
using UnityEngine;
using UnityHost;

public static partial class Scenes
{
	/// <summary>
	/// Screens 40 apart along x, the loading screen 40 below the main one.
	/// </summary>
	static readonly Vector3 MainPos = Vector3.zero, World1Pos = new Vector3(40, 0, 0), World2Pos = new Vector3(80, 0, 0), LoadingPos = new Vector3(0, -40, 0);

	static void Menu()
	{
		MenuResources();
		Host.RegisterScene("Menu", MenuParts.Build);
	}

	// The layer MenuManager asks for by name, and the menu's own prefabs (made once, kept out of the scenes); the paths
	// the menu scripts load (lock, unlock score, coin symbols, HUD and lock textures) are in Resources().
	static void MenuResources()
	{
		// Layer 9 is the layer Item puts clickable buttons on.
		Host.SetLayerName(9, "MenuItems");
		// The coins that fly from the cube to a finished level's button (a trigger the button counts).
		GameObject coin = Root("MenuCoin", Vector3.zero, "MenuCoin");
		coin.transform.localScale = Vector3.one * .4f;
		Renderable(coin, "MenuCoin");
		coin.AddComponent<SphereCollider>().isTrigger = true;
		Prefab("Menu/MenuCoin", coin);
		// The cube's sleep mark (after it idles a while on the world screen).
		GameObject sleep = Root("SleepFX", Vector3.zero);
		Child(sleep, "Particles", Vector3.zero).AddComponent<ParticleSystem>();
		Prefab("Menu/SleepFX", sleep);
	}

	// What the menu shows, in a line (null outside the menu): intro, the screen in view, its texts, the level buttons
	// (lock, coin symbols), the cube dropping in, a locked world's lock screen, settings opened, coins in flight.
	public static string MenuStatus()
	{
		// Also null while the Screens root is not found.
		if (Application.loadedLevelName != "Menu" || MenuManager.Instance == null)
			return null;
		List<string> parts = new List<string>();
		if (MenuManager.playIntro)
			parts.Add("intro playing");
		GameObject screens = GameObject.Find("Screens");
		if (screens == null)
			return null;
		foreach (Transform screen in screens.transform)
		{
			if (!screen.gameObject.activeSelf)
				continue;
			string line = "screen " + screen.name;
			foreach (TextMesh text in screen.GetComponentsInChildren<TextMesh>())
				if (!UnderLevelButton(text.transform) && !string.IsNullOrEmpty(text.text))
					line += " [" + text.name + ": " + text.text + "]";
			foreach (LevelSelectItem item in screen.GetComponentsInChildren<LevelSelectItem>())
			{
				int coins = 0;
				foreach (Transform child in item.transform)
					if (child.name == "Coinsymbol" && child.renderer.sharedMaterial != null && child.renderer.sharedMaterial.name.Split(' ')[0] == "CoinSymbol")
						coins++;
				Transform symbol = item.transform.FindChild("Symbol");
				// An inactive Symbol marks a locked button: "[Level_1_2: locked, needs 2]";
				// otherwise "[Level_1_1: 1/3 coins]".
				line += " [" + item.name + ": " + (symbol != null && !symbol.gameObject.activeSelf ? "locked, needs " + item.scoreToUnlock : coins + "/3 coins") + "]";
			}
			GameObject cube = GameObject.Find("ScreensVisible/" + screen.name + "/Player");
			if (cube != null && !cube.GetComponent<PlayerController>().Grounded)
				line += " [cube dropping in]";
			WorldScreen world = screen.GetComponent<WorldScreen>();
			// A negative score marks the world as locked; Max shows a negative score of the world
			// before as 0, e.g. "[lock screen: 0 of 3 coins]".
			if (world != null && world.worldNumber > 1 && SaveGame.GetWorldScore("World " + world.worldNumber) < 0)
				line += " [lock screen: " + Mathf.Max(0, SaveGame.GetWorldScore("World " + (world.worldNumber - 1))) + " of " + world.scoreToUnlock + " coins]";
			parts.Add(line);
		}
		// GameObject.Find finds only active objects, so this is true only while the settings menu
		// is shown.
		GameObject settings = GameObject.Find("SettingsMenu");
		if (settings != null)
			parts.Add("settings open");
		int flying = GameObject.FindGameObjectsWithTag("MenuCoin").Length;
		if (flying > 0)
			parts.Add(flying + " coins flying");
		return "menu: " + string.Join(" | ", parts);
	}

	static bool UnderLevelButton(Transform t)
	{
		for (; t != null; t = t.parent)
			if (t.GetComponent<LevelSelectItem>() != null)
				return true;
		return false;
	}

	// The menu's parts (a class of their own, so that their names stay apart from the other scenes' helpers).
	static class MenuParts
	{
		public static void Build()
		{
			GameObject cam = Root("Main Camera", MainPos + new Vector3(0, 0, -10), "MainCamera");
			cam.AddComponent<Camera>();
			Child(cam, "Listener", Vector3.zero).AddComponent<AudioListener>().gameObject.tag = "AudioListener";

			// Screens first: MenuManager finds both roots in its Awake; their screens wake when it shows them.
			GameObject screens = Root("Screens", Vector3.zero);
			GameObject visible = Root("ScreensVisible", Vector3.zero);

			GameObject main = ScreenPair(screens, visible, "MainScreen", MainPos, "", "World1Screen");
			GameObject settingsMenu = Root("SettingsMenu", Vector3.zero);
			settingsMenu.AddComponent<SettingsMenu>();
			// Hidden at start; the Settings button activates it.
			Hide(settingsMenu);
			GameObject cont = Item(main, visible, "Continue", new Vector3(0, 2.5f, 0));
			cont.AddComponent<PlayMenuItem>();
			Child(cont, "WorldText", new Vector3(0, .3f, -.6f)).AddComponent<TextMesh>();
			Child(cont, "LevelText", new Vector3(0, -.3f, -.6f)).AddComponent<TextMesh>();
			Item(main, visible, "World 1", new Vector3(-4, -2, 0)).AddComponent<ScreenSelectItem>().screenName = "World1Screen";
			Item(main, visible, "World 2", new Vector3(-1.5f, -2, 0)).AddComponent<ScreenSelectItem>().screenName = "World2Screen";
			Item(main, visible, "Settings", new Vector3(1.5f, -2, 0)).AddComponent<ActivateButton>().ObjectToActivate = settingsMenu;
			Item(main, visible, "Quit", new Vector3(4, -2, 0)).AddComponent<QuitMenuItem>();
			Item(main, visible, "Link", new Vector3(6.5f, 2.5f, 0)).AddComponent<OpenURLMenuItem>().URL = "http://www.example.com/snakes-and-coins";

			GameObject world1 = ScreenPair(screens, visible, "World1Screen", World1Pos, "MainScreen", "World2Screen");
			// Two levels of three coins each give world 1's maximum of 6.
			World(world1, 1, 6, 0, new Vector3(0, 6, 0), 90, "Level_1_1", "Level_1_2");
			LevelButton(world1, visible, "Level_1_1", new Vector3(-4, 2, 0), 0, "1");
			LevelButton(world1, visible, "Level_1_2", new Vector3(4, 2, 0), 2, "2");
			// Needs the visible part that ScreenPair made under the same name.
			GameObject world1Visible = visible.transform.FindChild("World1Screen").gameObject;
			// Ground x 38..42, y -4, z -1..1; the cube at local y -3 stands on its top.
			Chunk("Ground", World1Pos + new Vector3(-2, -4, -1), 5, 1, 3, null, world1Visible);
			Player(world1Visible, new Vector3(0, -3, 0));

			GameObject world2 = ScreenPair(screens, visible, "World2Screen", World2Pos, "World1Screen", "");
			World(world2, 2, 3, 3, new Vector3(0, 6, 0), 90);

			// No MenuScreen on it and no buttons, only the camera anchor and the bar.
			GameObject loading = Child(screens, "LoadingScreen", LoadingPos);
			Child(loading, "Camera", new Vector3(0, 0, -10));
			GameObject bar = Child(loading, "LoadingPlane", Vector3.zero);
			bar.transform.localScale = new Vector3(.9f, .1f, 1);
			Renderable(bar, "LoadingPlane");
			loading.SetActive(false);

			Root("VoxelManager", Vector3.zero).AddComponent<VoxelManager>();

			GameObject manager = Root("MenuManager", Vector3.zero, "MenuManager");
			MenuManager mm = manager.AddComponent<MenuManager>();
			mm.CoinPrefab = UnityEngine.Resources.Load("Menu/MenuCoin") as GameObject;
			mm.splashScreenTexture = Blank("Splash", 128, 72);
			mm.publisherLogo = Blank("PublisherLogo", 64, 32);
			mm.teamLogo = Blank("TeamLogo", 64, 32);
			Tools();
			MenuMusic();
			Done();
		}

		// A screen: its fading part (inactive until MenuManager shows it) with the camera anchor and buttons, and its
		// visible part with the buttons' voxels.
		static GameObject ScreenPair(GameObject screens, GameObject visible, string name, Vector3 position, string previous, string next)
		{
			GameObject screen = Child(screens, name, position);
			// Only names starting with "World" get a WorldScreen; World() reads it with
			// GetComponent, so a world screen must keep that prefix.
			MenuScreen ms = name.StartsWith("World") ? screen.AddComponent<WorldScreen>() : screen.AddComponent<MenuScreen>();
			ms.PreviousScreen = previous;
			ms.NextScreen = next;
			Child(screen, "Camera", new Vector3(0, 0, -10));
			Child(screen, "Buttons", Vector3.zero);
			Child(Child(visible, name, position), "Buttons", Vector3.zero);
			// Deactivated only after its children are in place.
			screen.SetActive(false);
			return screen;
		}

		static void World(GameObject screen, int number, int maxScore, int scoreToUnlock, Vector3 coinDirection, float coinExitAngle, params string[] levels)
		{
			WorldScreen world = screen.GetComponent<WorldScreen>();
			world.worldNumber = number;
			world.maxScore = maxScore;
			world.scoreToUnlock = scoreToUnlock;
			world.LevelOrder = levels;
			world.MenuCoinDirection = coinDirection;
			world.MenuCoinExitAngle = coinExitAngle;
			world.UnlockCounterText = Child(screen, "UnlockCounter", new Vector3(0, 4.5f, 0)).AddComponent<TextMesh>();
		}

		// A clickable cube: the item (collider on the MenuItems layer, outline) under the screen's Buttons, and its
		// visible part (a one-block voxel chunk) at the same place under ScreensVisible.
		static GameObject Item(GameObject screen, GameObject visible, string name, Vector3 localPosition)
		{
			// Layer 9 (MenuItems) makes the item clickable; the outline goes on layer 0 so clicks
			// hit only the item.
			GameObject item = Child(screen.transform.FindChild("Buttons").gameObject, name, localPosition, 9);
			item.AddComponent<BoxCollider>();
			Renderable(Child(item, "Outline", Vector3.zero, 0), "Outline");
			// The visible part has the same local position under its twin screen, so the voxel
			// lands where the clickable item is.
			GameObject part = Child(visible.transform.FindChild(screen.name).FindChild("Buttons").gameObject, name, localPosition);
			Chunk("Voxel", part.transform.position, 1, 1, 1, null, part);
			return item;
		}

		// A level button, named after its scene: three coin symbols, its number (the lock takes its place while locked).
		static void LevelButton(GameObject screen, GameObject visible, string scene, Vector3 localPosition, int scoreToUnlock, string number)
		{
			GameObject item = Item(screen, visible, scene, localPosition);
			for (int i = 0; i < 3; i++)
			{
				// Symbols at x -.35, 0 and .35; MenuStatus counts them by the name "Coinsymbol"
				// and by their material.
				GameObject symbol = Child(item, "Coinsymbol", new Vector3((i - 1) * .35f, -.8f, -.5f), 0);
				symbol.transform.localScale = Vector3.one * .3f;
				Renderable(symbol, "CoinSymbolEmpty");
			}
			// MenuStatus reads "Symbol" being inactive as the button being locked.
			Child(item, "Symbol", new Vector3(0, 0, -.6f), 0).AddComponent<TextMesh>().text = number;
			item.AddComponent<LevelSelectItem>().scoreToUnlock = scoreToUnlock;
		}

		// The world screen's cube: it drops in after a level and the won coins circle it. A display piece: no input
		// (motor off), no HUD.
		static void Player(GameObject parent, Vector3 localPosition)
		{
			GameObject player = Child(parent, "Player", localPosition, 12);
			PlayerController pc = LevelParts.Cube(player);
			// Switched off after Cube adds them: the display cube takes no input and shows no HUD.
			player.GetComponent<PlayerMotor>().enabled = false;
			player.GetComponent<InterfaceHandler>().enabled = false;
			pc.SleepFX = UnityEngine.Resources.Load("Menu/SleepFX") as GameObject;
		}

		static Texture2D Blank(string name, int w, int h)
		{
			Texture2D t = new Texture2D(w, h);
			t.name = name;
			return t;
		}
	}
}
