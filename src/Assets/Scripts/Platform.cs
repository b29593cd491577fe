/*
 * Moves a platform's local pose through its WayPoints and then back to its starting pose, looping.
 * Index WayPoints.Length stands for that starting pose. For each segment, SetWaypoint fixes the
 * start, the target, the curve, the delay and the duration, and the GoToNextWaypoint coroutine
 * waits out the delay, then moves the platform with a linear or Catmull-Rom interpolation. It then
 * calls SetNextWaypoint, which stops before any point whose trigger is required but not yet set.
 * As an IResetable registered with CheckpointManager, SaveState snapshots the whole motion and
 * Reset restores it and restarts the coroutines. A VoxelChunk outline fades in while moving and
 * fades out when stopped.
 */
using System;using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class WayPoint
{
	public Vector3 Position;
	public Vector3 Rotation;
	public AnimationCurve Curve = null;
	public float Delay = 0;
	public float Duration = 0;
	public bool Parenting = true;
	public bool RequiresTrigger = false;
	public bool Triggered = false;

	public bool SaveRequiresTrigger = false;
	public bool SaveTriggered = false;

}
public class Platform : MonoBehaviour, IResetable
{
	public enum WPSpace
	{
		Absolute,
		Relative
	}



	public WayPoint[] WayPoints;
	public AnimationCurve Curve = Platform.StandartCurve;
	public float Delay = 0;
	public float Duration = 3;
	/// <summary>
	/// Seconds elapsed in the current segment, clamped to CurrentDuration.
	/// </summary>
	private float Counter = 0;
	public bool Backwards = false;
	public bool RequiresTrigger = false;
	public bool Triggered = false;
	public bool AdjustCamera = false;
	public bool Parenting = true;
	public bool LeaveParentWhenJumping = true;
	public WPSpace WayPointSpace;
	public bool UseSplineInterpolation;
	public bool UseTotalDuration = false;
	public float TotalDuration = 0;

	private static AnimationCurve StandartCurve = new AnimationCurve(
		new Keyframe(0f, 0f) { inTangent = 0f, outTangent = 0f },
		new Keyframe(1f, 1f) { inTangent = 0f, outTangent = 0f });
	private Transform[] WayPointTransforms;
	public  bool IsMoving { get; private set;}
	public  bool NeedsOctreeUpdate { get; set;}
	private int WayPointIndex;
	private Vector3 OriginalPosition;
	private Quaternion OriginalRotation;
	private Vector3 StartPos;
	private Quaternion StartRot;
	private Vector3 TargetPos;
	private Quaternion TargetRot;
	/// <summary>
	/// Catmull-Rom neighbour points before the segment start and after its target.
	/// </summary>
	private Vector3 LastStartPos;
	private Vector3 NextTargetPos;
	private float CurrentDelayCounter = 0;
	private float CurrentDuration;
	private AnimationCurve CurrentCuve = null;
	private bool CurrentParenting;

	private float SaveDelayCounter = 0;
	private float SaveCounter = 0;
	private int SaveWayPointIndex;
	private Vector3 SavePosition;
	private Quaternion SaveRotation;
	private Vector3 SaveStartPos;
	private Quaternion SaveStartRot;
	private Vector3 SaveTargetPos;
	private Quaternion SaveTargetRot;
	private bool SaveRequiresTrigger;
	private bool SaveTriggered;
	private float SaveCurrentDuration;
	private AnimationCurve SaveCurrentCurve;
	private bool SaveBackwards;
	private bool SaveParenting;
	private float SaveOutlineAlpha;
	private float outlineAlpha = 0;
	private bool SaveMoving;

	/// <summary>
	/// Splits TotalDuration over the segments in proportion to their lengths. Distances[i] is the
	/// segment ending at index i, so entry 0 runs from the start pose to waypoint 0 and the last
	/// entry runs back to the start pose. Example: one waypoint, segment lengths 2 and 4,
	/// TotalDuration 6 gives waypoint 0 a Duration of 2 and the return leg a Duration of 4.
	/// </summary>
	public void CalcWayPointDurations() {

		float Total = 0f;
		float[] Distances = new float[WayPoints.Length + 1];
	
		for (int i = 0; i <= WayPoints.Length; i++) {
			Vector3 Before;	
			Vector3 segmentStart;	
			Vector3 segmentEnd;	
			Vector3 next;

			// At runtime the positions come from the transforms built in Start; in the editor they
			// come from the serialized waypoints.
			if (Application.isPlaying) {
				Before = GetWaypointPos(i - 2);
				segmentStart = GetWaypointPos(i - 1);
				segmentEnd = GetWaypointPos(i);
				next = GetWaypointPos(i + 1);
			} else {
				Before = GetEditorWaypointPos(i - 2);
				segmentStart = GetEditorWaypointPos(i - 1);
				segmentEnd = GetEditorWaypointPos(i);
				next = GetEditorWaypointPos(i + 1);
			}
		
			float distance = 0f;
		
			if (UseSplineInterpolation) {

				// 51 samples give 50 chords, whose summed lengths approximate the curve length.
				int precision = 50;

				Vector3 last = segmentStart;
				for (int m = 0; m <= precision; m++) {
					Vector3 pos = Spline.SampleCatmullRom(segmentStart, segmentEnd, Before, next, m/(float)precision);
					if (m != 0) 
						distance += Vector3.Distance(last, pos);
					last = pos;
				}

			} else
				distance = Vector3.Distance(segmentStart, segmentEnd);

			Distances[i] = distance;
			Total += distance;

		}

		// With zero total length, every duration keeps its old value.
		if (Total == 0)
			return;

		for (int i = 0; i < WayPoints.Length; i++)
			WayPoints[i].Duration = TotalDuration * Distances[i] / Total;
		Duration = TotalDuration * Distances [Distances.Length -1] / Total;
	}
	private void Awake()
	{
		// Set here so IsMoving is valid before Start runs.
		IsMoving = WayPoints.Length > 0 && !WayPoints[0].RequiresTrigger;
	}

	private void Start()
	{
		VoxelChunk voxelChunk = GetComponent<VoxelChunk>();
		if (voxelChunk)
			voxelChunk.FadeOutline(0);
		CheckpointManager.AddResetable(this);
		// The platform begins at its start pose, which is index Length.
		WayPointIndex = WayPoints.Length;
		OriginalPosition = transform.localPosition;
		OriginalRotation = transform.localRotation;
		if(WayPoints.Length > 0)
		{
			WayPointTransforms = new Transform[WayPoints.Length];
			for(int i = 0; i < WayPoints.Length; i++)
			{
				WayPoints[i].SaveTriggered = WayPoints[i].Triggered;
				WayPoints[i].RequiresTrigger = WayPoints[i].RequiresTrigger;

				WayPoint WayPoint = WayPoints[i];
				GameObject obj = new GameObject ();
				obj.name = gameObject.name + " - WayPoint:" + i;
				obj.transform.position = WayPoint.Position;
				obj.transform.rotation = Quaternion.Euler(WayPoint.Rotation);
				// Assigning a parent keeps the world position, so localPosition ends up in the
				// same space as the platform's own localPosition.
				obj.transform.parent = this.transform.parent;
				WayPointTransforms[i] = obj.transform;
			}
			if(UseTotalDuration)
				CalcWayPointDurations();
			if(!WayPoints[0].RequiresTrigger)
			{
				SetWaypoint(0);
			}
			else
			{
				CurrentParenting = WayPoints[0].Parenting;
			}
		}
		else
		{
			CurrentParenting = this.Parenting;
		}

		// The state at scene start becomes the first checkpoint.
		SaveState();
	}

	private void OnDrawGizmosSelected()
	{
		if(WayPoints != null)
		{
			RenderUtilities.CreateLineMaterial();
			Gizmos.color = Color.yellow;
			Vector3 Last;
			Vector3 Next = transform.position;
			for(int i = 0; i < WayPoints.Length; i++)
			{
				Last = Next;
				if(WayPointSpace == WPSpace.Relative)
				{
					Next = this.transform.position + WayPoints[i].Position;
				}
				else
				{
					Next = WayPoints[i].Position;
				}
				RenderUtilities.DrawBox(Next, Quaternion.Euler(WayPoints[i].Rotation), Color.magenta, Vector3.one);
				Gizmos.DrawLine(Last, Next);
			}
			Gizmos.DrawLine(Next, this.transform.position);
		}
	}

	private void Update()
	{
		// While F3 is held, the state is saved again every frame.
		if(Input.GetKey(KeyCode.F3))
		{
			SaveState();
		}
	}

	private void OnDisable()
	{
		if(MenuManager.Instance)
			SaveState();
	}

	private void OnEnable()
	{
		// Disabling the object stops its coroutines; Reset restores the state saved in OnDisable
		// and restarts them.
		if(MenuManager.Instance)
			Reset();
	}

	public int GetCurrentIndex()
	{
		return WayPointIndex;
	}
	public bool isParenting()
	{
		return CurrentParenting;
	}

	
	/// <summary>
	/// Maps the cyclic indices used for spline neighbours. Length and -1 give the start pose,
	/// anything above Length gives waypoint 0, and -2 gives the last waypoint. With 3 waypoints,
	/// index 4 becomes 0 and index -2 becomes 2.
	/// </summary>
	public Vector3 GetWaypointPos(int Index)
	{
		if(Index == WayPointTransforms.Length || Index == -1)
		{
			return OriginalPosition;
		}
		else if(Index > WayPointTransforms.Length)
		{
			Index = 0;
		}
		else if(Index == -2)
		{
			Index = WayPointTransforms.Length - 1;
		}
		if(WayPointSpace == WPSpace.Relative)
		{
			return OriginalPosition + WayPointTransforms[Index].localPosition;
		}
		else
		{
			return WayPointTransforms[Index].localPosition;
		}
	}
	public Vector3 GetEditorWaypointPos(int Index)
	{
		if(Index == WayPoints.Length || Index == -1)
		{
			return this.transform.position;
		}
		else if(Index > WayPoints.Length)
		{
			Index = 0;
		}
		else if(Index == -2)
		{
			Index = WayPoints.Length - 1;
		}
		if(WayPointSpace == WPSpace.Relative)
		{
			return this.transform.position + WayPoints[Index].Position;
		}
		else
		{
			return WayPoints[Index].Position;
		}
	}
	/// <summary>
	/// Starts a new segment from wherever the platform is now. StopAllCoroutines also ends a
	/// running outline fade.
	/// </summary>
	public void SetWaypoint(int Index)
	{
		StopAllCoroutines();
		IsMoving = true;
		NeedsOctreeUpdate = true;
		Counter = 0;
		WayPointIndex = Index;
		if (UseSplineInterpolation) {
			LastStartPos = GetWaypointPos (Index - 2);
			NextTargetPos = GetWaypointPos (Index + 1);
		}
		StartPos = transform.localPosition;
		StartRot = transform.localRotation;
		CurrentCuve = null;
		// The return leg uses the platform-level curve, duration, delay and parenting. It clears
		// every trigger flag, so each trigger must fire again on the next loop.
		if(WayPointIndex == WayPointTransforms.Length)
		{
			TargetPos = OriginalPosition;
			TargetRot = OriginalRotation;
			if(Curve.keys.Length >= 2)
			{
				CurrentCuve = Curve;
			}
			Triggered = false;
			foreach(WayPoint WayPoint in WayPoints)
			{
				WayPoint.Triggered = false;
			}
			CurrentParenting = Parenting;
			CurrentDuration = Duration;
			CurrentDelayCounter = Delay;
		}
		else
		{
			if(WayPointIndex > WayPointTransforms.Length)
			{
				WayPointIndex = 0;
			}
			if(WayPointSpace == WPSpace.Relative)
			{
				TargetPos = OriginalPosition + WayPointTransforms[WayPointIndex].localPosition;
			}
			else
			{
				TargetPos = WayPointTransforms[WayPointIndex].localPosition;
			}
			TargetRot = WayPointTransforms[WayPointIndex].localRotation;

			if(WayPoints[WayPointIndex].Curve.keys.Length >= 2)
			{
				CurrentCuve = WayPoints[WayPointIndex].Curve;
			}
			CurrentDelayCounter = WayPoints[WayPointIndex].Delay;

			CurrentParenting = WayPoints[WayPointIndex].Parenting;
			CurrentDuration = WayPoints[WayPointIndex].Duration;
		}
		// A curve with fewer than two keys falls back to a flat-tangent ease from 0 to 1.
		if(CurrentCuve == null)
		{
			CurrentCuve = Platform.StandartCurve;
		}

		if(gameObject.activeSelf)
			StartCoroutine(GoToNextWaypoint());
	}
	private IEnumerator GoToNextWaypoint()
	{
		var voxelChunk = GetComponent<VoxelChunk>();
		// Counts down whatever delay is left, including one restored by Reset.
		while(CurrentDelayCounter != 0)
		{
			CurrentDelayCounter = Mathf.Max(CurrentDelayCounter - Time.deltaTime, 0);
			yield return null;
		}
		while(true)
		{
			NeedsOctreeUpdate = true;
			if (voxelChunk != null && outlineAlpha < 1) {

				// The outline becomes fully visible after 0.25 s of movement.
				outlineAlpha += Time.deltaTime * 4;
				outlineAlpha = Mathf.Clamp01(outlineAlpha);
				voxelChunk.FadeOutline(outlineAlpha);
			}

			Counter = Mathf.Clamp(Counter += Time.deltaTime, 0, CurrentDuration);

			// A zero duration jumps straight to the target. Otherwise, with a duration of 2,
			// progress after 0.5 s is 0.25.
			float progress = CurrentDuration == 0 ? 1 : Counter / CurrentDuration;
			float newFactor = CurrentCuve.Evaluate(progress);

			if (!UseSplineInterpolation)
				transform.localPosition = Vector3.Lerp(StartPos, TargetPos, newFactor);
			else {
				transform.localPosition = Spline.SampleCatmullRom(StartPos, TargetPos, LastStartPos, NextTargetPos, newFactor);
			}
			transform.localRotation = Quaternion.Slerp(StartRot, TargetRot, newFactor);
			// The clamp above makes this equality reachable. SetNextWaypoint may start a new
			// coroutine through SetWaypoint and stop this one, so the loop exits here.
			if(Counter == CurrentDuration)
			{
				Counter = 0;
				SetNextWaypoint();
				break;
			}
			else
			{
				yield return null;
			}
		}
	}

	private IEnumerator FadeOutOutline()
	{
		var voxelChunk = GetComponent<VoxelChunk>();
		if (voxelChunk) {
			while (outlineAlpha > 0) {
				outlineAlpha -= Time.deltaTime;
				voxelChunk.FadeOutline(outlineAlpha);
				yield return null;
			}
		}
	}
	
	/// <summary>
	/// Steps one index in the Backwards direction, wrapping over 0..Length. With 3 waypoints, index
	/// 3 forward gives 0 and index 0 backward gives 3.
	/// </summary>
	public int GetNextWayPointIndex()
	{
		int index = WayPointIndex + (Backwards ? -1 : 1);
		if(index > WayPoints.Length)
		{
			return 0;
		}
		else if(index < 0)
		{
			return WayPoints.Length;
		}
		return index;
	}
	
	private void SetNextWaypoint()
	{
		int NextIndex = WayPointIndex + 1;
		if(NextIndex > WayPoints.Length)
		{
			NextIndex = 0;
		}
		bool needsTrigger;
		bool triggered;
		// The step into the start pose is gated by the platform's own trigger flags.
		if (NextIndex == WayPoints.Length) {
			needsTrigger = 	RequiresTrigger;
			triggered = Triggered;
		}
		else {
			needsTrigger = WayPoints[NextIndex].RequiresTrigger;
			triggered = WayPoints[NextIndex].Triggered;
		}
		if(!needsTrigger || triggered)
		{
			WayPointIndex = NextIndex;
			SetWaypoint(WayPointIndex);
		}
		else
		{
			// The platform stops here. Within this class, only SetWaypoint or a Reset of a saved
			// moving state starts it again.
			IsMoving = false;
			StartCoroutine(FadeOutOutline());
		}
	}

	public bool NeedReset { get { return true; } }

	public void SaveState()
	{
		foreach(WayPoint WayPoint in WayPoints)
		{
			WayPoint.SaveTriggered = WayPoint.Triggered;
			WayPoint.SaveRequiresTrigger = WayPoint.RequiresTrigger;
		}
		SaveCounter = Counter;
		SaveDelayCounter = CurrentDelayCounter;
		SaveWayPointIndex = WayPointIndex;
		SavePosition = transform.localPosition;
		SaveRotation = transform.localRotation;
		SaveStartPos = StartPos;
		SaveStartRot = StartRot;
		SaveTargetPos = TargetPos;
		SaveTargetRot = TargetRot;
		SaveRequiresTrigger = RequiresTrigger;
		SaveTriggered = Triggered;
		SaveCurrentDuration = CurrentDuration;
		// Holds a reference to the curve object.
		SaveCurrentCurve = CurrentCuve;
		SaveBackwards = Backwards;
		SaveParenting = CurrentParenting;
		SaveOutlineAlpha = outlineAlpha;
		SaveMoving = IsMoving;

	}
	/// <summary>
	/// Returns to the last snapshot. A restored Counter resumes mid-segment: a saved Counter of 1
	/// with a duration of 3 continues from progress 1/3.
	/// </summary>
	public void Reset()
	{
		StopAllCoroutines();
		
		foreach(WayPoint WayPoint in WayPoints)
		{
			WayPoint.Triggered = WayPoint.SaveTriggered;
			WayPoint.RequiresTrigger = WayPoint.SaveRequiresTrigger;
		}
		Counter = SaveCounter;
		CurrentDelayCounter = SaveDelayCounter;
		WayPointIndex = SaveWayPointIndex;
		StartPos = SaveStartPos;
		StartRot = SaveStartRot;
		TargetPos = SaveTargetPos;
		TargetRot = SaveTargetRot;
		RequiresTrigger = SaveRequiresTrigger;
		Triggered = SaveTriggered;
		CurrentDuration = SaveCurrentDuration;
		CurrentCuve = SaveCurrentCurve;
		Backwards = SaveBackwards;
		CurrentParenting = SaveParenting;
		outlineAlpha = SaveOutlineAlpha;
		IsMoving = SaveMoving;

		NeedsOctreeUpdate = true;
		VoxelChunk voxelChunk = GetComponent<VoxelChunk>();
		if(voxelChunk)
			voxelChunk.FadeOutline(outlineAlpha);

		transform.localPosition = SavePosition;
		transform.localRotation = SaveRotation;

		if(IsMoving)
			StartCoroutine(GoToNextWaypoint());
		else if (outlineAlpha != 0)
			 StartCoroutine (FadeOutOutline ());

	}
}
