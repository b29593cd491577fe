// The rules the project's own added classes carry (scene names, scores, directions, grid rounding, grid-lock triggers).
using UnityEngine;
using UnityHost;
using Xunit;

/// <summary>
/// The "Engine" collection has parallel runs turned off, since the gridlock theory loads a level on
/// the shared host.
/// </summary>
[Collection("Engine")]
public class RulesTests
{
	[Fact]
	public void SceneNameGivesWorldAndLevel()
	{
		string world, level;
		LuxGameUtilities.GetWorldAndLevelNameFromSceneName("Level_2_3", out world, out level);
		int w, l;
		LuxGameUtilities.ParseSceneName("Level_2_3", out w, out l);
		// "Level_2_3" gives the display names "World 2" and "Level 3" and the numbers 2 and 3.
		Assert.Equal(new object[] { "World 2", "Level 3", 2, 3 }, new object[] { world, level, w, l });
	}

	/// <summary>
	/// 0, 5 and 9 of 9 coins score 1, 2 and 3; 4 coins against a maximum of -1 score 1.
	/// </summary>
	[Theory]
	[InlineData(0, 9, 1)]
	[InlineData(5, 9, 2)]
	[InlineData(9, 9, 3)]
	[InlineData(4, -1, 1)]
	public void ScoreFromCoins(int collected, int max, int score)
	{
		Assert.Equal(score, LuxGameUtilities.GetScore(collected, max));
	}

	[Fact]
	public void DirectionToVectorAndBack()
	{
		Assert.Equal(Vector3.forward, Direction.Forward.DirectionToVector3());
		Assert.Equal(Vector3.left, Utilities.DirectionToVector3(Direction.Left));
		// The component with the largest size, -.9 on y, picks Down.
		Assert.Equal(Direction.Down, new Vector3(.2f, -.9f, .3f).Vector3ToDirection());
		Assert.Equal(Direction.Backward, Direction.Forward.GetOppositeDirection());
		Assert.Equal(Vector3.zero, Direction.None.DirectionToVector3());
	}

	[Fact]
	public void RoundsToTheGridAndToRightAngles()
	{
		Assert.Equal(new Vector3(.5f, 1.5f, -.5f), new Vector3(.3f, 1.6f, -.2f).Round(Vector3.one * .5f));
		// Rounds each component to the nearest whole number: .3, 1.6 and -.7 give 0, 2 and -1.
		Assert.Equal(new Vector3(0, 2, -1), Utilities.Round(new Vector3(.3f, 1.6f, -.7f)));
		// A rotation a few degrees off is snapped to the nearest right angles, here 90 degrees
		// about y.
		Assert.True(Quaternion.Angle(Quaternion.Euler(0, 90, 0), Quaternion.Euler(10, 80, -5).Round()) < .5f);
	}

	// Records where the cube stands when the player hands it the trigger.
	class Probe : Trigger
	{
		/// <summary>
		/// Stays null until the first firing; later firings are ignored, so it keeps where the cube
		/// stood the first time.
		/// </summary>
		public Vector3? FiredAt;

		public override void onTriggerEnter(object sender)
		{
			if (FiredAt == null)
				FiredAt = ((PlayerController)sender).transform.position;
		}
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void GridlockTriggerFiresOnlyOnceTheCubeSettles(bool onGridlock)
	{
		Engine.Load("Level_1_1", 60);
		GameObject volume = new GameObject("Probe");
		// A volume of .9 on the cell in front of the start, just smaller than a cell.
		volume.transform.position = new Vector3(0, 4, 1);
		volume.AddComponent<BoxCollider>().size = Vector3.one * .9f;
		Probe probe = volume.AddComponent<Probe>();
		probe.TriggerOnGridlock = onGridlock;
		// A short press starts one roll toward the volume; the 30 extra frames let it finish.
		Engine.Hold(KeyCode.UpArrow, 20);
		Host.Step(30);
		Assert.NotNull(probe.FiredAt);
		// With gridlock on, the trigger fires only once the cube rests on the volume's cell; with
		// it off, it fires while the cube is still rolling.
		Assert.Equal(onGridlock, Vector3.Distance(probe.FiredAt.Value, new Vector3(0, 4, 1)) < .01f);
	}
}
