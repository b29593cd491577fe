// The level's mechanics run on the scene the start program builds ("Level_1_1"), driven by the arrow keys.
using System.Linq;
using UnityEngine;
using UnityHost;
using Xunit;

/// <summary>
/// The "Engine" collection has parallel runs turned off, so these tests run one at a time against
/// the shared host.
/// </summary>
[Collection("Engine")]
public class LevelTests
{
	PlayerController player;

	/// <summary>
	/// Rounds each coordinate to the nearest whole number; for example (1.6, 3.98, .2) gives (2, 4,
	/// 0), so a cube slightly off its cell still reads as that cell.
	/// </summary>
	Vector3 Cell { get { Vector3 p = player.transform.position; return new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), Mathf.Round(p.z)); } }

	// Loads the level (the checkpoint list, static, dropped first as a level end does) and lets the cube land at (0, 4, 0).
	void Load()
	{
		// Resets the host and the prefs without loading a scene and without stepping, so the list
		// can be cleared before the level wakes.
		Engine.Load(null, 0);
		CheckpointManager.ClearResetableList();
		Host.LoadScene("Level_1_1");
		// Sixty frames let the cube land before the phase is checked.
		Host.Step(60);
		player = GameObject.FindWithTag("Player").GetComponent<PlayerController>();
		Assert.Equal(PlayerPhase.Play, player.Phase);
	}

	void Roll(KeyCode key, int to) { Engine.Roll(player, key, to); }

	void Settle() { Engine.Settle(player); }

	static Transform Find(string name) { return GameObject.Find(name).transform; }

	// From the start: over the bouncer (z 29) and the push field (z 36, to x 2), back to the middle lane, then waits on
	// z 51 until the platform rests at z 52, rides it to z 55 and rolls off onto z 56.
	void CrossGap()
	{
		Roll(KeyCode.UpArrow, 36);
		Roll(KeyCode.UpArrow, 37);
		Roll(KeyCode.LeftArrow, 0);
		Roll(KeyCode.UpArrow, 51);
		Transform platform = Find("Platform");
		// Waits up to 900 frames until the platform is within .001 of z 52, so the cube only rolls
		// on once the platform is lying next to it.
		for (int i = 0; i < 900 && !(Mathf.Abs(platform.position.z - 52) < .001f); i++)
			Host.Step();
		Roll(KeyCode.UpArrow, 52);
		// The cube rides the platform as its child transform.
		Assert.Equal(platform, player.transform.parent);
		// Waits up to 600 frames until the platform has carried the cube to z 55.
		for (int i = 0; i < 600 && platform.position.z < 55; i++)
			Host.Step();
		Assert.Equal(new Vector3(0, 1, 55), Cell);
		Roll(KeyCode.UpArrow, 56);
	}

	[Fact]
	public void ArrowsRollTheCubeAWallBlocksItAndOffTheEdgeItFallsAndLands()
	{
		Load();
		Roll(KeyCode.LeftArrow, -2);
		Assert.Equal(new Vector3(-2, 4, 0), Cell);
		bool blocked = false;
		Host.KeyDown(KeyCode.LeftArrow);
		// The key stays held for 40 frames against the wall, and blocked records whether Blocked
		// was true on any of them.
		for (int i = 0; i < 40; i++)
		{
			Host.Step();
			blocked |= player.Blocked;
		}
		Host.KeyUp(KeyCode.LeftArrow);
		Settle();
		Assert.True(blocked);
		Assert.Equal(new Vector3(-2, 4, 0), Cell);
		Roll(KeyCode.UpArrow, 8);   // over the step at z 5, then off the start deck's edge
		Assert.Equal(new Vector3(-2, 1, 8), Cell);
		Assert.True(player.Grounded);
	}

	[Fact]
	public void RollingIntoCoinsCountsThemAndTheyAreGone()
	{
		Load();
		// Rolling to z 2 takes the coin at (0, 4, 2); the 30 frames give the pickup time to be
		// counted.
		Roll(KeyCode.UpArrow, 2);
		Host.Step(30);
		Assert.Equal(1, player.Interface.Collectables);
		Roll(KeyCode.LeftArrow, -2);   // the super coin: 5 more
		Host.Step(180);
		// One coin plus the super coin's five gives 6, out of a level total of 9.
		Assert.Equal(6, player.Interface.Collectables);
		Assert.Equal(9, player.Interface.MaxCollectables);
		Assert.Equal(3, Object.FindObjectsOfType(typeof(Collectable)).Length);
	}

	[Fact]
	public void ACoinWithoutAShadowIsCountedAndGone()
	{
		Load();
		// The coin on the cube's path at (0, 4, 2) is copied onto (1, 4, 0), the cell right of the
		// start.
		Transform coin = Object.FindObjectsOfType(typeof(Collectable)).Cast<Collectable>().First(c => c.transform.position == new Vector3(0, 4, 2)).transform;
		GameObject copy = (GameObject)Object.Instantiate(coin.gameObject, new Vector3(1, 4, 0), Quaternion.identity);
		Assert.Null(copy.transform.FindChild("Shadow"));   // the shadow manager has moved the coin's shadow onto the ground
		Roll(KeyCode.RightArrow, 1);
		Host.Step(90);
		Assert.Equal(1, player.Interface.Collectables);
		// Unity's overloaded == reports a destroyed object as null, so this checks that the copy
		// was destroyed.
		Assert.True(copy == null);
	}

	[Fact]
	public void ASpikeKillsTheCubeWhichComesBackAtTheCheckpointWithThePlatformReset()
	{
		Load();
		Transform platform = Find("Platform");
		Host.KeyDown(KeyCode.UpArrow);
		// The arrow is held until the cube stands on z 10, the checkpoint, and then the roll is
		// left to finish.
		for (int i = 0; i < 900 && Cell.z != 10; i++)
			Host.Step();
		Host.KeyUp(KeyCode.UpArrow);
		for (int i = 0; i < 60 && player.Movement.Moving; i++)
			Host.Step();
		Vector3 saved = platform.position;   // the checkpoint took the level's state in this frame
		Host.Step(120);
		// Rolling on to z 12 and right to x 2 puts the cube on the spike, which leaves it dead
		// with no hit points.
		Roll(KeyCode.UpArrow, 12);
		Roll(KeyCode.RightArrow, 2);
		Assert.Equal(PlayerPhase.Death, player.Phase);
		Assert.Equal(0, player.HitPoints);
		Vector3 before = platform.position;
		while (player.Phase == PlayerPhase.Death)
		{
			// before ends up holding the platform's position on the last frame of the death phase,
			// just before the reset.
			before = platform.position;
			Host.Step();
		}
		Assert.Equal(new Vector3(0, 1, 10), Cell);
		Assert.Equal(1, player.HitPoints);
		// The platform had moved more than a cell away from the saved spot before the respawn, and
		// was put back within .1 of it after.
		Assert.True((before - saved).magnitude > 1);
		Assert.True((platform.position - saved).magnitude < .1f);
	}

	[Fact]
	public void HeatPlateGroupsKeepTheirOwnColourAndAGroupWithoutPlatesRuns()
	{
		Load();
		Material level = GameObject.Find("HeatPlate").renderer.sharedMaterial;
		Color colour = level.color;
		// A red group with one plate that has its own red material, and an empty group with no
		// plates at all; each group root gets an AudioSource.
		GameObject red = Scenes.Root("Red Heat", new Vector3(4, 1, 16));
		red.AddComponent<AudioSource>();
		Renderer plate = Scenes.Renderable(Scenes.Child(red, "RedPlate", Vector3.zero));
		plate.sharedMaterial.color = Color.red;
		plate.gameObject.AddComponent<HeatPlate>();
		red.AddComponent<HeatPlateParent>();
		Scenes.Root("Empty Heat", new Vector3(6, 1, 16)).AddComponent<AudioSource>().gameObject.AddComponent<HeatPlateParent>();
		// Only log lines written after this point are checked for exceptions.
		int logged = Host.Log.Count;
		Scenes.Done();
		Host.Step(360);
		Assert.DoesNotContain(Host.Log.Skip(logged), l => l.StartsWith("exception"));
		// Only the RGB values are compared: the level's shared plate material must keep its colour
		// while the red group runs.
		Assert.Equal(new Vector3(colour.r, colour.g, colour.b), new Vector3(level.color.r, level.color.g, level.color.b));
		Assert.Equal(Color.red.g, plate.sharedMaterial.color.g);
	}

	[Fact]
	public void ATentacleGoesThroughEverySegmentOfASplineState()
	{
		Load();
		GameObject head = Scenes.Root("Spline Tentacle", Vector3.zero);
		// The tentacle's bones are head, Bone and Tip, as children one under the next.
		Scenes.Child(Scenes.Child(head, "Bone", Vector3.zero), "Tip", Vector3.zero);
		TentacleMovement move = head.AddComponent<TentacleMovement>();
		// pose(x) gives four control points up a vertical line at that x, eased over half a
		// second.
		System.Func<int, TentacleMovement.WayPoint> pose = x => new TentacleMovement.WayPoint
		{
			ControlPoints = new[] { new Vector3(x, 0, 0), new Vector3(x, 1, 0), new Vector3(x, 2, 0), new Vector3(x, 3, 0) },
			Curve = AnimationCurve.EaseInOut(0, 0, 1, 1),
			Duration = .5f
		};
		move.CurrentPosition = new Vector3[4];
		// State 0 holds two waypoints; state 1 is splined through seven poses at x 0 to 6.
		move.States = new[] { new TentacleMovement.State { WayPoints = new[] { pose(0), pose(1) } },
			new TentacleMovement.State { SplineInterpolation = true, WayPoints = Enumerable.Range(0, 7).Select(pose).ToArray() } };
		Scenes.Done();
		Host.Step(240);
		// The tentacle must end on the last spline pose at x 6, so no segment is skipped.
		Assert.Equal(new Vector3(6, 0, 0), move.Position);
	}

	[Fact]
	public void ThePlatformCarriesTheCubeOverTheGap()
	{
		Load();
		CrossGap();
		Assert.Equal(new Vector3(0, 1, 56), Cell);
		Assert.Equal(PlayerPhase.Play, player.Phase);
	}

	[Fact]
	public void TheBouncerLandsTheCubeFourCellsOnAndThePushFieldSlidesItToTheWall()
	{
		Load();
		Roll(KeyCode.UpArrow, 29);
		// The bouncer at z 29 lands the cube at z 33, and the push field at z 36 leaves it at x 2.
		Assert.Equal(new Vector3(0, 1, 33), Cell);
		Roll(KeyCode.UpArrow, 36);
		Assert.Equal(new Vector3(2, 1, 36), Cell);
	}

	[Fact]
	public void TheDissolvingBlockVanishesUnderTheCubeAndReturnsOnReset()
	{
		Load();
		GameObject block = GameObject.Find("DissolvingBlock");
		Roll(KeyCode.UpArrow, 10);
		Roll(KeyCode.UpArrow, 38);
		Roll(KeyCode.LeftArrow, -2);
		Roll(KeyCode.UpArrow, 39);
		// Waits up to 300 frames while the cube is still in play for the block to dissolve and the
		// cube to fall.
		for (int i = 0; i < 300 && player.Phase == PlayerPhase.Play; i++)
			Host.Step();
		Assert.False(block.activeSelf);
		Assert.Equal(PlayerPhase.Death, player.Phase);
		while (player.Phase == PlayerPhase.Death)
			Host.Step();
		// The reset brings the block back and returns the cube to the checkpoint at z 10.
		Assert.True(block.activeSelf);
		Assert.Equal(new Vector3(0, 1, 10), Cell);
	}

	[Fact]
	public void ButtonActivateLowersTheButtonAndFadesItsGlow()
	{
		Load();
		Button button = Object.FindObjectsOfType(typeof(Button)).Cast<Button>().Single();
		Transform model = button.transform.FindChild("Model");
		Material glow = button.transform.FindChild("FX").renderer.material;
		// Ninety frames after activation the model has sunk to -.56 and the glow's alpha has faded
		// to 0.
		button.Activate(true);
		Host.Step(90);
		Assert.Equal(-.56f, model.localPosition.y, 3);
		Assert.Equal(0f, glow.GetColor("_SecondColor").a, 3);
		// Deactivation restores both values without any frames being stepped.
		button.Activate(false);
		Assert.Equal(-.5f, model.localPosition.y, 3);
		Assert.Equal(1f, glow.GetColor("_SecondColor").a, 3);
	}

	[Fact]
	public void ChunksOfEachThemeBuildWithThatThemesMaterial()
	{
		Load();
		VoxelChunk ice = Scenes.Chunk("Ice", new Vector3(9, 0, 0), 1, 1, 1, null, null, c => c.voxelTheme = VoxelChunk.VoxelTheme.ICE);
		VoxelChunk lava = Scenes.Chunk("Lava", new Vector3(11, 0, 0), 1, 1, 1, null, null, c => c.voxelTheme = VoxelChunk.VoxelTheme.LAVA);
		ice.Construct();
		lava.Construct();
		// Assert.Same requires the very asset that Resources.Load returns for each theme, not a
		// copy.
		Assert.Same(Resources.Load("Materials/Voxel/ICE/Voxel"), ice.renderer.sharedMaterial);
		Assert.Same(Resources.Load("Materials/Voxel/LAVA/Voxel"), lava.renderer.sharedMaterial);
	}

	[Fact]
	public void TheCameraFollowsAndACameraZoneTurnsTheViewWhileInside()
	{
		Load();
		Transform cam = Camera.main.transform;
		Roll(KeyCode.UpArrow, 36);   // the push field leaves the cube in the lane x 2
		Roll(KeyCode.UpArrow, 47);
		Host.Step(60);
		// Outside any zone the camera sits at (0, 6, -6) from the cube; inside the zone at z 48
		// the offset becomes (0, 12, -.5), and it goes back once the cube rolls on to z 49.
		Assert.True((cam.position - player.transform.position - new Vector3(0, 6, -6)).magnitude < .1f);
		Roll(KeyCode.UpArrow, 48);
		Host.Step(90);
		Assert.True((cam.position - player.transform.position - new Vector3(0, 12, -.5f)).magnitude < .1f);
		Roll(KeyCode.UpArrow, 49);
		Host.Step(90);
		Assert.True((cam.position - player.transform.position - new Vector3(0, 6, -6)).magnitude < .1f);
	}

	[Fact]
	public void TheGoalLiftsTheCubeSavesScoreCoinsAndContinueAndAsksForTheMenu()
	{
		Load();
		CrossGap();
		// Reaching z 62 ends the level, and the cube is lifted more than a unit within 60 frames.
		Roll(KeyCode.UpArrow, 62);
		Assert.Equal(PlayerPhase.End, player.Phase);
		float y = player.transform.position.y;
		Host.Step(60);
		Assert.True(player.transform.position.y > y + 1);
		// Waits up to 300 frames for the menu scene to load.
		for (int i = 0; i < 300 && Application.loadedLevelName != "Menu"; i++)
			Host.Step();
		Assert.Equal("Menu", Application.loadedLevelName);
		// The saved score must equal GetScore for 4 coins out of the level's 9.
		Assert.Equal(LuxGameUtilities.GetScore(4, 9), SaveGame.GetLevelScore("Level_1_1"));
		Assert.Equal(9, SaveGame.GetMaxCoinsInLevel("Level_1_1"));
		Assert.Equal("Level_1_2", SaveGame.ContinueLevel);
	}

	[Fact]
	public void TheHudShowsTheCoinsOfTheLevelsTotalAndTheTime()
	{
		Load();
		// The HUD shows the collected count over the level total, and the elapsed time as minutes
		// and seconds.
		Assert.Contains("0 / 9", Host.GuiTexts);
		Assert.Contains("0:00", Host.GuiTexts);
		Roll(KeyCode.UpArrow, 2);
		Host.Step(120);
		Assert.Contains("1 / 9", Host.GuiTexts);
		Assert.Contains("0:03", Host.GuiTexts);
	}
}
