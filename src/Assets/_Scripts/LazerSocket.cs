/*
 * Runs a laser beam that casts a voxel ray from the socket along its forward axis. It stretches
 * the beam child and the capsule collider to the hit distance, and puts spark, glow and trail
 * effects at the hit point. Awake caches the children. Start runs one forced cast that records
 * Range, then looks for Platform components on every ancestor. If it finds one, the socket counts
 * as dynamic and casts against all voxels every frame; if not, it casts only against
 * ObjectsToWatch. While the trigger holds the player, the ray can damage the player and sets the
 * beam's audio position and volume.
 */
using UnityEngine;
using System.Collections.Generic;

public class LazerSocket : MonoBehaviour
{
    /// <summary>
    /// A new trail is started once the hit point is more than this far from the trail's last node.
    /// </summary>
    private const float trailThreshold = 0.6f;
    /// <summary>
    /// X scale given to the beam child.
    /// </summary>
    private const float Width          = .1f;
    
    public int        Damage = 1;
    public bool       Active = true;
    public float      Volume = 0.5f;
    /// <summary>
    /// Applies only during the forced cast in Start, and only when that cast hits something;
    /// ForceRange then replaces both the stored Range and the drawn length.
    /// </summary>
    public bool       UseForcedRange;
    public float      ForceRange;
    public GameObject TrailPrefab;

    private Transform           AudioChild;
    private GameObject          HitGlowObj;
    private GameObject          LazerChild;
    private GameObject          SparkPfxChild;
    private ParticleSystem      SparkPfx;
    private LaserTrailRenderer  Trail;
    /// <summary>
    /// Distance measured by the forced cast in Start. While it stays at -1, casts and the no-hit
    /// length fall back to 50.
    /// </summary>
    private float               Range = -1;
    private CapsuleCollider     Collider;
    private List<Platform>      PlatformComponents;   // 상위 요소중 Platform 가진객체들
    /// <summary>
    /// Non-null only between OnTriggerEnter and OnTriggerExit for a PlayerController; the damage
    /// and audio steps of ResetLazer run only then.
    /// </summary>
    private Transform           Player;
    /// <summary>
    /// True when some ancestor has a Platform, so the beam may move and must recast against every
    /// voxel each frame.
    /// </summary>
    private bool                IsDynamic;
    
    public List<VoxelChunk> ObjectsToWatch = new List<VoxelChunk>();   // 이 리스트에 포함된 요소만 체크합니다

    private void Awake()
    {
        PlatformComponents = new List<Platform>();
        // Awake needs direct children named Lazer, LaserSparkPFX, LaserGlow and Audio.
        LazerChild = transform.FindChild("Lazer").gameObject;
        LazerChild.transform.parent = transform;
        LazerChild.transform.localRotation = Quaternion.Euler(new Vector3(0, 90, 0));

        SparkPfxChild = transform.FindChild("LaserSparkPFX").gameObject;
        SparkPfxChild.transform.parent = transform;
        SparkPfxChild.transform.localPosition = Vector3.zero;
        SparkPfxChild.transform.localRotation = Quaternion.identity;
        SparkPfx = SparkPfxChild.particleSystem;
        // This writes to sharedMaterial, so the queue changes for every object that uses the
        // material. Queue 3019 is drawn after 3006, so the glow draws after the sparks.
        SparkPfx.renderer.sharedMaterial.renderQueue = 3006;

        HitGlowObj = transform.FindChild("LaserGlow").gameObject;
        HitGlowObj.transform.parent = transform;
        HitGlowObj.transform.localPosition = Vector3.zero;
        HitGlowObj.transform.localRotation = Quaternion.identity;
        HitGlowObj.particleSystem.renderer.sharedMaterial.renderQueue = 3019;

        AudioChild = transform.FindChild("Audio");
    }

    private void Start()
    {
        // Runs before Collider is fetched and before IsDynamic is known, so the first cast is the
        // full voxel cast and it does not resize the collider.
        ResetLazer(true);
        Collider = GetComponent<CapsuleCollider>();

        // Platform 요소 정보 수집
        Transform obj = transform.parent;
        // Walks every ancestor up to the root, not only the direct parent.
        while(obj != null)
        {
            Platform comp = obj.GetComponent<Platform>();
            if(comp)
            {
                PlatformComponents.Add(comp);
            }
            obj = obj.parent;
        }
        if(PlatformComponents.Count > 0)
        {
            IsDynamic = true;
        }
    }
    
    /// <summary>
    /// Clearing Active also stops Update from recasting; the spark, glow and trail keep whatever
    /// state they last had.
    /// </summary>
    public void SetActive(bool value)
    {
        Active = value;
        LazerChild.SetActive(Active);
    }

    /// <summary>
    /// Puts the spark at hitPos facing back toward the socket and starts it if stopped, then shows
    /// the glow at the same point.
    /// </summary>
    private void UpdateParticlePosition(Vector3 hitPos)
    {
        SparkPfxChild.transform.position = hitPos;
        SparkPfxChild.transform.forward = transform.position - hitPos;
        if(SparkPfx.isPlaying == false)
        {
            SparkPfx.Play();
        }
        HitGlowObj.transform.position = hitPos;
        if(HitGlowObj.activeSelf == false)
        {
            HitGlowObj.SetActive(true);
        }
    }

    /// <summary>
    /// Casts the ray, sizes the beam and collider to the hit distance, updates effects and trail,
    /// then handles player damage and audio. Start calls it once with forceUpdate; Update calls it
    /// every frame while Active.
    /// </summary>
    private void ResetLazer(bool forceUpdate=false)
    {
        Ray ray = new Ray(transform.position, transform.rotation * Vector3.forward);
		bool hasHit = false;
		float range = Range;
        float height = LazerChild.transform.localScale.z;
        VoxelChunk.VoxelRaycastHit hit;
        if(IsDynamic || forceUpdate)
        {
            // The dynamic or forced cast covers all voxels up to a distance of 50.
            hasHit = VoxelManager.Raycast(ray, out hit, 50);
            range = hit.distance;
        }
        else
        {
            // A static socket checks only ObjectsToWatch, up to the stored Range, or up to 50 if
            // Start found nothing.
            hasHit = VoxelManager.RaycastList(
                ray, out hit, (Range < 0 ? 50 : Range), ObjectsToWatch);
            range = hit.distance;
		}

		if(hasHit)
		{
            // Only the forced call stores Range. Later calls use this frame's hit distance and
            // leave Range as it is.
            if(forceUpdate)
			{
				Range = range;
                if(UseForcedRange)
                {
                    range = Range = ForceRange;
                }
			}

			Vector3 hitPos = ray.GetPoint(range);
			UpdateParticlePosition(hitPos);

            // A hit with no valid voxel drops the current trail, and none is created for this hit.
            if(hit.voxel.IsInvalid())
            {
                Trail = null;
            }
            // A new trail starts when there is none, when the hit is in another chunk, or when the
            // hit point jumped. Example: a last node 0.7 away exceeds 0.6, so a new trail begins
            // and the old one stays in its chunk.
            if(Trail == null || Trail.transform.parent != hit.chunk.transform ||
               (hitPos-Trail.GetLastPosition()).magnitude > trailThreshold)
            {
                if(!hit.voxel.IsInvalid())
                {
				    Trail = (Instantiate(TrailPrefab) as GameObject).GetComponent<LaserTrailRenderer>();
				    Trail.transform.parent        = hit.chunk.transform;
				    Trail.transform.localPosition = Vector3.zero;
				    Trail.transform.localRotation = Quaternion.identity;
                }
			}
            
            if(Trail)
            {
	            VoxelChunk chunk     = hit.chunk.GetComponent<VoxelChunk>();
	            Vector3    voxelPos  = chunk.GetWorldPosition(hit.voxel);
	            // The offset from the voxel centre to the hit point, in chunk space. Its largest
	            // component picks the voxel face that was hit.
	            Vector3    normalInv = chunk.transform.InverseTransformDirection(hitPos-voxelPos);

	            int  maxIndex;
	            // Example: if GetLargestComponent reports index 1 with value -0.5, wall becomes
	            // (0,-1,0).
	            float sign   = Mathf.Sign(Vector3Extension.GetLargestComponent(normalInv, out maxIndex));
	            Vector3 wall = new Vector3();
                wall[maxIndex] = sign * 1.0f;
	            // The node is stored in the trail's own space, so it moves with the chunk the
	            // trail is parented to.
	            Trail.AddNode(Trail.transform.InverseTransformPoint(hitPos), wall);
            }
		}
		else
        {
            // On a miss with a positive stored Range, the effects stay at the stored Range point.
            // With no stored Range, the sparks stop and the glow is hidden.
            if(Range > 0)
            {
                if (Range != height)
                {
                    Vector3 pos = ray.GetPoint(Range);
                    UpdateParticlePosition(pos);
                }
            }
            else
            {
                SparkPfx.Stop();
                HitGlowObj.SetActive(false);
            }
            Trail = null;
			// On a miss the beam is drawn at the stored Range, or at 50 if there is none.
			range = Range < 0 ? 50 : Range;
		}

        if(height != range)
        {
            transform.position = transform.position;
        }

		// Example: range 10 puts the beam centre at local z 5.5 with a z scale of 10.
		LazerChild.transform.localPosition = new Vector3(0, 0, 0.5f+range/2.0f);
		LazerChild.transform.localScale    = new Vector3(Width, 1, range);
        if(Collider)
        {
            Collider.center = LazerChild.transform.localPosition;
            // Capsule height includes both end caps, so adding two radii leaves a straight part of
            // length range.
            Collider.height = range + Collider.radius * 2;
        }

        if(Player)
        {
            BoxCollider playerCol = Player.GetComponent<BoxCollider>();
            RaycastHit raycastHit;
            // Damage is dealt only when the ray reaches the player's box within the beam length.
            // The type is ForceStop for dynamic or watch-list sockets and Lazer otherwise.
            if(playerCol.Raycast(ray, out raycastHit, range))
            {
                PlayerController playerCtrl = Player.GetComponent<PlayerController>();
                playerCtrl.DoDamage(
                    Damage, (IsDynamic || ObjectsToWatch.Count > 0) ?
                    DamageType.ForceStop : DamageType.Lazer, LazerChild);
            }

            // The trigger capsule's radius is the distance at which the sound fades out.
            float colRadius = Collider.radius;
            
            // Projects the player onto the ray. A projection before the origin or past the end is
            // replaced by whichever end is nearer.
            float   projLength = Vector3.Dot(ray.direction, Player.position - ray.origin);
            Vector3 projection = ray.GetPoint(projLength);
            float   distancePP = (Player.position - projection).magnitude;
            float distanceTargetProj;

            if(projLength <= 0 || projLength >= range)
            {
                Vector3 endOfRay = ray.origin + ray.direction * range;
                
                float distanceOrigin = (ray.origin-Player.transform.position).magnitude;
                float distanceEnd    = (endOfRay-Player.transform.position).magnitude;
                
                if(distanceOrigin < distanceEnd)
                {
                    AudioChild.position = ray.origin;
                    distanceTargetProj  = distanceOrigin;
                }
                else
                {
                    AudioChild.position = endOfRay;
                    distanceTargetProj  = distanceEnd;
                }
            }
            else
            {
                AudioChild.position = projection;
                distanceTargetProj = distancePP;
            }

            // Volume is 1 on the beam and 0 at the capsule radius. Example: radius 4, distance 1,
            // Volume 0.5 gives 0.75 * 0.5 = 0.375.
            float value = (colRadius-distanceTargetProj) / colRadius;
            AudioChild.GetComponent<AudioSource>().volume = value*Volume;
        }
    }

    /// <summary>
    /// Starts the beam sound and begins tracking the player that entered.
    /// </summary>
    private void OnTriggerEnter(Collider c)
    {
        PlayerController playerCtrl = c.GetComponent<PlayerController>();
        if(playerCtrl)
        {
            AudioChild.GetComponent<AudioSource>().Play();
            Player = playerCtrl.transform;
        }
    }

    private void OnTriggerExit(Collider c)
    {
        PlayerController playerCtrl = c.GetComponent<PlayerController>();
        if(playerCtrl)
        {
            AudioChild.GetComponent<AudioSource>().Pause();
            Player = null;
        }
    }
    
    private void Update()
    {
        if(Active)
        {
            ResetLazer();
        }
    }
}
