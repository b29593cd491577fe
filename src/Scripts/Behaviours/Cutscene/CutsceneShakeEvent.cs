/*
 * Jitters Object by a random offset each frame for Duration seconds. The offset range is Strength,
 * scaled by Curve over normalized time.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class CutsceneShakeEvent
{
  public Transform Object;
  public float Duration;
  public Vector3 Strength;
  public AnimationCurve Curve;

  public IEnumerator SetActive()
  {
    float Counter = 0.0f;
    Vector3 Translation = Vector3.zero;
    while (true)
    {
      Counter = Mathf.Min(Counter + Time.deltaTime, this.Duration);
      float curveFactor = this.Curve.Evaluate(Counter / this.Duration);
      // Undoing last frame's offset first keeps the jitter from drifting. On the final frame no
      // new offset is applied, so the object returns to its unshaken position.
      this.Object.position -= Translation;
      Translation = new Vector3(UnityEngine.Random.Range(-this.Strength.x, this.Strength.x), UnityEngine.Random.Range(-this.Strength.y, this.Strength.y), UnityEngine.Random.Range(-this.Strength.z, this.Strength.z)) * curveFactor;
      if (Counter != this.Duration)
      {
        this.Object.position += Translation;
        yield return null;
      }
      else
        break;
    }
  }
}
