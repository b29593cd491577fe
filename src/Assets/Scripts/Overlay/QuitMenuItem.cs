/*
 * A menu item whose OnClick calls Application.Quit, which does nothing inside the editor.
 */
using UnityEngine;

public class QuitMenuItem : CubeMenuItem
{
	public void OnClick ()
	{
		Application.Quit ();
	}
}
