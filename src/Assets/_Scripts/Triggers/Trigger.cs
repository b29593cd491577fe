using UnityEngine;

// Base of every trigger volume of a level. The player (PlayerController.OnTriggerEnter/Stay/Exit) hands itself to
// onTriggerEnter/onTriggerStay/onTriggerExit; where TriggerOnGridlock is set it holds onTriggerEnter back until the cube
// has locked into the grid (PlayerController.TriggerPendingEvents), and drops it if the cube leaves first.
public class Trigger : MonoBehaviour
{
	public bool TriggerOnGridlock;

	// Set once the trigger has fired (Cutscene uses it to fire only once).
	protected bool Triggered;

	protected virtual void Start()
	{
		// a trigger volume reports overlaps, it does not block
		if(collider)
			collider.isTrigger = true;
	}

	// Hooks for the subclasses; the base volume has nothing to animate or to clean up.
	protected virtual void Update()
	{
	}

	protected virtual void OnDestroy()
	{
	}

	public virtual void onTriggerEnter(object sender)
	{
		Triggered = true;
	}

	public virtual void onTriggerExit(object sender)
	{
	}

	public virtual void onTriggerStay(object sender)
	{
	}
}
