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

  public void NullEvents()
  {
    this.TransformEvent = (CutsceneTransformEvent) null;
    this.FunctionCallEvent = (CutsceneFunctionCallEvent) null;
    this.ShakeEvent = (CutsceneShakeEvent) null;
    this.BGMEvent = (CutsceneBGMEvent) null;
    this.ParentEvent = (CutsceneParentEvent) null;
    this.ToggleComponentEvent = (CutsceneToggleComponentEvent) null;
    this.MultiEvent = (CutsceneMultiEvent) null;
    this.TriggerEvent = (CutsceneTriggerEvent) null;
  }

  public IEnumerator SetActive(Cutscene sender)
  {
    sender.BeginEvent();
    yield return (object) new WaitForSeconds(this.Delay);
    switch (this.Type)
    {
      case CutsceneEvent.EventType.Transform:
        yield return (object) sender.StartCoroutine(this.TransformEvent.SetActive());
        break;
      case CutsceneEvent.EventType.FunctionCall:
        yield return (object) sender.StartCoroutine(this.FunctionCallEvent.SetActive());
        break;
      case CutsceneEvent.EventType.ParentEvent:
        this.ParentEvent.SetActive();
        break;
      case CutsceneEvent.EventType.ShakeEvent:
        yield return (object) sender.StartCoroutine(this.ShakeEvent.SetActive());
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
        this.MultiEvent.SetActive(sender);
        break;
    }
    if (this.NextEvent != null)
      yield return (object) sender.StartCoroutine(this.NextEvent.SetActive(sender));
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
