/*
 * Enables the assigned object when OnClick runs, and inherits the outline touch feedback of
 * CubeMenuItem.
 */
using UnityEngine;

public class ActivateButton : CubeMenuItem {

  public GameObject ObjectToActivate;

  void OnClick() {
    ObjectToActivate.SetActive(true);
  }
}
