using UnityEngine;
/// <summary>
/// Fade-in and Fade-out of Object with Audio Source Component.
/// It runs once when the level was loaded.
/// </summary>
public class BGMFader : MonoBehaviour
{
	/// <summary>
	/// volume touches zero instantly when true
	/// </summary>
	public bool FadeOutInstant = false;
	/// <summary>
	/// if true, volume jumps to full instantly without fade-in
	/// </summary>
	public bool FadeInInstant = false;
	/// <summary>
	/// How fast the volume fades out per second.
	/// </summary>
	public float VolumeFadeOutSpeed = 0.1f;
	/// <summary>
	/// How fast the volume fades in per second.
	/// </summary>
	public float VolumeFadeInSpeed = 0.1f;

	private bool isInitialized;
	private bool fadeOut;
	private bool fadeIn;
	private float targetVolume;
	private int levelIndex;
	private float lastTime;

	void Start ()
	{
		// get level's setting id
		levelIndex = Application.loadedLevel;

		// create array with all BGMFaders in scene
		BGMFader[] AudioControllers = (BGMFader[])FindObjectsOfType (typeof(BGMFader));

		// check if another audio controller exists and if so destoy yourself
		// eg. scene cut/loads
		foreach (BGMFader controller in AudioControllers) {
			// Only a fader from the same level counts as a duplicate. One from another level is
			// left to fade itself out.
			if (controller != this && levelIndex == controller.levelIndex) {
				Destroy (gameObject);
				return;
			}
		}

		// unparent all kids and make this game object persistent
		transform.parent = null;
		// DontDestroyOnLoad only keeps root objects, hence the unparent above.
		DontDestroyOnLoad (gameObject);

		// ignore listener volume and make sure volume is at 0
		audio.ignoreListenerVolume = true;

		// set a bool for fade transition call
		fadeIn = true;
		// The Inspector volume becomes the fade-in target.
		targetVolume = audio.volume;
		audio.volume = 0;

		// also silence the first child's audio source
		if (0 < transform.childCount) {
			// The first child needs an AudioSource; it follows this volume throughout.
			transform.GetChild (0).audio.volume = 0;
		}
	}

	void OnLevelWasLoaded ()
	{
		// run volume fade out when a new level is loaded
		if (isInitialized) {
			// Reloading the same level keeps the music playing.
			if (Application.loadedLevel != levelIndex) {
				fadeOut = true;
				lastTime = Time.realtimeSinceStartup;
			}
		}
	}

	void FixedUpdate ()
	{
		// make sure oncompleted doesnt run until initiation is complete
		if (!isInitialized) {
			// Resetting the clock on the first step makes deltaTime start at 0, not at time since
			// startup.
			lastTime = Time.realtimeSinceStartup;
		}
		isInitialized = true;

		// Unscaled time, so Time.timeScale doesn't change fade speed. For example, 0.1 per second
		// takes 10 s from full volume.
		float deltaTime = Time.realtimeSinceStartup - lastTime;
		lastTime = Time.realtimeSinceStartup;

		if (fadeOut) { // during fade out,
			// adjust volume until 0
			float volume = audio.volume;
			volume = FadeOutInstant ? 0 : Mathf.Clamp (volume - VolumeFadeOutSpeed * deltaTime, 0, targetVolume);
			audio.volume = volume;

			if (transform.childCount > 0) {
				transform.GetChild (0).audio.volume = volume;
			}

			// Clamp returns exactly 0 at the bound, so the exact comparison holds.
			if (audio.volume == 0) {
				fadeOut = false; // disables volume fader
				Destroy (gameObject);
			}
		} else if (fadeIn) { // during fade in,
			// adjust volume to target volume
			float volume = audio.volume;
			volume = FadeInInstant ? targetVolume : Mathf.Clamp (volume + VolumeFadeInSpeed * deltaTime, 0, targetVolume);
			audio.volume = volume;

			if (transform.childCount > 0) {
				transform.GetChild (0).audio.volume = volume;
			}

			// Clamp returns exactly targetVolume at the bound.
			if (audio.volume == targetVolume) {
				fadeIn = false;
			}
		}
	}
}
