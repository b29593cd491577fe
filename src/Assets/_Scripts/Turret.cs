/*
 * Fires bullets on a timer after an initial delay. When a quarter of shotDelay remains, a bullet
 * is spawned as a disabled child and slides slowly forward until it is 0.5 from the turret. When
 * the timer reaches zero the bullet is detached, enabled and fired with a sound, and the timer
 * restarts. Each bullet receives the turret's range, damage and speed.
 */
using UnityEngine;

public class Turret : MonoBehaviour
{
	public float shotDelay = 2.0f;
	public float delay = 0.0f;

	public float bulletSpeed = 5.0f;
	public int   bulletDamage = 1;
	public float range = 10.0f;
	private float currentDelay = 0.0f;
	
	public GameObject bulletPrefab;
	
	private Bullet nextBullet;
	
	public static float bulletPeekSpeed = 1.0f;
	/// <summary>
	/// Fraction of shotDelay before firing at which the bullet appears. Example: shotDelay 2 spawns
	/// it when 0.5 s remain.
	/// </summary>
	private static float bulletPeekTime = 0.25f;

	private void OnDrawGizmos()
	{
		Gizmos.DrawLine(transform.position, transform.position +
		                transform.rotation*(Vector3.forward*range));
	}

	private void Update()
	{
		if(delay > 0.0f)
		{
			delay -= Time.deltaTime;
			return;
		}

		if(currentDelay > 0.0f)
		{
			currentDelay -= Time.deltaTime;
		} else {
			// The timer restarts even with no bullet waiting. The first frame after the start
			// delay only sets it, then falls through to the spawn check.
			currentDelay = shotDelay;

			if(nextBullet != null)
			{
				nextBullet.enabled = true;
				nextBullet.transform.parent = null;
				if(audio)
					audio.Play();
				nextBullet = null;
				// Returning here stops a new bullet from spawning on the same frame one is fired.
				return;
			}
		}

		if(nextBullet != null)
		{
			Vector3 bulletPos = nextBullet.transform.position;
			// The bullet creeps out at bulletPeekSpeed only until it is 0.5 from the turret, then
			// waits there to be fired.
			if((bulletPos - transform.position).magnitude < 0.5f)
			{
				bulletPos += nextBullet.transform.forward*bulletPeekSpeed*Time.deltaTime;
				nextBullet.transform.position = bulletPos;
			}
		}
		else if(currentDelay <= bulletPeekTime*shotDelay)
		{
			GameObject newObj = Instantiate(bulletPrefab) as GameObject;			
			newObj.transform.parent        = transform;
			newObj.transform.localPosition = Vector3.zero;
			newObj.transform.localRotation = Quaternion.identity;
			nextBullet                     = newObj.GetComponent<Bullet>();
			nextBullet.range = range;
			nextBullet.damage = bulletDamage;
			nextBullet.speed = bulletSpeed;
			nextBullet.enabled = false;
		}
	}
}
