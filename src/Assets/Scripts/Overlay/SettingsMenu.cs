/*
 * Main-menu settings overlay drawn from the shared statics of OverlayInterface, so
 * OverlayInterface.Init must already have run. Enabling the object pauses through
 * MenuManager.Instance. The X button, or a press and release both outside the panel, resumes and
 * deactivates the object. The shared settings column shows until its reset button is pressed; a
 * yes/no confirmation then replaces it, and Yes clears the save game.
 */
using UnityEngine;

public class SettingsMenu : MonoBehaviour
{
	private Rect exitButtonRect;
	
	private bool backgroundClick;
	/// <summary>
	/// Close clears this, so reopening the overlay starts on the settings column.
	/// </summary>
	private bool confirmReset;
	
	void Start ()
	{
		// Relative to the menu group begun in OnGUI: the top-right corner, 10 pixels in.
		exitButtonRect = new Rect (OverlayInterface.menuWidth - 10 - OverlayInterface.buttonSize, 10, OverlayInterface.buttonSize, OverlayInterface.buttonSize);
	}
	
	void OnEnable ()
	{
		MenuManager.Instance.Pause();
	}

	void OnGUI ()
	{
		GUI.depth = -100;

		if (Event.current.type == EventType.MouseDown)
		{
			if (!OverlayInterface.menuBackgroundRect.Contains (Event.current.mousePosition))
			{
				backgroundClick = true;
			}
		}
		if (Event.current.type == EventType.MouseUp)
		{
			if (!OverlayInterface.menuBackgroundRect.Contains (Event.current.mousePosition) && backgroundClick)
			{
				Close ();
			}
			backgroundClick = false;
		}
		// Cover and panel fills are drawn only on Repaint; the border is drawn last, after the
		// group, so it frames the content.
		if (Event.current.type == EventType.Repaint)
		{
			GUI.DrawTexture (OverlayInterface.backgroundCoverRect, OverlayInterface.backgroundTex);
			GUI.DrawTexture (OverlayInterface.menuBackgroundRect, OverlayInterface.menuBackgroundTex);
		}
		GUI.BeginGroup (OverlayInterface.menuBackgroundRect);
		
		if (GUI.Button (exitButtonRect, "X", OverlayInterface.buttonStyle))
		{
			Close ();
		}
		if (!confirmReset)
		{
			// SettingsScreen returns true only for the click event, so confirmReset holds the
			// request until Yes or No is pressed.
			if (OverlayInterface.SettingsScreen (false))
			{
				confirmReset = true;
			}
		}
		else
		{
			GUILayout.BeginVertical (GUILayout.Width (OverlayInterface.menuBackgroundRect.width), GUILayout.Height (OverlayInterface.menuBackgroundRect.height));
			GUILayout.FlexibleSpace ();
			GUILayout.Label ("Reset saved progress?", OverlayInterface.textStyle);
			GUILayout.BeginHorizontal ();
			if (GUILayout.Button ("Yes", OverlayInterface.buttonStyle))
			{
				SaveGame.ClearSaveGame ();
				confirmReset = false;
			}
			if (GUILayout.Button ("No", OverlayInterface.buttonStyle))
			{
				confirmReset = false;
			}
			GUILayout.EndHorizontal ();
			GUILayout.FlexibleSpace ();
			GUILayout.EndVertical ();
		}

		GUI.EndGroup ();
		if (Event.current.type == EventType.Repaint)
		{
			GUI.Box (OverlayInterface.menuBackgroundRect, new GUIContent (), OverlayInterface.menuBorderStyle);
		}
	}
	
	private void Close ()
	{
		MenuManager.Instance.Resume ();
		confirmReset = false;
		// Deactivating stops OnGUI, and OnEnable pauses again the next time the object is
		// activated.
		gameObject.SetActive (false);
	}
}
