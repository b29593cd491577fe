/*
 * Describes one step of a cutscene: Type chooses which of the sub-event fields runs, after Delay
 * seconds. SetActive counts itself in with the owning Cutscene, runs the chosen action, then runs
 * any chained NextEvent to completion before counting itself out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CutsceneEvent
{
  public CutsceneEvent.EventType Type;
  public float Delay;
  public bool ShowInInspector = true;
  public bool WaitForPreviousEvent = true;
  public CutsceneEvent NextEvent;
  public CutsceneTransformEvent TransformEvent;
  public CutsceneFunctionCallEvent FunctionCallEvent;
  public CutsceneParentEvent ParentEvent;
  public CutsceneShakeEvent ShakeEvent;
  public CutsceneBGMEvent BGMEvent;
  public CutsceneToggleComponentEvent ToggleComponentEvent;
  public CutsceneTriggerEvent TriggerEvent;
  public CutsceneMultiEvent MultiEvent;

  /// <summary>
  /// Clears every sub-event reference, including ones that Type does not select.
  /// </summary>
  public void NullEvents()
  {
    this.TransformEvent = null;
    this.FunctionCallEvent = null;
    this.ShakeEvent = null;
    this.BGMEvent = null;
    this.ParentEvent = null;
    this.ToggleComponentEvent = null;
    this.MultiEvent = null;
    this.TriggerEvent = null;
  }

  /// <summary>
  /// Transform, function-call and shake actions are awaited, and the others act at once. BeginEvent
  /// runs before the first yield, so the count has already risen when a caller's StartCoroutine
  /// returns.
  /// </summary>
  public IEnumerator SetActive(Cutscene sender)
  {
    sender.BeginEvent();
    yield return new WaitForSeconds(this.Delay);
    switch (this.Type)
    {
      case CutsceneEvent.EventType.Transform:
        yield return sender.StartCoroutine(this.TransformEvent.SetActive());
        break;
      case CutsceneEvent.EventType.FunctionCall:
        yield return sender.StartCoroutine(this.FunctionCallEvent.SetActive());
        break;
      case CutsceneEvent.EventType.ParentEvent:
        this.ParentEvent.SetActive();
        break;
      case CutsceneEvent.EventType.ShakeEvent:
        yield return sender.StartCoroutine(this.ShakeEvent.SetActive());
        break;
      case CutsceneEvent.EventType.BGMEvent:
        this.BGMEvent.SetActive();
        break;
      case CutsceneEvent.EventType.TriggerEvent:
        this.TriggerEvent.SetActive();
        break;
      case CutsceneEvent.EventType.ToggleComponentEvent:
        this.ToggleComponentEvent.SetActive();
        break;
      case CutsceneEvent.EventType.MultiEvent:
        // The multi-event's children start their own counted coroutines, so the cutscene stays
        // active after this event ends.
        this.MultiEvent.SetActive(sender);
        break;
    }
    if (this.NextEvent != null)
      yield return sender.StartCoroutine(this.NextEvent.SetActive(sender));
    sender.EndEvent();
  }

  public enum EventType
  {
    Transform,
    FunctionCall,
    ParentEvent,
    ShakeEvent,
    BGMEvent,
    TriggerEvent,
    ToggleComponentEvent,
    MultiEvent,
  }
}
