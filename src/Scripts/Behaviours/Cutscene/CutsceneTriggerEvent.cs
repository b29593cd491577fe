/*
 * Calls the target trigger's enter handler, exit handler or both, in that order, passing null as
 * the sender.
 */
using System;
using UnityEngine;

[Serializable]
public class CutsceneTriggerEvent
{
  public Trigger Object;
  public bool OnEnter;
  public bool OnExit;

  public void SetActive()
  {
    if (this.OnEnter)
      this.Object.onTriggerEnter(null);
    if (!this.OnExit)
      return;
    this.Object.onTriggerExit(null);
  }
}
