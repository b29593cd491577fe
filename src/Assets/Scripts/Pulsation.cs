/*
 * Cycles the renderer's material color through Colors, blending each pair over
 * InterpolationDuration seconds and wrapping from the last color back to the first. With fewer
 * than two colors it applies the single color, if there is one, and removes itself.
 */
using UnityEngine;

public class Pulsation : MonoBehaviour
{
  public Color[] Colors;
  public float InterpolationDuration = 1f;
  private Color LastColor;
  private Color NextColor;
  private float ColorCounter;
  private int CurrentIndex;

  private void Start()
  {
    if (this.Colors.Length < 2)
    {
      if (this.Colors.Length == 1)
        this.renderer.material.color = this.Colors[0];
      Object.Destroy(this);
      return;
    }
    this.ColorCounter = 0.0f;
    this.CurrentIndex = 0;
    this.LastColor = this.Colors[this.CurrentIndex];
    this.NextColor = this.Colors[this.Colors.Length > 1 ? ++this.CurrentIndex : this.CurrentIndex++];
    this.renderer.material.color = this.LastColor;
  }

  private void Update()
  {
    this.ColorCounter += Time.deltaTime;
    if (this.ColorCounter < this.InterpolationDuration)
    {
      this.renderer.material.color = Color.Lerp(this.LastColor, this.NextColor, this.ColorCounter / this.InterpolationDuration);
    }
    else
    {
      // On the boundary frame no color is written and leftover time is dropped. With three colors
      // the order runs A to B, B to C, then C to A.
      ++this.CurrentIndex;
      if (this.CurrentIndex >= this.Colors.Length)
        this.CurrentIndex = 0;
      this.LastColor = this.NextColor;
      this.NextColor = this.Colors[this.CurrentIndex];
      this.ColorCounter = 0.0f;
    }
  }
}
