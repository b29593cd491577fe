/*
 * Plays an intro clip once, then loops the main clip without a gap. Start sets this source to loop
 * the loop clip and builds a child "BGMIntro" source for the intro. The first LateUpdate with
 * music on schedules both, and once the intro stops its object is destroyed and this component
 * disables itself.
 */
using UnityEngine;

/// <summary>
/// Schedules playing audio sources
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class BGMScheduler : MonoBehaviour {
	
	public AudioClip IntroClip;
	public AudioClip LoopClip;
	
	private AudioSource introSource;
	private bool isStarting = true;
	
	void Start() {
		audio.clip = LoopClip;
		audio.loop = true;
		
		GameObject go = new GameObject("BGMIntro");
		go.tag = "BGM";
		go.transform.parent = transform;
		introSource = go.AddComponent<AudioSource>();
		introSource.playOnAwake = false;
		introSource.loop = false;
		introSource.ignoreListenerVolume = true;
		introSource.volume = audio.volume;
		introSource.clip = IntroClip;
	}
	
	void LateUpdate() {
		if(!Settings.Music) return;
		
		if (isStarting) {
			// Both starts are set on the DSP clock, 0.3 s ahead, so the loop begins where the
			// intro ends. For example, with a 5 s intro at dspTime 100, the intro plays from 100.3
			// to 105.3 and the loop starts at 105.3.
			double startTime = AudioSettings.dspTime + 0.3;
						
			introSource.PlayScheduled(startTime);
			introSource.SetScheduledEndTime(startTime + IntroClip.length);
			audio.PlayScheduled(startTime + IntroClip.length);
						
			isStarting = false;
		}
		
		if (introSource && !introSource.isPlaying) {
			Destroy(introSource.gameObject);
			introSource = null;
			this.enabled = false;
		}
	}

	public void SetMute(bool mute){
		audio.mute = mute;
		if(introSource){
			introSource.mute = mute;
		}
	}
}
