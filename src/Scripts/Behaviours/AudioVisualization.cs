using UnityEngine;

/// <summary>
/// Kind of Cinema Music Box.
/// But Processed with background color and camera FOV and color of nearby objects.
/// </summary>
[RequireComponent (typeof(AudioSource))]
public class AudioVisualization : MonoBehaviour
{
	/// <summary>
	/// Spectrum Visualization Button.
	/// </summary>
	public bool ShowSpectrum = false;
	/// <summary>
	/// Sample index of start.
	/// </summary>
	public int BeginSample = 0;
	/// <summary>
	/// Sample index of end.
	/// </summary>
	public int EndSample = 10;
	/// <summary>
	/// Total sample count of the spectrum.
	/// </summary>
	public int SampleCount = 256;
	/// <summary>
	/// Spectrum Scale Factor
	/// </summary>
	public float ScaleFactor = 5;
	/// <summary>
	/// Spectrum Sensitivity
	/// </summary>
	public float Speed = 10;
	/// <summary>
	/// How much Camera FOV spread (hand-adjustable value)
	/// </summary>
	public float FOVFactor = 10;
	/// <summary>
	/// How much Camera is zoomed in (vector3)
	/// </summary>
	public Vector3 CamOffsetScale = new Vector3(-0.25f, -1, -0.25f);

	CameraController CController;
	Vector3 CamOffset; // Camera's original Offset value.

	public float AudioTime; // Real audio times of playing (second)
	float LastAudioTime; // prev. audiotime

	float[] Samples;
	Matrix4x4 OutputMat = new Matrix4x4();

	void Awake ()
	{
		// Sized once here, so later changes to SampleCount don't resize it. GetSpectrumData needs
		// a power of two from 64 to 8192.
		Samples = new float[SampleCount];
	}
	
	void Start ()
	{
		AudioSource[] Sources = GetComponents<AudioSource>();
		if(Sources.Length > 1)
		{
			Sources[0].time = 40.3f; // BGM
			Sources[1].time = 40.0f; // Background Images
		}

		// Both start equal, so the first Update reads playback instead of seeking.
		LastAudioTime = AudioTime = audio.time;

		CController = Camera.main.GetComponent<CameraController>();
		// Captured once, so every later offset is computed from this base and never compounds.
		CamOffset = CController.CameraOffset;

	}

	/// <summary>
	/// Change the current part of the sample to the specified value.
	/// Output the values as a matrix
	/// </summary>
	void Update ()
	{

		// A change to AudioTime from outside seeks the clip. Otherwise AudioTime mirrors playback.
		if (LastAudioTime != AudioTime) // when audio time manipulated
		{
			audio.time = LastAudioTime = AudioTime;
		}
		else
		{
			LastAudioTime = AudioTime = audio.time;
		}

		audio.GetSpectrumData (Samples, 0, FFTWindow.Rectangular);

		float value = 0;

		EndSample = Mathf.Clamp (EndSample, 0, SampleCount);
		// Keeps 0 <= BeginSample <= EndSample <= SampleCount, so the loop stays inside Samples.
		BeginSample = Mathf.Clamp (BeginSample, 0, EndSample);

		// Sum of Spectrum Value
		for (int i = BeginSample; i < EndSample; i++) {
			value += Samples [i];
		}
		// Band average times ScaleFactor. For example, a sum of 0.6 over 10 bins with factor 5
		// gives 0.3, which the next check zeroes.
		value *= ScaleFactor / (EndSample - BeginSample);

		if (value < 1) {
			value = 0;
		}

		// The matrix is a 16-slot history with slot 0 newest. Copying downward from 15 drops the
		// oldest; copying upward would smear slot 0 everywhere.
		for (int i=15; i>0; i--) {
			OutputMat[i] = OutputMat[i - 1];
		}

		// Slot 0 still holds last frame's level here, so this is the frame-to-frame jump.
		float DiffValue = Mathf.Abs (OutputMat [0] - value);
		if (DiffValue < 0.1f) { // if the difference is small
			OutputMat [0] = value;
		} else if (value > OutputMat [0]) { // smoothing while increasing the value
			// Moves at Speed per second. For example, Speed 10 at 60 fps gives about 0.17 per
			// frame.
			OutputMat [0] += Time.deltaTime * Speed;
		} else if (value < OutputMat [0]) { // smoothing while decreasing the value
			OutputMat [0] -= Time.deltaTime * Speed;
		}

		Shader.SetGlobalMatrix ("_AUDIOSAMPLES", OutputMat);

		if (ShowSpectrum) {
			for (int i = 0; i < SampleCount; i++) {
				Vector3 Start = Vector3.up * 5 + Vector3.right * (float)i / SampleCount * 1000;
				Vector3 End = Start + Vector3.up * Samples [i] * 10 * ScaleFactor;

				if (i >= BeginSample && i < EndSample) {
					Debug.DrawLine (Start, End, Color.red);
				} else {
					Debug.DrawLine (Start, End);
				}
			}
		}

		// Background Color, Fog Color are same.
		Color CurrentColor = new Color (Mathf.PingPong (Time.time / 4, 1), Mathf.PingPong (Time.time / 2, 1), Mathf.PingPong (Time.time, 1)) * OutputMat[0];
		// Channels cycle every 8 s, 4 s and 2 s, scaled by the smoothed level, so silence gives
		// black.
		Camera.main.backgroundColor = CurrentColor;
		RenderSettings.fogColor = CurrentColor;

		// when difference is big enough to rush over the threshold,
		// do some changes
		if (DiffValue > 0.1f) {
			CController.Duration = 0;
			// For example, offset (0,2,-10), scale (-0.25,-1,-0.25) and level 2 give (0,-2,-5).
			CController.CameraOffset = CamOffset + OutputMat [0] * Vector3.Scale (CamOffset, CamOffsetScale);
			// 60 at silence. Level 2 with FOVFactor 10 gives 70.
			CController.FOV = 60 + OutputMat [0] * FOVFactor;

			CController.ChangeView ();
		}
	}
}
