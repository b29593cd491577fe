/*
 * Plays a reward burst. The coroutine stops each child's orbit and moves its first subobject to a
 * point fireworksHeight above the coin over 0.6 seconds. It then destroys the Children group and
 * starts both particle systems and the sound. Start must run first to find Children, PFX and
 * SubPFX.
 */
using UnityEngine;
using System.Collections;

public class SuperCoin : MonoBehaviour
{
	Transform children;
	ParticleSystem pfx;
	ParticleSystem subPfx;

	float fireworksHeight = 3;
	
	void Start()
	{
		children = transform.FindChild("Children");
		pfx = transform.FindChild("PFX").GetComponent<ParticleSystem>();
		subPfx = transform.FindChild("SubPFX").GetComponent<ParticleSystem>();
	}

	public IEnumerator PlayChildAnimation()
	{
		// Move coins to fireworks location in gravity motion (accelerate from offset)
		// Trigger fireworks
		int numChildren = children.childCount;
		Vector3[] startPos = new Vector3[numChildren];
		Transform[] miniCoins = new Transform[numChildren];
		for (int i = 0; i < numChildren; ++i)
		{
			Transform child = children.GetChild(i);
			child.GetComponent<Orbital>().enabled = false;

			miniCoins[i] = child.GetChild(0);

			startPos[i] = miniCoins[i].position;
		}

		Vector3 targetPos = transform.position + transform.up * fireworksHeight;
		float Duration = 0.6f;
		float Counter = 0;

		while (true)
		{
			Counter = Mathf.Clamp(Counter + Time.deltaTime, 0, Duration);
			float t = Counter / Duration;

			for (int i = 0; i < numChildren; ++i)
			{
				// With the endpoints repeated as neighbours, both tangents are half the chord, so
				// each coin eases along a straight line to the target.
				miniCoins[i].position = Spline.SampleCatmullRom(startPos[i], targetPos, startPos[i], targetPos, t);
			}

			if (Counter == Duration)
				break;

			yield return 0;
		}

		Destroy(children.gameObject);

		pfx.Play();
		pfx.audio.Play();
		subPfx.Play();

		yield return 0;
	}
}
