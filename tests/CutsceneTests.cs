// The level's cutscene (example/CutsceneScene.cs, on the start deck's cell (2, 4, 0)) and its events' chaining.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityHost;
using Xunit;

/// <summary>
/// Sharing the "Engine" collection, which turns off parallel runs, keeps these tests from stepping
/// the one host at the same time as other test classes.
/// </summary>
[Collection("Engine")]
public class CutsceneTests
{
	/// <summary>
	/// Set by Load, so each test calls Load before it touches the cube.
	/// </summary>
	PlayerController player;

	void Load()
	{
		// Sixty frames let the cube drop onto the start deck before the phase is checked.
		Engine.Load("Level_1_1", 60);
		player = GameObject.FindWithTag("Player").GetComponent<PlayerController>();
		Assert.Equal(PlayerPhase.Play, player.Phase);
	}

	// Holds the key until the cube's cell reaches x, then lets it lock into the grid.
	void Roll(KeyCode key, int x)
	{
		Host.KeyDown(key);
		// The x position is rounded, so the loop stops once the cube's centre is within half a
		// cell of x; the 300-frame cap ends it even if the cube never gets there.
		for (int i = 0; i < 300 && Mathf.RoundToInt(player.transform.position.x) != x; i++)
			Host.Step();
		Host.KeyUp(key);
		// After the key is let go, up to 60 more frames let the roll finish so the cube rests on a
		// whole cell.
		for (int i = 0; i < 60 && player.Movement.Moving; i++)
			Host.Step();
	}

	static T Find<T>(string name) where T : Component { return GameObject.Find(name).GetComponent<T>(); }

	// The widescreen bars the cutscene draws in its OnGUI (its private state).
	static object Field(Cutscene c, string name) { return typeof(Cutscene).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(c); }
	/// <summary>
	/// The private field is unboxed as a bool, so this only works while Cutscene keeps a bool field
	/// of that name.
	/// </summary>
	static bool Bars(Cutscene c) { return (bool)Field(c, "DrawWidescreenBoxes"); }

	// A cutscene made on the spot, fired as the cube would fire it.
	Cutscene Play(params CutsceneEvent[] events)
	{
		Cutscene c = new GameObject("Test Cutscene").AddComponent<Cutscene>();
		c.Events = events;
		// One frame is stepped before firing so the new component has run in the world for a frame
		// before it gets the cube.
		Host.Step(1);
		c.onTriggerEnter(player);
		return c;
	}

	static CutsceneEvent Parent(GameObject o, GameObject to)
	{
		// Builds one ParentEvent that puts o's transform under to's; the tests chain several of
		// these to see the order in which they run.
		return new CutsceneEvent { Type = CutsceneEvent.EventType.ParentEvent, ParentEvent = new CutsceneParentEvent { Object = o.transform, NewParent = to.transform } };
	}

	[Fact]
	public void EnteringTheCutsceneRunsItsEventsInOrderWithBarsAndInputOffThenGivesControlBack()
	{
		Load();
		PlayerMotor motor = player.Motor;
		Cutscene cutscene = Find<Cutscene>("Cutscene");
		CameraController cc = Camera.main.GetComponent<CameraController>();
		Transform cam = Camera.main.transform, crate = GameObject.Find("Cutscene Crate").transform;
		Pulsation lamp = Find<Pulsation>("Cutscene Lamp");
		VoxelChunk bridge = Find<VoxelChunk>("Cutscene Bridge");
		AudioSource bgm = GameObject.FindWithTag("BGM").audio;
		// The arrow is held until the cutscene turns the motor off, capped at 200 frames, and the
		// cube must then stand on the cutscene's cell.
		Host.KeyDown(KeyCode.RightArrow);
		for (int i = 0; i < 200 && motor.enabled; i++)
			Host.Step();
		Assert.False(motor.enabled);
		Assert.Equal(new Vector3(2, 4, 0), player.transform.position);

		// Frame by frame: when each event's effect is first seen, and that input, camera controller and bars stay off/on.
		var seen = new Dictionary<string, int>();
		// Keeps only the first frame each condition is true, so later flickers don't move an
		// event's place in the order.
		Action<string, bool, int> mark = (what, now, frame) => { if (now && !seen.ContainsKey(what)) seen[what] = frame; };
		bool barsFull = false, lastLeg = false;
		int f = 0;
		for (; f < 900; f++)
		{
			Host.Step();
			mark("music", bgm.clip != null && bgm.clip.name == "Cutscene Theme" && bgm.isPlaying, f);
			mark("camera at 1st waypoint", (cam.position - new Vector3(4, 8, -5)).magnitude < 1e-3f, f);
			mark("camera at last waypoint", (cam.position - new Vector3(6, 9, -6)).magnitude < 1e-3f, f);
			// Shake counts only after the camera has reached the last waypoint, as the first frame
			// it sits more than 1e-4 away from that point.
			mark("shake", seen.ContainsKey("camera at last waypoint") && (cam.position - new Vector3(6, 9, -6)).magnitude > 1e-4f, f);
			mark("lamp off", !lamp.enabled, f);
			mark("crate hung", crate.parent != null && crate.parent.name == "Cutscene Hook", f);
			mark("bridge building", bridge.renderer.sharedMaterial.GetFloat("_LerpFactor") > 0, f);
			mark("crate lifted", crate.position.y > 4.01f, f);
			mark("lamp on", seen.ContainsKey("lamp off") && lamp.enabled, f);
			lastLeg |= (cam.position - new Vector3(8, 7, -3)).magnitude < 1e-3f;
			// Once the camera has left (8, 7, -3) and until the shake starts, it must point at the
			// cube within one degree on every frame.
			if (lastLeg && !seen.ContainsKey("shake") && (cam.position - new Vector3(8, 7, -3)).magnitude > 1e-3f)
				Assert.True(Vector3.Angle(cam.forward, player.transform.position - cam.position) < 1);   // the last leg looks at the cube by its tag
			// The loop ends on the frame control comes back, so the checks below only cover frames
			// of the running cutscene.
			if (motor.enabled)
				break;
			Assert.False(cc.enabled);
			Assert.True(Bars(cutscene));
			// The exact comparison with 1 only holds if the progress is clamped to 1 at some
			// frame.
			barsFull |= (float)Field(cutscene, "WidescreenProgress") == 1;
		}
		mark("input back", motor.enabled, f);
		Host.KeyUp(KeyCode.RightArrow);   // held on through the cutscene: a key let go while the motor is off stays latched in it
		string[] order = { "music", "camera at 1st waypoint", "camera at last waypoint", "shake", "lamp off", "crate hung", "bridge building", "crate lifted", "lamp on", "input back" };
		// An effect never seen has no entry, so it is missing from the sorted keys and the
		// equality fails.
		Assert.Equal(order, seen.OrderBy(kv => kv.Value).Select(kv => kv.Key).ToArray());
		// Each effect must come strictly after the one before it, except that input may come back
		// on the same frame the lamp turns on; for example, lamp on at 500 and input back at 500
		// passes.
		Assert.True(order.Zip(order.Skip(1), (a, b) => seen[a] < seen[b] || b == "input back" && seen[a] <= seen[b]).All(x => x));
		Assert.True(barsFull);
		Assert.Equal(new Vector3(6, 6, 0), crate.position);
		Assert.Equal(.5f, crate.localScale.x, 3);
		Assert.True(cc.enabled);
		// Seventy more frames let the bars fade away and the bridge finish building so that it
		// collides.
		Host.Step(70);
		Assert.False(Bars(cutscene));
		Assert.True(bridge.collision);

		// Control is back; it plays once only.
		Roll(KeyCode.LeftArrow, 1);
		Assert.Equal(new Vector3(1, 4, 0), player.transform.position);
		Roll(KeyCode.RightArrow, 2);
		Assert.Equal(new Vector3(2, 4, 0), player.transform.position);
		Host.Step(10);
		Assert.True(motor.enabled);
		Assert.False(Bars(cutscene));
	}

	[Fact]
	public void AnEventWaitingForAnInstantOneRunsAfterItAlsoInANestedList()
	{
		Load();
		GameObject a = new GameObject("A"), b = new GameObject("B"), c = new GameObject("C"), d = new GameObject("D");
		Pulsation lamp = Find<Pulsation>("Cutscene Lamp");
		// Two ParentEvents followed by a MultiEvent that holds a toggle and a third ParentEvent,
		// all of them instant.
		Cutscene cutscene = Play(Parent(a, b), Parent(c, a), new CutsceneEvent { Type = CutsceneEvent.EventType.MultiEvent, MultiEvent = new CutsceneMultiEvent { Events = new[] {
			new CutsceneEvent { Type = CutsceneEvent.EventType.ToggleComponentEvent, ToggleComponentEvent = new CutsceneToggleComponentEvent { Object = lamp.gameObject, ComponentName = "Pulsation" } },
			Parent(d, c) } } });
		// Input is taken away at once, on the same call that fires the cutscene.
		Assert.False(player.Motor.enabled);
		// Ten frames are enough for every instant event, including the nested ones, to run and for
		// control to come back.
		Host.Step(10);
		Assert.Equal(b.transform, a.transform.parent);
		Assert.Equal(a.transform, c.transform.parent);
		Assert.False(lamp.enabled);
		Assert.Equal(c.transform, d.transform.parent);
		Assert.True(player.Motor.enabled);
		Host.Step(120);   // the events ended before the bars were full: they fade out all the same
		Assert.False(Bars(cutscene));
	}

	[Fact]
	public void ATriggerEventFiresItsTrigger()
	{
		Load();
		VoxelChunk bridge = Find<VoxelChunk>("Cutscene Bridge");
		Assert.False(bridge.collision);
		Play(new CutsceneEvent { Type = CutsceneEvent.EventType.TriggerEvent, TriggerEvent = new CutsceneTriggerEvent { Object = Find<ConstructionTrigger>("Cutscene Builder"), OnEnter = true } });
		// After 30 frames the bridge is still building, its lerp factor above .3, but does not
		// collide yet; 40 more frames finish it.
		Host.Step(30);
		Assert.False(bridge.collision);
		Assert.True(bridge.renderer.sharedMaterial.GetFloat("_LerpFactor") > .3f);
		Host.Step(40);
		Assert.True(bridge.collision);
	}
}
