/*
 * Waits one frame and does nothing else when awaited.
 */
using System;
using System.Collections;

[Serializable]
public class CutsceneFunctionCallEvent
{
  public IEnumerator SetActive()
  {
    yield return 0;
  }
}
