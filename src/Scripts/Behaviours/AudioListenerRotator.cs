using UnityEngine;

/// <summary>
/// Synchronize Listener Object with Camera.
/// </summary>
public class AudioListenerRotator : MonoBehaviour
{

	/// <summary>
	/// Runs after every Update, so the camera has already turned this frame. Only the rotation is
	/// copied; the position stays put.
	/// </summary>
	void LateUpdate ()
	{
		// Object's forward is same to Camera's forward.
		transform.forward = Camera.main.transform.forward;
	}
}
