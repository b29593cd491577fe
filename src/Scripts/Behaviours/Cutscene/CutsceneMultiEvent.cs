/*
 * Starts a group of events on the given cutscene without waiting, chaining each
 * WaitForPreviousEvent entry after its predecessor as Cutscene does. A null or empty group does
 * nothing.
 */
using System;

[Serializable]
public class CutsceneMultiEvent
{
  public CutsceneEvent[] Events;

  public void SetActive(Cutscene sender)
  {
    if (this.Events == null || this.Events.Length <= 0)
      return;
    for (int index = 0; index < this.Events.Length; ++index)
    {
      CutsceneEvent cutsceneEvent = this.Events[index];
      if (index != 0 && cutsceneEvent.WaitForPreviousEvent)
      {
        CutsceneEvent previousEvent = this.Events[index - 1];
        previousEvent.NextEvent = cutsceneEvent;
      }
      else
        sender.StartCoroutine(cutsceneEvent.SetActive(sender));
    }
  }
}
