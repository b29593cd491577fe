using System;
using UnityEngine;

[Serializable]
public class CutsceneBGMEvent
{
  public AudioClip BGM;
  public float LoopBegin;
  public float LoopEnd;

  public void SetActive()
  {
    GameObject objectWithTag = GameObject.FindWithTag("BGM");
    if (!((UnityEngine.Object) objectWithTag != (UnityEngine.Object) null))
      return;
    BGMRepeater component = objectWithTag.GetComponent<BGMRepeater>();
    if ((UnityEngine.Object) component != (UnityEngine.Object) null)
    {
      component.LoopBegin = this.LoopBegin;
      component.LoopEnd = this.LoopEnd;
    }
    if (!((UnityEngine.Object) objectWithTag.audio != (UnityEngine.Object) null))
      return;
    objectWithTag.audio.clip = this.BGM;
    objectWithTag.audio.Play();
  }
}
