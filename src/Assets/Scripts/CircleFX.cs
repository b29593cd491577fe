/*
 * Copies Size and Radius into this renderer's material shader properties once, at start.
 */
using UnityEngine;

public class CircleFX : MonoBehaviour
{
  public Vector3 Size = new Vector3(0.2f, 0.1f, 0.1f);
  public Vector3 Radius = new Vector3(0.45f, 0.3f, 0.15f);

  private void Start()
  {
    this.renderer.material.SetVector("_Size", this.Size);
    this.renderer.material.SetVector("_Radius", this.Radius);
  }
}
