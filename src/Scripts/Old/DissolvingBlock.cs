/*
 * Fades a touched block out, then either deactivates it or, with respawn set, brings it back after
 * a delay once the player no longer overlaps it. It registers with CheckpointManager so that a
 * checkpoint reset can restore it. isDissolving blocks repeated touches, and requiresReset tells
 * the manager whether a reset is needed.
 */
using UnityEngine;
using System.Collections;

public class DissolvingBlock : MonoBehaviour, IResetable
{
	public float delay = 0.5f;
	public bool respawn = false;
	public float respawnDelay;

	bool isDissolving = false;
	bool requiresReset = false;

	Material solidMaterial;
	Material alphaMaterial;
	
	// For some reason playing audio on awake hard-mutes it... No idea.
	void Start()
	{
		CheckpointManager.AddResetable(this);

		solidMaterial = Resources.Load("Materials/Traps/DissolvingBlockSolid") as Material;
		alphaMaterial = Resources.Load("Materials/Traps/Dissolving_Block") as Material;
	}

	public void OnTouch()
	{
		if (!isDissolving)
		{
			StopAllCoroutines();
			renderer.material = alphaMaterial;
			StartCoroutine(TimedDissolve());
			
			isDissolving = true;
			requiresReset = true;
		}
	}

    IEnumerator TimedDissolve()
	{
		float timer = delay;
		float startTimer = timer;
		audio.Play();
		while (timer > 0)
		{
			timer -= Time.deltaTime;
			// _Cutoff rises from 0 to 1 as the timer runs down; halfway through the delay it is
			// 0.5.
			renderer.material.SetFloat("_Cutoff", 1 - timer/startTimer);
			TraillightFX[] effects = transform.GetComponentsInChildren<TraillightFX>();
			foreach(TraillightFX trail in effects)
			{
				trail.Counter = (timer/startTimer);
			}
			yield return null;
		}
		// Destroy children.
		foreach(Transform child in transform)
			Destroy(child.gameObject);
		
		renderer.enabled = false;
		
		// Waits for the dissolve sound to end before disabling or respawning, since deactivating
		// the object would stop the sound.
		while (audio.isPlaying)
			yield return 0;
		
		if (!respawn)
		{
			gameObject.SetActive(false);
		}
		else
		{
			// Turn off collisions
			collider.enabled = false;
			yield return new WaitForSeconds(respawnDelay);
			
			// If the player is on the block, delay until off the block.
			GameObject Player = GameObject.FindWithTag("Player");
			if (Player)
			{
				// Rechecks once a second so the block never reappears inside the player.
				while (Player.collider.bounds.Intersects(collider.bounds))
				{
					yield return new WaitForSeconds(1);
				}
			}
			
			// Respawn block
			renderer.enabled = true;
			
			// Turn on collisions
			collider.enabled = true;
			
			timer = delay;
			startTimer = timer;
			while (timer > 0)
			{
				timer -= Time.deltaTime;
				// The reverse of the dissolve: cutoff falls from 1 to 0, so the block fades back
				// in.
				renderer.material.SetFloat("_Cutoff", timer/startTimer);
				yield return null;
			}
			
			isDissolving = false;
			
			renderer.material = solidMaterial;
		}
	}
	
	public bool NeedReset
	{
		get { return requiresReset; }
	}
	
	public void SaveState()
	{
		// Flags a reset only when the block was not dissolving at save time.
		requiresReset = !isDissolving;
	}
	
	public void Reset()
	{
		StopAllCoroutines();
		collider.enabled = renderer.enabled = true;
		gameObject.SetActive(true);
		isDissolving = false;
		
		renderer.material.SetFloat("_Cutoff", 0);
		renderer.material = solidMaterial;
	}
}
