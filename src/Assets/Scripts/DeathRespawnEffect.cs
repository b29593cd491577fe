/*
 * Keeps a screen-covering plane in front of the main camera and fades its tint alpha while a death
 * or respawn particle prefab plays. Awake measures how long each prefab runs, and LateUpdate
 * re-fits the plane to the camera every frame. PlayDeath and PlayRespawn stop any running fade,
 * destroy earlier particle instances, spawn a new one and start EffectAnimation. That coroutine
 * clears the instances when the fade ends, and a respawn fade, which goes to zero, also destroys
 * this object.
 */
using System.Collections;
using UnityEngine;

public class DeathRespawnEffect : MonoBehaviour
{
  public ParticleSystem RespawnPFX;
  public ParticleSystem DeathPFX;
  /// <summary>
  /// Distance from the camera used both to place the plane, added to the near clip distance, and as
  /// the radius in DistantEffectPosition.
  /// </summary>
  public float EffectDistance = 50f;
  private float RespawnPFXDuration;
  private float DeathPFXDuration;
  private ParticleSystem RespawnPFXInstance;
  private ParticleSystem DeathPFXInstance;

  private void Awake()
  {
    this.UpdatePlaneTransform();
    // The effect length is the longest start lifetime plus duration over the prefab and its child
    // systems, since GetComponentsInChildren includes the root. A duration of 1 and a lifetime of
    // 2 give 3 seconds.
    float deathDuration = this.DeathPFX.startLifetime + this.DeathPFX.duration;
    foreach (ParticleSystem child in this.DeathPFX.GetComponentsInChildren<ParticleSystem>())
    {
      float childDuration = child.startLifetime + child.duration;
      if (childDuration > deathDuration)
        deathDuration = childDuration;
    }
    this.DeathPFXDuration = deathDuration;
    float respawnDuration = this.RespawnPFX.startLifetime + this.RespawnPFX.duration;
    foreach (ParticleSystem child in this.RespawnPFX.GetComponentsInChildren<ParticleSystem>())
    {
      float childDuration = child.startLifetime + child.duration;
      if (childDuration > respawnDuration)
        respawnDuration = childDuration;
    }
    this.RespawnPFXDuration = respawnDuration;
  }

  public Vector3 DistantEffectPosition(Vector3 position)
  {
    Vector3 cameraPosition = Camera.main.transform.position;
    // A position 10 units ahead becomes one that is EffectDistance units along the same ray from
    // the camera.
    Vector3 normalized = (position - cameraPosition).normalized;
    return cameraPosition + normalized * this.EffectDistance;
  }

  public void PlayDeath(Vector3 position)
  {
    this.StopAllCoroutines();
    this.CleanUpInstances();
    this.DeathPFXInstance = Object.Instantiate(this.DeathPFX, position, Quaternion.identity) as ParticleSystem;
    this.StartCoroutine(this.EffectAnimation(0.0f, 1f, this.DeathPFXDuration));
  }

  public void PlayRespawn(Vector3 position)
  {
    this.StopAllCoroutines();
    this.CleanUpInstances();
    this.RespawnPFXInstance = Object.Instantiate(this.RespawnPFX, position, Quaternion.identity) as ParticleSystem;
    this.StartCoroutine(this.EffectAnimation(1f, 0.0f, this.RespawnPFXDuration));
  }

  private void CleanUpInstances()
  {
    if (this.DeathPFXInstance != null)
      Object.Destroy(this.DeathPFXInstance.gameObject);
    if (this.RespawnPFXInstance == null)
      return;
    Object.Destroy(this.RespawnPFXInstance.gameObject);
  }

  private void UpdatePlaneTransform()
  {
    Camera main = Camera.main;
    float distance = main.nearClipPlane + this.EffectDistance;
    this.transform.position = main.transform.position + main.transform.forward * distance;
    this.transform.localRotation = Quaternion.LookRotation(-main.transform.forward) * Quaternion.Euler(new Vector3(90f, 0.0f, 0.0f));
    // The plane's height grows with the visible frustum at that distance. With a 60 degree field
    // of view and a distance of 50.3, tan 30° × 50.3 × 2.5 ≈ 72.6. The width is multiplied by
    // aspect, and a Y scale of 0 flattens the plane.
    float planeSize = Mathf.Tan((float) ((double) main.fieldOfView * Mathf.Deg2Rad * 0.5)) * distance * 2.5f;
    this.transform.localScale = new Vector3(planeSize * main.aspect, 0.0f, planeSize);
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
    while (Counter != 1f)
    {
      Counter = Mathf.Clamp01(Counter + Time.deltaTime / duration);
      FadeOutColor.a = Mathf.Lerp(from, to, Counter);
      PlaneMaterial.SetColor("_TintColor", FadeOutColor);
      yield return null;
    }
    this.CleanUpInstances();
    if (to == 0f)
      Object.Destroy(this.gameObject);
  }
}
