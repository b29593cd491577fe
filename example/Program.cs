// The start: does Unity's part for the game's scripts on the stand-in engine (stubs/UnityEngine).
// Builds the scenes in code, loads "Menu" (or the scene named on the command line), runs frames and
// reads typed commands on stdin, printing what the game shows.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityHost;

public static class Program
{
	public static int Main(string[] args)
	{
		Scenes.Register();
		// The first argument names the scene to load; with no argument the game starts at "Menu".
		Host.LoadScene(args.Length > 0 ? args[0] : "Menu");
		// Steps one frame before the first print, so the state shown is the state after that
		// frame.
		Host.Step(1);
		Print();
		string line;
		// Stops when the game sets Host.Quit or when stdin ends, which lets a piped command file
		// run to its end.
		while (!Host.Quit && (line = Console.ReadLine()) != null)
		{
			line = line.Trim();
			// Blank lines and lines starting with "#" are skipped, so command files can hold
			// comments.
			if (line == "" || line.StartsWith("#"))
				continue;
			Console.WriteLine("> " + line);
			if (!Run(line))
				break;
			Print();
		}
		Console.WriteLine("bye");
		return 0;
	}

	// hold <Key>[+<Key>] [frames] | press <Key> | run [frames] | live [seconds] | click <GUI text or object name> | drag <dx> <dy> | show | quit
	public static bool Run(string line)
	{
		// Splits into at most two parts, so the argument of "click" keeps its spaces.
		string[] w = line.Split(new[] { ' ' }, 2);
		string arg = w.Length > 1 ? w[1].Trim() : "";
		switch (w[0])
		{
			case "quit": return false;
			case "show": return true;
			case "run": Host.Step(Count(arg, 1)); return true;
			// The game's pace is about 60 frames a second with a 16 ms sleep each, so "live 2"
			// runs 120 frames and no argument runs 600.
			case "live":
				// frames at the game's own pace, e.g. while a browser or curl talks to the property server
				for (int i = Count(arg, 10) * 60; i > 0; i--)
				{
					Host.Step(1);
					System.Threading.Thread.Sleep(16);
				}
				return true;
			case "press": Hold(arg, 1); return true;
			case "hold":
				string[] a = arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				Hold(a.Length > 0 ? a[0] : "", a.Length > 1 ? Count(a[1], 30) : 30);
				return true;
			case "click":
				if (!Host.ClickGui(arg))
				{
					GameObject target = GameObject.Find(arg);
					if (target == null)
						Console.WriteLine("nothing to click: " + arg);
					else
						Host.ClickObject(target);
				}
				// Two frames pass after a click so its effect shows in the next print.
				Host.Step(2);
				return true;
			case "drag":
				string[] d = arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				float dx, dy;
				if (d.Length == 2 && float.TryParse(d[0], out dx) && float.TryParse(d[1], out dy))
					Host.Drag(dx, dy, 10);
				else
					Console.WriteLine("drag needs two numbers: drag <dx> <dy>");
				return true;
			default:
				Console.WriteLine("commands: hold <Key>[+<Key>] [frames], press <Key>, run [frames], live [seconds], click <text|object>, drag <dx> <dy>, show, quit");
				return true;
		}
	}

	static int Count(string s, int fallback)
	{
		int n;
		return int.TryParse(s, out n) ? n : fallback;
	}

	static void Hold(string keys, int frames)
	{
		List<KeyCode> codes = new List<KeyCode>();
		foreach (string k in keys.Split('+'))
		{
			KeyCode code;
			// Enum.TryParse accepts any integer as a KeyCode, so "300" would parse; numeric names
			// are rejected to allow only real key names.
			if (!Enum.TryParse(k, true, out code) || int.TryParse(k, out _))
			{
				Console.WriteLine("no such key: \"" + k + "\" (Unity KeyCode names: UpArrow, Escape, P, ...)");
				// One unknown name drops the whole command, and no key goes down.
				return;
			}
			codes.Add(code);
		}
		foreach (KeyCode k in codes)
			Host.KeyDown(k);
		// Holds for at least one frame, even when the frame count is 0 or negative.
		Host.Step(Math.Max(frames, 1));
		foreach (KeyCode k in codes)
			Host.KeyUp(k);
		// One more frame after release, so scripts see the key go up.
		Host.Step(1);
	}

	/// <summary>
	/// Index of the next Host.Log entry to print, so each log line is printed once across all
	/// prints.
	/// </summary>
	static int logShown;

	public static void Print()
	{
		Console.WriteLine("scene: " + Application.loadedLevelName + "  time: " + Time.time.ToString("F2") + (Time.timeScale == 0 ? " (paused)" : ""));
		GameObject player = GameObject.FindWithTag("Player");
		PlayerController pc = player != null ? player.GetComponent<PlayerController>() : null;
		if (pc != null)
			Console.WriteLine("cube: cell " + Cell(player.transform.position) + "  phase " + pc.Phase + "  hp " + pc.HitPoints + "/" + pc.MaxHitPoints);
		foreach (string status in new[] { Scenes.MenuStatus(), Scenes.BossStatus(), Scenes.MusicStatus(), Scenes.EffectsStatus() })
			if (status != null)
				Console.WriteLine(status);
		if (Host.GuiTexts.Count > 0)
			Console.WriteLine("gui: " + string.Join(" | ", Host.GuiTexts.Distinct()));
		for (; logShown < Host.Log.Count; logShown++)
			Console.WriteLine("log: " + Host.Log[logShown]);
	}

	public static string Cell(Vector3 p)
	{
		return "(" + Mathf.RoundToInt(p.x) + ", " + Mathf.RoundToInt(p.y) + ", " + Mathf.RoundToInt(p.z) + ")";
	}
}
