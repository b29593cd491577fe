using UnityEngine;
using System.Collections;

/// <summary>
/// 
/// This script is used with Snake Boss.
/// 
/// 
/// Most of these can be controlled from the SnakeBoss object.
/// </summary>

[System.Serializable()]
public class SnakeBossPart : MonoBehaviour {

	[HideInInspector]
	public SnakeBoss SnakeBossObject;

	[HideInInspector]
	public SnakeBossPart PreviousBodyPart;
	[HideInInspector]
	public SnakeBossPart NextBodyPart;

	[HideInInspector]
	public int Index;

	[HideInInspector]
	public int BodyIndex {
		get{
			return Index;
		}
		set{
			Index = value;
			// Renaming keeps hierarchy names in step with the index; the error log in Move prints
			// this name.
			this.name = "BodyPart "+Index;
		}
	}

	protected Transform VisualTransform;
	protected Vector3 LastPosition;
	protected Vector3 NextPosition;
	protected Quaternion LastRotation = Quaternion.identity;
	protected Quaternion NextRotation = Quaternion.identity;
	protected Vector3 LastVisualPosition = Vector3.zero;
	protected Vector3 NextVisualPosition = Vector3.zero;

	/// <summary>
	/// Get Next Voxel Position
	/// </summary>
	public Vector3 NextVoxelPosition {
		get {
			return NextPosition;
		}
	}

	/// <summary>
	/// Get Last Voxel Position
	/// </summary>
	public Vector3 LastVoxelPosition {
		get {
			return LastPosition;
		}
	}

	/// <summary>
	/// Get the current direction of the body
	/// </summary>
	public Direction CurrentDirection {
		get {
			return Utilities.Vector3ToDirection(CurrentDirectionVector);
		}
	}

	public Vector3 CurrentDirectionVector{
		get{
			// Rounded so a slightly off-axis forward maps to a grid direction, e.g. (0.02,0,0.99)
			// to (0,0,1).
			return  (VisualTransform.rotation * Vector3.forward).Round ();
		}
	}

	/// <summary>
	/// Get the rotation of current body
	/// </summary>
	public Quaternion CurrentRotation {
		get {
			return VisualTransform.rotation;
		}
	}

	protected virtual void Awake ()
	{
		// Needs a child named "Visual". It carries rotation and sideways offset, while this
		// transform carries the grid position.
		VisualTransform = transform.FindChild("Visual");

		LastPosition = transform.position;
		// Last equals Next, so interpolation does nothing until the first Move.
		NextPosition = transform.position;
		LastRotation = VisualTransform.rotation;
		NextRotation = VisualTransform.rotation;
	}

	/// <summary>
	/// Prepare for interpolating itself.
	/// </summary>
	/// <param name="Backwards">If Backwards, Behind one connects it.</param>
	public virtual void Move (bool Backwards = false)
	{
		SnakeBossPart NextPart; // finally connected (interpolated) Part.

		if (Backwards) { // if Backwards
			Vector3 CurrentPositionRounded = transform.position.Round ();
			Vector3 BodyPositionRounded = PreviousBodyPart.transform.position.Round ();

			// extend the previous voxel only if there will not be a gap
			if (CurrentPositionRounded != BodyPositionRounded) {
				LastPosition = CurrentPositionRounded;
				NextPosition = BodyPositionRounded;
			}

			NextPart = PreviousBodyPart;
		} else {
			Vector3 CurrentPositionRounded = transform.position.Round ();
			Vector3 BodyPositionRounded = NextBodyPart.transform.position.Round ();
			
			// extend the previous voxel only if there will not be a gap
			if (CurrentPositionRounded != BodyPositionRounded) {
				LastPosition = CurrentPositionRounded;
				NextPosition = BodyPositionRounded;
			}

			NextPart = NextBodyPart;
		}

		LastRotation = VisualTransform.rotation;
		if (!Backwards) {
			// Faces where the followed part is heading. The backward case reverses the vector.
			NextRotation = Quaternion.LookRotation (NextPart.NextPosition - LastPosition);
		} else {
			NextRotation = Quaternion.LookRotation (LastPosition - NextPart.NextPosition);
		}

		try{
			// For Ease of Calculation
			Vector3 Movement = NextPart.NextPosition - NextPart.LastPosition;
			Vector3 CurrentForward = VisualTransform.rotation * Vector3.forward;
			Vector3 CurrentUp = VisualTransform.rotation * Vector3.up;

			// Calculate a direction of movement in a relative local coordinates –> produces signed number. 
			// If curved bigger, *(-1) will be removed because of rotation angle.
			float LocalDirection = Vector3Extension.AngleDirection (CurrentForward, Movement, CurrentUp);
			// Nonzero when the followed part steps along this part's forward, zero when it turns.
			float MovementVisual = Mathf.Round (Vector3.Dot (Movement, CurrentForward));

			// Set the Interpolation Object
			LastVisualPosition = Quaternion.Inverse(VisualTransform.rotation) * VisualTransform.localPosition;
			// Going straight recentres; a turn shifts 0.3 sideways, scaled by LocalDirection.
			NextVisualPosition = MovementVisual != 0 ? Vector3.zero : new Vector3 (LocalDirection * 0.3f, 0, 0);
		} catch(System.Exception) {
			// Only the name is logged; targets set above remain.
			Debug.LogError(this.gameObject.name);
		}
	}

	/// <summary>
	/// Copies links and interpolation state but not the transform, so this part resumes the step
	/// where it stands.
	/// </summary>
	public void Replace(SnakeBossPart SBP){
		this.LastPosition = SBP.LastPosition;
		this.NextPosition = SBP.NextPosition;
		this.PreviousBodyPart = SBP.PreviousBodyPart;
		this.NextBodyPart = SBP.NextBodyPart;
		
		this.LastRotation = SBP.LastRotation;
		this.NextRotation = SBP.NextRotation;
		this.LastVisualPosition = SBP.LastVisualPosition;
		this.NextVisualPosition = SBP.NextVisualPosition;
		
		this.BodyIndex = SBP.BodyIndex;
	}

	/// <summary>
	/// Prepare for interpolating itself (Moving to a position)
	/// </summary>
	/// <param name="Position">Position.</param>
	public void Move (Vector3 Position)
	{
		// Only the position target changes; rotation targets stay as they were.
		LastPosition = transform.position.Round ();
		NextPosition = Position;
	}
	
	protected virtual void FixedUpdate ()
	{

		if (SnakeBossObject && SnakeBossObject.isMoving) {
			// Vector3.Lerp clamps t to [0,1].
			float t = SnakeBossObject.MoveTimeInterpolation;

			transform.position = Vector3.Lerp (LastPosition,
			                                   NextPosition, 
			                                   t);

			// Needs NextBodyPart. Rotation and offset update only while not overlapping it.
			if (NextBodyPart.transform.position != transform.position) { // Extended before Interpolation

				VisualTransform.rotation = Quaternion.Lerp (LastRotation,
				                                            NextRotation,
				                                            t);
				VisualTransform.localPosition = VisualTransform.rotation * 
					Vector3.Lerp (LastVisualPosition, NextVisualPosition, t);
			}
		}
	}

	/// <summary>
	/// This gets run when the snake is defeated.
	/// Dying Behaviour. This is Coroutine.
	/// </summary>
	/// <returns>Coroutine enumerator.</returns>
	public virtual IEnumerator KOAnimation(){
		Vector3 StartOffset = transform.position - LastPosition;
		Vector3 TargetPos = Vector3.up * 0.5f;
		// For example, RunSpeed 10 gives 0.5 s. tStart grows with the square root of the index:
		// index 1 gives 0, 4 gives one duration, 9 gives two.
		float tDuration = 5f / SnakeBossObject.RunSpeed;
		float tStart = tDuration * (Mathf.Sqrt (BodyIndex) - 1);
		// For example, index 3 of 8 gives 0.25. The lift sin(2π·0.25)=1 is the peak, and Clamp01
		// keeps the rear half from sinking.
		float tBodyIndexFactor = ((float)BodyIndex - 1) / (float)SnakeBossObject.BodyLength;

		// Go Up from its position in a center to down,
		// and next body part goes the same way and the next behaves the same way.
		// and then fall down.
		while (true) {
			Vector3 StartPos = LastPosition + StartOffset;

			float t = Mathf.Clamp (SnakeBossObject.KOTimeInterpolation, 0, tDuration);
			float t2 = Mathf.Clamp (SnakeBossObject.KOTimeInterpolation - tStart, 0, tDuration);

			// EaseIn/Out
			float t1 = Mathf.Sin (Mathf.PI * t / tDuration);

			Vector3 AdditionalMovement = Vector3.Lerp (Vector3.zero,
			                                           TargetPos * Mathf.Clamp01(Mathf.Sin (2 * Mathf.PI * tBodyIndexFactor)),
			                                           t1);

			Vector3 FirstTarget = StartPos + (NextBodyPart.NextPosition - NextBodyPart.LastPosition).normalized * tBodyIndexFactor;
			Vector3 SecondTarget;
			if (NextBodyPart.NextBodyPart) {
				SnakeBossPart NextNextPart = NextBodyPart.NextBodyPart;
				SecondTarget = FirstTarget + (NextNextPart.NextPosition - NextNextPart.LastPosition).normalized * tBodyIndexFactor;
			} else {
				SecondTarget = FirstTarget + (NextBodyPart.NextPosition - NextBodyPart.LastPosition).normalized * tBodyIndexFactor;
			}

			// Heads to FirstTarget, then on to SecondTarget, and retraces both as t1 falls.
			if (t1 < 0.5) {
				transform.position = Vector3.Lerp (StartPos, FirstTarget, t1 * 2) + AdditionalMovement;
			} else {
				transform.position = Vector3.Lerp (FirstTarget, SecondTarget, (t1 - 0.5f) * 2) + AdditionalMovement;
			}

			// Ends only once the clock passes tStart + tDuration.
			if (t2 == tDuration && t == tDuration) {
				break;
			}

			yield return null;
		}
	}

	/// <summary>
	/// This gets run when the snake is in emotion "Surprised".
	/// Surprised Behaviour. This is Coroutine.
	/// </summary>
	/// <returns>Coroutine enumerator.</returns>
	public IEnumerator SurprisedAnimation(){
		float Amplitude = 25f; // Amplitude of angle
		Quaternion StartRot = VisualTransform.rotation;
		float tBodyIndexFactor = (float)BodyIndex / (float)SnakeBossObject.BodyLength;
		float tDuration = SnakeBossObject.SurprisedDuration / (float)SnakeBossObject.BodyLength;
		// For example, BodyLength 10 and SurprisedDuration 2 give tDuration 0.2; part 5 starts at
		// 0.1.
		float tStart = tDuration * tBodyIndexFactor;

		while (true) {
			float t = Mathf.Max (SnakeBossObject.SurprisedTimeInterpolation - tStart, 0); // Gap between every parts
			
			// Damped Harmonic Oscillator
			float t2 = (Mathf.Pow(2.7182f, -t*2) * Mathf.Cos (10 * t * Mathf.PI - Mathf.PI/2) + 1)/2;
			
			// =========================
			// Target Rotation
			float Angle = Mathf.Lerp (Amplitude, -Amplitude, t2);
			VisualTransform.rotation = StartRot * Quaternion.AngleAxis (Angle, Vector3.forward);

			// Exits only when t is exactly 1.
			if (t == 1) {
				VisualTransform.rotation = StartRot;
				break;
			}

			yield return null;
		}

		VisualTransform.rotation = StartRot;
	}

	/// <summary>
	/// This gets run when the snake has died.
	/// Died Behaviour. This is Coroutine.
	/// </summary>
	/// <returns>Coroutine enumerator.</returns>
	public IEnumerator DeathAnimation(){
		float Amplitude = 10f;
		Quaternion StartRot = VisualTransform.rotation;
		while (true) {
			float t = Mathf.Max (SnakeBossObject.DeathTimeInterpolation, 0);
			
			// First Half : Damped Harmonic Oscillator
			// Second Half: Another Harmonic Oscillator
			float t2 = (Mathf.Pow(2.7182f, t*2) * Mathf.Cos (10 * t * (t+1) * Mathf.PI - Mathf.PI/2) + 2)/4;
			
			// =========================
			// Target Rotation
			float Angle = Mathf.Lerp (Amplitude, -Amplitude, t2);
			VisualTransform.rotation = StartRot * Quaternion.AngleAxis (Angle, Vector3.forward);
			
			// Exits only when t is exactly 1.
			if (t == 1) {
				VisualTransform.rotation = StartRot;
				break;
			}
			
			yield return null;
		}
		
		VisualTransform.rotation = StartRot;
	}
}
