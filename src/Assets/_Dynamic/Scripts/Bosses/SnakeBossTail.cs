/*
 * A tail part that damages the boss when the player touches it. Hiding disables its collider and
 * shrinks the visual to zero. Showing re-enables the collider and grows the visual from 0.3 back
 * to the scale it had at Start.
 */
using UnityEngine;
using System.Collections;

public class SnakeBossTail : SnakeBossPart
{
	private Vector3 DefaultScale;
	private Vector3 TargetScale;
	
	public bool Hidden { get; private set; }
	
	// Use this for initialization
	void Start ()
	{
        Hidden = false;
		DefaultScale = VisualTransform.localScale;
	}

    void OnTriggerEnter(Collider other)
    {
        if (other.transform.GetComponent<PlayerController>()) {
            SnakeBossObject.DoDamage();
        }
    }

    protected IEnumerator InterpolateTailSize()
	{
		Vector3 StartScale = new Vector3(0.3f, 0.3f, 0.3f);
		TargetScale = DefaultScale;
		
		// The growth takes 1/Speed seconds; for example, a default scale of 1 gives a difference
		// of about 1.21, so about 0.82 seconds.
		float Speed = (TargetScale - StartScale).magnitude;
		
		float Counter = 0;
		
		while (true) {
			Counter = Mathf.Clamp01(Counter + Speed * Time.deltaTime);
			
			VisualTransform.localScale = Vector3.Lerp(StartScale, TargetScale, Counter);
			
			if (Counter == 1f)
				break;

			yield return null;
		}
	}
	
	public void ShowTail(bool enable)
	{
		Hidden = !enable;
		
		collider.enabled = enable;
		
		// Started and stopped by name, so a show or hide cancels any growth still running.
		StopCoroutine("InterpolateTailSize");
		
		if (enable)
		{
			StartCoroutine("InterpolateTailSize");
			return;
		}
		
		VisualTransform.localScale = Vector3.zero;
	}
}
