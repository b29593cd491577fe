// The boss level "Level_1_2" (its Unity scene file is missing), built in code with what the boss fight uses; art is blank.
// A walled arena (floor y 0, cells x 1..16, z 1..16); the cube starts, and comes back, on a pedestal in its middle
// (8, 2, 8), out of the boss's sight and reach, and rolls off it into the arena. The snake boss lies asleep along
// z 4, head (8, 1, 4) looking +x, three body segments, tail (4, 1, 4). Its path is a loop of move-direction triggers
// at the corners (4|13, 1, 4|13); rolling onto (8, 1, 9) wakes it (AI on, state Walk). Two boss zones set its walking
// speed: 2 in the arena, 4 in its far half (z >= 9). Lured into a wall it is knocked out; each touch of its tail costs a
// segment (the first plays a cutscene: camera shake, widescreen, input off), a touch at one segment kills it.
using UnityEngine;
using UnityHost;

public static partial class Scenes
{
	/// <summary>
	/// Boss() registers the body prefab under this path, and BuildBoss loads it back by the same
	/// string.
	/// </summary>
	const string SnakeBodyPath = "Prefabs/Boss/1 SnakeBoss/SnakeBossBody";

	static void Boss()
	{
		// A body segment: a solid cell on the boss layer, its look in "Visual".
		GameObject body = Root("SnakeBossBody", Vector3.zero, null, SnakeBoss.Layer);
		body.AddComponent<BoxCollider>();
		Renderable(Child(body, "Visual", Vector3.zero), "SnakeBossBody");
		body.AddComponent<SnakeBossBody>();
		Prefab(SnakeBodyPath, body);
		// Build runs later, when the scene loads; the body prefab above is registered first, so
		// Resources.Load finds it there.
		Host.RegisterScene("Level_1_2", BossParts.Build);
	}

	static class BossParts
	{
		public static void Build()
		{
			// This is switched on at once rather than at Done(), because the chunks below wake as
			// they are made and need LevelSettings awake before them.
			GameObject settings = Root("LevelSettings", Vector3.zero, "LevelSettings");
			LevelConstants constants = settings.AddComponent<LevelConstants>();
			constants.VoxelUpperColorPosition = 3;
			settings.SetActive(true);
			Root("VoxelManager", Vector3.zero).AddComponent<VoxelManager>();
			// The floor's 18×18 cells run 0..17; the wall ring takes x or z 0 and 17 at y 1..2,
			// which leaves 1..16 inside.
			Chunk("Arena Floor", Vector3.zero, 18, 1, 18);
			Chunk("Arena Wall", Vector3.up, 18, 2, 18, (x, y, z) => x == 0 || z == 0 || x == 17 || z == 17).gameObject.tag = "Unclimbable";
			Chunk("Pedestal", new Vector3(8, 1, 8), 1, 1, 1);

			GameObject cam = LevelParts.BuildCamera(new Vector3(8, 7, 2));
			LevelParts.BuildPlayer();
			// The pedestal's top is y 1, so the cube starts on it at (8, 2, 8).
			Root("LevelStart", new Vector3(8, 2, 8)).AddComponent<LevelStart>().SpawnHeight = 1;
			Root("PauseMenu", Vector3.zero).AddComponent<PauseMenu>();

			// The boss is built after the camera, because its cutscene shakes that camera.
			SnakeBoss boss = BuildBoss(cam.transform);

			// The path: the head entering a corner queues the next side of the loop (the first trigger lies under its head).
			Path("BossPath Start", new Vector3(8, 1, 4), true, Direction.Right, 5);
			// Each side runs 9 cells, from 4 to 13: A goes right to B (13, 4), B forward to C (13,
			// 13), C left to D (4, 13), D backward to A. The start trigger's 5 cells take the head
			// from 8 to 13, which is B.
			Path("BossPath A", new Vector3(4, 1, 4), false, Direction.Right, 9);
			Path("BossPath B", new Vector3(13, 1, 4), false, Direction.Forward, 9);
			Path("BossPath C", new Vector3(13, 1, 13), false, Direction.Left, 9);
			Path("BossPath D", new Vector3(4, 1, 13), false, Direction.Backward, 9);

			GameObject wake = Volume("BossWake", new Vector3(8, 1, 9), Vector3.one * .8f);
			wake.AddComponent<SnakeBossAITrigger>().EnableAI = true;
			wake.AddComponent<SnakeBossStateTrigger>().BossState = SnakeBoss.State.Walk;

			// Far covers z 8.5..16.5 (cells 9..16) inside the arena zone's 0.5..16.5 and has the
			// higher priority (1).
			Zone("BossZone Arena", new Vector3(8.5f, 1, 8.5f), new Vector3(16, 1, 16), 0, 2);
			Zone("BossZone Far", new Vector3(8.5f, 1, 12.5f), new Vector3(16, 1, 8), 1, 4);

			Root("BossWatch", Vector3.zero).AddComponent<BossWatch>().Boss = boss;
			Tools();
			// BoxMusic needs the camera and the cube made first, and it must run before Done()
			// wakes the roots.
			BoxMusic();
			Done();
		}

		// The boss (tag Boss, layer 11): head, body segments from the Resources prefab, tail, linked front to back.
		static SnakeBoss BuildBoss(Transform cam)
		{
			GameObject root = Root("SnakeBoss", Vector3.zero, "Boss", SnakeBoss.Layer);
			root.AddComponent<AudioSource>();
			SnakeBoss boss = root.AddComponent<SnakeBoss>();
			// The AI stays off until the cube rolls onto the wake trigger.
			boss.EnableAI = false;
			Quaternion look = Quaternion.LookRotation(Vector3.right);

			GameObject head = Part(root, "Head", new Vector3(8, 1, 4), look);
			head.GetComponent<BoxCollider>().size = Vector3.one * .8f;
			head.transform.FindChild("Visual").gameObject.AddComponent<Light>().spotAngle = 30;
			Child(head, "Collision", Vector3.zero).AddComponent<BoxCollider>();
			Child(head, "KO", Vector3.zero).SetActive(false);
			Child(head, "HappyPFX", Vector3.zero).AddComponent<ParticleSystem>();
			for (int i = 0; i < 3; i++)
				head.AddComponent<AudioSource>();
			SnakeBossHead headPart = head.AddComponent<SnakeBossHead>();

			GameObject tail = Part(root, "Tail", new Vector3(4, 1, 4), look);
			SnakeBossTail tailPart = tail.AddComponent<SnakeBossTail>();

			Object prefab = UnityEngine.Resources.Load(SnakeBodyPath);
			boss.Body = new GameObject[3];
			SnakeBossPart front = headPart;
			for (int i = 0; i < boss.Body.Length; i++)
			{
				// The segments sit at x 7, 6 and 5, between the head at 8 and the tail at 4.
				GameObject bone = (GameObject)Object.Instantiate(prefab, new Vector3(7 - i, 1, 4), look);
				bone.transform.parent = root.transform;
				SnakeBossPart part = bone.GetComponent<SnakeBossBody>();
				// The indexes run from the head toward the tail: segments 1..3, then the tail at
				// 4.
				Link(boss, front, part, i + 1);
				boss.Body[i] = bone;
				front = part;
			}
			Link(boss, front, tailPart, boss.Body.Length + 1);
			headPart.SnakeBossObject = boss;
			boss.Head = head;
			boss.Tail = tail;

			// The cutscene of the first lost segment: the camera shakes between widescreen bars, the cube's input is off.
			Cutscene cutscene = Root("Cutscene Segment", Vector3.zero).AddComponent<Cutscene>();
			cutscene.WidescreenBoxColor = Color.black;
			cutscene.Events = new[] { new CutsceneEvent { Type = CutsceneEvent.EventType.ShakeEvent, ShakeEvent = new CutsceneShakeEvent
				{ Object = cam, Duration = 1.5f, Strength = new Vector3(.3f, .3f, 0), Curve = AnimationCurve.EaseInOut(0, 1, 1, 0) } } };
			boss.Cutscenes = new[] { new SnakeBossCutscenes { Cutscene = cutscene, Segment = 3 } };
			return boss;
		}

		// A head or tail: a trigger box on the object, its look (and the head's spotlight) in "Visual".
		static GameObject Part(GameObject root, string name, Vector3 position, Quaternion look)
		{
			GameObject go = Child(root, name, position);
			go.AddComponent<BoxCollider>().isTrigger = true;
			GameObject visual = Child(go, "Visual", Vector3.zero);
			visual.transform.rotation = look;
			Renderable(visual, "SnakeBoss" + name);
			return go;
		}

		static void Link(SnakeBoss boss, SnakeBossPart front, SnakeBossPart back, int index)
		{
			// PreviousBodyPart points toward the tail and NextBodyPart toward the head.
			front.PreviousBodyPart = back;
			back.NextBodyPart = front;
			back.SnakeBossObject = boss;
			back.Index = index;
		}

		static GameObject Volume(string name, Vector3 position, Vector3 size)
		{
			GameObject go = Root(name, position);
			BoxCollider box = go.AddComponent<BoxCollider>();
			box.size = size;
			box.isTrigger = true;
			return go;
		}

		static void Path(string name, Vector3 position, bool once, Direction direction, int length)
		{
			// At .8 of a cell, the trigger fires only for the cell it sits in, not for its
			// neighbours.
			SnakeBossMoveDirectionTrigger t = Volume(name, position, Vector3.one * .8f).AddComponent<SnakeBossMoveDirectionTrigger>();
			t.TriggeringObject = SnakeBossTrigger.Triggerer.Boss;
			t.TriggerOnce = once;
			t.Directions = new[] { new SnakeBossWayPoint { MoveDirection = direction, Length = length } };
		}

		static void Zone(string name, Vector3 centre, Vector3 size, int priority, float speed)
		{
			SnakeBossZone zone = Volume(name, centre, size).AddComponent<SnakeBossZone>();
			zone.Priority = priority;
			zone.ChangeSpeed = true;
			zone.Speed = speed;
		}
	}

	static BossWatch bossWatch;

	// One line telling where the boss is and how it is (for Program.Print); null outside the boss level.
	public static string BossStatus()
	{
		return bossWatch == null ? null : bossWatch.Status();
	}

	// What the screen would show of the boss: its state, head and tail cells, heading, segments and speed; as log lines
	// when the state, heading, segments or speed change, and the cube's input going off and on (a cutscene).
	sealed class BossWatch : MonoBehaviour
	{
		public SnakeBoss Boss;
		string last;
		Direction heading;
		bool input = true;

		void Awake()
		{
			// BossStatus reads the boss through this static; a new watch built for the scene
			// replaces the old one.
			bossWatch = this;
		}

		public string Status()
		{
			// An inactive boss object is reported as gone.
			if (!Boss.gameObject.activeSelf)
				return "boss: gone";
			return "boss: " + Boss.EnemySanState + (Boss.EnableAI ? "" : " (AI off)") + "  head " + Program.Cell(Boss.Head.transform.position)
				+ " heading " + heading + "  tail " + Program.Cell(Boss.Tail.transform.position) + "  segments " + Boss.Body.Length + "  speed " + Boss.Speed;
		}

		void LateUpdate()
		{
			SnakeBossPart head = Boss.Head.GetComponent<SnakeBossPart>();
			Vector3 step = head.NextVoxelPosition - head.LastVoxelPosition;
			// A zero step keeps the last heading, so a pause does not lose it.
			if (step != Vector3.zero)
				heading = step.Vector3ToDirection();
			// The key joins the values the line reports, so a log line is written only when one of
			// them changes.
			string key = Boss.gameObject.activeSelf + " " + Boss.EnemySanState + Boss.EnableAI + heading + Boss.Body.Length + Boss.Speed;
			if (key != last)
			{
				last = key;
				Debug.Log(Status());
			}
			GameObject player = GameObject.FindWithTag("Player");
			PlayerMotor motor = player != null ? player.GetComponent<PlayerMotor>() : null;
			if (motor != null && motor.enabled != input)
			{
				input = motor.enabled;
				Debug.Log("cube: input " + (input ? "on" : "off (cutscene)"));
			}
		}
	}
}
