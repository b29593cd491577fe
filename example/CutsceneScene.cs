// The level's cutscene, built in code into "Level_1_1": a Cutscene trigger on the start deck's right end, cell
// (2, 4, 0) (from the start: Right arrow twice), and what its events act on, on a small stage outside the right wall
// (x 5..7, z -1..1): a crate, a hook above it, a pulsing lamp and a two-block bridge (x 3..4, z 0) that a construction
// trigger builds. The events, each waiting for the one before: the music changes (clip and loop points on the BGM
// object), the camera flies a Bezier path (looking at the crate, turning by a curve, looking back at the cube by its
// tag), shakes, the lamp's Pulsation is switched off, the crate is hung on the hook, the construction trigger is fired,
// then a nested list lifts and turns the crate, calls a function and switches the lamp back on.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityHost;

public static partial class Scenes
{
	static void LevelCutscene()
	{
		CutsceneParts.Build();
	}

	// The cutscene's parts (a class of their own, so that their names stay apart from the other scenes' helpers).
	static class CutsceneParts
	{
		public static void Build()
		{
			// The camera may still be waiting for Done() or may already be awake.
			GameObject cam = pending.Find(g => g.tag == "MainCamera") ?? GameObject.FindWithTag("MainCamera");
			// The music change needs an object tagged BGM with an AudioSource: the level's own if it has one.
			if (pending.Find(g => g.tag == "BGM") == null && GameObject.FindWithTag("BGM") == null)
				Root("BGM", Vector3.zero, "BGM").AddComponent<AudioSource>();

			// The stage covers x 5..7 and z −1..1 at y 3, so things stand on it at y 4.
			Chunk("Cutscene Stage", new Vector3(5, 3, -1), 3, 1, 3);
			// The bridge uses the construction shader, so it stays unbuilt until the builder
			// fires.
			VoxelChunk bridge = Chunk("Cutscene Bridge", new Vector3(3, 3, 0), 2, 1, 1, null, null, c => c.shadeMode = VoxelChunk.VoxelShader.CONSTRUCTION);
			ConstructionTrigger builder = Root("Cutscene Builder", new Vector3(3.5f, 4, 0)).AddComponent<ConstructionTrigger>();
			builder.voxelChunk = bridge;
			builder.Duration = 1;
			builder.SetValuesOnStart = true;
			GameObject crate = Root("Cutscene Crate", new Vector3(6, 4, 0));
			Renderable(crate);
			GameObject hook = Root("Cutscene Hook", new Vector3(6, 7, 0));
			Renderable(hook);
			GameObject lamp = Root("Cutscene Lamp", new Vector3(7, 4, 1));
			Renderable(lamp);
			Pulsation pulse = lamp.AddComponent<Pulsation>();
			pulse.Colors = new[] { Color.yellow, Color.red };
			pulse.InterpolationDuration = .5f;

			GameObject go = Root("Cutscene", new Vector3(2, 4, 0));
			BoxCollider box = go.AddComponent<BoxCollider>();
			// At .9 of a cell, the trigger fires only on cell (2, 4, 0).
			box.size = Vector3.one * .9f;
			box.isTrigger = true;
			Cutscene cutscene = go.AddComponent<Cutscene>();
			cutscene.TriggerOnGridlock = true;
			cutscene.WidescreenBoxColor = Color.black;
			AnimationCurve ease = AnimationCurve.EaseInOut(0, 0, 1, 1);
			CutsceneTransformEvent fly = new CutsceneTransformEvent
			{
				Object = cam,
				Type = CutsceneTransformEvent.WayPointType.Spline,
				TangentFront = new Vector3(1, 0, 0),
				DefaultRotationCurve = ease,
				WayPoints = new[]
				{
					new CutsceneTransformEvent.CutsceneWayPoint { Position = new Vector3(4, 8, -5), TangentBack = new Vector3(-1, 1, 0), TangentFront = new Vector3(1, 0, 0),
						RotationMode = CutsceneTransformEvent.RotationType.FocusObject, FocusMode = CameraFocusType.Object, FocusObject = crate, Scale = Vector3.one, Duration = 1 },
					new CutsceneTransformEvent.CutsceneWayPoint { Position = new Vector3(8, 7, -3), TangentBack = new Vector3(0, 0, -1), TangentFront = new Vector3(-1, 1, 0),
						Rotation = Quaternion.Euler(30, -45, 0), Curve = ease, Scale = Vector3.one, Duration = 1 },
					new CutsceneTransformEvent.CutsceneWayPoint { Position = new Vector3(6, 9, -6), TangentBack = new Vector3(1, 0, 0),
						RotationMode = CutsceneTransformEvent.RotationType.FocusObject, FocusMode = CameraFocusType.Tag, FocusObjectTag = "Player", Scale = Vector3.one, Duration = .8f }
				}
			};
			CutsceneTransformEvent lift = new CutsceneTransformEvent
			{
				Object = crate,
				DefaultRotationCurve = ease,
				WayPoints = new[] { new CutsceneTransformEvent.CutsceneWayPoint { Position = new Vector3(6, 6, 0), Rotation = Quaternion.Euler(0, 90, 0), Curve = ease, Scale = Vector3.one * .5f, Duration = 1 } }
			};
			// The events run in this order, each waiting for the one before; the multi event at
			// the end holds the lift, the call and the lamp.
			cutscene.Events = new[]
			{
				new CutsceneEvent { Type = CutsceneEvent.EventType.BGMEvent, BGMEvent = new CutsceneBGMEvent { BGM = Assets.Clip("Cutscene Theme", 30), LoopBegin = 4, LoopEnd = 12 } },
				new CutsceneEvent { Type = CutsceneEvent.EventType.Transform, TransformEvent = fly },
				new CutsceneEvent { Type = CutsceneEvent.EventType.ShakeEvent, ShakeEvent = new CutsceneShakeEvent { Object = cam.transform, Duration = .5f, Strength = Vector3.one * .15f, Curve = AnimationCurve.EaseInOut(0, 1, 1, 0) } },
				Toggle(lamp, "Pulsation", false),
				new CutsceneEvent { Type = CutsceneEvent.EventType.ParentEvent, ParentEvent = new CutsceneParentEvent { Object = crate.transform, NewParent = hook.transform } },
				new CutsceneEvent { Type = CutsceneEvent.EventType.TriggerEvent, TriggerEvent = new CutsceneTriggerEvent { Object = builder, OnEnter = true } },
				new CutsceneEvent { Type = CutsceneEvent.EventType.MultiEvent, MultiEvent = new CutsceneMultiEvent { Events = new[]
				{
					new CutsceneEvent { Type = CutsceneEvent.EventType.Transform, TransformEvent = lift },
					new CutsceneEvent { Type = CutsceneEvent.EventType.FunctionCall, FunctionCallEvent = new CutsceneFunctionCallEvent() },
					Toggle(lamp, "Pulsation", true)
				} } }
			};

			// What the screen would show of it, as log lines when a thing changes.
			Transform camT = cam.transform, crateT = crate.transform;
			// The probes capture these and update them on each call, so "moving" means moved since
			// the last LateUpdate.
			Vector3 camLast = camT.position, crateLast = crateT.position;
			CutsceneWatch watch = Root("Cutscene Watch", Vector3.zero).AddComponent<CutsceneWatch>();
			watch.Probes = new List<KeyValuePair<string, Func<string>>>
			{
				Probe("bars", () => CutsceneWatch.Bars(cutscene)),
				Probe("cube input", () => { GameObject p = GameObject.FindWithTag("Player"); return p == null ? "none" : p.GetComponent<PlayerMotor>().enabled ? "on" : "off"; }),
				Probe("camera controller", () => cam.GetComponent<CameraController>().enabled ? "on" : "off"),
				Probe("camera", () =>
				{
					bool moving = camT.position != camLast;
					camLast = camT.position;
					return cam.GetComponent<CameraController>().enabled ? "following the cube" : moving ? "moving" : "still at " + V(camT.position);
				}),
				Probe("BGM", () =>
				{
					GameObject b = GameObject.FindWithTag("BGM");
					AudioSource a = b != null ? b.GetComponent<AudioSource>() : null;
					BGMRepeater r = b != null ? b.GetComponent<BGMRepeater>() : null;
					return a == null || a.clip == null ? "no clip" : a.clip.name + (a.isPlaying ? " playing" : " stopped") + (r != null ? ", loop " + r.LoopBegin + "-" + r.LoopEnd + " s" : "");
				}),
				Probe("lamp Pulsation", () => pulse.enabled ? "on" : "off"),
				Probe("crate", () =>
				{
					bool moving = crateT.position != crateLast;
					crateLast = crateT.position;
					return "parent " + (crateT.parent != null ? crateT.parent.name : "none") + (moving ? ", moving" : ", at " + V(crateT.position) + " scale " + crateT.localScale.x.ToString("0.##"));
				}),
				Probe("bridge", () => bridge.collision ? "built" : bridge.renderer.sharedMaterial.GetFloat("_LerpFactor") > 0 ? "building" : "not built")
			};
		}

		static CutsceneEvent Toggle(GameObject target, string component, bool state)
		{
			// The component is named by a string, which has to match its class name, here
			// "Pulsation".
			return new CutsceneEvent { Type = CutsceneEvent.EventType.ToggleComponentEvent, ToggleComponentEvent = new CutsceneToggleComponentEvent { Object = target, ComponentName = component, State = state } };
		}

		static KeyValuePair<string, Func<string>> Probe(string label, Func<string> read)
		{
			return new KeyValuePair<string, Func<string>>(label, read);
		}

		static string V(Vector3 v)
		{
			return "(" + v.x.ToString("0.#") + ", " + v.y.ToString("0.#") + ", " + v.z.ToString("0.#") + ")";
		}

		// Logs "cutscene: <label> <value>" for each probe whose value changed this frame (after the coroutines ran; the
		// first frame only takes the values in).
		sealed class CutsceneWatch : MonoBehaviour
		{
			public List<KeyValuePair<string, Func<string>>> Probes;
			readonly Dictionary<string, string> last = new Dictionary<string, string>();

			void LateUpdate()
			{
				foreach (KeyValuePair<string, Func<string>> p in Probes)
				{
					string value = p.Value(), old;
					// A probe's first value is only stored; a log line needs an earlier value to
					// differ from.
					bool first = !last.TryGetValue(p.Key, out old);
					last[p.Key] = value;
					if (!first && old != value)
						Debug.Log("cutscene: " + p.Key + " " + value);
				}
			}

			// The widescreen bars the Cutscene draws in its OnGUI (private state of the game's class, read as a debugger would).
			static readonly FieldInfo draw = typeof(Cutscene).GetField("DrawWidescreenBoxes", BindingFlags.Instance | BindingFlags.NonPublic);
			static readonly FieldInfo progress = typeof(Cutscene).GetField("WidescreenProgress", BindingFlags.Instance | BindingFlags.NonPublic);

			public static string Bars(Cutscene c)
			{
				// These fields are found by name; if either is renamed, its FieldInfo is null and
				// this throws. Full bars are Screen.height / 8 each: 90 px on a 720 px screen.
				float p = (float)progress.GetValue(c);
				return !(bool)draw.GetValue(c) ? "off" : p >= 1 ? "full (" + Screen.height / 8 + " px each)" : "fading";
			}
		}
	}
}
