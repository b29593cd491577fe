/*
 * Animates a chain of bone transforms along a cubic Bezier curve whose four control points, held
 * in CurrentPosition, are moved between waypoint poses. The AnimateBoss coroutine steps through
 * States in order. Inside a state it moves either one waypoint at a time with a curve-shaped lerp,
 * or three at a time along a Bezier through the next three poses, and with Loop set it reverses at
 * the ends. UpdateBones places each bone on the curve every frame. SaveState and Reset take and
 * restore a snapshot of the walk, so checkpoints can rewind it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class TentacleMovement : MonoBehaviour, IResetable
{
    [Serializable]
    public class WayPoint
    {
        public Vector3[] Tangents;
        public Vector3[] ControlPoints;
        public AnimationCurve Curve;
        public float Duration;
        public bool ShowInInspector = true;
    }

    [Serializable]
    public class State
    {
        public WayPoint[] WayPoints;
        public bool SplineInterpolation	= false;
        public bool Loop				= false;
        public bool ShowInInspector      = true;
    }
    
    /// <summary>
    /// Filled by CreateBones from this transform down the first-child chain; the last transform,
    /// the one with no children, is not included.
    /// </summary>
    List<Transform> Bones;
    public float BoneLength = 1f;
    
    /// <summary>
    /// Starts at 1 because Awake already places the control points at waypoint 0 of the first
    /// state.
    /// </summary>
    int CurrentWayPointIndex = 1;
    /// <summary>
    /// +1 walks forward through WayPoints, and -1 walks back after a looping state reaches its end.
    /// </summary>
    int WayPointDirection = 1;
    public State[] States;

    /// <summary>
    /// The control points at the start of the current step; each step interpolates from these
    /// toward the target waypoint's points.
    /// </summary>
    Vector3[] CurrentLerpPosition;
    /// <summary>
    /// The live Bezier control points. Awake copies four points into this array, so it must hold at
    /// least four.
    /// </summary>
    public Vector3[] CurrentPosition;
    
    float Counter = 0;
    int CurrentStateIndex;

    // Reset Variables
    int SaveStateIndex;
    int SaveWayPointIndex;
    float SaveCounter;
    int SaveWayPointDirection;
    Vector3[] SaveLerpPosition;
    
    /// <summary>
    /// Gets or sets the position of the first bone.
    /// </summary>
    /// <value>The position.</value>
    public Vector3 Position {
        get { return CurrentPosition[0]; }
        set { CurrentPosition[0] = value; }
    }
    
    /// <summary>
    /// Gets or sets the orientation of the first bone.
    /// </summary>
    /// <value>The rotation.</value>
    public Quaternion Rotation {
        get { return Quaternion.LookRotation(LookVector); }
        set { LookVector = value * Vector3.forward; }
    }
    
    /// <summary>
    /// Gets or sets the look vector of the first bone.
    /// </summary>
    /// <value>The look vector.</value>
    public Vector3 LookVector {
        // Points from the second control point toward the first. The setter moves only the second
        // point and keeps the distance between the two.
        get { return (CurrentPosition[0] - CurrentPosition[1]).normalized; }
        set {
            // keep the old length
            float length = (CurrentPosition[0] - CurrentPosition[1]).magnitude;
            CurrentPosition[1] = CurrentPosition[0] - value.normalized * length;
        }
    }
    
    void Awake()
    {
        CheckpointManager.AddResetable(this);
        
        SaveLerpPosition = new Vector3[4];
        CurrentLerpPosition = new Vector3[4];
        
        // Requires at least one state, whose first waypoint has at least four control points;
        // otherwise Awake throws.
        Array.Copy(States[0].WayPoints[0].ControlPoints, CurrentPosition, 4);
        Array.Copy(CurrentPosition, CurrentLerpPosition, 4);
        CreateBones();
        // Saving here gives Reset a valid snapshot even if no checkpoint is saved first.
        SaveState();
    }
    
    void Start()
    {
        StartCoroutine(AnimateBoss());
    }
    
    public void CreateBones() {
        Bones = new List<Transform>();
        // Walks down through child 0 of each transform, so the bones must be nested one inside the
        // next.
        for (Transform t = transform; t.childCount != 0; t = t.GetChild(0))
            Bones.Add(t);
        UpdateBones();
    }
    
    /// <summary>
    /// The integer part of time picks a group of four control points, and the fraction is the
    /// Bezier parameter. For example, time 1.25 would read CurrentPosition[4..7] at s = 0.25, so
    /// with four points only times below 1 stay in range.
    /// </summary>
    Vector3 SplineAtTime(float time) {
        int index = Mathf.FloorToInt(time);
        float s = time - index;
        index *= 4;
        return Spline.SampleCubicBezier(CurrentPosition[index], CurrentPosition[index + 1], CurrentPosition[index + 2], CurrentPosition[index + 3], s);
    }
    
    Vector3 SplineAtLength(float length) {
        // Distance is divided by the bone count. With BoneLength 1 and 10 bones, bone i sits at
        // parameter i/10, so spacing follows the curve parameter, not arc length.
        return SplineAtTime(length / (float)Bones.Count);
    }
    
    void OnDrawGizmos()
    {
        if (!Application.isPlaying)
            return;
        Vector3 last = CurrentPosition[0];
        // Samples the first Bezier segment at parameters 0 to about 0.9, in steps of 0.1.
        for (float t = 0; t < 1.0f; t += 0.1f)
        {
            Vector3 current = SplineAtTime(t);
            Debug.DrawLine(last, current);
            last = current;
        }
    }

    public void UpdateBones()
    {
        for (int i = 0; i < Bones.Count; i++)
        {
            Vector3 pos = SplineAtLength(i * BoneLength);
            Bones[i].position = pos;
            Vector3 look;
            // The first bone has no predecessor, so it faces from the second bone toward control
            // point 0; this needs at least two bones.
            if (i == 0)
                look = CurrentPosition[0] - Bones[i + 1].position;
            else
                look = Bones[i - 1].position - Bones[i].position;
            
            // Negating the look vector turns each bone's forward to point back along the chain,
            // then a fixed 90 degree turn about Y is applied on top.
            Bones[i].rotation = Quaternion.LookRotation(-look) * Quaternion.Euler(new Vector3(0, 90, 0));
        }
    }
    
    // Update is called once per frame
    void Update () {
        UpdateBones();
        // F5 and F7 call the CheckpointManager save and reset.
        if (Input.GetKeyDown(KeyCode.F5)) {
            CheckpointManager.SaveState();
        }
        if (Input.GetKeyDown(KeyCode.F7)) {
            CheckpointManager.DoReset();
        }
    }
    
    IEnumerator AnimateBoss() {
        while (true) {
            State CurrentState = States[CurrentStateIndex];
            // Each step starts from wherever the control points are now; after a Reset, that is
            // the saved pose.
            Array.Copy(CurrentPosition, CurrentLerpPosition, 4);
            if (CurrentState.SplineInterpolation) {

                // Spline mode reads three waypoints ahead in the current direction, so 3-step
                // jumps must land exactly on the last or first index, or the reads run past the
                // array. For example, a state of 7 waypoints entered at index 0 goes to 3, then 6.
                WayPoint NextWP1 = CurrentState.WayPoints[CurrentWayPointIndex + WayPointDirection * 1];
                WayPoint NextWP2 = CurrentState.WayPoints[CurrentWayPointIndex + WayPointDirection * 2];
                WayPoint NextWP3 = CurrentState.WayPoints[CurrentWayPointIndex + WayPointDirection * 3];
                while (true) {
                    // Spline steps last one second and use neither the waypoint Duration nor its
                    // Curve.
                    Counter = Mathf.Clamp01(Counter + Time.deltaTime);
                    for (int i = 0; i < CurrentPosition.Length; i++) {
                        CurrentPosition[i] = Spline.SampleCubicBezier(	CurrentLerpPosition[i],
                                                                       	NextWP1.ControlPoints[i],
                                                                       	NextWP2.ControlPoints[i],
                                                                       	NextWP3.ControlPoints[i], Counter);
                    }
                    if (Counter == 1)
                        break;
                    yield return null;
                }
                int NextWayPointIndex = CurrentWayPointIndex + WayPointDirection * 3;
                // Landing on the last waypoint either turns a looping state around or moves on to
                // the next state from waypoint 0; after the last state, the coroutine ends.
                if (NextWayPointIndex == CurrentState.WayPoints.Length - 1)
                {
                    if (CurrentState.Loop)
                    {
                        WayPointDirection = -1;
                        CurrentWayPointIndex = NextWayPointIndex;
                    }
                    else {
                        CurrentWayPointIndex = 0;
                        if (CurrentStateIndex == States.Length - 1) yield break; else CurrentStateIndex++;
                    }
                }
                else if (NextWayPointIndex == 0)
                {
                    // Back at the first waypoint of a looping state, the walk turns forward again.
                    WayPointDirection = 1;
                    CurrentWayPointIndex = NextWayPointIndex;
                }
                else
                    CurrentWayPointIndex = NextWayPointIndex;

            } else {
                WayPoint CurrentWayPoint = CurrentState.WayPoints[CurrentWayPointIndex];
                while (true) {
                    // Duration is the step length in seconds; for example, Duration 2 at 60 frames
                    // per second takes 120 frames for Counter to reach 1.
                    Counter = Mathf.Clamp01(Counter + Time.deltaTime / CurrentWayPoint.Duration);
                    for (int i = 0; i < CurrentPosition.Length; i++)
                    {
                        // The curve maps linear progress to a blend weight, so easing comes from
                        // the AnimationCurve; the points reach the waypoint exactly only if the
                        // curve gives 1 at time 1.
                        float InterpolationValue = CurrentWayPoint.Curve.Evaluate(Counter);
                        CurrentPosition[i] = Vector3.Lerp(CurrentLerpPosition[i], CurrentWayPoint.ControlPoints[i], InterpolationValue);
                    }
                    if (Counter == 1)
                        break;
                    yield return null;
                }
                int NextWayPointIndex = CurrentWayPointIndex + WayPointDirection;
                // Stepping past the end either turns a looping state around or starts the next
                // state. For example, with 4 waypoints at index 3, a loop targets index 2 next.
                if (NextWayPointIndex == CurrentState.WayPoints.Length)
                {
                    if (CurrentState.Loop)
                    {
                        WayPointDirection = -1;
                        CurrentWayPointIndex += WayPointDirection;
                    }
                    else {
                        CurrentWayPointIndex = 0;
                        if (CurrentStateIndex == States.Length - 1) yield break; else CurrentStateIndex++;
                    }
                }
                else {
                    // Going back past index 0 flips the direction before the add, so for example
                    // at index 0 the next target is index 1 and waypoint 0 is not repeated.
                    if (NextWayPointIndex < 0)
                    {
                        WayPointDirection = 1;
                    }
                    CurrentWayPointIndex += WayPointDirection;
                }
            }
            // Each new step starts Counter from zero. Between frames, Counter keeps its mid-step
            // value, so SaveState can capture progress within a step.
            Counter = 0;
        }
    }

    public bool NeedReset
    {
        get { return true; }
    }

    public void SaveState()
    {
        // The saved pose is the start of the current step, not the live points. Reset therefore
        // restores that starting pose together with the saved index, direction and Counter.
        Array.Copy(CurrentLerpPosition, SaveLerpPosition, 4);
        SaveWayPointDirection = WayPointDirection;
        SaveWayPointIndex = CurrentWayPointIndex;
        SaveStateIndex = CurrentStateIndex;
        SaveCounter = Counter;
    }

    public void Reset()
    {
        // Stopping coroutines first keeps two AnimateBoss loops from running at once after the
        // restart.
        StopAllCoroutines();
        Array.Copy(SaveLerpPosition, CurrentPosition, 4);
        WayPointDirection = SaveWayPointDirection;
        CurrentWayPointIndex = SaveWayPointIndex;
        CurrentStateIndex = SaveStateIndex;
        Counter = SaveCounter;

        StartCoroutine(AnimateBoss());
    }
}
