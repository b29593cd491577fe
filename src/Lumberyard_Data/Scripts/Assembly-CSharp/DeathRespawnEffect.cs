using System.Collections;
using UnityEngine;

public class DeathRespawnEffect : MonoBehaviour
{
  public ParticleSystem RespawnPFX;
  public ParticleSystem DeathPFX;
  public float EffectDistance = 50f;
  private float RespawnPFXDuration;
  private float DeathPFXDuration;
  private ParticleSystem RespawnPFXInstance;
  private ParticleSystem DeathPFXInstance;

  private void Awake()
  {
    this.UpdatePlaneTransform();
    float num1 = this.DeathPFX.startLifetime + this.DeathPFX.duration;
    foreach (ParticleSystem componentsInChild in this.DeathPFX.GetComponentsInChildren<ParticleSystem>())
    {
      float num2 = componentsInChild.startLifetime + componentsInChild.duration;
      if ((double) num2 > (double) num1)
        num1 = num2;
    }
    this.DeathPFXDuration = num1;
    float num3 = this.RespawnPFX.startLifetime + this.RespawnPFX.duration;
    foreach (ParticleSystem componentsInChild in this.RespawnPFX.GetComponentsInChildren<ParticleSystem>())
    {
      float num2 = componentsInChild.startLifetime + componentsInChild.duration;
      if ((double) num2 > (double) num3)
        num3 = num2;
    }
    this.RespawnPFXDuration = num3;
  }

  public Vector3 DistantEffectPosition(Vector3 position)
  {
    Vector3 position1 = Camera.main.transform.position;
    Vector3 normalized = (position - position1).normalized;
    return position1 + normalized * this.EffectDistance;
  }

  public void PlayDeath(Vector3 position)
  {
    this.StopAllCoroutines();
    this.CleanUpInstances();
    this.DeathPFXInstance = Object.Instantiate((Object) this.DeathPFX, position, Quaternion.identity) as ParticleSystem;
    this.StartCoroutine(this.EffectAnimation(0.0f, 1f, this.DeathPFXDuration));
  }

  public void PlayRespawn(Vector3 position)
  {
    this.StopAllCoroutines();
    this.CleanUpInstances();
    this.RespawnPFXInstance = Object.Instantiate((Object) this.RespawnPFX, position, Quaternion.identity) as ParticleSystem;
    this.StartCoroutine(this.EffectAnimation(1f, 0.0f, this.RespawnPFXDuration));
  }

  private void CleanUpInstances()
  {
    if ((Object) this.DeathPFXInstance != (Object) null)
      Object.Destroy((Object) this.DeathPFXInstance.gameObject);
    if (!((Object) this.RespawnPFXInstance != (Object) null))
      return;
    Object.Destroy((Object) this.RespawnPFXInstance.gameObject);
  }

  private void UpdatePlaneTransform()
  {
    Camera main = Camera.main;
    float num1 = main.nearClipPlane + this.EffectDistance;
    this.transform.position = main.transform.position + main.transform.forward * num1;
    this.transform.localRotation = Quaternion.LookRotation(-main.transform.forward) * Quaternion.Euler(new Vector3(90f, 0.0f, 0.0f));
    float num2 = Mathf.Tan((float) ((double) main.fieldOfView * 0.0174532923847437 * 0.5)) * num1 * 2.5f;
    this.transform.localScale = new Vector3(num2 * main.aspect, 0.0f, num2);
  }

  private void LateUpdate()
  {
    this.UpdatePlaneTransform();
  }

  private IEnumerator EffectAnimation(float from, float to, float duration)
  {
    Material PlaneMaterial = this.renderer.material;
    Color FadeOutColor = PlaneMaterial.GetColor("_TintColor");
    float Counter = 0.0f;
    while ((double) Counter != 1.0)
    {
      Counter = Mathf.Clamp01(Counter + Time.deltaTime / duration);
      FadeOutColor.a = Mathf.Lerp(from, to, Counter);
      PlaneMaterial.SetColor("_TintColor", FadeOutColor);
      yield return (object) null;
    }
    this.CleanUpInstances();
    if ((double) to == 0.0)
      Object.Destroy((Object) this.gameObject);
  }
}
