// Music and picture effects added to the start program's scenes; clips are tones (UnityHost.Assets), art is blank.
// Each music script sits in the one scene whose music it runs (on the object tagged BGM that the scripts look up):
//   Menu       BGMScheduler: a 3 s intro, then a 4 s loop; the Music setting mutes both (SetMute).
//   Level_1_1  BGMFader + BGMRepeater: started by the repeater if Music is on, fades in, loops 2..6 s of an 8 s clip; when
//              another scene loads it fades out and goes (a restart of the level keeps it playing). Also: the cube's landing
//              effects (ParticleSelfDestruct), the laser's billboard (Lazer), a Pulsation beacon, a CircleFX ring and a
//              SpriteAnimation sign over the track.
//   Level_1_2  the music box: AudioVisualization with its two sources (the music, the background images' track), the
//              cube's listener turned with the camera (AudioListenerRotator), the movie screen (MovieTextureScript, P) with
//              MobileBloom on the camera, and the boss-1 cannons (aim at the cube, barrels spin).
// A BGMRepeater restarts paused music and a BGMFader keeps its object (and an AudioVisualization's dead camera) alive into
// the next scene, so neither shares the music box. MusicStatus()/EffectsStatus() tell what is heard and seen, in a line each.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityHost;

public static partial class Scenes
{
	static AudioClip levelTheme, menuIntro, menuLoop, boxTheme, boxImages;
	static GameObject landingFX;

	/// <summary>
	/// Roots made since the last Done() are still inactive, so GameObject.FindWithTag would not see
	/// them; this looks only in that list and returns the first match, or null.
	/// </summary>
	static GameObject PendingTagged(string tag)
	{
		return pending.Find(g => g.tag == tag);
	}

	static void MenuMusic()
	{
		// The clips are made once and kept in static fields for later builds; the two menu clips
		// are always made together, so checking one covers both.
		if (menuIntro == null)
		{
			menuIntro = Assets.Tone("Menu Intro", 3, 330);
			menuLoop = Assets.Tone("Menu Loop", 4, 262);
		}
		// The scene's own BGM object is reused if it already made one; Need keeps a second
		// AudioSource from being added to it.
		GameObject bgm = PendingTagged("BGM") ?? Root("BGM", Vector3.zero, "BGM");
		Need<AudioSource>(bgm).volume = .8f;
		BGMScheduler scheduler = bgm.AddComponent<BGMScheduler>();
		scheduler.IntroClip = menuIntro;
		scheduler.LoopClip = menuLoop;
	}

	static void LevelMusic()
	{
		if (levelTheme == null)
			levelTheme = Assets.Tone("Level Theme", 8, 220);
		GameObject bgm = PendingTagged("BGM") ?? Root("BGM", Vector3.zero, "BGM");
		AudioSource music = Need<AudioSource>(bgm);
		music.clip = levelTheme;
		music.volume = .8f;
		music.playOnAwake = false; // the repeater starts it, if the Music setting is on
		BGMRepeater repeater = bgm.AddComponent<BGMRepeater>();
		// Seconds into the 8 s clip: it plays from 0, and each time it reaches 6 it goes back to
		// 2, so the 4 s between them repeat.
		repeater.LoopBegin = 2;
		repeater.LoopEnd = 6;
		BGMFader fader = bgm.AddComponent<BGMFader>();
		fader.VolumeFadeInSpeed = fader.VolumeFadeOutSpeed = .4f;

		// The cube's landing marks: one-shot particles that destroy themselves when done (a drop of 3 cells makes one).
		if (landingFX == null)
		{
			// The effect is built once and made a prefab; Prefab takes it out of the pending
			// roots, so it stays an inactive template and never wakes in the scene.
			landingFX = Root("LandingFX", Vector3.zero);
			ParticleSystem p = landingFX.AddComponent<ParticleSystem>();
			// It emits for .3 s at 30 a second (about 9 particles), each living .5 s, so one mark
			// is over about .8 s after it starts.
			p.loop = false;
			p.duration = .3f;
			p.startLifetime = .5f;
			p.emissionRate = 30;
			landingFX.AddComponent<ParticleSelfDestruct>();
			Prefab("Level_1_1/LandingFX", landingFX);
		}
		GameObject player = PendingTagged("Player");
		if (player != null)
		{
			PlayerController pc = player.GetComponent<PlayerController>();
			// Both the start and the end of a landing use the same effect.
			pc.BeginLandingFX = pc.LandingFX = landingFX;
		}
		GameObject socket = pending.Find(g => g.GetComponent<LazerSocket>() != null);
		if (socket != null)
			socket.transform.FindChild("Lazer").gameObject.AddComponent<Lazer>();

		GameObject beacon = Root("Beacon", new Vector3(0, 7, 8));
		Renderable(beacon);
		Pulsation pulse = beacon.AddComponent<Pulsation>();
		pulse.Colors = new[] { Color.cyan, new Color(0, 0, 1), Color.magenta };
		pulse.InterpolationDuration = .5f;
		GameObject ring = Root("Ring", new Vector3(0, .52f, 10));
		Renderable(ring);
		ring.AddComponent<CircleFX>();
		GameObject sign = Root("Sign", new Vector3(0, 6, 9));
		Renderable(sign);
		SpriteAnimation sprite = sign.AddComponent<SpriteAnimation>();
		// 8 cells at 4 fps: one pass of the sign every 2 s.
		sprite.totalCells = 8;
		sprite.fps = 4;
	}

	// The music box for the boss level (Level_1_2): its camera and cube must be made before this call.
	static void BoxMusic()
	{
		if (boxTheme == null)
		{
			// 93.75 Hz lies on bin 6 of a 256-band spectrum at 8 kHz: a steady value, so the camera moves when the music does.
			boxTheme = Assets.Tone("Music Box Theme", 64, 93.75f);
			boxImages = Assets.Tone("Background Images", 64, 440);
		}
		GameObject bgm = PendingTagged("BGM") ?? Root("BGM", Vector3.zero, "BGM");
		AudioSource music = Need<AudioSource>(bgm);
		music.clip = boxTheme;
		music.volume = .8f;
		music.loop = true;
		// It is added after Need made the music source, so the music stays the first AudioSource,
		// the one MusicStatus reads as the music.
		AudioSource images = bgm.AddComponent<AudioSource>();
		images.clip = boxImages;
		images.volume = .5f;
		images.loop = true;
		AudioVisualization vis = bgm.AddComponent<AudioVisualization>();
		vis.ScaleFactor = 20;
		vis.FOVFactor = 5;
		vis.CamOffsetScale = new Vector3(0, -.15f, -.15f);

		GameObject cam = PendingTagged("MainCamera");
		if (cam != null)
			Need<MobileBloom>(cam);
		GameObject player = PendingTagged("Player");
		if (player != null)
		{
			Need<AudioListener>(player);
			// A child tagged AudioListener carries the rotator; the AudioListener itself sits on
			// the cube.
			GameObject ears = Child(player, "Listener", Vector3.zero);
			ears.tag = "AudioListener";
			ears.AddComponent<AudioListenerRotator>();
		}

		GameObject screen = Root("Movie Screen", new Vector3(8.5f, 5, 18));
		screen.transform.localScale = new Vector3(8, 4.5f, 1);
		Renderable(screen).sharedMaterial.mainTexture = Assets.Movie("Music Video", 20);
		// The screen has a listener of its own; MusicStatus says "heard by the screen" while this
		// one is enabled, otherwise "the cube".
		screen.AddComponent<AudioListener>();
		screen.AddComponent<MovieTextureScript>();

		// At x 0 and 17 and z 17, the cannons sit over the far wall's two corner cells, one above
		// its top (the wall fills y 1..2).
		foreach (float x in new[] { 0f, 17f })
		{
			GameObject canon = Root("Boss_01 Canon", new Vector3(x, 3, 17));
			Renderable(canon);
			canon.AddComponent<Boss_01_CanonLookAt>();
			GameObject barrel = Child(canon, "Barrel", Vector3.forward * .5f);
			Renderable(barrel);
			barrel.AddComponent<Boss_01_CanonRotator>().RotationSpeed = new Vector3(0, 0, 270);
		}
	}

	// What the music does, in a line (null where no object is tagged BGM): each BGM object's clip, volume, state and time,
	// its loop points, fade, intro, second source; the spectrum value with the shader global and what it drives; the movie.
	public static string MusicStatus()
	{
		// Only roots are counted, so an object tagged BGM under another one is not listed as music
		// of its own.
		GameObject[] all = GameObject.FindGameObjectsWithTag("BGM").Where(g => g.transform.parent == null).ToArray();
		if (all.Length == 0)
			return null;
		List<string> parts = new List<string>();
		foreach (GameObject bgm in all)
		{
			AudioSource[] sources = bgm.GetComponents<AudioSource>();
			if (sources.Length == 0)
				continue;
			string line = "BGM " + Source(sources[0]);
			BGMRepeater repeater = bgm.GetComponent<BGMRepeater>();
			if (repeater != null)
				line += ", loop " + repeater.LoopBegin.ToString("0.#") + "-" + repeater.LoopEnd.ToString("0.#") + " s";
			BGMFader fader = bgm.GetComponent<BGMFader>();
			// The fader's flags are private fields read by name; if a field is renamed, GetField
			// gives null and Private throws.
			if (fader != null && (Private<bool>(fader, "fadeIn") || Private<bool>(fader, "fadeOut")))
				line += Private<bool>(fader, "fadeOut") ? ", fading out" : ", fading in";
			if (bgm.GetComponent<BGMScheduler>() != null)
			{
				Transform intro = bgm.transform.FindChild("BGMIntro");
				// While the BGMIntro child exists the intro counts as playing; once it is gone the
				// intro is reported as over.
				line += intro != null ? ", intro " + Source(intro.audio) : ", intro over";
			}
			// The numbering starts at 2, so the box's background-images source appears as "source
			// 2".
			for (int i = 1; i < sources.Length; i++)
				line += ", source " + (i + 1) + " " + Source(sources[i]);
			parts.Add(line);
			if (bgm.GetComponent<AudioVisualization>() != null && Camera.main != null)
			{
				CameraController cc = Camera.main.GetComponent<CameraController>();
				parts.Add("spectrum: _AUDIOSAMPLES[0] " + Render.GlobalMatrix("_AUDIOSAMPLES")[0].ToString("0.00") + ", background " + Rgb(Camera.main.backgroundColor)
					+ ", fog " + Rgb(RenderSettings.fogColor) + (cc != null ? ", camera FOV " + cc.FOV.ToString("0.0") + " offset " + Vec(cc.CameraOffset) : ""));
			}
		}
		MovieTextureScript movie = Object.FindObjectsOfType(typeof(MovieTextureScript)).FirstOrDefault() as MovieTextureScript;
		if (movie != null && Camera.main != null)
		{
			// The cast relies on the screen's main texture being the MovieTexture that BoxMusic
			// gives it.
			MovieTexture tex = (MovieTexture)movie.renderer.material.mainTexture;
			MobileBloom bloom = Camera.main.GetComponent<MobileBloom>();
			string hears = movie.GetComponent<AudioListener>().enabled ? "the screen" : "the cube";
			parts.Add("movie " + (tex.isPlaying ? "playing " + tex.position.ToString("0.0") + " s" : "paused") + ", bloom " + (bloom != null && bloom.enabled ? "on" : "off") + ", heard by " + hears);
		}
		AudioListenerRotator rotator = Object.FindObjectsOfType(typeof(AudioListenerRotator)).FirstOrDefault() as AudioListenerRotator;
		if (rotator != null && Camera.main != null)
		{
			Vector3 look = Camera.main.transform.forward;
			Transform carrier = rotator.transform.parent;
			parts.Add("listener turned " + Vector3.Angle(rotator.transform.forward, look).ToString("0") + "° from the camera"
				+ (carrier != null ? " (its carrier " + carrier.name + " " + Vector3.Angle(carrier.forward, look).ToString("0") + "°)" : ""));
		}
		parts.Add("setting " + (Settings.Music ? "on" : "off"));
		return "music: " + string.Join(" | ", parts);
	}

	static string Source(AudioSource a)
	{
		if (a == null || a.clip == null)
			return "(no clip)";
		// The checks run in this order: muted wins over waiting, waiting over playing; a source
		// that is not playing reads "paused" past 0 s and "stopped" at 0.
		string state = a.mute ? "muted" : a.Scheduled ? "waiting" : a.isPlaying ? "playing" : a.time > 0 ? "paused" : "stopped";
		return "\"" + a.clip.name + "\" vol " + a.volume.ToString("0.00") + " " + state + " " + a.time.ToString("0.0") + " s";
	}

	// The effects on view, in a line (null if none): the cube's light and mood, pulsing/animated/ring objects, one-shot
	// particle effects alive, the laser billboard's turn to the camera, the boss-1 cannons' aim and spin.
	public static string EffectsStatus()
	{
		List<string> parts = new List<string>();
		GameObject go = GameObject.FindWithTag("Player");
		PlayerController pc = go != null ? go.GetComponent<PlayerController>() : null;
		if (pc != null && pc.Sphere != null)
		{
			Light l = pc.Sphere.light;
			// Angry outranks asleep, which outranks seesaw, which outranks idle.
			string mood = pc.Angry ? "angry" : pc.Sleep ? "asleep" : pc.Seesaw ? "idle (seesaw)" : pc.Idle ? "idle" : "awake";
			parts.Add("cube light " + Rgb(l.color) + " intensity " + l.intensity.ToString("0.0") + " range " + l.range.ToString("0.0") + ", " + mood);
		}
		foreach (Pulsation p in Object.FindObjectsOfType(typeof(Pulsation)))
			if (p.enabled)
				parts.Add(p.name + " " + Rgb(p.renderer.material.color));
		foreach (CircleFX c in Object.FindObjectsOfType(typeof(CircleFX)))
		{
			Vector4 size, radius;
			// TryGetValue leaves a zero vector when the property is unset, so a missing one prints
			// (0, 0, 0); Vec prints x, y and z only, since w is dropped when the Vector4 becomes a
			// Vector3.
			c.renderer.material.vectors.TryGetValue("_Size", out size);
			c.renderer.material.vectors.TryGetValue("_Radius", out radius);
			parts.Add(c.name + " circle size " + Vec(size) + " radius " + Vec(radius));
		}
		foreach (SpriteAnimation s in Object.FindObjectsOfType(typeof(SpriteAnimation)))
		{
			Vector2 offset;
			s.renderer.material.offsets.TryGetValue("_MainTex", out offset);
			parts.Add(s.name + " sprite cell (" + offset.x.ToString("0.##") + ", " + offset.y.ToString("0.##") + ")");
		}
		int alive = Object.FindObjectsOfType(typeof(ParticleSelfDestruct)).Length;
		if (alive > 0)
			parts.Add(alive + " one-shot effect" + (alive > 1 ? "s" : "") + " alive");
		foreach (Lazer z in Object.FindObjectsOfType(typeof(Lazer)))
			if (Camera.main != null)
			{
				Vector3 toCam = Camera.main.transform.position - z.transform.position, f = z.transform.forward;
				// The part of toCam along the laser's forward is taken off, so the angle lies in
				// the plane the billboard turns in: 0° means its up faces the camera.
				toCam -= Vector3.Dot(toCam, f) * f;
				parts.Add("laser billboard " + Vector3.Angle(z.transform.up, toCam).ToString("0") + "° off the camera");
			}
		GameObject target = GameObject.FindWithTag("Player");
		foreach (Boss_01_CanonLookAt c in Object.FindObjectsOfType(typeof(Boss_01_CanonLookAt)))
			if (target != null)
			{
				string line = "canon aims " + Vector3.Angle(c.transform.forward, target.transform.position - c.transform.position).ToString("0") + "° off the cube";
				Boss_01_CanonRotator barrel = c.GetComponentsInChildren<Boss_01_CanonRotator>().FirstOrDefault();
				if (barrel != null)
					line += ", barrel at " + barrel.transform.localRotation.eulerAngles.z.ToString("0") + "°";
				parts.Add(line);
			}
		return parts.Count == 0 ? null : "fx: " + string.Join(" | ", parts);
	}

	static T Private<T>(object o, string field)
	{
		// The field is found on the object's runtime type; if no such private instance field
		// exists, GetField gives null and the call throws.
		return (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
	}

	static string Vec(Vector3 v)
	{
		return "(" + v.x.ToString("0.##") + ", " + v.y.ToString("0.##") + ", " + v.z.ToString("0.##") + ")";
	}

	static string Rgb(Color c)
	{
		return "(" + c.r.ToString("0.##") + ", " + c.g.ToString("0.##") + ", " + c.b.ToString("0.##") + ")";
	}
}
