/*
 * Moves, scales and rotates Object through a list of waypoints, one segment per waypoint, each
 * lasting that waypoint's Duration. Segments follow straight lines or cubic Bezier curves shaped
 * by tangents. Rotation either blends toward the waypoint's rotation or turns to face a focus
 * object, which is given directly or found by tag. CalcWayPointDurations can spread the total
 * Duration over the waypoints in proportion to segment length.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class CutsceneTransformEvent
{
  public GameObject Object;
  public CutsceneTransformEvent.TransformSpace Space;
  public CutsceneTransformEvent.WayPointType Type;
  public CutsceneTransformEvent.TimeSelection DurationSelection;
  public CutsceneTransformEvent.CutsceneWayPoint[] WayPoints;
  public Vector3 TangentFront;
  public float Duration;
  public AnimationCurve DefaultRotationCurve;

  /// <summary>
  /// Spline segments are measured as 50 straight pieces along the curve. With a Duration of 6 and
  /// segment lengths of 2 and 4, the waypoints get 2 and 4 seconds. When the total length is zero,
  /// the existing durations are left as they are.
  /// </summary>
  private void CalcWayPointDurations()
  {
    float totalLength = 0.0f;
    Vector3 start = this.Object.transform.position;
    Vector3 tangent = this.TangentFront;
    float[] lengths = new float[this.WayPoints.Length];
    for (int wayPointIndex = 0; wayPointIndex < this.WayPoints.Length; ++wayPointIndex)
    {
      Vector3 position = this.WayPoints[wayPointIndex].Position;
      float length = 0.0f;
      if (this.Type == CutsceneTransformEvent.WayPointType.Spline)
      {
        Vector3 lastPoint = start;
        Vector3 tangentBack = this.WayPoints[wayPointIndex].TangentBack;
        for (int step = 0; step <= 50; ++step)
        {
          Vector3 point = Spline.SampleCubicBezier(start, start + tangent, position + tangentBack, position, step / 50f);
          if (step != 0)
            length += Vector3.Distance(lastPoint, point);
          lastPoint = point;
        }
        // The next segment leaves this waypoint along its front tangent.
        tangent = this.WayPoints[wayPointIndex].TangentFront;
      }
      else
        length = Vector3.Distance(start, position);
      lengths[wayPointIndex] = length;
      totalLength += length;
      start = position;
    }
    if (totalLength == 0f)
      return;
    for (int index = 0; index < this.WayPoints.Length; ++index)
      this.WayPoints[index].Duration = this.Duration * lengths[index] / totalLength;
  }

  public IEnumerator SetActive()
  {
    float Counter = 0.0f;
    Vector3 Position = this.Object.transform.position;
    Quaternion Rotation = this.Object.transform.rotation;
    Vector3 Scale = this.Object.transform.localScale;
    Vector3 Tangent = this.TangentFront;
    CutsceneTransformEvent.CutsceneWayPoint CurrentWayPoint;
    // After each segment the start pose takes the waypoint's values, even when a zero duration
    // skipped the segment without moving the object.
    for (int WayPointIndex = 0; WayPointIndex < this.WayPoints.Length; Position = CurrentWayPoint.Position, Rotation = CurrentWayPoint.Rotation, Scale = CurrentWayPoint.Scale, Tangent = CurrentWayPoint.TangentFront, ++WayPointIndex)
    {
      Counter = 0.0f;
      CurrentWayPoint = this.WayPoints[WayPointIndex];
      if (CurrentWayPoint.Duration > 0f)
      {
        while (true)
        {
          // Clamping to Duration makes the last frame land exactly on time 1, which ends the loop
          // there.
          Counter = Mathf.Min(Counter + Time.deltaTime, CurrentWayPoint.Duration);
          float time = Counter / CurrentWayPoint.Duration;
          if (this.Type == CutsceneTransformEvent.WayPointType.Spline)
          {
            this.Object.transform.position = Spline.SampleCubicBezier(Position, Position + Tangent, CurrentWayPoint.Position + CurrentWayPoint.TangentBack, CurrentWayPoint.Position, time);
            // The blended tangent feeds the next frame's first control point, so the curve shape
            // shifts during the segment. The loop step then resets it to the waypoint's front
            // tangent.
            Tangent = Vector3.Lerp(Tangent, CurrentWayPoint.TangentFront, time);
          }
          else
            this.Object.transform.position = Vector3.Lerp(Position, CurrentWayPoint.Position, time);
          this.Object.transform.localScale = Vector3.Lerp(Scale, CurrentWayPoint.Scale, time);
          // In FocusObject mode the rotation curve is skipped, and facing comes only from the
          // focus handling below, if there is any.
          if (CurrentWayPoint.RotationMode != CutsceneTransformEvent.RotationType.FocusObject)
          {
            AnimationCurve animationCurve = CurrentWayPoint.Curve;
            this.Object.transform.rotation = Quaternion.Lerp(Rotation, CurrentWayPoint.Rotation, animationCurve.Evaluate(time));
          }
          if (CurrentWayPoint.FocusMode == CameraFocusType.Object)
          {
            GameObject focusObject = CurrentWayPoint.FocusObject;
            // Object focus looks straight at the focus object. FollowObject mode instead blends
            // from the segment's start rotation toward facing it, using DefaultRotationCurve.
            if (CurrentWayPoint.RotationMode != CutsceneTransformEvent.RotationType.FollowObject)
              this.Object.transform.LookAt(focusObject.transform.position);
            else
              this.Object.transform.rotation = Quaternion.Lerp(Rotation, Quaternion.LookRotation(focusObject.transform.position - this.Object.transform.position), this.DefaultRotationCurve.Evaluate(time));
          }
          else if (CurrentWayPoint.FocusMode == CameraFocusType.Tag)
          {
            // The found object is cached in the waypoint and looked up again only when it is gone
            // or its tag no longer matches.
            if (CurrentWayPoint.FocusObject == null || !CurrentWayPoint.FocusObject.tag.Equals(CurrentWayPoint.FocusObjectTag))
              CurrentWayPoint.FocusObject = GameObject.FindGameObjectWithTag(CurrentWayPoint.FocusObjectTag);
            if (CurrentWayPoint.FocusObject != null)
              this.Object.transform.LookAt(CurrentWayPoint.FocusObject.transform.position);
          }
          if (Counter != CurrentWayPoint.Duration)
            yield return null;
          else
            break;
        }
      }
    }
  }

  [Serializable]
  public class CutsceneWayPoint
  {
    public Vector3 Position;
    public Vector3 TangentFront;
    public Vector3 TangentBack;
    public CutsceneTransformEvent.RotationType RotationMode;
    public CameraFocusType FocusMode;
    public GameObject FocusObject;
    public string FocusObjectTag;
    public Quaternion Rotation;
    public AnimationCurve Curve;
    public Vector3 Scale;
    public float Duration;
  }

  public enum RotationType
  {
    Normal,
    FocusObject,
    FollowObject,
  }

  public enum TransformSpace
  {
    Absolute,
    Relative,
  }

  public enum WayPointType
  {
    Normal,
    Spline,
  }

  public enum TimeSelection
  {
    Each,
    Total,
  }
}
