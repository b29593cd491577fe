using UnityEngine;

/// <summary>
/// Repeating the background music.
/// If once the game loads, it runs the full clip of background music.
/// </summary>
public class BGMRepeater : MonoBehaviour
{
	/// <summary>
	/// sec. of repeat start
	/// </summary>
	public float LoopBegin= 0;
	/// <summary>
	/// sec. of repeat end
	/// </summary>
	public float LoopEnd= 0;


	/// <summary>
	/// Initial Setting
	/// If loopEnd is not after loopBegin, Loop End Position is equal to clip's end time.
	/// </summary>
	void Start ()
	{
		// This includes the default 0/0, which then loops the whole clip.
		if(LoopEnd <= LoopBegin){
			LoopEnd = audio.clip.length;
		}
	}

	/// <summary>
	/// Repeating the clip between loopBegin and loopEnd
	/// </summary>
	void Update ()
	{
		if(!Settings.Music) return;

		if(LoopEnd ==0) return;

		// The clip-length test covers a LoopEnd set past the clip's end.
		if (audio.time >= LoopEnd || audio.time >= audio.clip.length) {
			audio.time = LoopBegin;
		}
		
		// Restarts after the clip stops, or after music is switched back on.
		if (!audio.isPlaying) {
			audio.Play ();
		}
	}
}
