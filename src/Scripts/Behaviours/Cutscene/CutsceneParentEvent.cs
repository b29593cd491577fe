/*
 * Reparents Object under NewParent, or to the scene root if NewParent is null.
 */
using System;
using UnityEngine;

[Serializable]
public class CutsceneParentEvent
{
  public Transform Object;
  public Transform NewParent;

  public void SetActive()
  {
    this.Object.parent = this.NewParent;
  }
}
