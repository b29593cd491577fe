/*
 * Drives a cube-shaped player on a grid. Outside the Death phase, LateUpdate picks one of three
 * kinds of motion each frame: an airborne jump arc or gravity fall, a grid step handed to
 * CubicMovement, or a push along a direction set by SetPush. It then eases the light sphere and
 * the visual mesh. Phase (Begin, Play, Death, End) decides what runs: the first landing moves
 * Begin to Play, zero hit points moves to Death, and Death starts a timer that leads to Respawn.
 * Triggers marked TriggerOnGridlock wait in TriggerList until the cube settles into a cell, where
 * TriggerPendingEvents fires them. Idle, Seesaw, Sleep, Angry and Invincible start and stop named
 * coroutines in their setters, so writing their backing fields directly skips that work.
 */
#pragma warning disable 0168 // variable declared but not used
#pragma warning disable 0219 // variable assigned but not used
#pragma warning disable 0414 // private field assigned but not used
#pragma warning disable 0618 // obsolete member used

using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Object = UnityEngine.Object;

/// <summary>
/// Only PlayerMotor and CubicMovement are added automatically by these attributes. Start also looks
/// up CubicCollider and InterfaceHandler with GetComponent, but nothing here forces those to exist.
/// </summary>
[RequireComponent(typeof(PlayerMotor))]
[RequireComponent(typeof(CubicMovement))]
public class PlayerController : MonoBehaviour
{
	/// <summary>
	/// Raised with this controller as sender in two places: on damage that does not kill, in
	/// DoDamage, and on entering the Death phase.
	/// </summary>
	public delegate void TakeDamageEvent(PlayerController sender);
	
	public event TakeDamageEvent OnTakeDamage;

	public DeathRespawnEffect DeathRespawnFX;
	public GameObject TrailLightFX, BeginLandingFX, LandingFX, PushTrailFX, SleepFX, AngryFX;

	/// <summary>
	/// Created from DeathRespawnFX the first time a death or respawn effect plays, then reused for
	/// every later death and respawn.
	/// </summary>
	private DeathRespawnEffect DeathRespawnFXInstance;
	
	public AudioClip SFX_Death, SFX_Respawn, SFX_IntenseHitGround, SFX_HitGround, SFX_Step, SFX_TakeDamage;

	/// <summary>
	/// Visual is the child named "Visual" and Sphere is its child "LightSphere". Both are looked up
	/// in Start, so they are null during Awake.
	/// </summary>
	public Transform Visual { get; private set; }
	public Transform Sphere { get; private set; }
	public CameraController CamController { get; private set; }

	/// <summary>
	/// Trail of the current push. SetPush creates it when it is null, and UpdatePushTrail sets it
	/// back to null when the push ends, so each push gets a fresh trail object.
	/// </summary>
	private VoxelTrailRenderer PushTrail;

	public int MaxHitPoints;
	/// <summary>
	/// These arrays are indexed with HitPoints - 1 or a colour index checked against MaxHitPoints,
	/// so each needs at least MaxHitPoints entries. With MaxHitPoints 3, indices 0 to 2 are used.
	/// </summary>
	public Color[] LightColor, SphereInnerColor, SphereOuterColor, EffectColor;
	bool invincible;
	public float InvincibleTime, RespawnTime;
	Transform RespawnTransform;
	public ZoneManager PlayerZoneManager, CameraZoneManager;

	/// <summary>
	/// Jump state written by SetJump and read by GetJumpPoint. JumpCounter runs from 0 toward 1
	/// over JumpDuration seconds of aerial updates.
	/// </summary>
	private float JumpCounter, JumpLength, JumpHeight, JumpDuration, JumpRotationSpeed, JumpFunctionParamSqrtHeight;
	private Vector3 JumpPoint, JumpDirectionMask, JumpRotationAxis;
	private Direction JumpDirection;

	public float Acceleration = 8.8f, PushAcceleration = 8.8f, MovementGravity = 4f, AerialGravity = 0.25f,
	MaxVelocity = 6f, MaxPushVelocity = 8f;
	/// <summary>
	/// Both values are compared with AerialVelocity.sqrMagnitude, so they are squared speeds: 1000
	/// is about 31.6 units per second and 100 is 10.
	/// </summary>
	private float BeginLandingThreshold = 1000f, LandingThreshold = 100f;
	/// <summary>
	/// Writing this field directly skips the clamping and recolouring that the HitPoints setter
	/// performs.
	/// </summary>
	public int hitPoints = 1;

	public float SphereSpeed = 2f;
	/// <summary>
	/// Offset of the light sphere from the cube. UpdatePlayerSphere or SeesawAnimation moves it
	/// toward a target offset at a limited speed each frame.
	/// </summary>
	private Vector3 SpherePosition = Vector3.zero;
	private float SphereIdleOffset;
	/// <summary>
	/// LiftFactor runs from 0 to 1 and raises the visual by up to LiftHeight while blocked.
	/// SphereMovementFactor is 1, -1 or 0 depending on whether the last velocity change came from
	/// the forward key, the reverse key or gravity, and it scales how far the sphere leans.
	/// </summary>
	private float LiftHeight = .2f, LiftFactor, SphereMovementFactor;

	private float targetVelocity;

	public float ShakeDuration = 1f, ShakeStrength = .5f;
	public bool ShakeFadeOut = true;

	/// <summary>
	/// Physics layer 12. LayerMask turns it into the bit mask 1 &lt;&lt; 12 = 4096.
	/// </summary>
	private static int _layer = 12;
	
	private PlayerPhase phase;
	public bool ResetSceneOnDeath;
	/// <summary>
	/// Set on landing and consumed at the start of the next LateUpdate, which then runs
	/// TriggerPendingEvents once.
	/// </summary>
	private bool RequiresTriggering;
	private bool grounded;

	public float IdleTime = 10f, SleepTime = 10f;

	public float AngryTime = 2f;
	private GameObject AngryGO;
	private bool angry;
	public bool Viberate;

	/// <summary>
	/// Order in which UpdateCubicMovement polls keys. When several keys are held, the first match
	/// wins, so Forward beats Left.
	/// </summary>
	private Direction[] MoveDirections = new Direction[] { Direction.Forward, Direction.Backward, Direction.Left, Direction.Right };

	private bool idle;
	public CubicCollider Collider { get; private set; }
	public CubicMovement Movement { get; private set; }

	public InterfaceHandler Interface { get; private set; }
	public PlayerMotor Motor { get; private set; }

	private bool seesaw, sleep;
	private GameObject SleepGO;

	/// <summary>
	/// World-space velocity while airborne. Its squared size at the moment of landing selects the
	/// landing effects and sounds in the Grounded setter.
	/// </summary>
	private Vector3 AerialVelocity = Vector3.zero;

	private bool pushed;
	private Direction PushHDirection, PushVDirection;
	/// <summary>
	/// PushBeginGridPosition is the last cell centre the push snapped to. CurrentPushDirection is
	/// the push vector actually applied, which turns downward when the cube slides off an edge.
	/// </summary>
	private Vector3 PushDirectionVector, PushBeginGridPosition, CurrentPushDirection;
	private float PushVelocity;

	public static int LayerMask
	{
		get
		{
			return 1 << _layer;
		}
	}

	public static int Layer
	{
		get
		{
			return _layer;
		}
	}

	/// <summary>
	/// A trail node recorded for one grid cell during a push, placed one cell late through
	/// TrailNodeQueue.
	/// </summary>
	struct PushTrailNode
	{
		public Direction HDirection, VDirection;
		public Vector3 GridPosition;

		public PushTrailNode(Direction HDir, Direction VDir, Vector3 GridPos)
		{
			HDirection = HDir;
			VDirection = VDir;
			GridPosition = GridPos;
		}
	}

	/// <summary>
	/// Between snaps this holds at most one node, the one for the most recently reached cell.
	/// UpdatePushMovement empties it before enqueueing, so a node is placed only once the next cell
	/// is reached.
	/// </summary>
	Queue<PushTrailNode> TrailNodeQueue;

	/// <summary>
	/// Shared material of the Visual renderer, captured in Start. Its _InnerColor and _OuterColor
	/// are the cage colours used as fade-in targets.
	/// </summary>
	Material materialBackup;
	/// <summary>
	/// Triggers flagged TriggerOnGridlock that the cube has entered but that have not fired yet.
	/// Heat plates stay in the list so they can keep dealing damage.
	/// </summary>
	List<Trigger> TriggerList;
	void Awake()
	{
		TriggerList = new List<Trigger>();
		TrailNodeQueue = new Queue<PushTrailNode>();
		PlayerZoneManager = new ZoneManager(this);
		CameraZoneManager = new ZoneManager(this);
		Phase = PlayerPhase.Begin;
		// Goes through the clamping setter, so the cap starts at MaxVelocity.
		TargetVelocity = MaxVelocity;
	}

	// Use this for initialization
	void Start()
	{
		Movement = GetComponent<CubicMovement>();
		Collider = GetComponent<CubicCollider>();
		Motor = GetComponent<PlayerMotor>();
		Interface = GetComponent<InterfaceHandler>();
		CamController = Camera.main.GetComponent<CameraController>();

		Visual = transform.FindChild("Visual");
		// Read from sharedMaterial so it keeps the asset's colours. Later .material accesses work
		// on a per-instance copy whose colours get faded.
		materialBackup = Visual.renderer.sharedMaterial;
		Sphere = Visual.FindChild("LightSphere");

		Movement.CanClimb = false;
		// CubicMovement calls these back when a step finishes and when the cube passes into a new
		// grid cell. Both end up in TriggerPendingEvents.
		Movement.SubscribeFinishedMove(OnFinishedMove);
		Movement.SubscribeMovedIntoGrid(OnMovedIntoGrid);
		// The setter clamps to the range 0 to MaxHitPoints and applies colour index 0. The colour
		// blends only if Phase is already Play; otherwise it is set at once.
		HitPoints = 1;
	}

	/// <summary>
	/// Triggers flagged TriggerOnGridlock are held back until the cube settles into a cell. All
	/// others get onTriggerEnter at once.
	/// </summary>
	void OnTriggerEnter(Collider Counterpart)
	{
		Trigger[] Triggers = Counterpart.gameObject.GetComponents<Trigger>();
		for(int i = 0, Length = Triggers.Length; i < Length; i++)
		{
			Trigger CurrentTrigger = Triggers[i];
			if(CurrentTrigger.TriggerOnGridlock)
				TriggerList.Add(CurrentTrigger);
			else
			{
				CurrentTrigger.onTriggerEnter(this);
			}
		}
	}

	/// <summary>
	/// Stay events reach every trigger component on the object each physics step, including those
	/// queued for gridlock.
	/// </summary>
	void OnTriggerStay(Collider Counterpart)
	{
		Trigger[] Triggers = Counterpart.gameObject.GetComponents<Trigger>();
		for(int i = 0, Length = Triggers.Length; i < Length; i++)
		{
			Trigger Trigger = Triggers[i];
			Trigger.onTriggerStay(this);
		}
	}

	/// <summary>
	/// Removing a queued trigger on exit means a trigger passed through before reaching a cell
	/// never fires. List.Remove drops only the first matching entry.
	/// </summary>
	void OnTriggerExit(Collider Counterpart)
	{
		Trigger[] Triggers = Counterpart.gameObject.GetComponents<Trigger>();
		for(int i = 0, Length = Triggers.Length; i < Length; i++)
		{
			Trigger CurrentTrigger = Triggers[i];
			if(CurrentTrigger.TriggerOnGridlock)
				TriggerList.Remove(CurrentTrigger);
			else
			{
				CurrentTrigger.onTriggerExit(this);
			}
		}
	}

	/// <summary>
	/// Applies damage from every queued heat plate that reports Damaging. The plates stay queued,
	/// so repeated checks keep dealing damage, limited only by DoDamage's invincibility window.
	/// </summary>
	public void CheckForHeatPlate()
	{
		if(TriggerList.Count != 0)
		{
			for(int i = 0; i < TriggerList.Count; i++)
			{
				HeatPlate CurrentHeatPlate = TriggerList[i] as HeatPlate;
				if(CurrentHeatPlate && CurrentHeatPlate.Damaging)
					DoDamage(CurrentHeatPlate.Damage, DamageType.Heat, CurrentHeatPlate.gameObject);
			}
		}
	}

	/// <summary>
	/// Reacts to the block the cube rests on. A LevelEnd switches Phase to End before Activate is
	/// called, which also resets movement and detaches the cube.
	/// </summary>
	public void CheckForObjectEvents(GameObject obj)
	{
		DissolvingBlock TempDissolvingBlock = obj.GetComponent<DissolvingBlock>();
		if(TempDissolvingBlock)
			TempDissolvingBlock.OnTouch();

		LevelEnd TempLevelEnd = obj.GetComponent<LevelEnd>();
		if(TempLevelEnd)
		{
			Phase = PlayerPhase.End;
			TempLevelEnd.Activate(this);
		}
	}

	/// <summary>
	/// With no block given, it probes downward itself. Every queued trigger except heat plates is
	/// removed and then fired. For example, with [HeatPlate, A, B]: index 0 is skipped, A is
	/// removed at index 1 and --i brings the loop back so B, now at index 1, is handled next. The
	/// remaining heat plates are then checked for damage.
	/// </summary>
	public void TriggerPendingEvents(GameObject DownBlock = null)
	{
		if(!DownBlock)
		{
			Collider.UpdateCollisionInfo(CollisionCheckOn.Down);
			if(Collider.Down)
				DownBlock = Collider.DownInfo.gameObject;
		}

		if(DownBlock)
			CheckForObjectEvents(DownBlock);
		
		if(TriggerList.Count != 0)
		{
			for(int i = 0; i < TriggerList.Count; i++)
			{
				Trigger CurrentTrigger = TriggerList[i];
				if(CurrentTrigger is HeatPlate)
					continue;
				TriggerList.RemoveAt(i);
				--i;
				CurrentTrigger.onTriggerEnter(this);
			}
		}
		CheckForHeatPlate();
	}

	private bool GetKey(Direction InputDir)
	{
		// Casts the direction straight to InputKeys, so the numeric values of the four move
		// directions must match their input keys.
		return GetKey((InputKeys)InputDir);
	}

	private bool GetKey(InputKeys Key)
	{
		// A disabled motor makes every key read as released, which stops all input-driven steps
		// and velocity changes.
		if(!Motor.enabled)
			return false;
		return Motor.InputCheck(Key);
	}

	// http://www.wolframalpha.com/input/?i=plot+-(((x*2-1)*sqrt(1))%5E2)%2B1&dataset=&asynchronous=false&equal=Submit
	Vector3 GetJumpPoint(float t)
	{
		// JumpFunctionParamSqrtHeight is sqrt(H), so this evaluates y = H - H(2t-1)^2, which is 0
		// at t = 0 and t = 1 and H at t = 0.5. With H = 1 and length 1, t = 0.25 gives y = 0.75
		// and a horizontal offset of 0.25. The mask is the jump direction plus up: for Forward it
		// is (0,1,1), which drops the x offset; for Backward it is (0,1,-1), which flips the z
		// offset.
		float yOffset = (-Mathf.Pow(((t * 2f - 1f) * JumpFunctionParamSqrtHeight), 2.0f)) + JumpHeight;
		float XZOffset = t * JumpLength;
		return JumpPoint + Vector3.Scale(new Vector3(XZOffset, yOffset, XZOffset), JumpDirectionMask);
	}

	/// <summary>
	/// Starts a jump from the rounded current position. The rotation axis is up crossed with the
	/// direction, so a Forward jump tumbles about +x.
	/// </summary>
	public void SetJump(Direction jumpDirection, float height, float length, float duration, float rotationSpeed)
	{
		JumpCounter = 0f;
		JumpHeight = height;
		JumpLength = length;
		JumpDuration = duration;
		JumpDirection = jumpDirection;
		JumpPoint = transform.position.Round();
		JumpRotationSpeed = rotationSpeed;
		// Stored as a square root because GetJumpPoint squares it again.
		JumpFunctionParamSqrtHeight = Mathf.Sqrt(height);
		Vector3 jumpDirectionVector = jumpDirection.DirectionToVector3();
		JumpRotationAxis = Vector3.Cross(Vector3.up, jumpDirectionVector);
		JumpDirectionMask = jumpDirectionVector + Vector3.up;
		
		// Jumping is set before Grounded is cleared so the cube is already flagged as jumping when
		// the Grounded setter switches it to airborne. That setter only acts if the cube was
		// grounded, and its initial AerialVelocity is replaced on the first jump frame.
		Jumping = true;
		Grounded = false;
		// A running grid step is ended before the cube is detached from its parent.
		if(Movement.Moving) Movement.EndMove();
		Movement.ChangeParent(null);
		Movement.HDirection = JumpDirection;
	}

	public void SetVisible(bool visible)
	{
		// Covers every renderer under Visual, including the sphere's, plus the sphere light.
		Renderer[] visualRenderers = Visual.GetComponentsInChildren<Renderer>();
		for(int i = 0; i < visualRenderers.Length; i++)
		{
			visualRenderers[i].enabled = visible;
		}
		Sphere.light.enabled = visible;
	}

	public void SetColor(int index, bool interpolate = true)
	{
		// Out-of-range indices are ignored. At zero hit points the caller passes -1, so dying
		// leaves the colour unchanged.
		if(index < 0 || index >= MaxHitPoints)
			return;
		 
		// Stops any blend still running, so two colour blends never overwrite each other.
		StopCoroutine("ColorInterpolation");
		if(interpolate)
			StartCoroutine("ColorInterpolation", index);
		else
		{
			Sphere.light.color = LightColor[index];
			Sphere.renderer.material.SetColor("_OuterColor", SphereOuterColor[index]);
			Sphere.renderer.material.SetColor("_InnerColor", SphereInnerColor[index]);
		}
	}

	public int HitPoints
	{
		get
		{
			return hitPoints;
		}
		set
		{
			hitPoints = Mathf.Clamp(value, 0, MaxHitPoints);
			// Blends only during Play. In the Begin and End phases, colour jumps straight to the
			// new index.
			SetColor(hitPoints - 1, Phase == PlayerPhase.Play); 
		}
	}

	public bool Invincible
	{
		get
		{
			return invincible;
		}
		set
		{
			// In Play, turning invincibility on restarts the blink. Turning it off, or setting it
			// in any other phase, stops blinking and forces the cube visible.
			invincible = value;
			if(Phase == PlayerPhase.Play)
			{
				if(invincible)
				{
					StopCoroutine("InvincibleBlink");
					StartCoroutine("InvincibleBlink");
				}
				else
				{
					StopCoroutine("InvincibleBlink");
					SetVisible(true);
				}
			}
			else
			{
				StopCoroutine("InvincibleBlink");
				SetVisible(true);
			}
		}
	}

	public float Velocity
	{
		get
		{
			return Movement.Velocity;
		}
		set
		{
			Movement.Velocity = value;
		}
	}

	/// <summary>
	/// Caps only key-driven acceleration in UpdateCubicMovement. Gravity-driven changes there are
	/// capped by MaxVelocity instead.
	/// </summary>
	public float TargetVelocity
	{
		get
		{
			return targetVelocity;
		}
		set
		{
			targetVelocity = Mathf.Clamp(value, 0f, MaxVelocity);
		}
	}

	/// <summary>
	/// Set by DoDamage's knock-back reactions. While true, player input no longer changes velocity
	/// and an unsupported cube keeps stepping in its HDirection. OnFinishedMove clears it once
	/// there is ground below.
	/// </summary>
	public bool ForceFinishMoveUntilSafe { get; set; }
	public bool ForceFinishMove { get; set; }

	public bool HasMaxHP
	{
		get
		{
			return HitPoints == MaxHitPoints;
		}
	}

	public PlayerPhase Phase
	{
		get
		{
			return phase;
		}
		set
		{
			// The checks below compare against the old phase before it is replaced: leaving Death
			// turns off camera smoothing, and leaving Begin resets the interface timer.
			if(phase == value)
				return;
			if(phase == PlayerPhase.Death)
				CamController.SmoothMovement = false;
			if(phase == PlayerPhase.Begin)
				Interface.ResetTimer();
			phase = value;
			Movement.GridInterpolation = value == PlayerPhase.Play;
			// Grid movement runs only in Begin and Play, and grid interpolation only in Play.
			Movement.enabled = value == PlayerPhase.Play || value == PlayerPhase.Begin;
			switch(value)
			{
				case PlayerPhase.Begin:
					if(Interface)
						Interface.Visible = false;
					break;
				case PlayerPhase.Play:
					if(Interface)
						Interface.Visible = true;
					break;
				case PlayerPhase.Death:
					if(Interface)
						Interface.Visible = true;
					if(SFX_Death != null && Settings.SoundFx) audio.PlayOneShot(SFX_Death);
					if(OnTakeDamage != null)
						OnTakeDamage(this);
					if(Angry)
						Angry = false;
					// Coroutines are stopped before RespawnTimer starts, so the timer itself is
					// not cancelled.
					StopAllCoroutines();
					SetVisible(false);
					Movement.Reset();
					TriggerList.Clear();
					// The physics collider is turned off while dead so no trigger events arrive.
					// Respawn turns it back on.
					collider.enabled = false;
					StartCoroutine("RespawnTimer");
					if(!DeathRespawnFXInstance)
						DeathRespawnFXInstance = Instantiate(DeathRespawnFX) as DeathRespawnEffect;
					DeathRespawnFXInstance.PlayDeath(transform.position);
					break;
				case PlayerPhase.End:
					if(Interface)
						Interface.Visible = false;
					if(Angry)
						Angry = false;
					StopAllCoroutines();
					SetVisible(true);
					Movement.Reset();
					// GridPosition is computed from the local position and assigned while still
					// parented. Detaching afterwards keeps the snapped world position.
					transform.localPosition = GridPosition;
					transform.localRotation = Quaternion.identity;
					transform.parent = null;
					break;
			}
		}
	}

	public bool Grounded
	{
		get
		{
			return grounded;
		}
		set
		{
			if(value == grounded)
				return;
			// Landing examples: at 12 units per second the squared speed is 144, which is above
			// LandingThreshold but below BeginLandingThreshold, so only SFX_HitGround plays. At 40
			// units per second the squared speed is 1600, giving the landing effect, camera shake
			// and the intense sound. In the Begin phase any landing switches to Play.
			grounded = value;
			Movement.GridInterpolation = value;
			if(value)
			{
				if(Phase == PlayerPhase.Begin || AerialVelocity.sqrMagnitude > BeginLandingThreshold)
				{
					if(Phase == PlayerPhase.Begin)
						Phase = PlayerPhase.Play;
					if(AerialVelocity.sqrMagnitude > LandingThreshold)
					{
						Effect.Create(BeginLandingFX, transform.position);
						if(CamController)
							CamController.Shake(ShakeDuration, ShakeStrength, ShakeFadeOut);
						if(SFX_IntenseHitGround != null && Settings.SoundFx) audio.PlayOneShot(SFX_IntenseHitGround);
					}
				}
				else if(AerialVelocity.sqrMagnitude > LandingThreshold && SFX_HitGround != null && Settings.SoundFx)
					audio.PlayOneShot(SFX_HitGround);
				// Landing clears aerial and step speed and ends a jump. RequiresTriggering makes
				// the next LateUpdate fire queued triggers for the landing spot.
				AerialVelocity = Vector3.zero;
				Movement.Velocity = 0f;
				Jumping = false;
				RequiresTriggering = true;
			}
			else
			{
				Idle = false;
				// Unless moving upward, a fall continues at the current step speed. A step
				// velocity of -3 becomes an aerial velocity of (0,-3,0).
				if(Movement.VDirection != Direction.Up)
					AerialVelocity = new Vector3(0f, -Mathf.Abs(Movement.Velocity), 0f);
				Movement.ChangeParent(null);
			}
		}
	}

	public bool Angry
	{
		get
		{
			return angry;
		}
		set
		{
			if(angry == value)
				return;
			// Viberate follows Angry, which makes the sphere wobble quickly in UpdatePlayerSphere.
			// The effect object is created inside AngryAnimation and destroyed here.
			Viberate = angry = value;
			if(value)
				StartCoroutine("AngryAnimation");
			else if(AngryGO)
			{
				StopCoroutine("AngryAnimation");
				Destroy(AngryGO);
				AngryGO = null;
			}
		}
	}

	/// <summary>
	/// Cleared at the start of every LateUpdate and set when BeginMove reports Block, so it lasts
	/// only for the frame of the blocked attempt.
	/// </summary>
	public bool Blocked { get; private set; }

	public bool Idle
	{
		get
		{
			return idle;
		}
		set
		{
			if(idle == value)
				return;
			// Becoming idle starts IdleTimer, which turns on Seesaw after IdleTime seconds.
			// Leaving idle cancels the timer and clears both Seesaw and Sleep.
			idle = value;
			if(value)
			{
				StopCoroutine("IdleTimer");
				StartCoroutine("IdleTimer");
			}
			else
			{
				StopCoroutine("IdleTimer");
				Seesaw = false;
				Sleep = false;
			}
		}
	}

	public bool Seesaw
	{
		get
		{
			return seesaw;
		}
		set
		{
			if(value == seesaw)
				return;
			// Turning Seesaw off stops the rocking and resets the visual's rotation that the
			// animation left behind.
			seesaw = value;
			if(value)
			{
				StopCoroutine("SeesawAnimation");
				StartCoroutine("SeesawAnimation");
			}
			else
			{
				StopCoroutine("SeesawAnimation");
				Visual.localRotation = Quaternion.identity;
			}
		}
	}

	public bool Sleep
	{
		get
		{
			return sleep;
		}
		set
		{
			if(sleep == value)
				return;
			sleep = value;
			if(value)
			{
				// The sleep effect follows the sphere when a sphere exists. UpdatePlayerSphere
				// keeps it aligned with the parent's rotation.
				SleepGO = Instantiate(SleepFX) as GameObject;
				if(Sphere)
				{
					SleepGO.transform.parent = Sphere.transform;
					SleepGO.transform.localPosition = Vector3.zero;
				}
			}
			else if(SleepGO)
			{
				ParticleSystem SleepParticles = SleepGO.GetComponentInChildren<ParticleSystem>();
				if(SleepParticles)
				{
					float FadeLifetime = .75f;
					// Ending sleep stops new particles and lets the effect play out. Each
					// particle's remaining lifetime is scaled so all fade within 0.75 s: with
					// startLifetime 2, a particle with 1 s left gets 0.375 s. The object is
					// destroyed after startLifetime.
					SleepParticles.emissionRate = 0f;
					SleepParticles.loop = false;
					SleepParticles.time = SleepParticles.duration;
					Destroy(SleepGO, SleepParticles.startLifetime);
					ParticleSystem.Particle[] Particles = new ParticleSystem.Particle[SleepParticles.particleCount];
					int ParticleCount = SleepParticles.GetParticles(Particles);
					for(int i = 0; i < ParticleCount; i++)
					{
						ParticleSystem.Particle CurrentParticle = Particles[i];
						CurrentParticle.lifetime = FadeLifetime * CurrentParticle.lifetime / SleepParticles.startLifetime;
						CurrentParticle.startLifetime = FadeLifetime;
						Particles[i] = CurrentParticle;
					}
					SleepParticles.SetParticles(Particles, ParticleCount);
				}
				else
					Destroy(SleepGO);
				SleepGO = null;
			}
		}
	}

	public bool Pushed
	{
		get
		{
			return pushed;
		}
		private set
		{
			if(pushed == value)
				return;
			pushed = value;
			// While pushed, grid interpolation is off because UpdatePushMovement places the cube
			// itself. Clearing Pushed with a trail active runs the closing branch of
			// UpdatePushTrail, which adds the final node and releases the trail.
			Movement.GridInterpolation = !value;
			if(!value && PushTrail != null)
				UpdatePushTrail(PushHDirection, PushVDirection);
		}
	}

	public bool Jumping { get; private set; }
	public bool WallFalling { get; private set; }

	public Color CurrentEffectColor
	{
		get
		{
			// Indexes with HitPoints - 1, so it reads index 0 at one hit point.
			return EffectColor[HitPoints - 1];
		}
	}

	public Vector3 GridPosition
	{
		get
		{
			// Local position rounded to the grid of the current parent, shifted by the GridOffset
			// chosen in ChangePushParent.
			return transform.localPosition.Round(Movement.GridOffset);
		}
	}

	public Vector3 GlobalGridPosition
	{
		get
		{
			if(transform.parent)
				return transform.parent.TransformPoint(GridPosition);
			return transform.position.Round();
		}
	}

	public void SetRespawnPoint(Transform respawnTransform)
	{
		RespawnTransform = respawnTransform;
	}

	/// <summary>
	/// Returns true unless the cube was already invincible when hit. Hit points drop only when not
	/// invincible and in Play, but the knock-back reaction below is chosen and applied even while
	/// invincible.
	/// </summary>
	public bool DoDamage(int Damage, DamageType Type, GameObject DamageSource)
	{
		bool AlreadyInvincible = invincible;
		if(!invincible && Phase == PlayerPhase.Play)
		{
			if(SFX_TakeDamage != null && Settings.SoundFx) audio.PlayOneShot(SFX_TakeDamage);
			HitPoints = Mathf.Clamp(HitPoints - Damage, 0, MaxHitPoints);

			// A killing hit switches to Death and returns before any knock-back.
			if(HitPoints == 0)
			{
				Phase = PlayerPhase.Death;
				return true;
			}
			// Starts the invincibility blink, and with it the window that blocks further damage.
			Invincible = true;
			if(OnTakeDamage != null)
				OnTakeDamage(this);
		}
		DamageReaction Reaction = DamageReaction.Ignore;
		// Bullets and lasers make an airborne, non-jumping cube jump. On the ground, a moving cube
		// jumps if something is close behind it and otherwise rolls back; a still cube is knocked
		// a cell away by bullets only. Shots and snakes knock a still cube away. Heat causes no
		// movement.
		if(Type == DamageType.Bullet || Type == DamageType.Lazer)
		{
			if(!Grounded)
			{
				if(!Jumping)
					Reaction = DamageReaction.Jump;
			}
			else
			{
				if(Movement.Moving)
				{
					if(Collider.Collides(-Movement.HDirection.DirectionToVector3(), Collider.CubeDiagonalPlusSigma))
					{
						if(!Jumping)
							Reaction = DamageReaction.Jump;
					}
					else
						Reaction = DamageReaction.Return;
				}
				else if(Type == DamageType.Bullet)
					Reaction = DamageReaction.Move;
			}
		}
		else if(Type == DamageType.Shot || Type == DamageType.Snake)
		{
			if(Movement.Moving)
				Reaction = DamageReaction.Ignore;
			else
				Reaction = DamageReaction.Move;
		}
		else if(Type == DamageType.Heat)
			Reaction = DamageReaction.Ignore;

		switch(Reaction)
		{
			case DamageReaction.Move:
				// Steps the cube in the grid direction pointing from the damage source toward the
				// cube, at full speed.
				Movement.BeginMove((transform.position - DamageSource.transform.position).Vector3ToDirection());
				Movement.Velocity = MaxVelocity;
				ForceFinishMoveUntilSafe = true;
				break;
			case DamageReaction.Return:
				ForceFinishMoveUntilSafe = true;
				// A negative velocity runs the current step backwards toward the cell it started
				// from.
				Movement.Velocity = -MaxVelocity;
				break;
			case DamageReaction.Jump:
				// One-unit hop taking 0.5 s, spinning at 180 degrees per second, so the cube turns
				// a quarter turn over the jump.
				SetJump(Movement.HDirection, 1f, 1f, .5f, 180f);
				break;
		}

		// A reacting hit during a push places the cube one push-step back from the source and ends
		// the push.
		if(Pushed && Reaction != DamageReaction.Ignore)
		{
			transform.position = DamageSource.transform.position - CurrentPushDirection;
			Pushed = false;
		}
		
		// Only a snake hit that actually lands, when the cube was not already invincible, makes
		// the cube angry.
		if(!AlreadyInvincible && Type == DamageType.Snake)
			Angry = true;

		// Also true when the hit arrived outside Play, since only prior invincibility makes it
		// false.
		return !AlreadyInvincible;
	}

	public void Respawn()
	{
		StopAllCoroutines();
		// Either reloads the level or resets resettable objects through CheckpointManager and
		// restores the cube in place at RespawnTransform.
		if(ResetSceneOnDeath)
		{
			CheckpointManager.ClearResetableList();
			Application.LoadLevel(Application.loadedLevel);
		}
		else
		{
			CheckpointManager.DoReset();
			
			collider.enabled = true;
			HitPoints = 1;
			Invincible = false;
			
			Movement.Reset();
			// The respawn point's parent becomes the cube's parent, so respawning on a moving
			// platform rides along with it.
			Movement.ChangeParent(RespawnTransform.parent ? RespawnTransform.parent.gameObject : null);
			transform.position = RespawnTransform.position;
			transform.localRotation = Quaternion.identity;
	
			CamController.SmoothMovement = false;
	
			if(SFX_Respawn != null && Settings.SoundFx) audio.PlayOneShot(SFX_Respawn);
			
			Velocity = 0f;
			AerialVelocity = Vector3.zero;
			Idle = false;
			Sleep = false;
			Seesaw = false;
			Jumping = false;
			Pushed = false;
			// Grounded is set after Pushed and Jumping are cleared. With AerialVelocity at zero,
			// the landing plays no effects and only queues trigger processing.
			Grounded = true;
			ForceFinishMove = false;
			HitPoints = 1;
			// Leaving Death disables camera smoothing and re-enables grid movement.
			Phase = PlayerPhase.Play;
			// StopAllCoroutines may have killed a running AngryAnimation while angry stayed true.
			// Clearing and setting the flag again tears down its leftover effect and starts a new
			// animation, which needs Phase to be Play to run.
			if(Angry)
				Angry = false;
			Angry = true;

			if(!DeathRespawnFXInstance)
				  DeathRespawnFXInstance = Instantiate(DeathRespawnFX)  as DeathRespawnEffect;
			DeathRespawnFXInstance.PlayRespawn(RespawnTransform.position);
		}
	}

	IEnumerator IdleTimer()
	{
		yield return new WaitForSeconds(IdleTime);
		Seesaw = true;
	}

	IEnumerator InvincibleTimer()
	{
		yield return new WaitForSeconds(InvincibleTime);
		invincible = false;
	}

	IEnumerator RespawnTimer()
	{
		yield return new WaitForSeconds(RespawnTime);
		// Runs RespawnTime seconds after death. Respawn checks ResetSceneOnDeath again, so both
		// paths reload the level the same way.
		if(ResetSceneOnDeath)
			{ CheckpointManager.ClearResetableList(); Application.LoadLevel(Application.loadedLevel); }
		else
			Respawn();
	}

	IEnumerator AngryAnimation()
	{
		// Builds the effect here, so AngryGO exists only while the animation runs.
		AngryGO = Instantiate(AngryFX) as GameObject;
		Material Mat = AngryGO.GetComponentInChildren<Renderer>().material;

		float AngryCounter = AngryTime;

		// Computed once at the start, so the effect stays offset along the parent's up direction
		// as it was when the animation began.
		Vector3 UpVector = (transform.parent ? transform.parent.rotation * Vector3.up : Vector3.up) * 1.5f;

		while(AngryCounter > 0f && Phase == PlayerPhase.Play)
		{
			AngryCounter = Mathf.Max(AngryCounter - Time.deltaTime, 0f);
			Color col = Mat.color;
			// The value rises from 0 to a peak of 4 and back to 0 over AngryTime. With AngryTime
			// 2, after 0.08 s it is sin(0.04π)*4 ≈ 0.5. Color.Lerp clamps at 1, so the sphere is
			// fully red from about 8% to 92% of the duration.
			col.a = Mathf.Sin(AngryCounter / AngryTime * Mathf.PI) * 4f;
			Mat.color = col;

			Sphere.light.color = Color.Lerp(LightColor[HitPoints - 1], Color.red, col.a);
		    Sphere.renderer.material.SetColor("_InnerColor", Color.Lerp(SphereInnerColor[HitPoints - 1], Color.red,col.a));
			Sphere.renderer.material.SetColor("_OuterColor", Color.Lerp(SphereOuterColor[HitPoints - 1], Color.red,col.a));

			AngryGO.transform.position = transform.position + UpVector;
			// Turns the effect to face the main camera every frame.
			AngryGO.transform.rotation = Quaternion.LookRotation(Camera.main.transform.position - AngryGO.transform.position);

			yield return null;
		}
		// Reached when time runs out or the phase leaves Play. Clearing Angry destroys the effect.
		Angry = false;
	}

	IEnumerator SeesawAnimation()
	{
		float CollisionOffset = .05f;

		Vector3 CurrentDirection;
		float CurrentSize, RightSize;
		// Picks a random rocking axis. If a neighbour is within half the cube's size plus 0.05 on
		// either side of that axis, it tries the other axis; if that is blocked too, the cube goes
		// straight to Sleep.
		if(Random.Range(0, 2) == 1)
		{
			CurrentDirection = Vector3.forward;
			CurrentSize = transform.lossyScale.z * .5f;
			RightSize = transform.lossyScale.x * .5f;
		}
		else
		{
			CurrentDirection = Vector3.right;
			CurrentSize = transform.lossyScale.x * .5f;
			RightSize = transform.lossyScale.z * .5f;
		}
		Vector3 RightVector = Vector3.Cross(Vector3.up, CurrentDirection);
		// Half the cube's height downward, pointing from the centre to the bottom face.
		Vector3 DownVector = Vector3.down * transform.lossyScale.y * .5f;

		bool CollidesForward = Collider.Collides(CurrentDirection, CurrentSize + CollisionOffset);
		bool CollidesBack = Collider.Collides(-CurrentDirection, CurrentSize + CollisionOffset);

		if(CollidesForward || CollidesBack)
		{
			float TempSize = CurrentSize;
			CurrentDirection = RightVector;
			RightVector = Vector3.Cross(Vector3.up, CurrentDirection);
			CurrentSize = RightSize;
			RightSize = TempSize;

			CollidesForward = Collider.Collides(CurrentDirection, CurrentSize + CollisionOffset);
			CollidesBack = Collider.Collides(-CurrentDirection, CurrentSize + CollisionOffset);
			if(CollidesForward || CollidesBack)
			{
				Seesaw = false;
				Sleep = true;
			}
		}
		CurrentDirection *= CurrentSize;
		RightVector *= RightSize;

		float Counter = 0f;
		float Angle = 0f;
		float SeesawSphereSpeed = SphereSpeed / 2f;
		while(seesaw)
		{
			Counter += Time.deltaTime;
			// Swings ±10 degrees with a period of 2π/5 ≈ 1.26 s.
			Angle = Mathf.Sin(Counter * 5f) *  10f;

			// The visual is reset each frame before rotating, so the angle is absolute rather than
			// added to last frame's tilt.
			Visual.localPosition = Vector3.zero;
			Visual.localRotation = Quaternion.identity;

			Vector3 CurrentMoveDirection = Mathf.Sign(Angle) * CurrentDirection;
			// The pivot is the bottom edge on the side the cube tips toward, chosen by the sign of
			// Angle.
			Vector3 P1Edge = CurrentMoveDirection - RightVector + DownVector;
			Vector3 P2Edge = CurrentMoveDirection + RightVector + DownVector;
			
			Quaternion ParentRotation = transform.parent != null ? transform.parent.rotation : Quaternion.identity;

			P1Edge = Visual.position + ParentRotation * P1Edge;
			P2Edge = Visual.position + ParentRotation * P2Edge;
			

			Visual.RotateAround(P1Edge, P2Edge - P1Edge, Angle);

			// The sphere leans 0.15 toward the tipped side at half of SphereSpeed.
			Vector3 TargetPosition = CurrentMoveDirection * .15f;
			Vector3 OffsetPosition = TargetPosition  - SpherePosition;
			float OffsetMagnitude = OffsetPosition.magnitude;
	        // t is the share of the remaining distance that the speed limit allows this frame.
	        // With an offset of 0.1, speed 1 and dt 0.02: (0.1 - 0.02)/0.1 = 0.8, so t = 0.2 and
	        // the sphere moves 0.02. When the offset is shorter than one frame's travel, t becomes
	        // 1 and the sphere snaps to the target.
	        float t = 1.0f - Mathf.Clamp((OffsetMagnitude - SeesawSphereSpeed * Time.deltaTime) / OffsetMagnitude, 0.0f, 1.0f);
			if(OffsetMagnitude > 0f)
				SpherePosition = Vector3.Lerp(SpherePosition, TargetPosition, t);

			if(transform.parent != null)
				Sphere.position = Visual.position + transform.parent.rotation * SpherePosition;
			else
				Sphere.position = Visual.position + SpherePosition;

			// After SleepTime seconds of rocking, the cube falls asleep.
			if(Counter > SleepTime)
			{
				Seesaw = false;
				Sleep = true;
			}
			yield return null;
		}
	}

	IEnumerator ColorInterpolation(int index)
	{
		// Blends from whatever colours are showing now, so an interrupted blend continues smoothly
		// toward the new target.
		Color StartLightColor = Sphere.light.color;
		Color StartSphereOuterColor = Sphere.renderer.material.GetColor("_OuterColor");
		Color StartSphereInnerColor = Sphere.renderer.material.GetColor("_InnerColor");
		float Duration = .5f;
		float Counter = 0f;
		while(true)
		{
			// Counter is clamped to Duration, so the exact equality test below ends the blend
			// after 0.5 s.
			Counter = Mathf.Clamp(Counter + Time.deltaTime, 0f, Duration);

			Color CurrentSphereOuterColor = Color.Lerp(StartSphereOuterColor, SphereOuterColor[index], Counter / Duration);
			Color CurrentSphereInnerColor = Color.Lerp(StartSphereInnerColor, SphereInnerColor[index], Counter / Duration);
			Color CurrenLightColor = Color.Lerp(StartLightColor, LightColor[index], Counter / Duration);

			Sphere.light.color = CurrenLightColor;
		    Sphere.renderer.material.SetColor("_OuterColor", CurrentSphereOuterColor);
			Sphere.renderer.material.SetColor("_InnerColor", CurrentSphereInnerColor);

			if(Counter == Duration)
				yield break;
			yield return 0;
		}
	}

	IEnumerator InvincibleBlink()
	{
		float BlinkInterval = .1f;
		float BlinkCounter = 0f;
		float Counter = 0f;
		bool visible = true;
		while(true)
		{
			Counter = Mathf.Clamp(Counter + Time.deltaTime, 0f, InvincibleTime);

			BlinkCounter += Time.deltaTime;
			if(BlinkCounter > BlinkInterval)
			{
				// Subtracting the interval, rather than zeroing the counter, keeps leftover time
				// so the toggling stays at 0.1 s even with uneven frames.
				BlinkCounter -= BlinkInterval;
				SetVisible(visible = !visible);
			}

			// Clearing Invincible through the setter ends the blink and leaves the cube visible.
			if(Counter == InvincibleTime)
			{
				Invincible = false;
				yield break;
			}
			yield return 0;
		}
	}

	/// <summary>
	/// The sign of speed picks the direction: positive fades the sphere in and the cage toward its
	/// original colours, negative fades toward transparent and black. The sphere's LightPulse gets
	/// the same speed.
	/// </summary>
	public void StartFadeInOut(float speed)
	{
		StopCoroutine("FadeSphereAndCage");
		StartCoroutine("FadeSphereAndCage", speed);
	
		LightPulse lpulse = Sphere.GetComponent<LightPulse>();
		lpulse.Fade(speed);
	}

	IEnumerator FadeLight(float speed)
	{
		if(Sphere.light)
		{
			LightPulse pulse = Sphere.GetComponent<LightPulse>();
			float t = 0f;
		
			// light color
			float intensityFactor = Sphere.light.intensity / pulse.IntensityTo;
			// Both factors start from the light's current value relative to the pulse target and
			// rise by step each frame. For example, intensity 0.5 against a target of 2 starts at
			// 0.25. Mathf.Lerp clamps them at 1.
			float rangeFactor = Sphere.light.range / pulse.RangeTo;

			do
			{
				// calculate step
				float step = speed * Time.deltaTime;
				t = t + step;
				
				// lerp color
				intensityFactor += step;
				rangeFactor += step;
				// The pulse stays disabled while the fade drives the light and is restarted once t
				// reaches 1, after 1/speed seconds.
				if(t >= 1f)
				{
					// animate light
					pulse.enabled = true;
					pulse.RestartPulse();
				}
				else
				{
					pulse.enabled = false;
				}
				Sphere.light.intensity = Mathf.Lerp(0f, pulse.IntensityTo, intensityFactor);
				Sphere.light.range = Mathf.Lerp(0f, pulse.RangeTo, rangeFactor);
				
				yield return 0;
			}
			while(t < 1.0f); // finished lerp - transition finished?
		}

		yield break;
	}

	IEnumerator FadeSphereAndCage(float speed)
	{
		if(Sphere.renderer != null && Sphere.renderer.material != null)
		{
			float t = 0f;
			
			Color cageInnerColTarget;
			Color cageOuterColTarget;
			// Positive speed targets the cage colours saved from the shared material; otherwise
			// the target is black.
			if(speed > 0f)
			{
				cageInnerColTarget = materialBackup.GetColor("_InnerColor");
				cageOuterColTarget = materialBackup.GetColor("_OuterColor");
			}
			else
			{
				cageInnerColTarget = Color.black;
				cageOuterColTarget = Color.black;
			}
			
			Color cageInnerCol = Visual.renderer.material.GetColor("_InnerColor");
			Color cageOuterCol = Visual.renderer.material.GetColor("_OuterColor");
			do
			{
				// calculate step
				float step = speed * Time.deltaTime;
				// t grows by the absolute step while the sphere alpha moves by the signed step.
				// With speed -2 and dt 0.02, alpha drops 0.04 per frame and the cage reaches black
				// after 0.5 s.
				t = t + Mathf.Abs(step);
				t = Mathf.Clamp01(t);

				// target col
				Color innerCol = Sphere.renderer.material.GetColor("_InnerColor");
				Color outerCol = Sphere.renderer.material.GetColor("_OuterColor");
				innerCol.a = innerCol.a + step;
				innerCol.a = Mathf.Clamp01(innerCol.a);
				outerCol.a = outerCol.a + step;
				outerCol.a = Mathf.Clamp01(outerCol.a);
				Sphere.renderer.material.SetColor("_InnerColor", innerCol);
				Sphere.renderer.material.SetColor("_OuterColor", outerCol);

				// lerp cage out
				Visual.renderer.material.SetColor("_InnerColor", Color.Lerp(cageInnerCol, cageInnerColTarget, t));
				Visual.renderer.material.SetColor("_OuterColor", Color.Lerp(cageOuterCol, cageOuterColTarget, t));
				
				yield return 0;
			}
			while(t < 1.0f); // finished lerp - transition finished?
		}

		yield break;
	}

	public void SetPlayerFadeState(float alpha)
	{
		// Sets a fixed fade level instead of animating one. Alpha 1 or more hands the light back
		// to LightPulse; below that, intensity and range are set directly.
		if(Sphere.renderer != null && Sphere.renderer.material != null && Sphere.light != null && Visual.renderer != null)
		{
			LightPulse pulse = Sphere.GetComponent<LightPulse>();
			if(alpha >= 1.0f)
			{
				// enable light pulse
				pulse.enabled = true;
				pulse.RestartPulse();
			}
			else
			{
				// animate light manually
				pulse.enabled = false;
				Sphere.light.intensity = Mathf.Lerp(0f, pulse.IntensityTo, alpha);
				Sphere.light.range = Mathf.Lerp(0f, pulse.RangeTo, alpha);
			}

            Color innerCol = Sphere.renderer.material.GetColor("_InnerColor");
            Color outerCol = Sphere.renderer.material.GetColor("_OuterColor");
            innerCol.a = alpha;
            outerCol.a = alpha;
            Sphere.renderer.material.SetColor("_InnerColor", innerCol);
            Sphere.renderer.material.SetColor("_OuterColor", outerCol);

            Color cageInnerColTarget = materialBackup.GetColor("_InnerColor");
			Color cageOuterColTarget = materialBackup.GetColor("_OuterColor");
			// Multiplying the colours scales their alpha channel along with red, green and blue.
			Visual.renderer.material.SetColor("_InnerColor", cageInnerColTarget * alpha);
            Visual.renderer.material.SetColor("_OuterColor", cageOuterColTarget * alpha);
		}
	}

	public void OnMovedIntoGrid()
	{
		// Relies on the collider's last downward check, which this method does not refresh.
		if(Collider.Down)
			TriggerPendingEvents(Collider.DownInfo.gameObject);
		else	
			TriggerPendingEvents(null);
	}

	public void OnFinishedMove()
	{
		// The floor direction for the step sound. Off flat ground it is rotated a quarter turn
		// about the cube's right axis, with the sign taken from the numeric VDirection value.
		Vector3 MovementDirection = Vector3.down;
		if(Movement.VDirection != Direction.None)
		{
			Vector3 RightVector = Vector3.Cross(Vector3.up, Movement.HDirection.DirectionToVector3());
			Quaternion rotation = Quaternion.AngleAxis(-90f * Mathf.Sign((float)Movement.VDirection), RightVector);
			MovementDirection = rotation * MovementDirection;
		}
			
		CombinedRaycastHit info;
		if(Collider.Collides(MovementDirection, out info, Collider.CubeSizePlusSigma.y))
		{
			if(SFX_Step != null && Settings.SoundFx) audio.PlayOneShot(SFX_Step);
		}
		// A completed step ends forced finishing. Forced finishing until safe ends only when there
		// is ground below.
		ForceFinishMove = false;

		if(Collider.Down)
		{
			TriggerPendingEvents(Collider.DownInfo.gameObject);
			ForceFinishMoveUntilSafe = false;
		}
		else
		{
			TriggerPendingEvents(null);
		}		
	}

	public void StopCurrentMove()
	{
		if(Movement.Moving)
			Movement.EndMove();
	}
	
	void LateUpdate()
	{
		// Fires triggers queued by a landing during the previous frame, before any new movement.
		if(RequiresTriggering)
		{
			RequiresTriggering = false;
			TriggerPendingEvents();
		}
		Blocked = false;
		if(Phase == PlayerPhase.Death)
			return;
		// Airborne cubes run the jump or fall update. Grounded ones are snapped by collision when
		// not stepping, then stepped or pushed, then collision-checked while a step is running.
		if(Phase != PlayerPhase.End)
		{
			if(!Grounded)
				UpdateAerialMovement();
			else
			{
				if(!Movement.Moving)
				{
					Vector3 CurrentPosition = transform.position;
					Collider.UpdateCollision(ref CurrentPosition);					
					transform.position = CurrentPosition;
				}
				if(!Pushed)
					UpdateCubicMovement();
				else
					UpdatePushMovement();
				if(Movement.Moving)
					Collider.UpdateMoveCollision();
			}
		}
		// During Seesaw, SeesawAnimation positions the sphere itself.
		if(!Seesaw)
			UpdatePlayerSphere();
	
		// Update Shader
		Shader.SetGlobalVector("_PlayerPosition", transform.position);
	}

	private void UpdateAerialMovement()
	{
		Vector3 DeltaPosition;
		if(Jumping)
		{
			// Jump position is sampled from the arc, and AerialVelocity is derived from the
			// frame's displacement so landing thresholds still work.
			JumpCounter += Time.deltaTime / JumpDuration;
			DeltaPosition = GetJumpPoint(JumpCounter) - transform.position;
            AerialVelocity = DeltaPosition / Time.deltaTime;
		}
		else 
		{
			// Without a jump, AerialGravity pulls the velocity down by AerialGravity units per
			// second, each second.
			AerialVelocity -= new Vector3(0f, Time.deltaTime * AerialGravity, 0f);
			DeltaPosition = AerialVelocity * Time.deltaTime;
		}
		// Grid Magic
		float DeltaMagnitude = DeltaPosition.magnitude;
		CombinedRaycastHit hit;
		Ray ray = new Ray(transform.position, DeltaPosition);
		// The cast reaches half a unit past this frame's movement. On a hit, the cube's centre is
		// placed half a unit back from the hit point along the motion, which is where a unit
		// cube's face touches the surface.
		if(Collider.Collides(transform.position, DeltaPosition, out hit, DeltaMagnitude + .5f))
		{
			transform.position = ray.GetPoint(hit.distance) - DeltaPosition.normalized * .5f;
			
			// Grid Shenanigans
			Movement.ChangeParent(hit.gameObject);
			// After attaching to the surface, position snaps to the parent's grid and rotation to
			// the nearest grid rotation. The cast is repeated because snapping can move the cube
			// onto a different object.
			transform.localPosition = GridPosition;
			transform.localRotation = transform.localRotation.Round();

			CombinedRaycastHit newHit;
			if(Collider.Collides(transform.position, DeltaPosition, out newHit, DeltaMagnitude + .5f))
			{
				GameObject OldObject = hit.gameObject; hit = newHit;
				if(OldObject != hit.gameObject)
				{
					Movement.ChangeParent(hit.gameObject);			
				}
			}
			
			// Only fast landings, above a squared speed of 100, leave a landing mark tinted with
			// the current effect colour.
			if(AerialVelocity.sqrMagnitude > LandingThreshold)
				Effect.CreateOnSurface(transform, hit, LandingFX, null, CurrentEffectColor);
			
			Grounded = true;
		}
		else
		{
			transform.position += DeltaPosition;
			// Rotation is multiplied in local space, so the world jump axis is converted into the
			// cube's frame first. At 180 degrees per second over a 0.5 s jump, the cube turns 90
			// degrees.
			if(Jumping)
				transform.rotation *= Quaternion.AngleAxis(JumpRotationSpeed * Time.deltaTime, Quaternion.Inverse(transform.rotation) * JumpRotationAxis);
			else
			{
				Vector3 CurrentPosition = transform.position;
				Collider.UpdateCollision(ref CurrentPosition);
				transform.position = CurrentPosition;
			}
		}
	}

	private void UpdateCubicMovement()
	{
		// A new step is chosen only between steps and only while no menu is open.
		if(!Movement.Moving && MenuManager.Instance == null)
		{
			// Check for grounded State
			Collider.UpdateCollisionInfo(CollisionCheckOn.Down);
			// On ground, the first held key picks the step. Without ground, forced finishing
			// continues the current direction. Otherwise the front, front-down, back and back-down
			// neighbours decide whether to step forward or back, checking both axes when no
			// direction is set yet, and the cube falls if neither side gives support.
			Direction NewDirection = Direction.None;
			if(Collider.Down)
			{
				// move in collider direction
				Movement.ChangeParent(Collider.DownInfo.gameObject);
				WallFalling = false;
				for(int i = 0; i < MoveDirections.Length; ++i)
				{
					Direction CurrentDir = MoveDirections[i];
					if(GetKey(CurrentDir))
					{
						NewDirection = CurrentDir;
						break;
					}
				}
			}
			else if(ForceFinishMoveUntilSafe)
			{
				NewDirection = Movement.HDirection;
			}
			else if(Movement.HDirection == Direction.None)
			{
				// set player in a grounded state if colliding vertically while standing on the ground
				Collider.SetColliderDirection(Vector3.forward);
				Collider.UpdateCollisionInfo(CollisionCheckOn.Front | CollisionCheckOn.FrontDown | CollisionCheckOn.Back | CollisionCheckOn.BackDown);
				if(Collider.BackDown && !Collider.Front && !Collider.FrontDown)
					NewDirection = Direction.Forward;
				else if(Collider.FrontDown && !Collider.Back && !Collider.BackDown)
					NewDirection = Direction.Backward;					
				else
				{
					Collider.SetColliderDirection(Vector3.right);
					Collider.UpdateCollisionInfo(CollisionCheckOn.Front | CollisionCheckOn.FrontDown | CollisionCheckOn.Back | CollisionCheckOn.BackDown);
					if(Collider.BackDown && !Collider.Front && !Collider.FrontDown)
						NewDirection = Direction.Right;
					else if(Collider.FrontDown && !Collider.Back && !Collider.BackDown)
						NewDirection = Direction.Left;
					else
						Grounded = false;
				}
			}
			else
			{
				Collider.SetColliderDirection(Movement.HDirection.DirectionToVector3());
				Collider.UpdateCollisionInfo(CollisionCheckOn.Front | CollisionCheckOn.FrontDown | CollisionCheckOn.Back | CollisionCheckOn.BackDown);
				// && binds tighter than ||, so each line of the condition is one case on its own.
				if(Movement.VDirection == Direction.Up && !Collider.Front && Collider.FrontDown ||
				   Collider.BackDown && !Collider.Front && !Collider.FrontDown)
					NewDirection = Movement.HDirection;
				else if(!Collider.Back && Collider.BackDown ||
						Collider.FrontDown && !Collider.Back && !Collider.BackDown && Movement.VDirection != Direction.Up)
					NewDirection = Movement.HDirection.GetOppositeDirection();
				else
					Grounded = false;
			}
			
			// start move
			if(NewDirection != Direction.None)
			{
				// No Idle State anymore, because of Movement
				Idle = false;
				
				Direction OldVertical = Movement.VDirection, OldHorizontal = Movement.HDirection;
				// The old directions are kept so the trail logic below can tell wall entries and
				// exits apart.
				BeginMoveInfo Info = Movement.BeginMove(NewDirection);
            
                switch(Info)
                {
                    case BeginMoveInfo.Block:
                        Blocked = true;
                        break;
					case BeginMoveInfo.Fall:
						Grounded = false;
						break;
                    case BeginMoveInfo.WallFalling:
                        WallFalling = true;
                        break;
                }
				// Trail marks are placed for normal and wall-falling steps, but not when stepping
				// from a wall onto its top, and not when tipping over a ledge downward unless wall
				// falling.
				bool CheckForWallFalling = Info == BeginMoveInfo.Ok || Info == BeginMoveInfo.WallFalling;
				CheckForWallFalling &= !(OldVertical == Direction.Up && Movement.VDirection == Direction.None);
				CheckForWallFalling &= !(OldVertical == Direction.None && Movement.VDirection == Direction.Down && Info != BeginMoveInfo.WallFalling);
				if(CheckForWallFalling)
				{
					// Check Trail Position for walking on walls
					Vector3 RelativePosition = Vector3.down * transform.localScale.y;
					// RelativePosition points from the centre to the surface under the cube and is
					// rotated onto the wall when moving vertically. TransitionPosition is the
					// second surface marked where the cube turns between floor and wall.
					Vector3 ForwardVector = Movement.HDirection.DirectionToVector3();
					Vector3 RotationAxis = Vector3.Cross(ForwardVector, RelativePosition);
					Vector3 TransitionPosition;
					if(OldVertical != Direction.Up && Movement.VDirection == Direction.Up)
						TransitionPosition = RelativePosition;
					else
						TransitionPosition = -ForwardVector;
					
					if(Movement.VDirection != Direction.None)
					{
						Quaternion rotation = Quaternion.AngleAxis(-90f * Mathf.Sign((float)Movement.VDirection), RotationAxis);
						RelativePosition = rotation * RelativePosition;
					}
					if(transform.parent)
					{
						RelativePosition = transform.parent.rotation * RelativePosition;
						TransitionPosition = transform.parent.rotation * TransitionPosition;
					}
					// Place Trail
					CombinedRaycastHit hit;
					// Casts one unit toward the surface and leaves a trail light on whatever it
					// hits, parented to that object.
					if(Collider.Collides(transform.position, RelativePosition, out hit, 1f))
						Effect.CreateOnSurface(transform, hit, TrailLightFX, hit.gameObject.transform, CurrentEffectColor);
					bool FloorPlacement = OldVertical != Direction.Up && Movement.VDirection == Direction.Up;
					FloorPlacement |= OldVertical == Direction.Down && Movement.VDirection == Direction.None && OldHorizontal == Movement.HDirection;
					if(FloorPlacement && Collider.Collides(transform.position, TransitionPosition, out hit, 1f))
						Effect.CreateOnSurface(transform, hit, TrailLightFX, hit.gameObject.transform, CurrentEffectColor);
	
				}
				
				// handle events on new current blocks				
				if(Collider.Down)
					TriggerPendingEvents(Collider.DownInfo.gameObject);
				else
					TriggerPendingEvents(null);
			}
			else
			{
				// With no step to take, the cube settles on its support: heat plates are checked,
				// direction, angle and velocity are cleared, and the cube becomes idle.
				Collider.SetColliderDirection(Vector3.forward);
				Collider.UpdateCollisionInfo(CollisionCheckOn.Down);
				if(Collider.Down)
				{
					CheckForHeatPlate();
					Movement.ChangeParent(Collider.DownInfo.gameObject);
					Movement.HDirection = Movement.VDirection = Direction.None;
					Movement.Angle = Movement.Velocity = 0f;
					Idle = true;
				}
				else
					Movement.ChangeParent(null);
			}
		}
		if(Movement.Moving)
		{
			// no idle if in movement state
			Idle = false;
			if(!ForceFinishMoveUntilSafe)
			{
				bool IncreaseKey = GetKey(Movement.HDirection);
				bool DecreaseKey = GetKey(Movement.HDirection.GetOppositeDirection());
				
				// Speed rises when the forward key is held, when wall falling, when no reverse key
				// is held while going down or tipped past 45 degrees, or when forced to finish a
				// forward step. A forced step that is running backwards is never sped up.
				bool CheckForIncreasingVelocity = IncreaseKey;
				CheckForIncreasingVelocity |= WallFalling;
				CheckForIncreasingVelocity |= !DecreaseKey && (Movement.VDirection == Direction.Down || Movement.Angle > 45f && Movement.VDirection == Direction.None);
				CheckForIncreasingVelocity |= ForceFinishMove && Movement.Velocity > 0f;
				CheckForIncreasingVelocity &= !(ForceFinishMove && Movement.Velocity < 0f);
				if(CheckForIncreasingVelocity)
				{
					if(IncreaseKey)
					{
						// Key-driven changes are capped at TargetVelocity, gravity-driven ones at
						// MaxVelocity. With Acceleration 8.8 and dt 0.02, speed rises 0.176 per
						// frame and reaches 6 in about 0.68 s.
						Movement.Velocity = Mathf.Clamp(Movement.Velocity + Acceleration * Time.deltaTime, -TargetVelocity, TargetVelocity);
						SphereMovementFactor = 1f;
					}
					else
					{
						Movement.Velocity = Mathf.Clamp(Movement.Velocity + MovementGravity * Time.deltaTime, -MaxVelocity, MaxVelocity);
						SphereMovementFactor = 0f;
					}					
				}
				else
				{
					bool CheckForDecreasingVelocity = DecreaseKey;
					CheckForDecreasingVelocity |= Movement.VDirection == Direction.Up;
					CheckForDecreasingVelocity |= Movement.VDirection == Direction.None && Movement.Angle < 45f;
					CheckForDecreasingVelocity |= ForceFinishMove && Movement.Velocity < 0f;
					CheckForIncreasingVelocity &= !(ForceFinishMove && Movement.Velocity > 0f);
					if(CheckForDecreasingVelocity)
					{
						if(DecreaseKey)
						{
							Movement.Velocity = Mathf.Clamp(Movement.Velocity - Acceleration * Time.deltaTime, -TargetVelocity, TargetVelocity);
							SphereMovementFactor = -1f;
						}
						else
						{
							Movement.Velocity = Mathf.Clamp(Movement.Velocity - MovementGravity * Time.deltaTime, -MaxVelocity, MaxVelocity);
							SphereMovementFactor = 0f;
						}
					}
				}
			}
			// Advances the step every frame, even while forced finishing blocks input.
			Movement.UpdateMovement();
		}
	}

	private void UpdatePlayerSphere()
	{
		Vector3 Position = Vector3.zero;
		Visual.localPosition = Vector3.zero;

		// While stepping, the sphere leans up to 0.25 along the travel direction, signed by how
		// the velocity last changed. When blocked, it leans 0.25 diagonally up toward the last
		// direction. When airborne, it leans 0.125 toward the jump direction and up.
		float OffsetFactor = .25f * SphereMovementFactor;

		if(Phase != PlayerPhase.End)
		{
			if(Grounded)
			{
				if(Blocked)
					Position = (Movement.LastDirection.DirectionToVector3() + Vector3.up).normalized * .25f;
				else if(Movement.VDirection == Direction.None)
					Position = Movement.HDirection.DirectionToVector3() * OffsetFactor;
				else
					Position = Movement.VDirection.DirectionToVector3() * OffsetFactor;
			}
			else if(!Grounded)
			{
				Position = (JumpDirection.DirectionToVector3() + Vector3.up).normalized * .125f;
			}
		}
		if(Sleep)
		{
			float SleepPosition = -.2f;
			// Lerping by dt moves the sphere a small share of the way down toward -0.2 each frame.
			Position.y = Mathf.Lerp(SpherePosition.y, SleepPosition, Time.deltaTime);
		}
		else if(Viberate)
		{
			// The phase advances 50 per second, so the bob runs at 75 rad/s, about 12 Hz. The idle
			// bob below advances 0.5 per second, a period of about 8.4 s. Both have an amplitude
			// of 0.2.
			Position.y += Mathf.Sin(SphereIdleOffset * 1.5f) * .2f;
			SphereIdleOffset += Time.deltaTime * 50f;
		}
		else if(!Movement.Moving && !Blocked)
		{
			Position.y += Mathf.Sin(SphereIdleOffset * 1.5f) * .2f;
			SphereIdleOffset += Time.deltaTime * 0.5f;
		}
		else
			SphereIdleOffset = 0f;

		Vector3 OffsetPosition = Position  - SpherePosition;
		float OffsetMagnitude = OffsetPosition.magnitude;
        // Same speed-limited easing as in SeesawAnimation, at full SphereSpeed.
        float t = 1.0f - Mathf.Clamp((OffsetMagnitude - SphereSpeed * Time.deltaTime) / OffsetMagnitude, 0.0f, 1.0f);
		if(OffsetMagnitude > 0f)
			SpherePosition = Vector3.Lerp(SpherePosition, Position, t);

		// The lift rises only once the sphere has nearly reached its blocked lean, reaching full
		// height in 0.25 s. It falls twice as fast.
		if(Blocked && t >= .95f)
		{
			LiftFactor += Time.deltaTime * 4f;
			LiftFactor = Mathf.Min(LiftFactor, 1f);
		}
		else
		{
			LiftFactor -= Time.deltaTime * 8f;
			LiftFactor = Mathf.Max(LiftFactor, 0f);
		}
		Vector3 LiftVector;
		if(transform.parent != null)
		{
			Sphere.position = transform.position + transform.parent.rotation * SpherePosition;
			LiftVector = transform.parent.rotation * Vector3.up * LiftHeight;
		}
		else
		{
			Sphere.position = transform.position + SpherePosition;
			LiftVector = Vector3.up * LiftHeight;
		}

		// Visual was reset to the cube's centre at the top of this method, so the lift is measured
		// from there and eased with SmoothStep up to LiftHeight.
		Vector3 LiftedPosition = Visual.position + LiftVector;
		Visual.position = Vector3.Lerp(transform.position, LiftedPosition, Mathf.SmoothStep(0f, 1f, LiftFactor));

		if(Sleep && SleepGO)
			SleepGO.transform.rotation = transform.parent ? transform.parent.rotation : Quaternion.identity;
	}

	private void UpdatePushMovement()
	{
		// Support is looked for below first, then behind, behind-below and behind-above. With
		// none, the push ends and the cube falls at the current push speed.
		Collider.UpdateCollisionInfo(CollisionCheckOn.Down);
		if(Collider.Down)
		{
			ChangePushParent(Collider.DownInfo.gameObject);
		}
		else
		{
			Collider.UpdateCollisionInfo(CollisionCheckOn.Back | CollisionCheckOn.BackUp | CollisionCheckOn.BackDown);
			if(Collider.Back)
			{
				ChangePushParent(Collider.BackInfo.gameObject);
			}
			else if(Collider.BackDown)
			{
				ChangePushParent(Collider.BackDownInfo.gameObject);
			}
			else if(Collider.BackUp)
			{
				ChangePushParent(Collider.BackUpInfo.gameObject);
			}
			else
			{
				ChangePushParent(null);
				Grounded = false;
				Pushed = false;
				CamController.Overshoot = true;
				Movement.Velocity = 0f;
				AerialVelocity = new Vector3(0f, -PushVelocity, 0f);
				return;
			}
		}
		// coninue push funktion
		PushVelocity = Mathf.Clamp(PushVelocity + PushAcceleration * Time.deltaTime, 0f, MaxPushVelocity);

		Vector3 DeltaPosition = PushDirectionVector * PushVelocity * Time.deltaTime;
		float StepLength = DeltaPosition.magnitude;
		float DeltaMagnitude = 1.0f;
		Vector3 SizePlusSigma = Collider.CubeSizePlusSigma;
		Quaternion ParentRotation = transform.parent ? transform.parent.rotation : Quaternion.identity;
		Vector3 MovementDirection = ParentRotation * PushDirectionVector;
		Vector3 DownDirection = ParentRotation * Vector3.down;
		Vector3 position = transform.position;
		
		Direction PreviousPushVDirection = PushVDirection;
		// The frame's travel is split into chunks of at most one unit so no grid cell is skipped.
		// At speed 8 and dt 0.02 there is a single chunk of 0.16.
		while(StepLength > 0)
		{
			float currentStepLength = StepLength < DeltaMagnitude ? StepLength : DeltaMagnitude;
			Vector3 CurrentGridPosition = position.Round(Movement.GridOffset);
			// Each new cell is handled once: when this chunk reaches the cell centre, the cube
			// snaps there, spends the rest of the chunk beyond it, and runs the per-cell checks.
			if(PushBeginGridPosition != CurrentGridPosition)
			{
				float MagnitudeToGridPosition = (position - CurrentGridPosition).magnitude;
				// snap to grid
				if(currentStepLength > MagnitudeToGridPosition)
				{
					PushBeginGridPosition = position = CurrentGridPosition;
					currentStepLength -= MagnitudeToGridPosition;

					CombinedRaycastHit Info;
					bool IsDownColliding = Collider.Collides(position, DownDirection, out Info, SizePlusSigma.y);
					GameObject DownGameObject = Info.gameObject;

					// A bouncer or push field in the list stops the push at this cell, except a
					// push field pointing in the current push direction, which is dropped so the
					// push carries on. RemoveAt(i--) revisits the shifted index.
					for(int i = 0; i < TriggerList.Count; i++)
					{
						Trigger CurrentTrigger = TriggerList[i];
						bool IsPushField = CurrentTrigger is Pushfield;
						bool IsTrampoline = CurrentTrigger is Bouncer;
						if(IsTrampoline || IsPushField)
						{
							if(IsPushField)
							{
								Pushfield CurrentPushField = CurrentTrigger as Pushfield;
								if(CurrentPushField.Direction == PushHDirection)
								{
									TriggerList.RemoveAt(i--);
									continue;
								}
							}
							Pushed = false;
							transform.position = position;
							TriggerPendingEvents(DownGameObject);
							return;
						}
					}
					TriggerPendingEvents(DownGameObject);
					// An obstacle ahead within the cube's half-size ends the push flush against
					// it, snapped to the grid.
					if(Collider.Collides(position, MovementDirection, out Info, SizePlusSigma.z))
					{
						transform.position = position + MovementDirection * (Info.distance - SizePlusSigma.z);
						transform.localPosition = transform.localPosition.Round(Movement.GridOffset);
						Pushed = false;
						CamController.Overshoot = true;
						Movement.Velocity = 0f;
						return;
					}
					// With no floor, the push turns downward. If a floor lies within this chunk,
					// the chunk is shortened to land on it. If nothing is behind or diagonally
					// behind-below, the cube leaves the push and falls.
					if(!IsDownColliding)
					{
						CurrentPushDirection = DownDirection;
						PushVDirection = Direction.Down;
						if(Collider.Collides(position, DownDirection, out Info, currentStepLength))
						{
							currentStepLength = Info.distance;
						}
						else if(!Collider.Collides(position, -PushDirectionVector, out Info, SizePlusSigma.z))
						{
							// The diagonal reach is sqrt(z² + y²) of the padded cube size plus
							// 0.01.
							if(!Collider.Collides(position, -PushDirectionVector + DownDirection, out Info, new Vector2(SizePlusSigma.z, SizePlusSigma.y).magnitude + .01f))
							{
								ChangePushParent(null);
								Grounded = false;
								Pushed = false;
								Movement.Velocity = 0f;
								position += CurrentPushDirection * currentStepLength;
								transform.position = position;
								AerialVelocity = new Vector3(0f, -PushVelocity, 0f);
								return;
							}
						}
					}
					else
					{
						CurrentPushDirection = MovementDirection;
						PushVDirection = Direction.None;
					}

					// handle Trail which starts with place first node
					while(TrailNodeQueue.Count != 0)
					{
						// The node saved for the previous cell is placed now.
						PushTrailNode CurrentNode = TrailNodeQueue.Dequeue();
						PlaceTrailNode(CurrentNode.HDirection, CurrentNode.VDirection, CurrentNode.GridPosition);
					}
					// Entering a downward slide from flat ground skips the enqueue, and leaving a
					// slide first places a corner node. The current cell's node then waits for the
					// next snap.
					if(PushVDirection != Direction.Down || PreviousPushVDirection != Direction.None)
					{
						if(PreviousPushVDirection == Direction.Down && PushVDirection == Direction.None)
						{
							PlaceTrailNode(PushHDirection, PreviousPushVDirection, PushBeginGridPosition);
						}
						TrailNodeQueue.Enqueue(new PushTrailNode(PushHDirection, PushVDirection, PushBeginGridPosition));
					}
				}
			}
			position += CurrentPushDirection * currentStepLength;
			StepLength -= currentStepLength;
		}
		// The final position is written in the parent's local space when parented.
		if(transform.parent)
			transform.localPosition = transform.parent.InverseTransformPoint(position);
		else
			transform.position = position;

		UpdatePushTrail(PushHDirection, PushVDirection);
	}

	public void SetPush(Direction Direction)
	{
		PushHDirection = Direction;
		// The parameter named Direction hides the enum type, so global:: is needed to reach
		// Direction.None. The next line calls the extension method on the parameter.
		PushVDirection = global::Direction.None;
		CurrentPushDirection = PushDirectionVector = Direction.DirectionToVector3(); 
		Pushed = true;
		PushVelocity = 0f;
		// The start cell is recorded so the first snap happens only on reaching a different cell.
		PushBeginGridPosition = transform.localPosition.Round(Movement.GridOffset);

		TrailNodeQueue.Clear();

		// The collider is aligned with the push so that its Back probes in UpdatePushMovement look
		// behind the push.
		Collider.SetColliderDirection(PushDirectionVector);
		
		// End current move and angle if needed
		if(Movement.Moving)
		{
			Movement.EndMove();
			Movement.Angle = 0f;
		}

		// instantiate trail
		if(PushTrail == null)
		{
			// The trail is parented to the cube's current parent, so it moves with the platform
			// the push starts on.
			GameObject instance = (GameObject)Instantiate(PushTrailFX);
			PushTrail = instance.GetComponent<VoxelTrailRenderer>();
			PushTrail.renderer.material.color = CurrentEffectColor;
			Transform trailTransform = PushTrail.transform;
			trailTransform.parent = transform.parent;
			trailTransform.localPosition = Vector3.zero;
			trailTransform.localRotation = Quaternion.identity;
			PushTrail.IsDragging = false;
		}
		// Each push begins with a node at the starting position, so the trail always has a node
		// for UpdatePushTrail to close from.
		PlaceTrailNode(PushHDirection, PushVDirection, transform.position);
	}

	private void PlaceTrailNode(Direction Horizontal, Direction Vertical, Vector3 CurrentGridPosition)
	{
		Vector3 Normal = Vector3.up;
		Vector3 RelativePosition = Horizontal.DirectionToVector3();
		Vector3 RightVector = Vector3.Cross(Normal, RelativePosition);
		Vector3 TransitionPosition;
		if(Vertical != Direction.None)
		{
			Quaternion rotation = Quaternion.AngleAxis(-90f * Mathf.Sign((float)Vertical), RightVector);
			Normal = rotation * Normal;
			TransitionPosition = rotation * RelativePosition;
		}
		else
		{
			Normal = Normal;
			TransitionPosition = RelativePosition;
		}
		// The node sits on the bottom face, half the cube's height below the given point along the
		// surface normal, which is rotated onto the wall for vertical pushes.
		Vector3 offset = Normal * (transform.lossyScale.y * .5f);
		if(transform.parent)
		{
			offset = transform.parent.rotation * offset;
			Normal = transform.parent.rotation * Normal;
			TransitionPosition = transform.parent.rotation * TransitionPosition;
		}
		PushTrail.AddNode(CurrentGridPosition - offset, Normal, TransitionPosition);
	}

	private void UpdatePushTrail(Direction Horizontal, Direction Vertical)
	{
		if(Pushed)
		{
			Vector3 Normal = Vector3.up;
			Vector3 RelativePosition = Horizontal.DirectionToVector3();
			Vector3 RightVector = Vector3.Cross(Normal, RelativePosition);
			Vector3 TransitionPosition;
			if(Vertical != Direction.None)
			{
				Quaternion rotation = Quaternion.AngleAxis(-90f * Mathf.Sign((float)Vertical), RightVector);
				Normal = rotation * Normal;
				TransitionPosition = rotation * RelativePosition;
			}
			else
			{
				Normal = Normal;
				TransitionPosition = RelativePosition;
			}
			Vector3 offset = Normal * (transform.lossyScale.y * .5f);
			if(transform.parent)
			{
				offset = transform.parent.rotation * offset;
				Normal = transform.parent.rotation * Normal;
				TransitionPosition = transform.parent.rotation * TransitionPosition;
			}
			
			// While pushing, the trail's open end follows the cube's underside whenever a surface
			// lies within 0.51 of the cube's height.
			PushTrail.IsDragging = true;
			if(Collider.Collides(transform.position, -offset, transform.lossyScale.y * .51f))
				PushTrail.DragPosition = transform.position - offset;
			PushTrail.DragNormal = Normal;
			PushTrail.DragTangent = TransitionPosition;
		}
		else
		{
			// add last node before cleaning up
			VoxelTrailRenderer.VoxelTrailNode LastNode = PushTrail.GetNode(PushTrail.GetNodeCount() - 1);
			// Closing node: one unit past the last node along the drag direction. The surface
			// normal is passed second and half the direction third, the same order PlaceTrailNode
			// uses. Releasing PushTrail makes the next SetPush create a new trail.
			Vector3 normal = PushTrail.DragTangent;
			normal.Normalize();
			Vector3 position = PushTrail.transform.TransformPoint(LastNode.Position) + normal;
			normal *= .5f;
			Vector3 tangent = PushTrail.DragNormal;
			PushTrail.IsDragging = false;
			PushTrail.AddNode(position, tangent, normal);
			PushTrail = null;
		}
	}

	private void ChangePushParent(GameObject NewParent)
	{
		if(transform.parent == NewParent)
			return;
		
		// Only a Platform with Parenting turned on can carry the cube; anything else counts as no
		// parent.
		if(NewParent != null)
		{
			Platform NewParentPlatform = NewParent.GetComponent<Platform>();
			if(!NewParentPlatform || !NewParentPlatform.Parenting)
				NewParent = null;
		}

		// The push vector is turned from the old parent's frame into world space and then into the
		// new parent's frame, so its world direction is unchanged.
		if(transform.parent != null)
			PushDirectionVector = transform.parent.rotation * PushDirectionVector;
		if(NewParent != null)
		{
			PushDirectionVector = Quaternion.Inverse(NewParent.transform.rotation) * PushDirectionVector;
			transform.parent = NewParent.transform;

			VoxelChunk newChunk = NewParent.GetComponent<VoxelChunk>();
			// Without a voxel chunk, each axis gets a half-unit offset when its rounded scale is
			// even. Scale 2 gives (2+1) % 2 = 1, an offset of 0.5; scale 3 gives 4 % 2 = 0, no
			// offset.
			if(newChunk != null)
				Movement.GridOffset = newChunk.GetRasterOffset();
			else 
				Movement.GridOffset = new Vector3(Mathf.RoundToInt(NewParent.transform.localScale.x + 1f) % 2, Mathf.RoundToInt(NewParent.transform.localScale.y + 1f) % 2, Mathf.RoundToInt(NewParent.transform.localScale.z + 1f) % 2) * .5f;
		}
		else
		{
			transform.parent = null;
			Movement.GridOffset = Vector3.zero;
		}
	}
}
