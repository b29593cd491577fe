/*
 * Makes a pickup bob, bobbing faster as the player nears, and collects it once the player's
 * collider bounds meet its "Collision" child. Entering the trigger starts CheckCollision and
 * leaving stops it, while Update animates the "Visual" child and the shadow until Collected is
 * set. Collection hides the visual, plays sound and particles, credits one coin or five for a
 * SuperCoin, drops the shadow, and destroys the object after the particles finish.
 */
using UnityEngine;
using System.Collections;

public class Collectable : Trigger 
{
	public float MoveSpeed = 1.0f;
	public float RangeSpeed = 20.0f;
	public float HoverRange = 0.2f;
	public bool DynamicShadow;
	
	private bool inRange;
	private bool Collected;
	private Transform VisualTransform;
	private Transform PlayerTransform;
	private Transform ShadowTransform;
	private Vector3 Position;
	/// <summary>
	/// Random start phase so that pickups bob out of step; Update keeps adding to it each frame.
	/// </summary>
	private float Randomizer;
	private float ColliderRadius;
	
	void Awake()
	{
		VisualTransform = transform.FindChild("Visual");
		ShadowTransform = transform.FindChild("Shadow");
		PlayerTransform = GameObject.FindWithTag("Player").transform;
		
		SphereCollider sc = collider as SphereCollider;
		ColliderRadius = (sc.radius * sc.radius);
		
		Randomizer = Random.Range(0.0f, 5.0f);
		
		if (DynamicShadow) CollectableShadowManager.Instance.AddToList(transform, ShadowTransform);
	}
	
	protected override void Start()
	{
		Position = VisualTransform.localPosition;
	}
	
	public override void onTriggerEnter(object sender)
	{
		if (!Collected && sender is PlayerController) 
		{	
			// Uses the squared distance at entry, so in Update the ratio starts at 1 there and
			// falls toward 0 as the player approaches.
			ColliderRadius = Vector3.SqrMagnitude(PlayerTransform.position - transform.position);
			
			inRange = true;
			StopAllCoroutines();
			StartCoroutine(CheckCollision(sender as PlayerController));
		}
	}
	
	public override void onTriggerExit(object sender)
	{
		if (!Collected)
		{
			inRange = false;
			StopAllCoroutines();
		}
	}
	
	private static float[] PitchList;
	
	private float ToPitch(int Tone, int Octave = 1)
	{
		return (float)Tone / 12.0f + (float)Octave;
	}

	protected override void Update()
	{
		if (Collected) return;

		float MoveValue = MoveSpeed;
		
		if (inRange)
		{
			float Dist = Vector3.SqrMagnitude(PlayerTransform.position - transform.position) / ColliderRadius;
			
			// Lerp clamps, so a player farther away than at entry keeps MoveSpeed; with speeds 1
			// and 20 and Dist 0.25 the bob speed is 15.25.
			MoveValue = Mathf.Lerp(MoveSpeed, RangeSpeed, 1.0f - Dist);
		}
		
		float Timer = Mathf.Sin(Randomizer += Time.deltaTime * MoveValue);
		VisualTransform.localPosition = Position + new Vector3(0, Timer * HoverRange, 0);
		
		// Timer spans -1 to 1, so the shadow scales from 0.4 at the lowest hover to 0.2 at the
		// highest.
		float ShadowScale = 0.3f - Timer * 0.1f;
		
		if (ShadowTransform)
		{
			ShadowTransform.localScale = new Vector3(ShadowScale, 1.0f, ShadowScale);
			ShadowTransform.transform.position = new Vector3(transform.position.x, ShadowTransform.transform.position.y, transform.position.z);
		}
	}

	public IEnumerator CheckCollision(PlayerController Controller)
	{
		Transform CollisionTransform = transform.FindChild("Collision");
		
		Collider PlayerCollider = Controller.gameObject.collider;
		Collider CollectableCollider = CollisionTransform.collider;
		
		while(!PlayerCollider.bounds.Intersects(CollectableCollider.bounds)) yield return 0;

		// From here Update and both trigger handlers ignore the pickup, so leaving the trigger no
		// longer stops this coroutine.
		Collected = true;
		
		SuperCoin superCoin = GetComponent<SuperCoin>();
		
		if (superCoin) StartCoroutine(superCoin.PlayChildAnimation());

		VisualTransform.renderer.enabled = false;
		VisualTransform.audio.Play();
		VisualTransform.particleSystem.Play();
		
		if (DynamicShadow) CollectableShadowManager.Instance.RemoveFromList(transform);
		
		if (ShadowTransform) Destroy(ShadowTransform.gameObject);

		int numCoins = superCoin ? 5 : 1;
		
		for (int i=0; i<numCoins; ++i)
		{
			Controller.Interface.Collectables++;
			yield return new WaitForSeconds(0.2f);
		}
		
		yield return new WaitForSeconds(VisualTransform.particleSystem.startLifetime + VisualTransform.particleSystem.duration);

		Destroy(gameObject);
		
		yield break;
	}
}
