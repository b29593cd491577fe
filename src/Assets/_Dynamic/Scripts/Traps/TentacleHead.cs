/*
 * Turret for a tentacle. While it is searching, each frame checks whether the player is within
 * viewRange and within half of coneAngle of the TentacleMovement look vector, and whether a ray
 * reaches the player first. If so, it runs Attack. Attack pauses any Platform, plays the charge
 * particles and sound, fires one Bullet at the player, waits fireTime, then goes back to searching
 * and resets the platform.
 */
using UnityEngine;
using System.Collections;

public class TentacleHead : MonoBehaviour
{
	enum State { Searching, Charging, Firing };
	
	public AudioClip chargeSound;
	public AudioClip fireSound;
	
	Platform platform;
	PlayerController player;
	TentacleMovement movement;
	
	State state;
	
	GameObject bulletPrefab;
	
	public float viewRange = 15;
	public float coneAngle = 20;
	
	public float chargeTime = 4;
	public float fireTime = 3;

	// Use this for initialization
	void Start () {
		movement = GetComponent<TentacleMovement>();
		platform = GetComponent<Platform>();
		
		GameObject player = GameObject.FindGameObjectWithTag("Player");
		this.player = player.GetComponent<PlayerController>();
		
		// The spotlight is sized to match the detection cone and range, so the lit area shows
		// where the player can be seen.
		if (light) {
			light.spotAngle = coneAngle;
			light.range = viewRange;
		}
		
		bulletPrefab = Resources.Load("Prefabs/Traps/Bullet") as GameObject;
	}
	
	// Update is called once per frame
	void Update () {
		if (state == State.Searching) {
			Vector3 dir = player.transform.position - transform.position;
			float dist = dir.magnitude;
			
			float angle = Vector3.Angle(movement.LookVector, dir);
			
			// Half the cone angle is compared because Vector3.Angle measures from the centre line;
			// for example, coneAngle 20 sees up to 10 degrees off the look vector.
			if (dist <= viewRange && angle <= coneAngle * 0.5f) {
				// Potential sighting
				
				// Raycast to check for obstructions
				Ray ray = new Ray(transform.position, dir);
				CombinedRaycastHit hitInfo;
				if (VoxelManager.CombinedRaycast(ray, out hitInfo, dist)) {
					if (hitInfo.gameObject == player.gameObject) {
						// Got a hit with the player!
						StartCoroutine(Attack());
					}
				}
			}
		}
	}
	
	IEnumerator Attack() {
		// Stop any moving platform stuff
		if (platform) {
			platform.SaveState();
			platform.StopAllCoroutines();
			platform.enabled = false;
		}
		
		// Leaving Searching here stops Update from starting another Attack while this one runs.
		state = State.Charging;
		particleSystem.enableEmission = true;
		particleSystem.Play();
		
		audio.PlayOneShot(chargeSound);
		yield return new WaitForSeconds(chargeTime);
		
		state = State.Firing;
		particleSystem.enableEmission = false;
		
		audio.PlayOneShot(fireSound);
		
		GameObject bullet = Instantiate(bulletPrefab) as GameObject;
		
		bullet.transform.position = transform.position;
		
		bullet.transform.forward = player.transform.position - transform.position;
		
		Bullet bulletComponent = bullet.GetComponent<Bullet>();

		Ray ray = new Ray(transform.position, bullet.transform.forward);
		CombinedRaycastHit hitInf;
		
		// The bullet's range is cut to the first hit within 100 units on the player layer mask,
		// and is 100 when nothing is hit.
		if (VoxelManager.CombinedRaycast(ray, out hitInf, 100f, PlayerController.LayerMask))
			bulletComponent.range = hitInf.distance;
		else
			bulletComponent.range = 100f;
		
		bulletComponent.speed = 10;
		// The bullet's size follows the parent's scale.
		bullet.transform.localScale = transform.parent.localScale * 0.05f;
		
		// Fire time
		yield return new WaitForSeconds(fireTime);
		
		state = State.Searching;
		
        if (platform)
        {
            platform.enabled = true;
            platform.Reset();
        }
	}
}
