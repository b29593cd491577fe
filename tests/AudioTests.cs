// The music and picture effects on the scenes the start program builds: the level's fading and looping
// music, the menu's intro then loop, the Music setting, the boss level's music box (spectrum, movie), a one-shot effect.
using System.Linq;
using UnityEngine;
using UnityHost;
using Xunit;

[Collection("Engine")]
public class AudioTests
{
	/// <summary>
	/// Picks the top-level BGM object and skips any BGM-tagged object that has a parent. First
	/// throws when there is none, so a scene without its music fails at once.
	/// </summary>
	static GameObject Bgm()
	{
		return GameObject.FindGameObjectsWithTag("BGM").First(g => g.transform.parent == null);
	}

	[Fact]
	public void FaderFadesInToItsTargetThenOutAndGoesWhenAnotherSceneLoads()
	{
		Engine.Load("Level_1_1", 1);
		AudioSource music = Bgm().audio;
		// The fade starts from silence. After 60 frames the volume is part way, between .3 and .5,
		// and 90 frames later it sits exactly on the .8 target, not past it.
		Assert.Equal(0f, music.volume);
		Host.Step(60);
		Assert.InRange(music.volume, .3f, .5f);
		Host.Step(90);
		Assert.Equal(.8f, music.volume);

		// A fade-in marked instant ends at once on the target volume (not 1); an ended fade leaves the volume alone.
		Engine.Load("Level_1_1", 1);
		music = Bgm().audio;
		Bgm().GetComponent<BGMFader>().FadeInInstant = true;
		Host.Step(2);
		Assert.Equal(.8f, music.volume);
		music.volume = .5f;
		Host.Step(10);
		Assert.Equal(.5f, music.volume);

		// The reference is kept across the scene change. A volume below the .5 set above shows the
		// fade-out has begun, and the later old == null counts on a destroyed object comparing
		// equal to null.
		GameObject old = Bgm();
		Host.LoadScene("Menu");
		Host.Step(30);
		Assert.True(old != null && old.audio.volume < .5f);
		Host.Step(120);
		Assert.True(old == null);
		Assert.Equal("Menu Loop", Bgm().audio.clip.name);
	}

	[Fact]
	public void RepeaterJumpsBackToTheLoopStartAtTheLoopEnd()
	{
		Engine.Load("Level_1_1", 1);
		Settings.Init();
		AudioSource music = Bgm().audio;
		float last = 0f, jumpedFrom = -1f, jumpedTo = -1f;
		// A drop in music.time from one frame to the next marks the jump back. The loop stops at
		// the first such drop, or after 600 frames.
		for (int i = 0; i < 600 && jumpedFrom < 0; i++)
		{
			Host.Step();
			if (music.time < last)
			{
				jumpedFrom = last;
				jumpedTo = music.time;
			}
			last = music.time;
		}
		// The ranges leave a frame's slack around a loop end near 6 s and a loop start near 2 s.
		Assert.InRange(jumpedFrom, 5.9f, 6.02f);
		Assert.InRange(jumpedTo, 2f, 2.05f);
		Assert.True(music.isPlaying);
	}

	[Fact]
	public void SchedulerPlaysTheIntroThenTheLoop()
	{
		Engine.Load("Menu", 30);
		AudioSource loop = Bgm().audio;
		AudioSource intro = Bgm().transform.FindChild("BGMIntro").audio;
		Assert.Equal("Menu Intro", intro.clip.name);
		// Thirty frames in, only the intro has advanced, and the loop source still waits at time
		// 0.
		Assert.True(intro.isPlaying && intro.time > 0f);
		Assert.Equal(0f, loop.time);
		Host.Step(180);
		// The intro's destroyed source compares equal to null and the loop is playing; 300 more
		// frames check that it keeps playing.
		Assert.True(intro == null);
		Assert.Equal("Menu Loop", loop.clip.name);
		Assert.True(loop.isPlaying && loop.time > 0f);
		Host.Step(300);
		Assert.True(loop.isPlaying);
	}

	[Fact]
	public void MusicSettingMutesTheMusic()
	{
		Engine.Load("Menu", 30);
		GameObject bgm = Bgm();
		Settings.Music = false;
		Assert.True(bgm.audio.mute && bgm.transform.FindChild("BGMIntro").audio.mute);
		Settings.Music = true;
		Assert.False(bgm.audio.mute);

		// In a level: the pause menu's settings.
		Engine.Load("Level_1_1", 60);
		Settings.Init();
		Host.KeyDown(KeyCode.Escape);
		Host.Step(1);
		Host.KeyUp(KeyCode.Escape);
		Host.Step(30);
		Assert.True(Host.ClickGui("Settings"));
		Host.Step(2);
		Assert.True(Host.ClickGui("Music: On"));
		Host.Step(2);
		Assert.True(Bgm().audio.mute);
		// GetFloat falls back to 1, so a 0 here can only come from the setting having been saved
		// as off.
		Assert.Equal(0f, PlayerPrefs.GetFloat("Settings_Music", 1));
	}

	[Fact]
	public void SpectrumReachesTheShaderGlobalAndTheCamera()
	{
		Engine.Load("Level_1_2", 60);
		CameraController cam = Camera.main.GetComponent<CameraController>();
		// While the music plays, the first sample lies between 1 and 3 and widens the camera's
		// view to 65 to 75 degrees.
		float value = Render.GlobalMatrix("_AUDIOSAMPLES")[0];
		Assert.InRange(value, 1f, 3f);
		Assert.InRange(cam.FOV, 65f, 75f);
		Color back = Camera.main.backgroundColor;
		Assert.True(back.r + back.g + back.b > 0f);
		Transform listener = GameObject.FindWithTag("AudioListener").transform;
		Assert.True(Vector3.Angle(listener.forward, Camera.main.transform.forward) < .01f);

		// The music paused, the value dies down and the camera returns to its view.
		Bgm().audio.Pause();
		Host.Step(30);
		// Thirty frames after the pause, the sample is exactly 0 and the view is back near 60
		// degrees.
		Assert.Equal(0f, Render.GlobalMatrix("_AUDIOSAMPLES")[0]);
		Assert.InRange(cam.FOV, 59f, 61f);
	}

	[Fact]
	public void PPlaysTheMovieInsteadOfTheMusicAndBack()
	{
		Engine.Load("Level_1_2", 30);
		AudioSource music = Bgm().audio;
		MobileBloom bloom = Camera.main.GetComponent<MobileBloom>();
		Engine.Hold(KeyCode.P, 1);
		Host.Step(30);
		Assert.False(music.isPlaying);
		Assert.False(bloom.enabled);
		Assert.True(GameObject.Find("Movie Screen").GetComponent<AudioListener>().enabled);
		Assert.False(GameObject.FindWithTag("Player").GetComponent<AudioListener>().enabled);
		// This is the music time at the stop; a time past it after the second press shows that the
		// music plays on again.
		float at = music.time;
		Engine.Hold(KeyCode.P, 1);
		Host.Step(30);
		Assert.True(music.isPlaying && music.time > at);
		Assert.True(bloom.enabled);

		// a screen that found no cube (nothing tagged Player at its start) plays and stops all the same
		GameObject player = GameObject.FindWithTag("Player");
		// The player is untagged only while the new screen starts, so that screen alone finds no
		// Player; the tag is back before P is pressed.
		player.tag = "Untagged";
		GameObject screen = Scenes.Root("Second Screen", Vector3.zero);
		Scenes.Renderable(screen).sharedMaterial.mainTexture = Assets.Movie("Second Video", 20);
		screen.AddComponent<AudioListener>();
		screen.AddComponent<MovieTextureScript>();
		Scenes.Done();
		Host.Step(1);
		player.tag = "Player";
		// Only log lines written from here on are checked, so earlier output can't fail the
		// assertion.
		int logged = Host.Log.Count;
		Engine.Hold(KeyCode.P, 1);
		Engine.Hold(KeyCode.P, 1);
		Assert.DoesNotContain(Host.Log.Skip(logged), l => l.StartsWith("exception"));
	}

	[Fact]
	public void LandingEffectDestroysItselfWhenDone()
	{
		Engine.Load("Level_1_1", 60);
		PlayerController player = GameObject.FindWithTag("Player").GetComponent<PlayerController>();
		Host.KeyDown(KeyCode.UpArrow);
		GameObject fx = null;
		// Up is held until a ParticleSelfDestruct object exists, or for at most 600 frames.
		for (int i = 0; i < 600 && fx == null; i++)
		{
			Host.Step();
			fx = Object.FindObjectsOfType(typeof(ParticleSelfDestruct)).Select(p => ((Component)p).gameObject).FirstOrDefault();
		}
		Host.KeyUp(KeyCode.UpArrow);
		Assert.NotNull(fx);
		// The cube is at height 1 (to one decimal place) and the effect is still alive; 60 frames
		// later it has destroyed itself.
		Assert.Equal(1f, player.transform.position.y, 1);
		Assert.True(fx.particleSystem.IsAlive());
		Host.Step(60);
		Assert.True(fx == null);
	}
}
