/*
 * A menu item that switches MenuManager to screenName, then plays its own sound if it is named
 * Back, otherwise the sound of the manager.
 */
using UnityEngine;

public class ScreenSelectItem : CubeMenuItem
{
	public string screenName;
	
	private void OnClick ()
	{
		MenuManager manager = GameObject.Find ("MenuManager").GetComponent<MenuManager> ();
		manager.SetScreen (screenName, false, true);
		if (gameObject.name == "Back" && audio)
		{
			audio.Play ();
		}
		else if (manager.audio)
		{
			manager.audio.Play ();
		}

	}
}
