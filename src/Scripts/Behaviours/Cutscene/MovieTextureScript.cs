using UnityEngine;

/// <summary>
/// For Music Movie Texture Mesh.
/// Pauses Music when play Movie Texture and controls how it executes.
/// </summary>
public class MovieTextureScript : MonoBehaviour {

	MovieTexture Movie;
	AudioSource BGM;

	AudioListener Listener;
	AudioListener OwnListener;
	MobileBloom Bloom;

	void Awake(){
		OwnListener = GetComponent<AudioListener>();
		// Off at start so only one AudioListener is active.
		OwnListener.enabled = false;
	}

	// Use this for initialization
	void Start () {
		Bloom = Camera.main.GetComponent<MobileBloom>();

		Movie = renderer.material.mainTexture as MovieTexture;
		BGM = GameObject.FindWithTag("BGM").audio;
		GameObject Player = GameObject.FindWithTag("Player");
		if (Player) {
			Listener = Player.GetComponent<AudioListener>();
		}
		// Paused so the first P press starts from the music-only state.
		Movie.Pause();
	}
	
	// Update is called once per frame
	void Update () {
		if (Input.GetKeyDown (KeyCode.P)) {
			// The movie starts only while music plays and the movie doesn't. Any other state
			// restores music, Bloom and the player's listener.
			if(!Movie.isPlaying && BGM.isPlaying){ // when play Movie Texture
				Bloom.enabled = false;
				if (Listener) Listener.enabled = false;
				// The listener swaps to this object while the movie plays.
				OwnListener.enabled = true;
				BGM.Pause (); // music pause
				Movie.Play ();
			} else { // when playing only music
				Bloom.enabled = true;
				if (Listener) Listener.enabled = true;
				OwnListener.enabled = false;
				BGM.Play ();
				Movie.Pause ();
			}
		}
	}
}
