/*
 * Moves a grid-based snake boss built from a head, an ordered array of body segments and a tail,
 * one cell per step. FixedUpdate advances the timer of the current state, and each time MoveTime
 * passes 1 it calls UpdateMovementAI. That method raycasts through VoxelManager to choose a
 * direction, then calls Move, which hands off to MoveFoward or MoveBackward so each SnakeBossPart
 * shifts along. SetState tears down the old state's animations, collider and walk sound, starts
 * the new state and resets its timer. With EnableAI off, forced states fill StateQueue and
 * AddToQueue fills MoveQueue, so the boss can be scripted. Hits hide the tail, later remove a
 * segment, fire cutscenes matched to the remaining length, and finally run a staged death.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class SnakeBoss : MonoBehaviour
{
	/// <summary>
	/// States are entered only through SetState, and timed or advanced in FixedUpdate; isMoving and
	/// canAttack group them.
	/// </summary>
	public enum State
	{
		Wait,
		Walk,
		Run,
		Fall,
		LookAround,
		Dash,
		Surprised,
		Happy,
		Return,
		KO,
		Death
	}
	
	public GameObject Head;
	/// <summary>
	/// Ordered from the segment behind the head (index 0) to the one in front of the tail; the
	/// Immediate moves, RemoveBodyPart and AddBodyPart all rely on this order.
	/// </summary>
	public GameObject[] Body;
	public GameObject Tail;
	
	public int Damage = 1;
	
	/// <summary>
	/// Speeds are in cells per second: FixedUpdate adds deltaTime times the speed to MoveTime and
	/// takes one step each time it passes 1, so Speed 2 gives about one step every half second.
	/// </summary>
	public float Speed = 2;
	public float RunSpeed = 8;
	public float FallSpeed = 10;
	
	/// <summary>
	/// Durations are in seconds; FixedUpdate clamps each timer to its duration and compares for
	/// equality, so the clamp is what lets the timer reach the end value exactly.
	/// </summary>
	public float RunDuration = 2;
	public float KODuration = 2;
	public float LookAroundDuration = 1;
	public float SurprisedDuration = .5f;
	public float HappyDuration = 2;
	public float WaitDuration = 2;
	
	public float DeathDuration = 2;
	
	/// <summary>
	/// How long the tail stays hidden after a hit before FixedUpdate removes the last body segment.
	/// </summary>
	public float HideTailDuration = 2;

	public bool EnableAI = true;

	private static int _layer = 11;
	/// <summary>
	/// Bit mask for the boss layer, used in the ground raycasts; layer 11 gives 1 &lt;&lt; 11 =
	/// 2048.
	/// </summary>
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
	
	public GameObject HitTailPFX;
	public GameObject HitBodyPFX;
	
	public GameObject DeathPFX;
	public GameObject OnKOPFX;
	
	public float SFX_Volume = 1;
	public AudioClip SFX_HitWall;
	public AudioClip SFX_TailExplode;
	public AudioClip SFX_BodyPartExplode;
	public AudioClip SFX_DeathCharge;
	public AudioClip SFX_HeadExplode;
	public AudioClip SFX_Surprised;
	public AudioClip SFX_Walk;
	public AudioClip SFX_Dash;
	
	/// <summary>
	/// audio1 carries the looping walk sound faded by FadeWalkSound; audio2 plays hit, surprise and
	/// explosion one-shots; audio3 plays the dash and death-charge sounds.
	/// </summary>
	private AudioSource audio1;
	private AudioSource audio2;
	private AudioSource audio3;
	

	private SnakeBossHead HeadComponent;
	private SnakeBossTail TailComponent;
	
	/// <summary>
	/// Current state; SetState writes it only after leaving the old state and entering the new one.
	/// </summary>
	public State EnemySanState;
	
	
	public ZoneManager SnakeBossZoneManager;
	
	public bool isMoving
	{
		get
		{
			// Returns true for the states in which the boss is stepping between cells, including
			// Fall and Return.
			return EnemySanState == State.Walk
				|| EnemySanState == State.Run
				|| EnemySanState == State.Dash
				|| EnemySanState == State.Return
				|| EnemySanState == State.Fall;
		}
	}
	
	public bool canAttack
	{
		get
		{
			// Returns false while the boss is knocked out, returning or waiting, and true in every
			// other state.
			return EnemySanState != State.KO
				&& EnemySanState != State.Return
				&& EnemySanState != State.Wait;
		}
	}
	
	/// <summary>
	/// Awake runs before any Start, so the queues exist when other components call AddToQueue or
	/// SetState during their own Start.
	/// </summary>
	public void Awake() 
	{
		SnakeBossZoneManager = new ZoneManager (this);
		BodyPrefab = Resources.Load ("Prefabs/Boss/1 SnakeBoss/SnakeBossBody");
		
		MoveQueue = new Queue<Direction>();
		StateQueue = new Queue<State>();
	}

	/// <summary>
	/// Takes up to three AudioSources from the head in component order; audio1 keeps its own volume
	/// because FadeWalkSound drives it from there.
	/// </summary>
	void Start()
	{
		AudioSource[] audios = Head.GetComponents<AudioSource>();
		
		if (audio) audio.volume = SFX_Volume;
		if (audios.Length > 0) audio1 = audios[0];
		if (audios.Length > 1) {
			audio2 = audios[1];
			audio2.volume = SFX_Volume;
		}
		if (audios.Length > 2) {
			audio3 = audios[2];
			audio3.volume = SFX_Volume;
		}
		
		HeadComponent = Head.GetComponent<SnakeBossHead>();
		TailComponent = Tail.GetComponent<SnakeBossTail>();
	}
	
	/// <summary>
	/// The next-index tables link each slot to the next, wrapping around, so starting at any index
	/// and following them visits every direction once: start 1 gives 1, 2, 0.
	/// </summary>
	private static readonly int[] NextIndex = new int[3] {1, 2, 0};
	private static readonly Direction[] Directions = new Direction[3] { Direction.Forward, Direction.Left, Direction.Right };
	
	private static readonly int[] NextHorizontalIndex = new int[4] {1, 2, 3, 0};
	/// <summary>
	/// This set is used when the head points up or down; its directions are applied as they are, so
	/// Backward is included.
	/// </summary>
	private static readonly Direction[] HorizontalDirections = new Direction[4] { Direction.Forward, Direction.Left, Direction.Right, Direction.Backward };
	
	/// <summary>
	/// Picks the head (Forward) or the tail, and turns MoveDir into that bone's facing; the tail
	/// uses the reversed facing, so "forward" leads away from the body. The move is allowed only if
	/// the cell one unit away is empty or holds the player, and a ray from that cell finds ground
	/// within 2 units below.
	/// </summary>
	public bool CanMove(bool Forward, Direction MoveDir, bool RelativeToCurrentDirection = true)
	{
		Vector3 MoveVector = Utilities.DirectionToVector3(MoveDir);
		GameObject Bone = Forward ? Head : Tail;
		SnakeBossPart BoneComponent = Bone.GetComponent<SnakeBossPart>();
		
		if (RelativeToCurrentDirection)
		{
			Vector3 Direction = Forward ? BoneComponent.CurrentDirectionVector : -BoneComponent.CurrentDirectionVector;
			
			MoveVector = Quaternion.LookRotation(Direction) * MoveVector;
		}
	
		CombinedRaycastHit hit;
		
		bool Hit = VoxelManager.CombinedRaycast(new Ray(Bone.transform.position, MoveVector), out hit, 1, 0);
		
		
		if (!Hit || (Hit && hit.gameObject.GetComponent<PlayerController>()))
		{
			if (VoxelManager.CombinedRaycast(new Ray(Bone.transform.position + MoveVector, Vector3.down), out hit, 2, 0))
			{
				return true;
			}			
			
			return false;
		}
		
		return false;
	}
	
	
	/// <summary>
	/// Uses the same rotation as CanMove and rounds the target to the grid, but checks nothing, so
	/// callers test CanMove first. Direction.None does nothing.
	/// </summary>
	public void Move(bool Forward, Direction MoveDir, bool RelativeToCurrentDirection = true)
	{
		if (MoveDir != Direction.None)
		{
			Vector3 MoveVector = Utilities.DirectionToVector3(MoveDir);
			Vector3 CurrentPosition = Forward ? Head.transform.position : Tail.transform.position;
			
			GameObject Bone = Forward ? Head : Tail;
			SnakeBossPart BoneComponent = Bone.GetComponent<SnakeBossPart>();
			
			if (RelativeToCurrentDirection)
			{
				Vector3 Direction = Forward ? BoneComponent.CurrentDirectionVector : -BoneComponent.CurrentDirectionVector;
				
				MoveVector = Quaternion.LookRotation(Direction) * MoveVector;
			}

			if (Forward)
			{
				MoveFoward((CurrentPosition + MoveVector).Round());
			}
			else
			{
				MoveBackward((CurrentPosition + MoveVector).Round());
			}
		}
	}
	
	/// <summary>
	/// The head takes the new cell, then every body segment and the tail are told to follow, in
	/// head-to-tail order.
	/// </summary>
	public void MoveFoward(Vector3 HeadPosition)
	{
		Head.GetComponent<SnakeBossPart>().Move (HeadPosition);
		
		for (int i = 0; i < Body.Length; ++i)
		{
			GameObject Bone = Body[i];
			Bone.GetComponent<SnakeBossPart>().Move(false);
		}
		
		Tail.GetComponent<SnakeBossPart>().Move(false);
	}
	
	/// <summary>
	/// Copies positions from the tail end forward, so each part takes its neighbour's cell before
	/// that neighbour moves. With two segments: Tail←Body[1], Body[1]←Body[0], Body[0]←Head, then
	/// Head←HeadPosition. With no segments, the tail takes the head's cell.
	/// </summary>
	public void MoveFowardImmediate(Vector3 HeadPosition)
	{
		if (Body.Length == 0)
		{
			Tail.transform.position = Head.transform.position;
		}
		else
		{
			Tail.transform.position = Body [Body.Length - 1].transform.position;
		
			for (int i = Body.Length - 1; i > 0; --i)
			{
				Body[i].transform.position = Body[i - 1].transform.position;
			}
		
			Body[0].transform.position = Head.transform.position;
		}
		
		//Helps with VFX.
		//Better to do it this way because Unity's default VFX system doesn't like it when you set transform.position.
		Head.transform.FindChild("Visual").rotation = Quaternion.LookRotation(HeadPosition - Head.transform.position);
		Head.transform.position = HeadPosition;
		
		for (int i = 0; i < Body.Length; ++i)
		{
			Transform BodyVisual = Body[i].transform.FindChild("Visual");
			
			Vector3 Next = i == Body.Length - 1 ? Tail.transform.position : Body[i + 1].transform.position;
			Vector3 Prev = i == 0 ? HeadPosition : Body[i - 1].transform.position;
			
			// Each segment's visual faces from the part behind it toward the part ahead of it,
			// using the already updated positions.
			BodyVisual.rotation = Quaternion.LookRotation(Prev - Next);
		}
	}
	
	/// <summary>
	/// Mirror of MoveFoward: the tail leads, and the segments follow from last to first, with the
	/// head moving last.
	/// </summary>
	public void MoveBackward(Vector3 TailPosition)
	{
		Tail.GetComponent<SnakeBossPart>().Move(TailPosition);
		
		for (int i = Body.Length - 1; i >= 0; --i)
		{
			GameObject Bone = Body[i];
			Bone.GetComponent<SnakeBossPart>().Move(true);
		}
		
		Head.GetComponent<SnakeBossPart>().Move(true);
	}
	
	/// <summary>
	/// Mirror of MoveFowardImmediate with the tail leading; unlike the forward version, it leaves
	/// the visual rotations unchanged.
	/// </summary>
	public void MoveBackwardImmediate(Vector3 TailPosition)
	{
		if (Body.Length == 0)
		{
			Head.transform.position = Tail.transform.position;
		}
		else
		{
			Head.transform.position = Body [0].transform.position;
			
			for (int i = 0; i < Body.Length - 1; ++i)
			{
				Body[i].transform.position = Body[i + 1].transform.position;
			}
			
			Body[Body.Length - 1].transform.position = Tail.transform.position;
		}
		
		Tail.transform.position = TailPosition;
	}
	
	/// <summary>
	/// With two or more segments, it hides the tail, zeroes HideTailTime so FixedUpdate removes a
	/// segment after HideTailDuration, and switches to Run; otherwise it goes to Death.
	/// </summary>
	public void DoDamage()
	{
		if (Body.Length > 1)
		{
			if (SFX_TailExplode && audio2)
			{
				if (Settings.SoundFx) audio2.PlayOneShot(SFX_TailExplode);
			}
			
			TailComponent.ShowTail(false);
			HideTailTime = 0;
	
			SetState(State.Run);
			Effect.Create(HitTailPFX, Tail.transform.position, Quaternion.identity);
		}
		else
		{
			SetState(State.Death);
		}
		
		// Cutscenes are matched against the length before any segment is removed: with 3 segments,
		// the cutscene whose Segment is 3 fires on this hit.
		for (int i = 0; i < Cutscenes.Length; ++i)
		{
			SnakeBossCutscenes cutscene = Cutscenes[i];
			
			if (cutscene.Segment == Body.Length)
			{
				cutscene.Cutscene.onTriggerEnter(GameObject.FindWithTag("Player").GetComponent<PlayerController>());
			}
		}
	}
	
	/// <summary>
	/// Removes the last segment, unless there are none or the boss is dying. In play mode the
	/// segment is deactivated and the tail shown again; in the editor the segment is destroyed. In
	/// both cases Body shrinks by one.
	/// </summary>
	public void RemoveBodyPart()
	{
		if (Body.Length > 0 && EnemySanState != State.Death)
		{
			GameObject Bone = Body[Body.Length - 1];
			GameObject NewLastBone = Body.Length > 1 ? Body[Body.Length - 2] : Head;
			
			SnakeBossPart BoneComponent = Bone.GetComponent<SnakeBossPart>();
			// This local shadows the field: here it is the tail's SnakeBossPart, while
			// this.TailComponent below is the SnakeBossTail.
			SnakeBossPart TailComponent = Tail.GetComponent<SnakeBossPart>();
			SnakeBossPart NewLastBoneComponent = NewLastBone.GetComponent<SnakeBossPart>();
			
			// The tail is moved into the removed segment's cell and relinked to the new last part.
			// In play mode this happens only when another segment remains.
			if (Body.Length > 1 || !Application.isPlaying)
			{
				Tail.transform.position = Bone.transform.position;
				
				NewLastBoneComponent.PreviousBodyPart = TailComponent;
				TailComponent.NextBodyPart = NewLastBoneComponent;
			}
			
			if (Application.isPlaying)
			{
				TailComponent.Replace (BoneComponent);
				
				Bone.SetActive(false);
				
				this.TailComponent.ShowTail(true);
				
				if (SFX_BodyPartExplode && audio)
				{
					if (Settings.SoundFx) audio.PlayOneShot(SFX_BodyPartExplode);
				}
				
				Effect.Create(HitBodyPFX, Bone.transform.position, Quaternion.identity);
			}
			else
			{
				UnityEngine.Object.DestroyImmediate(Bone);
			}
			
			System.Array.Resize<GameObject>(ref Body, Body.Length - 1);
		}
	}
	
	/// <summary>
	/// Staged breakup spread over DeathDuration: the tail goes at once, Body[0] at half, and the
	/// head at the end, so DeathDuration 2 gives 0s, 1s and 2s. When sound is on, it waits for the
	/// head clip plus 1s before deactivating the whole boss.
	/// </summary>
	IEnumerator PlayDeathAnimation()
	{
		float RemoveDelay = DeathDuration/2;
		
		if (SFX_DeathCharge && audio3)
		{
			if (Settings.SoundFx) 
			{
				audio3.loop = false;
				audio3.clip = SFX_DeathCharge;
				audio3.Play();
			}
		}
	
		if (SFX_TailExplode && audio2)
		{
			if (Settings.SoundFx) audio2.PlayOneShot(SFX_TailExplode);
		}
		
		Tail.SetActive(false);
		
		Effect.Create(HitTailPFX, Tail.transform.position, Quaternion.identity);
		
		yield return new WaitForSeconds(RemoveDelay);
		
		if (SFX_BodyPartExplode && audio2)
		{
			if (Settings.SoundFx) audio2.PlayOneShot(SFX_BodyPartExplode);
		}
		
		Body[0].SetActive(false);
		
		Effect.Create(HitBodyPFX, Body[0].transform.position, Quaternion.identity);
		
		yield return new WaitForSeconds(RemoveDelay);
		
		Head.SetActive(false);
		
		Quaternion ToMainCamRotation = Quaternion.LookRotation(Camera.main.transform.position - Head.transform.position);
		Effect.Create(DeathPFX, Head.transform.position, ToMainCamRotation);
		
		if (SFX_HeadExplode && audio)
		{
			if (Settings.SoundFx) 
			{
				audio.PlayOneShot(SFX_HeadExplode);
				yield return new WaitForSeconds(SFX_HeadExplode.length + 1);
			}
		}
		
		gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Shared by every instance; Awake loads it, and AddBodyPart reloads it if it is still null.
	/// </summary>
	private static UnityEngine.Object BodyPrefab;
	
	/// <summary>
	/// Pushes the tail one cell further along the line from the last part to the tail, and puts the
	/// new segment in the tail's old cell. Last part at (0,0,0) and tail at (0,0,-1) give Direction
	/// (0,0,1): the tail moves to (0,0,-2) and the new segment sits at (0,0,-1).
	/// </summary>
	public void AddBodyPart()
	{
		Transform LastBone = Body.Length == 0 ? Head.transform : Body [Body.Length - 1].transform;
		
		Vector3 OldTailPosition = Tail.transform.position;
		
		Vector3 Direction = LastBone.position - Tail.transform.position;
		Tail.transform.position -= Direction;
		
		if (BodyPrefab == null)
		{
			BodyPrefab = Resources.Load("Prefabs/Boss/1 SnakeBoss/SnakeBossBody");
		}
		
		GameObject NewBone = Instantiate(BodyPrefab) as GameObject;
		SnakeBossBody nb = NewBone.GetComponent<SnakeBossBody>();
		
		if (!nb)
		{
			nb = NewBone.AddComponent<SnakeBossBody>();
		}
		
		
		nb.SnakeBossObject = this;
		
		SnakeBossPart LastBoneComponent = LastBone.GetComponent<SnakeBossPart>();
		SnakeBossPart TailComponent = Tail.GetComponent<SnakeBossPart>();
		
		//Queue this bone prior to the last
		TailComponent.NextBodyPart = LastBoneComponent.PreviousBodyPart = nb;
		
		nb.NextBodyPart = LastBoneComponent;
		nb.PreviousBodyPart = TailComponent;
		
		// Post-increment: the new segment takes the tail's old index, and the tail's index goes up
		// by one.
		nb.BodyIndex = TailComponent.BodyIndex++;
		NewBone.transform.parent = transform;
		
		NewBone.transform.position = OldTailPosition;
		NewBone.transform.rotation = Quaternion.LookRotation(Direction);
				
		System.Array.Resize<GameObject>(ref Body, Body.Length + 1);
		Body[Body.Length - 1] = NewBone;
	}
	
	public int BodyLength
	{
		get
		{
			// Number of segments plus one.
			return Body.Length + 1;
		}
	}
	
	/// <summary>
	/// MoveQueue holds scripted head directions, read by UpdateMovementAI. StateQueue holds states
	/// read by SetState. When LoopState is set, SetState peeks instead of dequeuing, so the front
	/// state repeats.
	/// </summary>
	System.Collections.Generic.Queue<Direction> MoveQueue;
	System.Collections.Generic.Queue<State> StateQueue;
	bool LoopState;
	
	public void ResetStateQueue()
	{
		StateQueue.Clear();
	}
	
	/// <summary>
	/// DoDamage fires each cutscene whose Segment equals the segment count at the moment of the
	/// hit.
	/// </summary>
	public SnakeBossCutscenes[] Cutscenes;
	
	//Plays walking SFX.
	IEnumerator FadeWalkSound(float speedandDirection)
	{
		if (SFX_Walk && audio1 && Settings.SoundFx)
		{
			float lastVolume = audio1.volume;
			float targetVolume;
			
			if (speedandDirection > 0)
			{
				if (!audio1.isPlaying)
				{
					audio1.loop = true;
					audio1.clip = SFX_Walk;
					audio1.Play();
				}
				
				targetVolume = SFX_Volume;
			}
			else
			{
				targetVolume = 0;
			}
				
			float t = 0;
			do
			{
				t = Mathf.Clamp01(t + Mathf.Abs(speedandDirection * Time.deltaTime));
				audio1.volume = Mathf.Lerp(lastVolume, targetVolume, t);
				
				yield return 0;
			} while (t != 1);
			
			if (speedandDirection < 0)
			{
				audio1.Pause();
			}
		}
		else
		{
			yield break;
		}
	}
	
	/// <summary>
	/// Per-state timers, zeroed when their state is entered and advanced in FixedUpdate.
	/// </summary>
	float RunTime;
	float KOTime;
	float SurprisedTime;
	float HappyTime;
	float WaitTime;
	float HideTailTime;
	float DeathTime;
	/// <summary>
	/// With AI off, a forced state is queued. Otherwise any queued state replaces the requested
	/// one. Next, a missing floor redirects to Fall. Then the old state is cleaned up, the collider
	/// and walk sound are set, the new state is entered and stored, and leaving KO takes a movement
	/// step at once.
	/// </summary>
	public void SetState(State EnemyState, bool ForceState = false, bool Loop = false)
	{
		State PreviousState = EnemySanState;
		
		if (!EnableAI && ForceState)
		{
			LoopState = Loop;	
			StateQueue.Enqueue(EnemyState);
		}
		else if (StateQueue.Count > 0)
		{
			if (LoopState)
			{
				EnemyState = StateQueue.Peek ();
			}
			else
			{
				
				EnemyState = StateQueue.Dequeue();
			}
		}
		
		CombinedRaycastHit GroundHit;
		// Fall is excluded, so this redirect cannot recurse a second time.
		if (EnableAI && EnemyState != State.Fall && !VoxelManager.CombinedRaycast(new Ray(Head.transform.position, Vector3.down), out GroundHit, 2, LayerMask))
		{		
			SetState(State.Fall);
			return;
		}
		
		if (EnemySanState == State.LookAround)
		{
			HeadComponent.StopAllCoroutines ();
			HeadComponent.ResetOrientation();
			
			// Steps at once on leaving LookAround, passing false so the step cannot pick
			// LookAround again.
			if (EnemyState != State.Fall && EnemyState != State.LookAround)
			{
				UpdateMovementAI(false);
			}
		}
		else if (EnemySanState == State.KO || EnemySanState == State.Surprised)
		{
			HeadComponent.StopAllCoroutines ();
			
			foreach(GameObject o in Body)
			{
				SnakeBossPart c = o.GetComponent<SnakeBossPart>();
				c.StopAllCoroutines();
			}
			
			TailComponent.StopCoroutine("SurprisedAnimation");
			TailComponent.StopCoroutine ("KOAnimation");
			
			if (EnemySanState == State.KO)
			{
				HeadComponent.KO = false;
			}
		}
		else if (EnemySanState == State.Happy)
		{
			HeadComponent.StopAllCoroutines ();
			HeadComponent.Happy = false;
		}
		
		// The collider is off from entering Dash until the boss leaves Return, or until it leaves
		// Dash for any state other than Return.
		if (EnemySanState == State.Return || (EnemySanState == State.Dash && EnemyState != State.Return))
		{
			HeadComponent.EnableCollider(true);
		}
		else if (EnemyState == State.Dash)
		{
			HeadComponent.EnableCollider(false);
		}
		
		// Moving states fade the walk loop in; all other states, Return among them, fade it out.
		if (EnemyState == State.Walk
				|| EnemyState == State.Dash
				|| EnemyState == State.Run
				|| EnemyState == State.Fall)
		{
			StopCoroutine("FadeWalkSound");
			StartCoroutine("FadeWalkSound", 1f);
		}
		else
		{
			StopCoroutine("FadeWalkSound");
			StartCoroutine("FadeWalkSound", -1f);
		}
		
		switch (EnemyState)
		{
			case State.Wait:
				WaitTime = 0;
				break;
			
			case State.Walk:
				break;
			
			case State.Run:
				if (SFX_Dash && audio3)
				{
					if (Settings.SoundFx) audio3.PlayOneShot(SFX_Dash);
				}
				
				RunTime = 0;
				break;
				
			case State.Fall:
				if (SFX_Dash && audio3)
				{
					if (Settings.SoundFx) audio3.PlayOneShot(SFX_Dash);
				}
				break;
			
			case State.LookAround:
				HeadComponent.StartCoroutine(HeadComponent.LookAroundAnimation());
				break;
				
			case State.Dash:
				if (SFX_Dash && audio3)
				{
					if (Settings.SoundFx) audio3.PlayOneShot(SFX_Dash);
				}
				
				RunTime = 0;
				break;
				
			case State.Surprised:
				SurprisedTime = 0;
				HeadComponent.StartCoroutine(HeadComponent.SurprisedAnimation());
				
				foreach(GameObject o in Body)
				{
					SnakeBossPart c = o.GetComponent<SnakeBossPart>();
					c.StartCoroutine(c.SurprisedAnimation());
				}
				
				TailComponent.StartCoroutine("SurprisedAnimation");
				
				if (SFX_Surprised && audio2) 
				{
					if (Settings.SoundFx) audio2.PlayOneShot(SFX_Surprised);
				}
				break;

			case State.Return:
				StopCoroutine("FadeWalkSound");
				StartCoroutine("FadeWalkSound", -1f);
			
				break;
		
			case State.KO:
				// Zeroing MoveTime makes the first step after KO wait a full interval.
				MoveTime = 0;
				KOTime = 0;
				
				StopCoroutine("FadeWalkSound");
				StartCoroutine("FadeWalkSound", -1f);
			
				if (SFX_HitWall && audio2) 
				{
					if (Settings.SoundFx) audio2.PlayOneShot(SFX_HitWall);
				}
			
				HeadComponent.StartCoroutine(HeadComponent.KOAnimation());
				
				// Segments and the tail play the KO animation only when more than one segment
				// remains; the head always plays it.
				if (Body.Length > 1)
				{
					foreach(GameObject o in Body)
					{
						SnakeBossPart c = o.GetComponent<SnakeBossPart>();
						c.StartCoroutine(c.KOAnimation());
					}
					
					TailComponent.StartCoroutine ("KOAnimation");
				}
				break;
			
			case State.Happy:
				MoveTime = 0;
				HappyTime = 0;
				
				HeadComponent.StartCoroutine (HeadComponent.HappyAnimation());
				break;
				
			case State.Death:
				DeathTime = 0;
				// This stops this component's coroutines, such as FadeWalkSound, before the death
				// coroutine starts. Only the head, Body[0] and the tail animate.
				StopAllCoroutines();
				
				SnakeBossPart FirstBodyComponent = Body[0].GetComponent<SnakeBossPart>();
				
				HeadComponent.StartCoroutine("DeathAnimation");
				FirstBodyComponent.StartCoroutine ("DeathAnimation");
				this.TailComponent.StartCoroutine ("DeathAnimation");
				
				StartCoroutine(PlayDeathAnimation());
				break;
		}
		
		EnemySanState = EnemyState;
		
		if (PreviousState == State.KO)
		{
			UpdateMovementAI(true);
		}
	}
	
	/// <summary>
	/// Takes one step. In scripted mode it moves the head in the next queued absolute direction
	/// with no checks, or enters a forced, looping Wait when the queue is empty. In AI mode it
	/// checks the floor, then Dash, then queued directions, then picks a random open direction. If
	/// none is open it backs the tail out, and if that fails too nothing moves.
	/// </summary>
	public void UpdateMovementAI(bool CanLookAround = true)
	{
		if (!EnableAI)
		{
			if (MoveQueue.Count > 0)
			{
				Move(true, MoveQueue.Dequeue(), false);
			}
			else
			{
				SetState(State.Wait, true, true);
			}
			return;
		}
		
		CombinedRaycastHit BottomRaycast;
		// No ground within 2 units starts a fall. Ground more than 1 unit below means a one-cell
		// gap, handled by a single step down.
		if (!VoxelManager.CombinedRaycast(new Ray(Head.transform.position, Vector3.down), out BottomRaycast, 2, LayerMask))
		{
			SetState(State.Fall);
			return;
		}
		else if (BottomRaycast.distance > 1)
		{
			Move (true, Direction.Down, false);
			return;
		}
		
		// Dash goes straight ahead until blocked, then knocks the boss out with an effect and a
		// camera shake.
		if (EnemySanState == State.Dash)
		{
			if (CanMove(true, Direction.Forward))
			{
				Move(true, Direction.Forward);
				
				return;
			}
			else
			{
				SetState(State.KO);
				if (OnKOPFX)
				{
					Vector3 Position = Head.transform.position.Round ();
					Quaternion Rotation = HeadComponent.CurrentRotation.Round () * Quaternion.Euler (90, 0, 0);
					Effect.Create(OnKOPFX, Position, Rotation);
				}
				
				CameraController CamController = Camera.main.GetComponent<CameraController>();
				if (CamController)
				{
					CamController.Shake (1, .5f, true);
				}
				
				return;
			}
		}
		
		// Queued directions are tried in order, and blocked ones are thrown away; the first open
		// one is taken.
		while (MoveQueue.Count > 0)
		{
			Direction MoveDir = MoveQueue.Dequeue();
			
			if (CanMove(true, MoveDir, false))
			{
				Move(true, MoveDir, false);
				return;
			}
		}
		
		Direction CurrentDirection = HeadComponent.CurrentDirection;
		// When the head points up or down, the four horizontal directions are used as they are,
		// since relative turns would be taken from a vertical facing.
		bool Vertical = CurrentDirection == Direction.Up || CurrentDirection == Direction.Down;
		bool RelativeToCurrentDirection = !Vertical;
		
		Direction[] Dirs;
		int[] NextI;
		
		if (Vertical)
		{
			Dirs = HorizontalDirections;
			NextI = NextHorizontalIndex;
		}
		else
		{
			Dirs = Directions;
			NextI = NextIndex;
		}
		
		bool[] Moves = new bool[Dirs.Length];
		int CurrentDirections = 0;
		
		for (int i = 0; i < Dirs.Length; ++i)
		{
			if ((Moves[i] = CanMove(true, Dirs[i], RelativeToCurrentDirection)))
			{
				CurrentDirections ++;
			}
		}
		
		// LookAround happens only while walking on the level, at a junction with more than one
		// open way, and when Random.seed is divisible by 3.
		if (CanLookAround && !Vertical && EnemySanState == State.Walk && CurrentDirections > 1 && (Random.seed % 3) == 0)
		{
			SetState(State.LookAround);
			return;
		}
		
		// Starts from a random slot and follows the next-index cycle, so every direction is tried
		// once. After a full pass, curr is back at its start, and the tail loop below uses the
		// same order.
		int curr = Random.Range(0, Dirs.Length);
		
		for (int i = 0; i < Dirs.Length; ++i)
		{
			if (Moves[curr])
			{
				Move(true, Dirs[curr], RelativeToCurrentDirection);
				return;
			}
			
			curr = NextI[curr];
		}
		
		for (int i = 0; i < Dirs.Length; ++i)
		{
			if (CanMove (false, Dirs[curr], RelativeToCurrentDirection))
			{
				Move(false, Dirs[curr], RelativeToCurrentDirection);
				return;
			}
			
			curr = NextI[curr];
		}
	}
	
	/// <summary>
	/// Read-only views of the timers. While moving, MoveTime runs from 0 toward 1 between steps; in
	/// Return it runs down toward 0.
	/// </summary>
	public float MoveTimeInterpolation
	{
		get
		{
			return MoveTime;
		}
	}
	
	public float KOTimeInterpolation
	{
		get
		{
			return KOTime;
		}
	}
	
	public float SurprisedTimeInterpolation
	{
		get
		{
			return SurprisedTime;
		}
	}
	
	public float DeathTimeInterpolation
	{
		get
		{
			return DeathTime;
		}
	}
	
	public float HappyTimeInterpolation
	{
		get
		{
			return HappyTime;
		}
	}

	float MoveTime;
	public void AddToQueue(Direction dir)
	{
		MoveQueue.Enqueue(dir);
	}
	
	/// <summary>
	/// Timers use Time.deltaTime, which inside FixedUpdate is the fixed step. Several branches
	/// check for the end value before adding, so they act one tick after the timer reaches its
	/// duration.
	/// </summary>
	void FixedUpdate()
	{
		if (EnemySanState == State.Death)
		{
			DeathTime = Mathf.Clamp(DeathTime + Time.deltaTime, 0, DeathDuration);
		}
		else
		{
			if (TailComponent.Hidden)
			{
				// Once the tail has stayed hidden for HideTailDuration, the last segment is
				// removed.
				if (HideTailTime == HideTailDuration)
				{
					HideTailTime = HideTailDuration;
					RemoveBodyPart();
				}
				
				HideTailTime = Mathf.Clamp(HideTailTime + Time.deltaTime, 0, HideTailDuration);
			}
			
			if (EnemySanState == State.KO)
			{
				if (KOTime == KODuration)
				{
					SetState(State.Walk);
				}
				
				KOTime = Mathf.Clamp(KOTime + Time.deltaTime, 0, KODuration);
			}
			else if (EnemySanState == State.Wait && EnableAI)
			{
				// Wait runs out only under AI control; in scripted mode it lasts until SetState is
				// called again.
				WaitTime = Mathf.Clamp(WaitTime + Time.deltaTime, 0, WaitDuration);
			
				if (WaitTime == WaitDuration)
				{
					SetState(State.Walk);
				}
			}
			else if (EnemySanState == State.Surprised)
			{
				if (SurprisedTime == SurprisedDuration)
				{
					SetState(State.Dash);
				}
				
				SurprisedTime = Mathf.Clamp(SurprisedTime + Time.deltaTime, 0, SurprisedDuration);
			}
			else if (EnemySanState == State.Happy)
			{
				if (HappyTime == HappyDuration)
				{
					SetState(State.Walk);
				}
				
				HappyTime = Mathf.Clamp(HappyTime + Time.deltaTime, 0, HappyDuration);
			}
			else if (EnemySanState == State.Return)
			{
				if (MoveTime == 0)
				{
					SetState(State.Happy);
				}
				
				// Return counts MoveTime down at Speed per second, and switches to Happy on the
				// tick after it reaches 0.
				MoveTime = Mathf.Clamp01(MoveTime - Time.deltaTime * Speed);
			}
			else if (EnemySanState == State.Fall)
			{
				// With FallSpeed 10 and a fixed step of 0.02, MoveTime grows by 0.2 a tick, so the
				// boss drops about one cell every five ticks until ground is within 1 unit.
				// Landing takes a step and switches to Run.
				MoveTime += Time.deltaTime * FallSpeed;
				
				while (MoveTime > 1)
				{
					MoveTime -= 1;
				
					CombinedRaycastHit GroundHit;
					if (!VoxelManager.CombinedRaycast(new Ray(Head.transform.position, Vector3.down), out GroundHit, 1, LayerMask))
					{
						Move(true, Direction.Down, false);
					}
					else
					{
						UpdateMovementAI ();
						SetState(State.Run);
					}
				}
			}
			else if (EnemySanState == State.Walk || EnemySanState == State.Run || EnemySanState == State.Dash)
			{
				if (EnemySanState == State.Run)
				{
					RunTime = Mathf.Clamp(RunTime + Time.deltaTime, 0, RunDuration);
				
					if (RunTime == RunDuration)
					{
						SetState(State.Walk);
					}
				}
				
				// Run and Dash use RunSpeed, and Walk uses Speed. The while loop lets one long
				// tick take several steps.
				MoveTime += Time.deltaTime * (EnemySanState != State.Walk ? RunSpeed : Speed);
				
				while (MoveTime > 1)
				{
					MoveTime -= 1;
				
					UpdateMovementAI();
				}
			}
		}
	}
}
