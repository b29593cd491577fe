/*
 * Activates once, when the player first enters. It plays the activation sound if sound effects are
 * on, sets the respawn point, saves checkpoint state, and flies a Sphere from the player along a
 * Bezier arc to a point 1 unit below the checkpoint. When the sphere gets close, Illumination
 * swaps the two shared voxel materials to expansion shaders. It then grows a global light radius
 * and the ground's self-illumination each frame until both reach their limits, and restores the
 * shaders. After arrival the sphere's light fades over 1 s. ResetRendering undoes the swap at the
 * end, before a new activation and on destroy.
 */
using UnityEngine;
using System.Collections;

public class Checkpoint : Trigger
{
	private Transform       Sphere;
	private Transform       Ground;
	
	private bool isChecked;

	private Material        GroundObjMat;
	private Quaternion      CurrentRotation;
	
	public AudioClip activateSound;

	public float ExpansionSpeed = 8;
	public float MaxExpansionRadius = 30;
	public float ThresholdThickness = 1;
	public float MaxGroundSelfIllum = 4;
    
    private Shader  voxelExpansionShader;
	private Shader  voxelExpansionAoShader;
	private Material voxelMaterial;
	private Material voxelAoMaterial;

    private Shader  defaultVoxelShader;
	private Shader  defaultVoxelAoShader;
    /// <summary>
    /// True only between the shader swap and its undo, so ResetRendering restores defaults only
    /// once.
    /// </summary>
    private bool isUsingReplacedShaders;


	protected override void Start()
	{
		collider.isTrigger = true;
        isChecked = false;

		Sphere      = transform.FindChild("Sphere");
		Ground      = transform.FindChild("Ground");
		// Reading renderer.material gives this ground its own material instance, so the
		// illumination change stays local.
		GroundObjMat = Ground.renderer.material;

		voxelExpansionShader = (Shader)Resources.Load("Shaders/VoxelLightExpansion");
		voxelExpansionAoShader = (Shader)Resources.Load("Shaders/VoxelLightExpansion(AO)");
		voxelMaterial = (Material)Resources.Load("Materials/Voxel/normal/Voxel");
		voxelAoMaterial = (Material)Resources.Load("Materials/Voxel/normal/Voxel(AO)");
		
		// Defaults are captured before any swap. The materials come from Resources, so changing
		// their shader affects every voxel object that uses them.
		defaultVoxelShader = voxelMaterial.shader;
		defaultVoxelAoShader = voxelAoMaterial.shader;

		base.Start();
	}

    protected override void OnDestroy()
    {
        base.OnDestroy();
        ResetRendering();
    }

	private IEnumerator Illumination()
	{
        var selfIllum = 0.0f;
        var expansionRadius = 0.0f;
        var expansionScale = 2.0f;
        var didSomething = false;
        isUsingReplacedShaders = true;

		voxelMaterial.shader = voxelExpansionShader;
		voxelAoMaterial.shader = voxelExpansionAoShader;

		// Global shader values, seen by every shader that reads these names.
		Shader.SetGlobalFloat("_ThresholdThickness", ThresholdThickness);
        Shader.SetGlobalVector("_CenterPosition", Ground.position);
        
		while(true)
		{
			didSomething = false;

			if(selfIllum < MaxGroundSelfIllum)
			{
			    // Rises at 16 per second; with a limit of 4 it reaches the limit in about 0.25 s.
			    selfIllum = Mathf.MoveTowards(selfIllum, MaxGroundSelfIllum, Time.deltaTime*16);
				GroundObjMat.SetFloat("_IllumScale", selfIllum);
                didSomething = true;
			}

            if (expansionRadius<=MaxExpansionRadius)
			{
				// The scale drops from 2 at radius 0 to 0 at the limit. Example: limit 30 and
				// speed 8 give scale 1 at radius 15 after about 1.9 s; the growth stops after
				// about 3.75 s.
				expansionScale = Mathf.Lerp(2, 0, expansionRadius/MaxExpansionRadius );
				Shader.SetGlobalFloat("_IllumScale", expansionScale);
				Shader.SetGlobalFloat("_Radius", expansionRadius );

				expansionRadius += Time.deltaTime * ExpansionSpeed;
				didSomething = true;
			}

			// The coroutine ends on the first frame where neither value still grows.
			if(didSomething) yield return 0;
			else break;
		}
		
		ResetRendering();
	}

	private void ResetRendering()
	{
		if (isUsingReplacedShaders)
		{
		    voxelMaterial.shader = defaultVoxelShader;
		    voxelAoMaterial.shader = defaultVoxelAoShader;
		    isUsingReplacedShaders = false;
		}
	}
	
	private IEnumerator SphereMovement(Vector3 startPos)
	{
		float Duration = 1.0f;
		float Counter  = 0.0f;
		bool sphereIsInside = false;

		Sphere.gameObject.SetActive(true);
		Vector3 endPos = transform.position + transform.up*(-1.0f);
		
		while(true)
		{
			Counter        = Mathf.Clamp(Counter + Time.deltaTime, 0, Duration);
			float factor   = Counter/Duration;
			
			// Control points 4 units above the start and above the checkpoint make the sphere
			// rise, cross and drop into the ground point.
			Sphere.position = Spline.SampleCubicBezier(
				startPos,
				startPos+transform.up*4.0f,
				transform.position+transform.up*4.0f,
				endPos, factor);

			if(!sphereIsInside)
			{
				Vector3 dist = (Sphere.position - endPos);
				// Within 0.5 of the end point the illumination and sound start; sphereIsInside
				// keeps this to one time.
				if(dist.magnitude <= 0.5f)
				{
					sphereIsInside = true;
					StartCoroutine(Illumination());
					audio.Play();
				}
			}

			if(Counter == Duration)
			{
				break;
			}
			yield return 0;
		}

		Counter = 0;
		float startIntensity = Sphere.light.intensity;
		
		while(true)
		{
			Counter        = Mathf.Clamp(Counter + Time.deltaTime, 0, Duration);
			float factor   = Counter/Duration;
			
			Sphere.light.intensity = Mathf.Lerp(
				startIntensity, 0, factor);
			
			if(Counter == Duration)
			{
				// The trail object is set to destroy itself once the light has faded to 0.
				Sphere.GetComponent<TrailRenderer>().autodestruct = true;
				break;
			}
			yield return 0;
		}
	}
	
	public override void onTriggerEnter(System.Object sender)
	{
		if(!(sender is PlayerController)) return;

		PlayerController player = sender as PlayerController;
		// isChecked is never cleared here, so each checkpoint triggers once.
		if(!isChecked)
		{
			if(Settings.SoundFx && activateSound != null)
			{
				audio.PlayOneShot(activateSound);
			}

			// Cancels this checkpoint's running coroutines and undoes any shader swap before
			// starting over.
			StopAllCoroutines();
			ResetRendering();
            StartCoroutine(SphereMovement(player.transform.position));
			player.SetRespawnPoint(transform);
			isChecked = true;

			CheckpointManager.SaveState();
		}
	}
}
