// The level "Level_1_1" (its Unity scene file is missing), built in code with only what the level's mechanics use; art is blank.
// Blocks fill whole cells, the cube stands on a cell's top at the cell's centre. The start deck (cube at y 4, a step
// across it) ends in a drop onto the main floor (cube at y 1) that runs along +z, the Up arrow, to the goal at z 62.
// The middle lane x 0 is safe; the traps and mechanisms sit in the side lanes x -2 and x 2, a roll or two aside:
//   z  2  coin (x 0), super coin (x -2)            z 25  script switch (x -2), Shotception (x -2, z 27)
//   z 10  checkpoint                               z 29  bouncer: lands on z 33
//   z 12  coin, spike (x 2), death box (x -2)      z 36  push field: slides right to the wall (x 2)
//   z 14  turret in the right wall shooting x 2    z 39  dissolving block (x -2)
//   z 16  heat plates (x -2, z 16..17)             z 42  construction trigger (x -2, z 42..45) building the bridge z 43..44
//   z 18  laser from the right wall over x 2       z 48  camera zone (x 2), player zone resetting the level (x -2, z 48..49)
//   z 20  orbital (x 2)                            z 52  moving platform over a gap (z 52..55), coin z 57, button (x 2, z 58)
//   z 22  tentacle sentry over x -2; coin z 24     z 62  the goal
using System;
using UnityEngine;
using UnityHost;

public static partial class Scenes
{
	static void Level()
	{
		LevelParts.MakePrefabs();
		Host.RegisterScene("Level_1_1", LevelParts.Build);
	}

	// The level's parts (a class of their own, so that their names stay apart from the other scenes' helpers).
	internal static class LevelParts
	{
		static DeathRespawnEffect deathRespawnFX;
		static GameObject trailLightFX, pushTrailFX, sleepFX, angryFX, projectile, laserTrail;

		// The level's prefabs (assets, made once): the cube's effects (death/respawn fade, wall-roll light mark, push trail,
		// sleep and anger marks), the Shotception's projectile and the laser's burn trail.
		public static void MakePrefabs()
		{
			// The death/respawn effect's two particle systems become prefabs of their own first,
			// so the effect prefab refers to them.
			GameObject fx = Root("DeathRespawnFX", Vector3.zero);
			Renderable(fx);
			DeathRespawnEffect effect = fx.AddComponent<DeathRespawnEffect>();
			effect.DeathPFX = Particles("Level_1_1/DeathPFX");
			effect.RespawnPFX = Particles("Level_1_1/RespawnPFX");
			// The cube takes the effect component through this reference, not the GameObject as
			// with the marks below.
			deathRespawnFX = Prefab("Level_1_1/DeathRespawnFX", fx).GetComponent<DeathRespawnEffect>();
			trailLightFX = Root("TrailLightFX", Vector3.zero);
			Renderable(trailLightFX);
			trailLightFX.AddComponent<TraillightFX>();
			Prefab("Level_1_1/TrailLightFX", trailLightFX);
			pushTrailFX = Root("PushTrailFX", Vector3.zero);
			Renderable(pushTrailFX);
			pushTrailFX.AddComponent<VoxelTrailRenderer>().curve = Linear();
			Prefab("Level_1_1/PushTrailFX", pushTrailFX);
			sleepFX = Root("SleepFX", Vector3.zero);
			Child(sleepFX, "Particles", Vector3.zero).AddComponent<ParticleSystem>();
			Prefab("Level_1_1/SleepFX", sleepFX);
			angryFX = Root("AngryFX", Vector3.zero);
			Renderable(angryFX);
			Prefab("Level_1_1/AngryFX", angryFX);
			projectile = Root("Projectile", Vector3.zero);
			Renderable(projectile);
			Sphere(projectile, .2f);
			projectile.AddComponent<Spike>();
			Prefab("Level_1_1/Projectile", projectile);
			laserTrail = Root("LaserTrail", Vector3.zero);
			Renderable(laserTrail);
			laserTrail.AddComponent<LaserTrailRenderer>();
			Prefab("Level_1_1/LaserTrail", laserTrail);
		}

		public static void Build()
		{
			// The chunks read the colour range of LevelSettings while they build their meshes: it wakes first.
			GameObject settings = Root("LevelSettings", Vector3.zero, "LevelSettings");
			LevelConstants constants = settings.AddComponent<LevelConstants>();
			constants.VoxelLowerColorPosition = 0;
			constants.VoxelUpperColorPosition = 6;
			settings.SetActive(true);
			Root("VoxelManager", Vector3.zero).AddComponent<VoxelManager>();

			// Start deck (x -2..2, z -1..7) with a one-block step at z 5; the floor below runs from z 8 to the goal.
			Chunk("Ground", new Vector3(-2, 3, -1), 5, 1, 9);
			Chunk("Step", new Vector3(-2, 4, 5), 5, 1, 1);
			// The side walls run z -2..7 at x -3 and x 3, two high (y 4..5), closing the deck with
			// the back wall at z -2.
			Unclimbable(Chunk("Wall Start Left", new Vector3(-3, 4, -2), 1, 2, 10));
			Unclimbable(Chunk("Wall Start Right", new Vector3(3, 4, -2), 1, 2, 10));
			Unclimbable(Chunk("Wall Start Back", new Vector3(-2, 4, -2), 5, 2, 1));
			// 57 deep from z 8 covers z 8..64; the end wall closes it at z 65.
			Chunk("Floor", new Vector3(-2, 0, 8), 5, 1, 57, (x, y, z) =>
			{
				// Chunk-local cells to world cells: the origin is (-2, 0, 8), so local x 2 is lane
				// 0 and local z 54 is z 62, the goal.
				int cx = x - 2, cz = z + 8;
				// These cells are left open because other objects fill them: the platform crosses
				// the gap, the dissolving block, the bridge and the goal box each fill one or two
				// cells.
				bool gap = cz >= 52 && cz <= 55, dissolving = cx == -2 && cz == 39, bridge = cx == -2 && (cz == 43 || cz == 44), goal = cx == 0 && cz == 62;
				return !(gap || dissolving || bridge || goal);
			});
			// Walls along z 8..65, one cell outside the lanes, two high (y 1..2).
			Unclimbable(Chunk("Wall Left", new Vector3(-3, 1, 8), 1, 2, 58));
			Unclimbable(Chunk("Wall Right", new Vector3(3, 1, 8), 1, 2, 58));
			Unclimbable(Chunk("Wall End", new Vector3(-2, 1, 65), 5, 2, 1));
			// A one-cell block standing on the floor at x 1, z 18; the laser watches it.
			VoxelChunk laserBlock = Chunk("Laser Block", new Vector3(1, 1, 18), 1, 1, 1);
			Unclimbable(laserBlock);
			// Two cells, z 43..44, exactly the floor's bridge hole; the construction trigger
			// builds it.
			VoxelChunk bridge = Chunk("Bridge", new Vector3(-2, 0, 43), 1, 1, 2, null, null, c => c.shadeMode = VoxelChunk.VoxelShader.CONSTRUCTION);
			// Three wide (x -1..1) across the gap's centre lanes.
			Chunk("Platform", new Vector3(-1, 0, 52), 3, 1, 1, null, null, c =>
			{
				Platform p = c.gameObject.AddComponent<Platform>();
				// rests 3 s at z 52, moves 2 s to z 55, rests 1 s, moves back: at z 52 while the level time modulo 8 is under 3
				p.WayPoints = new[] { new WayPoint { Position = new Vector3(0, 0, 55), Duration = 2, Delay = 3, Curve = Linear() } };
				p.Duration = 2;
				p.Delay = 1;
			});

			// Camera before the cube (PlayerController.Start asks for Camera.main); its listener is what heat plates sound for.
			CameraController cc = BuildCamera(new Vector3(0, 10, -6)).GetComponent<CameraController>();
			BuildPlayer();
			Root("LevelStart", new Vector3(0, 4, 0)).AddComponent<LevelStart>().SpawnHeight = 1;
			Root("BGM", Vector3.zero, "BGM").AddComponent<AudioSource>();
			Root("PauseMenu", Vector3.zero).AddComponent<PauseMenu>();

			// Coins: 1 each, the super coin 5 (9 in all).
			Root("CollectableShadowManager", Vector3.zero).AddComponent<CollectableShadowManager>();
			// Deck coins sit at y 4, floor coins at y 1, each at a cell centre.
			Coin("Coin", new Vector3(0, 4, 2), false);
			Coin("SuperCoin", new Vector3(-2, 4, 2), true);
			Coin("Coin", new Vector3(0, 1, 12), false);
			Coin("Coin", new Vector3(0, 1, 24), false);
			Coin("Coin", new Vector3(0, 1, 57), false);

			// .9 keeps the trigger inside its own cell, so a cube in a neighbouring cell does not
			// touch it.
			GameObject checkpoint = Box("Checkpoint", new Vector3(0, 1, 10), Vector3.one * .9f);
			checkpoint.AddComponent<AudioSource>();
			checkpoint.AddComponent<Checkpoint>().TriggerOnGridlock = true;
			GameObject sphere = Child(checkpoint, "Sphere", Vector3.up * 2);
			sphere.AddComponent<Light>();
			sphere.AddComponent<TrailRenderer>();
			sphere.SetActive(false);
			Renderable(Child(checkpoint, "Ground", Vector3.down * .5f));

			// Hazards.
			Box("Spike", new Vector3(2, 1, 12), Vector3.one * .8f).AddComponent<Spike>();
			Box("Death", new Vector3(-2, 1, 12), Vector3.one * .8f).AddComponent<Death>();
			// Spans y -7..-5, z -13..77 and x -15..15: anything falling off the deck, the floor or
			// through the gap hits it.
			Box("Death Plane", new Vector3(0, -6, 32), new Vector3(30, 2, 90)).AddComponent<Death>();

			// Set in the right wall (x 3); turning -90 about y points its forward along -x, into
			// the lane.
			GameObject turret = Root("Turret", new Vector3(3, 1, 14));
			turret.transform.rotation = Quaternion.Euler(0, -90, 0);
			turret.AddComponent<AudioSource>();
			Turret t = turret.AddComponent<Turret>();
			// Null if the resource is missing, as "as GameObject" gives null for a failed load.
			t.bulletPrefab = UnityEngine.Resources.Load("Prefabs/Traps/Bullet") as GameObject;
			// From x 3, range 1.2 reaches lane x 2 (1 away) but not x 1 or x 0.
			t.range = 1.2f;
			t.bulletSpeed = 3;
			t.shotDelay = 1.5f;

			GameObject socket = Root("LazerSocket", new Vector3(3, 1, 18));
			socket.transform.rotation = Quaternion.Euler(0, -90, 0);
			CapsuleCollider beam = socket.AddComponent<CapsuleCollider>();
			beam.isTrigger = true;
			// Direction 2 is the local z axis, which the -90 turn points along world -x, across
			// the lanes.
			beam.direction = 2;
			Renderable(Child(socket, "Lazer", Vector3.zero));
			foreach (string name in new[] { "LaserSparkPFX", "LaserGlow" })
			{
				GameObject pfx = Child(socket, name, Vector3.zero);
				pfx.AddComponent<ParticleSystem>();
				Renderable(pfx);
			}
			Child(socket, "Audio", Vector3.zero).AddComponent<AudioSource>();
			LazerSocket laser = socket.AddComponent<LazerSocket>();
			laser.ObjectsToWatch.Add(laserBlock);
			laser.TrailPrefab = laserTrail;

			GameObject heat = Root("HeatPlateParent", new Vector3(-2, 1, 16));
			heat.AddComponent<AudioSource>();
			for (int i = 0; i < 2; i++)
			{
				// Plates at z 16 and 17; .8 triggers keep each to its own cell.
				GameObject plate = Child(heat, "HeatPlate", new Vector3(0, 0, i));
				Renderable(plate, "HeatPlate");
				BoxCollider box = plate.AddComponent<BoxCollider>();
				box.size = Vector3.one * .8f;
				box.isTrigger = true;
				plate.AddComponent<HeatPlate>().TriggerOnGridlock = true;
			}
			HeatPlateParent hp = heat.AddComponent<HeatPlateParent>();
			hp.IdleTime = 2;
			hp.PrewarmTime = 1;
			hp.HeatTime = 2;
			hp.DamageDelay = .5f;

			// The orbital circles in the plane x 2, through the cells z 19..21 of that lane.
			GameObject orbital = Root("Orbital", new Vector3(2, 2, 20));
			orbital.transform.rotation = Quaternion.Euler(0, 90, 0);
			orbital.AddComponent<AudioSource>();
			Orbital o = orbital.AddComponent<Orbital>();
			o.circleRadius = 1;
			o.circleSpeed = 2;
			// Vector3.right is the radius of 1; the 90 turn puts the orb's start at (2, 2, 19),
			// and the lowest point of its circle is y 1, the cube's height.
			GameObject orb = Child(orbital, "Orb", Vector3.right);
			Renderable(orb);
			Sphere(orb, .25f);
			orb.AddComponent<OrbitalChild>();

			BuildTentacle();

			// Entering the switch at z 25 turns the Shotception on (ActivateScriptOnObject disables it at its start).
			GameObject shotTrap = Root("Shotception Trap", new Vector3(-2, 1, 27));
			GameObject shot = Child(shotTrap, "Shotception", Vector3.zero);
			Renderable(shot);
			Sphere(shot, .2f);
			shot.AddComponent<Spike>();
			Shotception sc = shot.AddComponent<Shotception>();
			// Fires along -z, back toward the switch at z 25.
			sc.Direction = Vector3.back;
			sc.Velocity = 1;
			sc.Delay = .5f;
			sc.TTL = 1;
			sc.ShotDepth = 3;
			sc.Projectile = projectile;
			ActivateScriptOnObject activate = Box("ActivateScriptOnObject", new Vector3(-2, 1, 25), Vector3.one * .9f).AddComponent<ActivateScriptOnObject>();
			activate.ScriptOnTriggerEnter = "Shotception";
			activate.ScriptOnTriggerExit = "";
			activate.Objects = shotTrap;

			// Mechanisms.
			GameObject bouncer = Box("Bouncer", new Vector3(0, 1, 29), Vector3.one * .9f);
			bouncer.AddComponent<AudioSource>();
			Bouncer b = bouncer.AddComponent<Bouncer>();
			b.TriggerOnGridlock = true;
			// Lands 4 cells on: 29 + 4 = z 33.
			b.JumpLength = 4;
			b.JumpHeight = 2;
			b.JumpDuration = .8f;
			// 450 × .8 s = 360, one whole turn over the jump.
			b.JumpRotationSpeed = 450;
			// Rises from 0 to 1 at half time and back to 0.
			Child(bouncer, "Float", Vector3.zero).AddComponent<BouncerFloat>().FlickCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(.5f, 1), new Keyframe(1, 0));
			Renderable(Child(bouncer, "Plate", Vector3.down * .4f));

			// Right is +x: from lane 0 to the wall at x 2.
			GameObject push = Box("Pushfield", new Vector3(0, 1, 36), Vector3.one * .9f);
			Renderable(push);
			Pushfield pf = push.AddComponent<Pushfield>();
			pf.Direction = Direction.Right;
			pf.TriggerOnGridlock = true;

			// Solid, a full cell, filling the floor's hole at (-2, 0, 39).
			GameObject dissolving = Box("DissolvingBlock", new Vector3(-2, 0, 39), Vector3.one, false);
			Renderable(dissolving);
			dissolving.AddComponent<AudioSource>();
			dissolving.AddComponent<DissolvingBlock>();

			// 43.5 ± 1.95 spans z 41.55..45.45, the cells z 42..45.
			ConstructionTrigger ct = Box("ConstructionTrigger", new Vector3(-2, 1, 43.5f), new Vector3(.9f, .9f, 3.9f)).AddComponent<ConstructionTrigger>();
			ct.voxelChunk = bridge;
			ct.Duration = 1;
			ct.SetValuesOnStart = true;

			// Zones: the level-wide ones (priority 0) hold the usual view and respawn; inside the small ones the view turns
			// top-down (x 2, z 48) or a death reloads the level (x -2, z 48..49, with a death box at z 49).
			Vector3 levelCentre = new Vector3(0, 2, 32), levelSize = new Vector3(7, 9, 72);
			CameraZone view = Box("CameraZone Level", levelCentre, levelSize).AddComponent<CameraZone>();
			// The same offset as the controller's, so entering the level zone does not move the
			// view.
			view.CameraOffset = cc.CameraOffset;
			CameraZone top = Box("CameraZone Top", new Vector3(2, 1, 48), Vector3.one * .9f).AddComponent<CameraZone>();
			// Priority 1 wins over the level zone's 0 while the cube is inside both.
			top.Priority = 1;
			top.CameraOffset = new Vector3(0, 12, -.5f);
			foreach (CameraZone zone in new[] { view, top })
			{
				zone.FocusType = CameraFocusType.Tag;
				zone.TagToFocus = "Player";
				zone.Duration = 1;
			}
			Box("PlayerZone Level", levelCentre, levelSize).AddComponent<PlayerZone>();
			// 48.5 ± .95 covers the cells z 48 and 49, so the death box at z 49 lies inside it.
			PlayerZone reset = Box("PlayerZone Reset", new Vector3(-2, 1, 48.5f), new Vector3(.9f, .9f, 1.9f)).AddComponent<PlayerZone>();
			reset.Priority = 1;
			reset.ResetSceneOnDeath = true;
			Box("Death", new Vector3(-2, 1, 49), Vector3.one * .8f).AddComponent<Death>();

			// A floor button (nothing in the game presses it: Button.Activate is a public call).
			GameObject button = Root("Button", new Vector3(2, 1, 58));
			Renderable(Child(button, "Model", Vector3.down * .5f), "ButtonModel");
			Renderable(Child(button, "FX", Vector3.zero), "ButtonFX");
			button.AddComponent<Button>().ButtonTriggeredColor = Color.cyan;

			// Solid full cell in the floor's hole at (0, 0, 62).
			GameObject goal = Box("LevelEnd", new Vector3(0, 0, 62), Vector3.one, false);
			Renderable(goal);
			goal.AddComponent<AudioSource>();
			LevelEnd end = goal.AddComponent<LevelEnd>();
			end.LevelName = "Level_1_2";
			end.EndHeight = 6;
			end.Duration = 2;

			LevelCutscene();
			Tools();
			LevelMusic();
			Done();
		}

		// The camera following the cube, with the listener.
		internal static GameObject BuildCamera(Vector3 position)
		{
			// The MainCamera tag is what makes Camera.main return this camera.
			GameObject cam = Root("Main Camera", position, "MainCamera");
			cam.AddComponent<Camera>();
			cam.AddComponent<MatrixBlender>();
			CameraController cc = cam.AddComponent<CameraController>();
			cc.FocusType = CameraFocusType.Tag;
			cc.TagToFocus = "Player";
			cc.CameraOffset = new Vector3(0, 6, -6);
			Child(cam, "Listener", Vector3.zero).AddComponent<AudioListener>().gameObject.tag = "AudioListener";
			return cam;
		}

		// The cube: tag Player, layer 12, its controller, motor, cubic movement and collider, HUD, and the light sphere inside.
		internal static void BuildPlayer()
		{
			// Starts one above the deck's standing height of 4.
			GameObject player = Root("Player", new Vector3(0, 5, 0), "Player", 12);
			PlayerController pc = Cube(player);
			player.AddComponent<BoxCollider>();
			pc.InvincibleTime = 2;
			pc.RespawnTime = 1.5f;
			pc.DeathRespawnFX = deathRespawnFX;
			pc.TrailLightFX = trailLightFX;
			pc.PushTrailFX = pushTrailFX;
			pc.SleepFX = sleepFX;
			pc.AngryFX = angryFX;
		}

		// What every cube has (the level's and the menu's): controller, motor, movement, collider, HUD, the light sphere.
		internal static PlayerController Cube(GameObject player)
		{
			Need<CubicCollider>(player);
			Need<CubicMovement>(player);
			PlayerController pc = Need<PlayerController>(player);
			Need<PlayerMotor>(player);
			player.AddComponent<InterfaceHandler>();
			player.AddComponent<AudioSource>();
			GameObject visual = Child(player, "Visual", Vector3.zero);
			Renderable(visual, "Cage");
			GameObject lightSphere = Child(visual, "LightSphere", Vector3.zero);
			Renderable(lightSphere, "LightSphere");
			Need<Light>(lightSphere);
			LightPulse pulse = lightSphere.AddComponent<LightPulse>();
			pulse.RangeTo = 6;
			pulse.IntensityTo = 2;
			pc.MaxHitPoints = 3;
			// The chained assignment makes all four fields share one array: changing an element
			// changes all four. Three colours for three hit points.
			pc.LightColor = pc.SphereInnerColor = pc.SphereOuterColor = pc.EffectColor = new[] { Color.red, Color.yellow, Color.cyan };
			pc.AerialGravity = 20;
			return pc;
		}

		// The tentacle sentry comes out of the left wall and rests looking down on the cell (-2, 1, 22); a cube it sees there
		// is shot after its charge. Its one state does not loop: it stops at its last waypoint.
		static void BuildTentacle()
		{
			// Above and inside the left wall (x -3), on the row z 22.
			GameObject tentacle = Root("Tentacle", new Vector3(-3.5f, 5.5f, 22));
			GameObject head = Child(tentacle, "TentacleHead", Vector3.zero);
			Renderable(head);
			head.AddComponent<Light>();
			head.AddComponent<ParticleSystem>();
			head.AddComponent<AudioSource>();
			GameObject bone = Child(head, "Bone", Vector3.zero);
			Child(bone, "Tip", Vector3.zero);
			TentacleMovement move = head.AddComponent<TentacleMovement>();
			move.CurrentPosition = new Vector3[4];
			Vector3 anchor = new Vector3(-3.5f, 5.5f, 22);
			// Control points from the tip back to the anchor: the tip, one unit back along the
			// look, then the midpoint of that and the anchor raised .5. The last pose: tip (-2, 4,
			// 22), looking down, gives (-2, 5, 22) and (-2.75, 5.75, 22).
			Func<Vector3, Vector3, TentacleMovement.WayPoint> pose = (tip, look) => new TentacleMovement.WayPoint
			{
				ControlPoints = new[] { tip, tip - look, (tip - look + anchor) * .5f + Vector3.up * .5f, anchor },
				Curve = Linear(),
				Duration = 1
			};
			// Three 1 s waypoints move the tip from (-3, 4, 22) to (-2, 4, 22), 3 above the cube's
			// centre on that cell, within the view range of 6.
			move.States = new[] { new TentacleMovement.State { WayPoints = new[] {
				pose(new Vector3(-3, 4, 22), Vector3.right), pose(new Vector3(-2.5f, 4.5f, 22), new Vector3(1, -1, 0).normalized), pose(new Vector3(-2, 4, 22), Vector3.down) } } };
			TentacleHead sentry = head.AddComponent<TentacleHead>();
			sentry.viewRange = 6;
			sentry.chargeTime = 1;
			sentry.fireTime = 1;
		}

		static void Coin(string name, Vector3 position, bool super)
		{
			GameObject coin = Root(name, position, null, 12);
			Sphere(coin, .5f);
			GameObject visual = Child(coin, "Visual", Vector3.zero);
			Renderable(visual, "Coin");
			visual.AddComponent<AudioSource>();
			ParticleSystem sparkle = visual.AddComponent<ParticleSystem>();
			sparkle.startLifetime = sparkle.duration = .5f;
			// .45 down puts the shadow just above the cell's floor, whose top is .5 below the
			// centre.
			Renderable(Child(coin, "Shadow", Vector3.down * .45f));
			GameObject collision = Child(coin, "Collision", Vector3.zero);
			// The inner collision sphere is half the root trigger's radius.
			Sphere(collision, .25f);
			coin.AddComponent<Collectable>().DynamicShadow = true;
			if (!super)
				return;
			coin.AddComponent<SuperCoin>();
			GameObject children = Child(coin, "Children", Vector3.zero);
			for (int i = 0; i < 3; i++)
			{
				GameObject orbit = Child(children, "Orbit", Vector3.zero);
				// Three orbits at 0, 120 and 240 degrees.
				orbit.transform.localRotation = Quaternion.Euler(0, i * 120, 0);
				Orbital o = orbit.AddComponent<Orbital>();
				o.circleRadius = .5f;
				o.circleSpeed = 3;
				// The mini coins circle without hurting the cube.
				o.damage = 0;
				Renderable(Child(orbit, "MiniCoin", Vector3.right * .5f), "Coin");
			}
			GameObject pfx = Child(coin, "PFX", Vector3.zero);
			pfx.AddComponent<ParticleSystem>();
			pfx.AddComponent<AudioSource>();
			Child(coin, "SubPFX", Vector3.zero).AddComponent<ParticleSystem>();
		}

		// A root with a box collider of that size, a trigger unless told otherwise.
		static GameObject Box(string name, Vector3 position, Vector3 size, bool trigger = true)
		{
			GameObject go = Root(name, position);
			BoxCollider box = go.AddComponent<BoxCollider>();
			box.size = size;
			box.isTrigger = trigger;
			return go;
		}

		static SphereCollider Sphere(GameObject go, float radius)
		{
			SphereCollider c = go.AddComponent<SphereCollider>();
			c.radius = radius;
			c.isTrigger = true;
			return c;
		}

		static ParticleSystem Particles(string path)
		{
			// The name is what follows the first slash: "Level_1_1/DeathPFX" gives "DeathPFX";
			// with no slash IndexOf gives -1 and the whole path stays.
			GameObject go = Root(path.Substring(path.IndexOf('/') + 1), Vector3.zero);
			ParticleSystem p = go.AddComponent<ParticleSystem>();
			Prefab(path, go);
			return p;
		}

		static void Unclimbable(VoxelChunk chunk)
		{
			chunk.gameObject.tag = "Unclimbable";
		}

		static AnimationCurve Linear()
		{
			// Tangents of 1 at both keys make a straight line from (0, 0) to (1, 1).
			return new AnimationCurve(new Keyframe(0, 0, 1, 1), new Keyframe(1, 1, 1, 1));
		}
	}
}
