using UnityEngine;

/// <summary>
/// A static utility class wrapper around the game's settings save data (though PlayerPrefs directly).
/// Written purely to reduce code duplication throughout the game; some methods should likely throw completely
/// outside the class now.
/// </summary>
public static class Settings
{
	private const string brightnessString = "Settings_Brightness";
	private const string soundFxString = "Settings_SFX";
	private const string musicString = "Settings_Music";
	private const string aaString = "Settings_AA";

	private static bool sfx;
	private static bool music;
	private static int antiAliasing;


	// Loads settings and applies them.
	public static void Init()
	{
		// Reload and reinitialise audiolistener and AA states from file.
		sfx = PlayerPrefs.GetFloat(soundFxString, 1) > 0;
		music = PlayerPrefs.GetFloat(musicString, 1) > 0;
		antiAliasing = PlayerPrefs.GetInt(aaString, 0);
		
		SoundFx = sfx;
		// Reassigning through the getter writes 2 or 0 back and saves it, so a stored 4 becomes 2.
		AntiAliasing = AntiAliasing;
	}


	/// <summary>
	/// Convenience method that applies then saves out settings.
	/// </summary>
	public static void SaveAll()
	{
		Music = music;
		SoundFx = sfx;
		AntiAliasing = AntiAliasing;
	}
	#region Properties
	public static bool SoundFx
	{
		get { return sfx; } 
		set 
		{ 
			sfx = value;
			// Sets the global listener volume and stores the same 1 or 0.
			PlayerPrefs.SetFloat(soundFxString, AudioListener.volume = value ? 1 : 0);
			PlayerPrefs.Save();
		}
	}

	public static bool Music
	{
		get { return music; }
		set
		{
			music = value;
			float desiredVolume = value ? 1 : 0;
			GameObject bgm = GameObject.FindWithTag("BGM");
			if (bgm != null)
			{
				BGMScheduler schedule = bgm.GetComponent<BGMScheduler>();
				if (schedule)
				{
					schedule.SetMute(!music);
				}
				else
				{
					bgm.audio.mute = !music;
				}
			}
			PlayerPrefs.SetFloat(musicString, desiredVolume);
			PlayerPrefs.Save();
		}
	}

	public static bool AntiAliasing
	{
		get { return antiAliasing > 0; } 
		// True is stored as 2 and false as 0.
		set { antiAliasing = value ? 2 : 0; PlayerPrefs.SetInt(aaString, antiAliasing); PlayerPrefs.Save(); }
		// AA is handled by ImageEffectBase initialiser, so is updated at start of frame, OK.
	}
	#endregion
}
