/*
 * Runs a list of cutscene events when the player enters the trigger, optionally showing letterbox
 * bars and disabling player movement and the camera controller while they run. ActiveEvents counts
 * running events through BeginEvent and EndEvent. When it falls back to zero, the bars fade out
 * and the disabled components are enabled again.
 */
using System.Collections;
using UnityEngine;

public class Cutscene : Trigger
{
  public bool TriggerOnce = true;
  public bool DisablePlayerInput = true;
  public bool DisableCameraController = true;
  public bool WidescreenMode = true;
  public Color WidescreenBoxColor;
  public CutsceneEvent[] Events;
  private Texture2D WidescreenTexture;
  private float WidescreenProgress;
  private bool DrawWidescreenBoxes;
  private int ActiveEvents;

  protected override void Start()
  {
    // A 1×1 texture of WidescreenBoxColor, stretched by OnGUI to draw each bar.
    this.WidescreenTexture = new Texture2D(1, 1);
    this.WidescreenTexture.SetPixel(0, 0, this.WidescreenBoxColor);
    this.WidescreenTexture.Apply();
  }

  public override void onTriggerEnter(object sender)
  {
    // Ignores entries while events are still running, repeat entries when TriggerOnce is set, and
    // any sender that is not a PlayerController, including null.
    if (this.ActiveEvents != 0 || this.TriggerOnce && this.Triggered || !(sender is PlayerController))
      return;
    this.Triggered = true;
    this.StartAllEvents();
  }

  public void BeginEvent()
  {
    ++this.ActiveEvents;
  }

  public void EndEvent()
  {
    --this.ActiveEvents;
    // Events chained through NextEvent finish inside their predecessor before it calls EndEvent,
    // so the count only reaches zero when the whole chain is done.
    if (this.ActiveEvents != 0)
      return;
    this.StopCoroutine("FadeWidescreen");
    if (this.WidescreenMode)
      this.StartCoroutine("FadeWidescreen", false);
    if (this.DisablePlayerInput)
    {
      GameObject objectWithTag = GameObject.FindWithTag("Player");
      if (objectWithTag != null)
      {
        PlayerMotor component = objectWithTag.GetComponent<PlayerMotor>();
        if (component != null)
          component.enabled = true;
      }
    }
    if (!this.DisableCameraController || Camera.main == null)
      return;
    CameraController cameraController = Camera.main.GetComponent<CameraController>();
    if (cameraController == null)
      return;
    cameraController.enabled = true;
    cameraController.ChangeView();
  }

  private void OnGUI()
  {
    if (!this.DrawWidescreenBoxes)
      return;
    // Each bar is up to one eighth of the screen high. An 800 pixel screen at progress 0.5 gets 50
    // pixel bars.
    float boxHeight = this.WidescreenProgress * (Screen.height / 8f);
    GUI.DrawTexture(new Rect(0.0f, Screen.height - boxHeight, Screen.width, boxHeight), this.WidescreenTexture);
    GUI.DrawTexture(new Rect(0.0f, 0.0f, Screen.width, boxHeight), this.WidescreenTexture);
  }

  public IEnumerator FadeWidescreen(bool On = true)
  {
    while (true)
    {
      if (On)
      {
        // Progress moves by elapsed seconds, so a full fade in or out takes one second.
        this.WidescreenProgress = Mathf.Clamp01(this.WidescreenProgress + Time.deltaTime);
        if (this.WidescreenProgress == 1f)
          break;
      }
      else
      {
        this.WidescreenProgress = Mathf.Clamp01(this.WidescreenProgress - Time.deltaTime);
        if (this.WidescreenProgress == 0f)
        {
          this.DrawWidescreenBoxes = false;
          break;
        }
      }
      yield return 0;
    }
  }

  private void StartAllEvents()
  {
    if (this.WidescreenMode)
    {
      this.DrawWidescreenBoxes = true;
      this.StopCoroutine("FadeWidescreen");
      this.StartCoroutine("FadeWidescreen", true);
    }
    if (this.DisablePlayerInput)
    {
      GameObject objectWithTag = GameObject.FindWithTag("Player");
      if (objectWithTag != null)
      {
        PlayerMotor component = objectWithTag.GetComponent<PlayerMotor>();
        if (component != null)
          component.enabled = false;
      }
    }
    if (this.DisableCameraController && Camera.main != null)
    {
      CameraController component = Camera.main.GetComponent<CameraController>();
      if (component != null)
        component.enabled = false;
    }
    // An event after the first with WaitForPreviousEvent set is hooked onto its predecessor's
    // NextEvent instead of being started. The predecessor reads that link only after its Delay
    // wait, so the link is in place in time. Other events start at once and run in parallel.
    for (int index = 0; index < this.Events.Length; ++index)
    {
      CutsceneEvent cutsceneEvent = this.Events[index];
      if (index != 0 && cutsceneEvent.WaitForPreviousEvent)
      {
        CutsceneEvent previousEvent = this.Events[index - 1];
        previousEvent.NextEvent = cutsceneEvent;
      }
      else
        this.StartCoroutine(cutsceneEvent.SetActive(this));
    }
  }
}
