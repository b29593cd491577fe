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

  private void CalcWayPointDurations()
  {
    float num1 = 0.0f;
    Vector3 vector3_1 = this.Object.transform.position;
    Vector3 vector3_2 = this.TangentFront;
    float[] numArray = new float[this.WayPoints.Length];
    for (int index1 = 0; index1 < this.WayPoints.Length; ++index1)
    {
      Vector3 position = this.WayPoints[index1].Position;
      float num2 = 0.0f;
      if (this.Type == CutsceneTransformEvent.WayPointType.Spline)
      {
        Vector3 vector3_3 = vector3_1;
        Vector3 tangentBack = this.WayPoints[index1].TangentBack;
        for (int index2 = 0; index2 <= 50; ++index2)
        {
          Vector3 vector3_4 = Spline.SampleCubicBezier(vector3_1, vector3_1 + vector3_2, position + tangentBack, position, (float) index2 / 50f);
          if (index2 != 0)
            num2 += Vector3.Distance(vector3_3, vector3_4);
          vector3_3 = vector3_4;
        }
        vector3_2 = this.WayPoints[index1].TangentFront;
      }
      else
        num2 = Vector3.Distance(vector3_1, position);
      numArray[index1] = num2;
      num1 += num2;
      vector3_1 = position;
    }
    if ((double) num1 == 0.0)
      return;
    for (int index = 0; index < this.WayPoints.Length; ++index)
      this.WayPoints[index].Duration = this.Duration * numArray[index] / num1;
  }

  public IEnumerator SetActive()
  {
    float Counter = 0.0f;
    Vector3 Position = this.Object.transform.position;
    Quaternion Rotation = this.Object.transform.rotation;
    Vector3 Scale = this.Object.transform.localScale;
    Vector3 Tangent = this.TangentFront;
    CutsceneTransformEvent.CutsceneWayPoint CurrentWayPoint;
    for (int WayPointIndex = 0; WayPointIndex < this.WayPoints.Length; Position = CurrentWayPoint.Position, Rotation = CurrentWayPoint.Rotation, Scale = CurrentWayPoint.Scale, Tangent = CurrentWayPoint.TangentFront, ++WayPointIndex)
    {
      Counter = 0.0f;
      CurrentWayPoint = this.WayPoints[WayPointIndex];
      if ((double) CurrentWayPoint.Duration > 0.0)
      {
        while (true)
        {
          Counter = Mathf.Min(Counter + Time.deltaTime, CurrentWayPoint.Duration);
          float time = Counter / CurrentWayPoint.Duration;
          if (this.Type == CutsceneTransformEvent.WayPointType.Spline)
          {
            this.Object.transform.position = Spline.SampleCubicBezier(Position, Position + Tangent, CurrentWayPoint.Position + CurrentWayPoint.TangentBack, CurrentWayPoint.Position, time);
            Tangent = Vector3.Lerp(Tangent, CurrentWayPoint.TangentFront, time);
          }
          else
            this.Object.transform.position = Vector3.Lerp(Position, CurrentWayPoint.Position, time);
          this.Object.transform.localScale = Vector3.Lerp(Scale, CurrentWayPoint.Scale, time);
          if (CurrentWayPoint.RotationMode != CutsceneTransformEvent.RotationType.FocusObject)
          {
            AnimationCurve animationCurve = CurrentWayPoint.Curve;
            this.Object.transform.rotation = Quaternion.Lerp(Rotation, CurrentWayPoint.Rotation, animationCurve.Evaluate(time));
          }
          if (CurrentWayPoint.FocusMode == CameraFocusType.Object)
          {
            GameObject focusObject = CurrentWayPoint.FocusObject;
            if (CurrentWayPoint.RotationMode != CutsceneTransformEvent.RotationType.FollowObject)
              this.Object.transform.LookAt(focusObject.transform.position);
            else
              this.Object.transform.rotation = Quaternion.Lerp(Rotation, Quaternion.LookRotation(focusObject.transform.position - this.Object.transform.position), this.DefaultRotationCurve.Evaluate(time));
          }
          else if (CurrentWayPoint.FocusMode == CameraFocusType.Tag)
          {
            if ((UnityEngine.Object) CurrentWayPoint.FocusObject == (UnityEngine.Object) null || !CurrentWayPoint.FocusObject.tag.Equals(CurrentWayPoint.FocusObjectTag))
              CurrentWayPoint.FocusObject = GameObject.FindGameObjectWithTag(CurrentWayPoint.FocusObjectTag);
            if ((UnityEngine.Object) CurrentWayPoint.FocusObject != (UnityEngine.Object) null)
              this.Object.transform.LookAt(CurrentWayPoint.FocusObject.transform.position);
          }
          if ((double) Counter != (double) CurrentWayPoint.Duration)
            yield return (object) null;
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
