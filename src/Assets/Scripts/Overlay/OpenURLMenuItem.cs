/*
 * A menu item that passes its serialized URL string to Application.OpenURL each time OnClick runs.
 */
using UnityEngine;

public class OpenURLMenuItem : CubeMenuItem
{
	public string URL;
	
	public void OnClick ()
	{
		Application.OpenURL (URL);
	}
}
