/*
 * Gives a menu button touch feedback through an outline fade value. Pressing sets it fully on,
 * releasing fades it to zero at 5 units per second (about 0.2 s from full), and disabling clears
 * it at once. Start finds two optional targets: a child named "Outline" with a MeshRenderer, and a
 * VoxelChunk at Buttons/<this object's name>/Voxel inside the matching always-visible screen.
 * Every fade step writes the same value to both, so they stay in sync.
 */
using UnityEngine;

public class CubeMenuItem : MonoBehaviour {

  Transform outlineChild;

  protected virtual void Start() {
    var t = transform;
    string screenName = null;
    
    // Walks up the hierarchy until the parent is named "Screens" or "ScreensVisible"; the ancestor
    // directly under it names the screen. If no such parent exists, screenName stays null.
    while (t.parent != null) {
      if (t.parent.name == "Screens" || t.parent.name == "ScreensVisible") {
        screenName = t.name;
        break;
      }
      t = t.parent;
    }
    
    // Each lookup step runs only if the previous one returned something, so a missing screen,
    // Buttons child or Voxel child leaves voxelChunk unset.
    var screen = MenuManager.Instance.GetAlwaysVisibleScreen(screenName);
    if (screen) {
      var buttons = screen.FindChild("Buttons");
      if (buttons) {
        var buttonPart = buttons.FindChild(gameObject.name);
        if (buttonPart) {
          var voxel = buttonPart.FindChild("Voxel");
          if (voxel) {
            voxelChunk = voxel.GetComponent<VoxelChunk>();
          }
        }
      }
    }
    
    outlineChild = transform.FindChild("Outline");
  }
  
  VoxelChunk voxelChunk;
  protected virtual void OnDisable() {
    // Stops any running fade before forcing zero; otherwise a later frame of that fade would
    // overwrite it.
    StopAllCoroutines();
    SetOutlineAlpha(0);
  }
  
  public virtual void OnTouchDown() {
    // Stops a fade-out that is still running so the full outline set here is not lowered again on
    // the next frame.
    StopAllCoroutines();
    SetOutlineAlpha(1);
  }
  
  public virtual void OnTouchUp() {
    StopAllCoroutines();
    StartCoroutine(FadeOutline(-5));
  }
  
  /// <summary>
  /// Sets the fade value on the outline material ("_Fade") and on the voxel chunk. Either target
  /// may be missing and is then skipped.
  /// </summary>
  protected void SetOutlineAlpha (float a) {
    if (outlineChild) {
      var m = outlineChild.GetComponent<MeshRenderer>();
      m.material.SetFloat("_Fade", a);
    }
    if (voxelChunk)
      voxelChunk.FadeOutline(a);
  }
  
  /// <summary>
  /// Speed is a change in fade value per second: positive fades in and negative fades out. The
  /// value is clamped to 0..1, and the loop ends once it reaches the bound in the direction of
  /// travel. For example, at -5 and 60 fps it drops by about 0.083 per frame, reaching 0 after
  /// about 12 frames.
  /// </summary>
  protected System.Collections.IEnumerator FadeOutline (float speed) {
    if (speed == 0)
      yield break;
    
    if (outlineChild != null) {
      var renderer = outlineChild.GetComponent<MeshRenderer>();
      
      var t = renderer.material.GetFloat("_Fade");
      
      do {
        t += speed * Time.deltaTime;
        t = Mathf.Clamp01(t);
        renderer.material.SetFloat("_Fade", t);
        if (voxelChunk)
          voxelChunk.FadeOutline(t);
        yield return 0;
      } while (speed > 0 ? t < 1 : t > 0);
    }
    else if (voxelChunk != null) {
      var t = voxelChunk.GetOutlineAlpha();
      do {
        t += speed * Time.deltaTime;
        t = Mathf.Clamp01(t);
        voxelChunk.FadeOutline(t);
        yield return 0;
      } while (speed > 0 ? t < 1 : t > 0);
    }
  }
}
