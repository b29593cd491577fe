/*
 * Sets the enabled state of the MonoBehaviour named ComponentName on Object to State, and does
 * nothing if there is no such component.
 */
using System;
using UnityEngine;

[Serializable]
public class CutsceneToggleComponentEvent
{
  public GameObject Object;
  public string ComponentName;
  public bool State;

  public void SetActive()
  {
    MonoBehaviour component = this.Object.GetComponent(this.ComponentName) as MonoBehaviour;
    if (component == null)
      return;
    component.enabled = this.State;
  }
}
