/*
 * Damages any object with a PlayerController that enters the trigger, using Spike damage.
 */
using UnityEngine;

public class Spike : MonoBehaviour
{
	public int damage = 1;

	void OnTriggerEnter(Collider collider)
	{
		GameObject go = collider.gameObject;
		PlayerController controller = go.GetComponent<PlayerController>();
		if(controller != null)
		{			
			controller.DoDamage(damage, DamageType.Spike, gameObject);
		}
	}
}
