/*
 * Places the camera at an offset from a focus object, turned to look back along that offset, and
 * sets its projection. ChangeView snaps when Duration is 0; otherwise it starts Interpolate, which
 * eases the offset and rotation over Duration while MatrixBlender blends the projection.
 * LateUpdate then applies CurrentOffset each frame, cancels the focus's progress along a
 * CubicMovement, smooths with an optional overshoot and adds shake. Start zeroes Duration, so the
 * first view snaps.
 */
using UnityEngine;
using System.Collections;

public enum RenderMatrix {Perspective = 0, Orthographic};
public enum CameraFocusType {World = 0, Tag, Object};

[RequireComponent(typeof(MatrixBlender))]
public class CameraController : MonoBehaviour 
{
	public CameraFocusType FocusType;
	public GameObject ObjectToFocus;
	public string TagToFocus;
	
	public float Duration = 3.0f;
	public Vector3 CameraOffset;
	public bool IncludeParentRotation;
	public RenderMatrix RenderMatrix;
	
	public float OrthographicSize = 10.0f;
	public float FOV = 60.0f;
	public float Near = 0.3f;
	public float Far = 1000.0f;
	
	private float ShakeTime;
	private float ShakeCounter;
	private float ShakeStrength;
	private float ShakeStrengthStart;
	private bool ShakeStrengthFadeOut = true;

	private Matrix4x4 OrthographicMatrix;	
	private Matrix4x4 PerspectiveMatrix;
	private float Aspect;
	
	private MatrixBlender Blender;
	
	private Vector3 LastOffset, CurrentOffset, NextOffset;
	private Quaternion LastRotation, CurrentRotation, NextRotation;
	
	[HideInInspector] public bool SmoothMovement;
	
	private const float overshootSpeed = 5.0f;
	private float overshootProgress;
	private Vector3 smoothVelocity;
	private bool overshoot;
	private bool reverse;
	
	public  bool Interpolating { get; private set; }
	/// <summary>
	/// Progress resets only when an overshoot starts from off, so setting true again mid-overshoot
	/// keeps its progress.
	/// </summary>
	public  bool Overshoot { get { return overshoot; } set { if (!overshoot) overshootProgress = 0; overshoot = value; } }
	
	void OnEnable()
	{
		// Equal counter and time mean no shake in LateUpdate.
		ShakeCounter = ShakeTime = ShakeStrength = 0;
	}
	
	void OnDisable()
	{
		ShakeCounter = ShakeTime = ShakeStrength = 0;
	}
	
	void Start () 
	{
		Blender = GetComponent<MatrixBlender>();
		
		if (FocusType == CameraFocusType.Tag)
		{
			ObjectToFocus = GameObject.FindWithTag(TagToFocus);
			
			if (ObjectToFocus) 
				FocusType = CameraFocusType.Object;
			else 
				Debug.LogError("Couldn't find Object with Tag: " + TagToFocus);
		}
		
		Duration = 0;
		ChangeView ();
	}
	
	public void Shake(float Time, float Strength, bool StrengthFadeOut = true)
	{
		ShakeTime = Time;
		ShakeCounter = 0;
		ShakeStrength = ShakeStrengthStart = Strength;
		ShakeStrengthFadeOut = StrengthFadeOut;
	}
	
	public void ChangeView()
	{
		// Stopping by name works because Interpolate is only started by name.
		StopCoroutine("Interpolate");
		Interpolating = false;
		
		if (Duration == 0)
		{
			if (FocusType == CameraFocusType.Tag)
			{
				ObjectToFocus = GameObject.FindWithTag(TagToFocus);
				
				if (ObjectToFocus) 
					FocusType = CameraFocusType.Object;
				else 
					Debug.LogError("Couldn't find Object with Tag: " + TagToFocus);
			}
			
			LastOffset = CurrentOffset = NextOffset = CameraOffset;
			// Looks from the offset back at the focus; an offset of (0, 5, -5) gives a view 45°
			// down, facing +z.
			LastRotation = CurrentRotation = NextRotation = Quaternion.LookRotation(-NextOffset, Vector3.up);
			
			transform.position = ObjectToFocus.transform.position + CurrentOffset;
			transform.rotation = CurrentRotation;
			
			Aspect = (float)Screen.width / (float)Screen.height;
			// Width follows the aspect ratio: size 10 at 16:9 spans x ±17.8 and y ±10.
			OrthographicMatrix = Matrix4x4.Ortho(-OrthographicSize * Aspect, OrthographicSize * Aspect, -OrthographicSize, OrthographicSize, Near, Far);
			PerspectiveMatrix = Matrix4x4.Perspective(FOV, Aspect, Near, Far);
			
			camera.projectionMatrix = RenderMatrix == RenderMatrix.Orthographic ? OrthographicMatrix : PerspectiveMatrix;
		} 
		else StartCoroutine ("Interpolate");
	}

	public IEnumerator Interpolate()
	{
		Interpolating = true;
		
		if (FocusType == CameraFocusType.Tag)
		{
			ObjectToFocus = GameObject.FindWithTag(TagToFocus);
			
			if (ObjectToFocus) 
				FocusType = CameraFocusType.Object;
			else 
				Debug.LogError("Couldn't find Object with Tag: " + TagToFocus);
		}
		
		Aspect = (float)Screen.width / (float)Screen.height;
		OrthographicMatrix = Matrix4x4.Ortho(-OrthographicSize * Aspect, OrthographicSize * Aspect, -OrthographicSize, OrthographicSize, Near, Far);
		PerspectiveMatrix = Matrix4x4.Perspective(FOV, Aspect, Near, Far);
		
		Blender.BlendToMatrix(RenderMatrix == RenderMatrix.Orthographic ? OrthographicMatrix : PerspectiveMatrix, Duration, RenderMatrix);
		
		// Starts from where the camera really is, including smoothing and shake, not from the old
		// CurrentOffset.
		LastOffset = transform.position - ObjectToFocus.transform.position;
		LastRotation = transform.rotation;
		
		NextOffset = CameraOffset;
		NextRotation = Quaternion.LookRotation(-NextOffset, Vector3.up);
		
		float Counter = 0;
		
		while(true)
		{
			Counter = Mathf.Clamp(Counter + Time.deltaTime, 0, Duration);
			
			float X = Duration == 0 ? 1.0f : Counter / Duration;
			// Cosine ease (1 - cos πX) / 2: X 0.25 gives about 0.15, X 0.5 gives 0.5, and X 1
			// gives 1.
			float Factor = Mathf.Clamp(1.0f - (Mathf.Cos(X * Mathf.PI) + 1.0f) / 2.0f, 0.0f, 1.0f);
		
			CurrentOffset = LastOffset + (NextOffset - LastOffset) *    Factor;
			CurrentRotation = Quaternion.Slerp(LastRotation, NextRotation, Factor);
			
			// Counter is clamped to Duration, so the last step hits it exactly and lands on the
			// target values.
			if (Counter == Duration)
			{
				LastOffset = CurrentOffset = NextOffset;
				LastRotation = CurrentRotation = NextRotation;
				
				break;
			}

			yield return 0;
		}
		
		Interpolating = false;
		yield break;
	}
	
	void LateUpdate () 
	{
		PlayerController player = ObjectToFocus.GetComponent<PlayerController>();
		
		if (player && player.Phase == PlayerPhase.End) return;

		CubicMovement movement = ObjectToFocus.GetComponent<CubicMovement>();
		
		Vector3 FocusPosition = ObjectToFocus.transform.position;
	
		Vector3 MovementOffset = Vector3.zero;

		if (movement && movement.Moving)
		{
			Transform parent = ObjectToFocus.transform.parent;
			Vector3 origin;
			// Gives the direction of the current move: up when VDirection is None, otherwise the
			// direction opposite HDirection, signed by VDirection.
			Vector3 moveDirection = movement.VDirection == Direction.None ? Vector3.up : Mathf.Sign((float)movement.VDirection) * Utilities.DirectionToVector3(Utilities.GetOppositeDirection(movement.HDirection));
			
			if (parent != null)
			{
				origin = parent.TransformPoint(movement.MoveBeginPosition);
				moveDirection = parent.rotation * moveDirection;
			}
			else origin = movement.MoveBeginPosition;
			
			Vector3 deltaPosition = FocusPosition - origin;

			float deltaDotDirection = Vector3.Dot(deltaPosition, moveDirection);
			
			// Takes the part of the focus's travel since the move began that lies along that
			// direction; subtracting it keeps the target where it was at the start of the move on
			// that axis.
			MovementOffset = moveDirection * deltaDotDirection;
		}
		
		Vector3 TargetPosition = FocusPosition + CurrentOffset - MovementOffset;
		
		// Smoothing applies only in Play or Death; otherwise the camera snaps and SmoothMovement
		// turns on for later frames, so clearing it forces one snap.
		if (player && (player.Phase == PlayerPhase.Play || player.Phase == PlayerPhase.Death) && SmoothMovement)
		{
			if (overshoot)
			{
				if (!reverse)
				{
					// The last SmoothDamp velocity decays linearly; at overshootSpeed 5 it reaches
					// zero after 0.2 seconds, and the reverse phase then returns to the target
					// over another 0.2 seconds.
					Vector3 overshootVelocity = smoothVelocity * (1 - overshootProgress);
					TargetPosition = transform.position + overshootVelocity * Time.deltaTime;
					overshootProgress += Time.deltaTime * overshootSpeed;
					
					if (Vector3.Dot(overshootVelocity, smoothVelocity) <= 0)
					{
						smoothVelocity = Vector3.zero;
						overshootProgress = 0;
						reverse = true;
					}
				}
				else
				{
					overshootProgress += Time.deltaTime * overshootSpeed;
					
					if (overshootProgress >= 1)
					{
						reverse = false;
						overshoot = false;
					}
				}
			}
			
			// Normal tracking uses a 0.05 smooth time; the return after an overshoot uses a slower
			// 0.2.
			if (!overshoot || reverse) TargetPosition = Vector3.SmoothDamp(transform.position, TargetPosition, ref smoothVelocity, reverse ? 0.2f : 0.05f);
		}
		else SmoothMovement = true;
		
		if (ShakeCounter == ShakeTime) transform.position = TargetPosition;
		else
		{
			Vector3 ShakePosition = new Vector3(Random.Range(-ShakeStrength, ShakeStrength), Random.Range(-ShakeStrength, ShakeStrength), Random.Range(-ShakeStrength, ShakeStrength));
			// The offset is scaled by timeScale, so there is no shake offset while timeScale is 0.
			transform.position = TargetPosition + ShakePosition * Time.timeScale;
			ShakeCounter = Mathf.Clamp(ShakeCounter + Time.deltaTime, 0, ShakeTime);
			
			// For example, Shake(1, 0.5) has a strength of 0.25 halfway through.
			if (ShakeStrengthFadeOut) ShakeStrength = ShakeStrengthStart * (1.0f - ShakeCounter / ShakeTime);
		}
			
		transform.rotation = CurrentRotation;
	}
}
