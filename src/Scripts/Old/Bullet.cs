/*
 * Flies a projectile straight ahead from its spawn point over its range while spinning it. It
 * destroys itself with DestroyFX at the end of the path, or on a player hit that DoDamage accepts.
 */
using UnityEngine;

public class Bullet : MonoBehaviour
{
	public float speed = 0;
	public int damage = 0;
	public float range = 0;

	public GameObject DestroyFX;

	float counter;
	float duration;
	Vector3 origin;
	Vector3 target;
	void Start()
	{
		// For example, range 10 and speed 5 give a 2 second flight.
		duration = range/speed;
		origin = transform.position;
		target = origin + (transform.rotation * Vector3.forward * (range-0.5f));
	}

	void DestroySelf()
	{
		if (renderer)
			renderer.enabled = false;
		Effect.Create(DestroyFX, transform.position, transform.rotation);
		Destroy(gameObject);
		enabled = false;
	}

	// Update is called once per frame
	void Update()
	{
		transform.position = Vector3.Lerp(origin, target, counter/duration);
		transform.rotation *= Quaternion.Euler(new Vector3(0,0,Time.deltaTime*360));

		// Exact equality works because the clamp below pins counter to duration.
		if (counter == duration)
		{
			DestroySelf();
		}
		else
		{
			counter = Mathf.Clamp(counter + Time.deltaTime, 0, duration);
		}
	}

	void OnTriggerEnter(Collider collider)
	{
		PlayerController Player = collider.gameObject.GetComponent<PlayerController>();
		if (Player != null)
		{
			if (Player.DoDamage(damage, DamageType.Shot, gameObject))
			{
				DestroySelf();
				return;
			}
		}
	}
}
