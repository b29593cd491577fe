/*
 * Drives the snake boss's head. In FixedUpdate it lerps the head between the LastPosition and
 * NextPosition it shares with SnakeBossPart, using the boss's move interpolation, and turns it to
 * face away from the previous body part. While the boss can attack, it casts a ray along the
 * rounded facing, and on seeing the player it queues a move that way and sets Surprised. It also
 * reports zone entries and exits to the boss's zone manager, hurts the player on contact during a
 * Dash, and provides look-around, KO and happy coroutines that move the visual transform around
 * the base facing kept in Rotation.
 */
using UnityEngine;
using System.Collections;

public class SnakeBossHead : SnakeBossPart
{
    /// <summary>
    /// Collider on the child named Collision; EnableCollider turns it on and off.
    /// </summary>
    Collider HeadCollider;
    /// <summary>
    /// Base facing of the visual. FixedUpdate eases it toward the travel direction, and the
    /// animations multiply their wobble onto it.
    /// </summary>
    Quaternion Rotation;
    GameObject KOGameObject;
    
    ParticleSystem HappyPFX;
  
    
    Light SpotLight;
    
    protected override void Awake()
    {
        base.Awake();
     	
      	// Unlike the KO and HappyPFX children, the Collision child is required: without it, this
      	// line throws.
      	HeadCollider = transform.FindChild("Collision").collider;
      	
      	Transform KO = transform.FindChild("KO");
      	if (KO) {
      	    KOGameObject = KO.gameObject;
      	}
      	
      	Transform Happy = transform.FindChild("HappyPFX");
        if (Happy) {
            HappyPFX = Happy.particleSystem;
        }

        
      	// CheckForPlayer reuses this light's cone angle as the sight limit.
      	SpotLight = VisualTransform.GetComponent<Light>();
    }

    // Use this for initialization
    void Start()
    {
        Rotation = VisualTransform.rotation;
    }

    bool CheckForPlayer(out CombinedRaycastHit HitInfo)
    {
        if (!SnakeBossObject.EnableAI) {
            HitInfo = new CombinedRaycastHit();
            return false;
        }

        // The ray follows the rounded facing, which is the same one later turned into the queued
        // Direction.
        Vector3 SpotlightPath = VisualTransform.rotation.Round() * Vector3.forward;
        Debug.DrawRay(transform.position, SpotlightPath, Color.red);
        if (VoxelManager.CombinedRaycast(new Ray(transform.position, SpotlightPath), out HitInfo)) {
            // A head turned more than half the spotlight cone away from its rounded facing does
            // not count the hit; for example, a 30 degree spot allows 15 degrees off.
            if (Quaternion.Angle(VisualTransform.rotation, VisualTransform.rotation.Round()) > SpotLight.spotAngle / 2) {
                return false;
            }
            // Only the first hit counts, so anything in between hides the player.
            return HitInfo.gameObject.tag == "Player";
        }
        return false;
    }

    /// <summary>
    /// Overload for callers that only need the yes or no answer; it still returns false when the
    /// boss AI is off.
    /// </summary>
    bool CheckForPlayer()
    {
        if (!SnakeBossObject.EnableAI) {
            return false;
        }

        CombinedRaycastHit DummyVariable;
        return CheckForPlayer(out DummyVariable);
    }

    /// <summary>
    /// Enables or Disables this Boss Heads Collider
    /// </summary>
    /// <param name="enabled">If the Collider should be enabled. This is true or false</param>
    public void EnableCollider(bool enabled)
    {
        if (HeadCollider) {
            HeadCollider.enabled = enabled;
        }
    }

    protected override void FixedUpdate()
    {
        // Interpolate Head Position with Boss Move Time Interpolation (Also Normal interpolation)
        if (SnakeBossObject.isMoving)
        {
            // Interpolate position
            transform.position = Vector3.Lerp(LastPosition, NextPosition, SnakeBossObject.MoveTimeInterpolation);
            // Lerping toward the look rotation every fixed step, with the same factor as the
            // position, eases the turn instead of snapping it.
            Rotation = Quaternion.Lerp(Rotation, Quaternion.LookRotation(transform.position - PreviousBodyPart.transform.position), SnakeBossObject.MoveTimeInterpolation);

            // During Dash and Surprised, spotting is skipped and the head wobbles instead.
            if (SnakeBossObject.EnemySanState != SnakeBoss.State.Dash && SnakeBossObject.EnemySanState != SnakeBoss.State.Surprised)
            {
                VisualTransform.rotation = Rotation;
                if (SnakeBossObject.canAttack && CheckForPlayer())
                {
                    // Add to state move Queue
                    Direction SpotLightPathDirection = Utilities.Vector3ToDirection(VisualTransform.rotation.Round() * Vector3.forward);
                    // The queued direction is the rounded facing, so the boss moves toward where
                    // the spotlight pointed.
                    SnakeBossObject.AddToQueue(SpotLightPathDirection);
                    SnakeBossObject.SetState(SnakeBoss.State.Surprised, false);
                }
            }
            else
            {
                // The sine of time gives a side-to-side yaw of up to 10 degrees each way, faster
                // for a higher RunSpeed; for example, RunSpeed 2 advances the phase by 10 radians
                // per second.
                VisualTransform.rotation = Rotation*Quaternion.AngleAxis(Mathf.Sin(Time.time * SnakeBossObject.RunSpeed * 5) * 10, Vector3.up);
            }

        }
    }

    public void ResetOrientation()
    {
        VisualTransform.rotation = Rotation;
    }

    /// <summary>
    /// Setting true stores the rounded current facing as Rotation for the KO wobble; setting false
    /// snaps the visual back to the rounded Rotation. Either way, the KO child, if present, is
    /// shown or hidden to match.
    /// </summary>
    public bool KO
    {
        set
        {
            if (value) {
                Rotation = VisualTransform.rotation.Round();
            } else {
                VisualTransform.rotation = Rotation.Round();
            }

            if (KOGameObject) {
                KOGameObject.SetActive(value);
            }
        }
    }

    public bool Happy
    {
        set
        {
            if (HappyPFX) {
                if (value) {
                    HappyPFX.Play();
                } else {
                    HappyPFX.Stop();
                }
            }
        }
    }

	void OnTriggerEnter(Collider Counterpart)
	{
		// GetComponents handles a collider that carries several zones, and each one is reported
		// separately.
		SnakeBossZone[] Zones = Counterpart.gameObject.GetComponents<SnakeBossZone>();
		for (int i = 0; i < Zones.Length; i++) {
		    SnakeBossObject.SnakeBossZoneManager.EnteredZone(Zones[i]);
		}
	}
	
	void OnTriggerExit(Collider Counterpart)
	{
		SnakeBossZone[] Zones = Counterpart.gameObject.GetComponents<SnakeBossZone>();
		for (int i = 0; i < Zones.Length; i++) {
		    SnakeBossObject.SnakeBossZoneManager.LeftZone(Zones[i]);
		}
	}
	
	void OnTriggerStay(Collider other)
	{
	    // Contact hurts the player only while dashing, and the boss is then sent to Return.
	    if (SnakeBossObject.EnemySanState == SnakeBoss.State.Dash &&
	        other.tag == "Player")
	    {
	        PlayerController pc = other.GetComponent<PlayerController>();
	        if (pc) {
		        pc.DoDamage(SnakeBossObject.Damage, DamageType.Snake, gameObject);
		        SnakeBossObject.SetState(SnakeBoss.State.Return);
	        }
	    }
	}
	
	/// <summary>
	/// Casts rays one unit left, right and ahead. A side counts as open when nothing is hit or the
	/// hit is the player, and the sweep time is LookAroundDuration times the number of open sides.
	/// The head then swings between 90 degrees left and 90 degrees right of its rounded facing,
	/// checks for the player every frame, and sets Walk when the sweep ends.
	/// </summary>
	public IEnumerator LookAroundAnimation()
	{
	    Vector3 LeftDirection = VisualTransform.rotation * Vector3.left;
	    Vector3 RightDirection = VisualTransform.rotation * Vector3.right;
	    Vector3 ForwardDirection = VisualTransform.rotation * Vector3.forward;
	    
	    bool CheckLeft = true;
	    bool CheckRight = true;
	    bool CheckForward = true;

        CombinedRaycastHit LeftHitInfo;
        if (VoxelManager.CombinedRaycast(new Ray(transform.position, LeftDirection), out LeftHitInfo, 1)) {
        	CheckLeft = LeftHitInfo.gameObject.tag == "Player";
        }
        
        CombinedRaycastHit RightHitInfo;
        if (VoxelManager.CombinedRaycast(new Ray(transform.position, RightDirection), out RightHitInfo, 1)) {
        	CheckRight = RightHitInfo.gameObject.tag == "Player";
        }
        
        CombinedRaycastHit ForwardHitInfo;
        if (VoxelManager.CombinedRaycast(new Ray(transform.position, ForwardDirection), out ForwardHitInfo, 1)) {
        	CheckForward = ForwardHitInfo.gameObject.tag == "Player";
        }
        
        System.Collections.Generic.List<Direction> PossibleDirectionList = new System.Collections.Generic.List<Direction>(3);
        if (CheckForward) {
            PossibleDirectionList.Add(Direction.Forward);
        }
        if (CheckLeft) {
            PossibleDirectionList.Add(Direction.Left);
        }
        if (CheckRight) {
            PossibleDirectionList.Add(Direction.Right);
        }
        // This chained assignment also resets the base Rotation to the rounded facing before the
        // sweep.
        Quaternion ForwardRotation = Rotation = VisualTransform.rotation.Round();
        Quaternion LeftRotation = Quaternion.AngleAxis(-90, Vector3.up);
        Quaternion RightRotation = Quaternion.AngleAxis(90, Vector3.up);
        
        float LerpValue = 0;
        float LookRotationDuration = PossibleDirectionList.Count * SnakeBossObject.LookAroundDuration;
        while (LerpValue != 1) {
            // Clamp01 makes LerpValue reach exactly 1, which ends the loop.
            LerpValue = Mathf.Clamp01(LerpValue + Time.deltaTime / LookRotationDuration);
            float Sine;
            // Sine 0 is full left, 1 is full right and 0.5 is straight ahead. With both sides
            // open, a full period goes ahead, right, ahead, left, ahead. With only the left open,
            // the phase starts at pi and goes ahead, left, ahead. With the left blocked, it goes
            // ahead, right, ahead.
            if (CheckLeft) {
                if (CheckRight) {
                    Sine = (Mathf.Sin(LerpValue * 2 * Mathf.PI) + 1) / 2;
                }
                else {
                    Sine = (Mathf.Sin((LerpValue + 1) * Mathf.PI) + 1) / 2;
                }
            } else {
                Sine = (Mathf.Sin(LerpValue * Mathf.PI) + 1) / 2;
            }
            
            VisualTransform.rotation = ForwardRotation * Quaternion.Lerp(LeftRotation, RightRotation, Sine);
            
            if (CheckForPlayer()) {
                // Add to state move Queue
                Direction SpottedDirection = Utilities.Vector3ToDirection(VisualTransform.rotation.Round() * Vector3.forward);
                SnakeBossObject.AddToQueue(SpottedDirection);
                // Rotation takes the facing at which the player was spotted, so it becomes the
                // head's base facing.
                Rotation = VisualTransform.rotation;
                SnakeBossObject.SetState(SnakeBoss.State.Surprised);
            }
            
            yield return null;
        }

        
        SnakeBossObject.SetState(SnakeBoss.State.Walk);
	}

    /// <summary>
    /// Until the boss's KO timer reaches KODuration, the head rolls and pitches up to 25 degrees
    /// around Rotation, with sine and cosine a quarter period apart so that it circles. Once the
    /// timer is within 1 of KODuration, this changes to a fast 25 degree yaw shake.
    /// </summary>
    public override IEnumerator KOAnimation()
    {
        KO = true;
        float Amplitude = 25;
        float Speed = 5;
        float ShakeSpeed = 25;
        Vector3 ForwardVector = Rotation * Vector3.forward;
        Vector3 SideVector = Vector3.Cross(Vector3.up, ForwardVector);
        Quaternion RollAmplitudeMin = Quaternion.AngleAxis(Amplitude, ForwardVector);
        Quaternion RollAmplitudeMax = Quaternion.AngleAxis(-Amplitude, ForwardVector);
        Quaternion PitchAmplitudeMin = Quaternion.AngleAxis(Amplitude, SideVector);
        Quaternion PitchAmplitudeMax = Quaternion.AngleAxis(-Amplitude, SideVector);
        
        Quaternion YawAmplitudeMin = Quaternion.AngleAxis(Amplitude, Vector3.up);
        Quaternion YawAmplitudeMax = Quaternion.AngleAxis(-Amplitude, Vector3.up);
        
        while (SnakeBossObject.KOTimeInterpolation != SnakeBossObject.KODuration) {
            if (SnakeBossObject.KOTimeInterpolation < SnakeBossObject.KODuration - 1) {
                Quaternion RollRotation = Quaternion.Lerp(RollAmplitudeMin, RollAmplitudeMax, (Mathf.Sin(Time.time * Speed) + 1) / 2);
                Quaternion PitchRotation = Quaternion.Lerp(PitchAmplitudeMin, PitchAmplitudeMax, (Mathf.Cos(Time.time * Speed) + 1) / 2);
                VisualTransform.rotation = Rotation * PitchRotation * RollRotation;
            } else {
                Quaternion YawRotation = Quaternion.Lerp(YawAmplitudeMin, YawAmplitudeMax, (Mathf.Sin(Time.time * ShakeSpeed) + 1) / 2);
                VisualTransform.rotation = Rotation * YawRotation;
            
            }
            yield return null;
        }
        
    }

	/// <summary>
	/// Starts the happy particles and nods the head up to 15 degrees about Rotation until the
	/// boss's happy timer reaches HappyDuration.
	/// </summary>
	public IEnumerator HappyAnimation()
	{
        Happy = true;
        float Amplitude = 15;
        float Speed = 25;
        Vector3 ForwardVector = transform.forward;
        Vector3 SideVector = Vector3.Cross(ForwardVector, Vector3.up);
        
        Quaternion PitchAmplitudeMin = Quaternion.AngleAxis(Amplitude, SideVector);
        Quaternion PitchAmplitudeMax = Quaternion.AngleAxis(-Amplitude, SideVector);
        
        while (SnakeBossObject.HappyTimeInterpolation != SnakeBossObject.HappyDuration) {
            Quaternion PitchRotation = Quaternion.Lerp(PitchAmplitudeMin, PitchAmplitudeMax, (Mathf.Sin(Time.time * Speed) + 1) / 2);
            VisualTransform.rotation = Rotation * PitchRotation;
            yield return null;
        }
	}
}
