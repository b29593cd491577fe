/*
 * Drives the sibling Light's range and intensity as a cosine pulse between the From and To values,
 * one cycle every 1/Frequency seconds. While the player is blocked, t drifts down with random
 * jitter, and the pulse restarts from the From end once the player is free. Fade overrides the
 * pulse: a negative speed takes both values to zero and disables the component, and a positive
 * speed brings them back to the From values before pulsing resumes.
 */
using System;
using UnityEngine;

[Serializable]
[RequireComponent(typeof(Light))]
public class LightPulse : MonoBehaviour {

	public float Frequency = 1;
	public float RangeFrom = 10;
	public float RangeTo;
	public float IntensityFrom =4;
	public float IntensityTo;

	private PlayerController Player;

	private Light LightComponent;

	private float InterpolationSpeed = 4;
	private float JitterRange = 0.2f;

	private float TimeOffset = 0;
	private float t;


	bool isFading;
	float fadeSpeed;
	float fadeStartRange;
	float fadeStartIntensity;

	/// <summary>
	/// Only the first call of a fade stores the speed and start values; later calls during the same
	/// fade change nothing. Setting enabled re-activates Update after a fade-out disabled it.
	/// </summary>
	public void Fade(float speed) {
		enabled = true;
		if (!isFading) {
			t = 0;
			fadeSpeed = speed;
			fadeStartIntensity = LightComponent.intensity;
			fadeStartRange = LightComponent.range;
		}
		isFading = true;
	}

	public void RestartPulse() {
		// Half a period makes the cosine give -1, so t becomes 0 and the pulse restarts at the
		// From values.
		TimeOffset = 1/Frequency * 0.5f;
	}

	void Awake() {
		LightComponent = GetComponent<Light>();
		// Needs a PlayerController on the grandparent transform.
		Player = transform.parent.parent.GetComponent<PlayerController>();
	}
	// Update is called once per frame
	void Update () {

		if (isFading) {
			float dt = Time.deltaTime * fadeSpeed;
			// Taking the absolute value lets negative speeds advance t too, so a fade lasts
			// 1/|speed| seconds; speed -2 gives 0.5 s.
			t += Mathf.Abs(dt);

			if (fadeSpeed < 0) {
				LightComponent.range = Mathf.Lerp(fadeStartRange ,0,t);
				LightComponent.intensity = Mathf.Lerp(fadeStartIntensity ,0,t);
				if (t >= 1) {
					RestartPulse();
					isFading = false;
					enabled = false;
				}
				
			}
			else {
				LightComponent.range = Mathf.Lerp(fadeStartRange ,RangeFrom,t);
				LightComponent.intensity = Mathf.Lerp(fadeStartIntensity ,IntensityFrom,t);
				if (t >= 1) {
					RestartPulse();
					isFading = false;
				}
			}
		}
		else {
			if (!Player.Blocked) {
				t = (Mathf.Cos(TimeOffset * 2 * Mathf.PI * Frequency) + 1) / 2;
				TimeOffset += Time.deltaTime;
			} else  {
				RestartPulse();
				//Movement is blocked: Interpolate back to low
				t = t - Time.deltaTime * InterpolationSpeed;
				// The jitter is added after the floor, so t can reach about -1.2.
				t = Mathf.Max(t, -1);
				t += UnityEngine.Random.Range(-JitterRange, JitterRange); // Add some random jitter, because light seems to become strongly more jittery
			}
			LightComponent.range = MathEx.LerpUnclamped(RangeFrom, RangeTo, t);
			LightComponent.intensity = MathEx.LerpUnclamped(IntensityFrom, IntensityTo, t);
		}
	}
}
