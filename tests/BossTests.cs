// The snake boss in the boss level the start program builds ("Level_1_2"), driven by the arrow keys.
using System.Collections.Generic;
using UnityEngine;
using UnityHost;
using Xunit;

[Collection("Engine")]
public class BossTests
{
	PlayerController player;
	SnakeBoss boss;

	// Loads the level and lets the cube land at its start on the pedestal (8, 2, 8); the boss sleeps along z 4, head at (8, 1, 4).
	void Load()
	{
		Engine.Load("Level_1_2", 60);
		player = GameObject.FindWithTag("Player").GetComponent<PlayerController>();
		boss = GameObject.FindWithTag("Boss").GetComponent<SnakeBoss>();
		Assert.Equal(PlayerPhase.Play, player.Phase);
	}

	/// <summary>
	/// In these tests the second argument is where the cube stops along the key's axis. From the
	/// pedestal, Up to 9 then Right to 13 leaves it at (13, 1, 9).
	/// </summary>
	void Roll(KeyCode key, int to) { Engine.Roll(player, key, to); }

	// Steps until the condition holds (at most the frames given); tells whether it did.
	static bool StepUntil(System.Func<bool> done, int frames)
	{
		// The condition is checked before each step and once more after the last step, so a change
		// on the final frame still counts.
		for (int i = 0; i < frames && !done(); i++)
			Host.Step();
		return done();
	}

	[Fact]
	public void WokenTheBossWalksItsLoopOfMoveDirectionTriggersFasterInTheFarZone()
	{
		Load();
		Host.Step(60);
		Assert.Equal(new Vector3(8, 1, 4), boss.Head.transform.position);
		Roll(KeyCode.UpArrow, 9);
		Assert.True(boss.EnableAI);
		Assert.Equal(SnakeBoss.State.Walk, boss.EnemySanState);

		// the cells where the head turns, and the speed the zones give it
		var turns = new List<Vector3>();
		var speeds = new HashSet<float>();
		// The head starts out moving right, so only later changes of direction count as turns.
		// Frames where it hasn't moved give a zero step and are skipped.
		Vector3 heading = Vector3.right;
		SnakeBossPart head = boss.Head.GetComponent<SnakeBossPart>();
		for (int i = 0; i < 900 && turns.Count < 4; i++)
		{
			Host.Step();
			Vector3 step = head.NextVoxelPosition - head.LastVoxelPosition;
			if (step != Vector3.zero && step != heading)
			{
				heading = step;
				turns.Add(head.LastVoxelPosition);
			}
			speeds.Add(boss.Speed);
			Assert.Equal(SnakeBoss.State.Walk, boss.EnemySanState);
		}
		// The head walks a square: right to x 13, on to z 13, back to x 4, then to z 4. The zones
		// only ever set speed 2 or 4.
		Assert.Equal(new[] { new Vector3(13, 1, 4), new Vector3(13, 1, 13), new Vector3(4, 1, 13), new Vector3(4, 1, 4) }, turns);
		Assert.Equal(new HashSet<float> { 2, 4 }, speeds);
	}

	[Fact]
	public void TheBossSpotsTheCubeAheadDashesAndHurtsIt()
	{
		Load();
		Roll(KeyCode.UpArrow, 9);
		Roll(KeyCode.RightArrow, 13);
		// This puts the cube on the x 13 column that the boss walks.
		Assert.Equal(new Vector3(13, 1, 9), player.transform.position);
		var states = new List<SnakeBoss.State>();
		bool hurt = false;
		for (int i = 0; i < 600 && !(hurt && boss.EnemySanState == SnakeBoss.State.Walk); i++)
		{
			Host.Step();
			// Only changes are recorded, so the list gives the order of the states, not how long
			// each one lasted.
			if (states.Count == 0 || states[states.Count - 1] != boss.EnemySanState)
				states.Add(boss.EnemySanState);
			hurt |= player.Phase == PlayerPhase.Death;
		}
		Assert.True(hurt);
		Assert.Equal(new[] { SnakeBoss.State.Walk, SnakeBoss.State.Surprised, SnakeBoss.State.Dash, SnakeBoss.State.Return, SnakeBoss.State.Happy, SnakeBoss.State.Walk }, states);
	}

	[Fact]
	public void TouchingTheTailCostsASegmentAndPlaysTheSegmentCutscene()
	{
		Load();
		Roll(KeyCode.LeftArrow, 4);
		Roll(KeyCode.DownArrow, 4);
		PlayerMotor motor = player.GetComponent<PlayerMotor>();
		// The touch takes control away from the cube at once, for the cutscene.
		Assert.False(motor.enabled);
		Assert.Equal(3, boss.Body.Length);
		// Kept before the body shrinks, so its deactivation can still be checked afterwards.
		GameObject last = boss.Body[2];
		Assert.True(StepUntil(() => boss.Body.Length == 2, 180));
		Assert.False(last.activeSelf);
		Assert.True(StepUntil(() => motor.enabled, 120));
	}

	[Fact]
	public void TouchingTheTailAtOneSegmentKillsTheBoss()
	{
		Load();
		// Removing two parts directly leaves one part, and the tail moves to x 6.
		boss.RemoveBodyPart();
		boss.RemoveBodyPart();
		Assert.Single(boss.Body);
		Assert.Equal(new Vector3(6, 1, 4), boss.Tail.transform.position);
		Roll(KeyCode.LeftArrow, 6);
		Roll(KeyCode.DownArrow, 4);
		Assert.Equal(SnakeBoss.State.Death, boss.EnemySanState);
		Assert.True(StepUntil(() => !boss.gameObject.activeSelf, 300));
	}
}
