/*
 * Switches the music on the BGM-tagged object. It copies the loop points into that object's
 * BGMRepeater if it has one, then sets this clip on its AudioSource and plays it.
 */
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
    if (objectWithTag == null)
      return;
    BGMRepeater component = objectWithTag.GetComponent<BGMRepeater>();
    if (component != null)
    {
      component.LoopBegin = this.LoopBegin;
      component.LoopEnd = this.LoopEnd;
    }
    if (objectWithTag.audio == null)
      return;
    objectWithTag.audio.clip = this.BGM;
    objectWithTag.audio.Play();
  }
}
