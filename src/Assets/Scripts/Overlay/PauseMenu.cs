/*
 * In-game pause overlay built on the statics of OverlayInterface. The corner button or Escape
 * pauses by setting Time.timeScale to zero, and a panel grows from the pause button rect to the
 * centred menu rect. Update advances extendState on real time because scaled time is frozen while
 * paused. OnGUI sizes the panel from extendState and shows the pause or settings content only once
 * the animation has settled. Restart and Main Menu restore the saved time scale and clear
 * checkpoint state before loading a level. Resume restores the time scale and shrinks the panel
 * back.
 */
using UnityEngine;
using System;

public class PauseMenu : MonoBehaviour
{
	/// <summary>
	/// A style with no textures or padding, so image buttons draw only their texture.
	/// </summary>
	GUIStyle emptyStyle = new GUIStyle ();
	
	private Texture2D pauseTex;
	private Texture2D resumeTex;
	
	private Rect pauseButtonRect;
	private Rect playButtonRect;
	private Rect resumeButtonRect;
	
	private Rect restartRect;
	private Rect settingsRect;
	private Rect backToMainRect;
	
	/// <summary>
	/// Resume sets this back to Pause, so each new pause opens on the pause page.
	/// </summary>
	private PauseMenuScreen currentScreen;

	/// <summary>
	/// The real-time stamp from the previous Update, used for frame deltas that keep working at
	/// timeScale 0.
	/// </summary>
	private float lastTimeStamp;
	/// <summary>
	/// The time scale in effect before pausing, restored on resume or when a level load begins.
	/// </summary>
	private float lastTimeScale;
	
	private bool isPaused;
	/// <summary>
	/// Set once a level load starts and never cleared here; it blocks the menu buttons and shows
	/// the loading label.
	/// </summary>
	private bool isLoading;
	
	private bool isExtending;
	/// <summary>
	/// Runs from 0, with the panel at the pause button, to 1, with the panel filling the menu rect;
	/// extendDirection is +1 while opening and -1 while closing.
	/// </summary>
	private float extendState;
	private float extendDirection = 1;
	
	/// <summary>
	/// Each menu button is 20% of the menu height.
	/// </summary>
	private float buttonHeightRatio = 0.2f;

	private bool backgroundClick;

	private InterfaceHandler PlayerInterfaceHandler;

	enum PauseMenuScreen
	{
		Pause,
		Settings
	}

	void Start ()
	{
		// Fills the shared statics of OverlayInterface; the rects below read its sizes, so this
		// call must come first.
		OverlayInterface.Init ();
		// Load Buttons
		pauseTex = Resources.Load ("Textures/Interface/HUD/Pause") as Texture2D;
		resumeTex = Resources.Load ("Textures/Interface/HUD/Resume") as Texture2D;

		pauseButtonRect = new Rect (Screen.width - OverlayInterface.cornerButtonDist - OverlayInterface.buttonSize, OverlayInterface.cornerButtonDist, OverlayInterface.buttonSize, OverlayInterface.buttonSize);
		float interfacePadding = 10;
		float buttonSize = OverlayInterface.buttonSize;
		float buttonWidth = OverlayInterface.menuWidth - 2 * interfacePadding;
		float buttonHeight = buttonHeightRatio * OverlayInterface.menuHeight;
		
		// From here the rects are relative to the menu group opened in OnGUI, so this one sits in
		// the top-right corner of the menu, 10 pixels in.
		playButtonRect = new Rect (OverlayInterface.menuWidth - 10 - OverlayInterface.buttonSize, 10, OverlayInterface.buttonSize, OverlayInterface.buttonSize);
		// Buttons stack below the corner button: the first starts half a button height below it
		// and each next one sits a full buttonHeight lower. On a 1080 screen, buttonSize 67.5 and
		// buttonHeight 0.2 * 828 = 165.6 give y values of 150.3, 315.9 and 481.5.
		restartRect = new Rect (interfacePadding, buttonSize + buttonHeight * 0.5f, buttonWidth, buttonHeight);
		settingsRect = new Rect (interfacePadding, restartRect.yMin + buttonHeight, buttonWidth, buttonHeight);
		backToMainRect = new Rect (interfacePadding, settingsRect.yMin + buttonHeight, buttonWidth, buttonHeight);

		// Find Player
		GameObject playerObj = GameObject.FindWithTag ("Player");
		if (playerObj)
		{
			PlayerInterfaceHandler = playerObj.GetComponent<InterfaceHandler> ();
		}
	}

	void Update ()
	{
		// Uses realtimeSinceStartup because Time.deltaTime is scaled and is zero while paused.
		float deltaTime = Time.realtimeSinceStartup - lastTimeStamp;
		lastTimeStamp = Time.realtimeSinceStartup;

		if (Input.GetKeyDown (KeyCode.Escape) && PlayerInterfaceHandler.Visible)
		{
			if (isPaused)
			{
				Resume ();
			}
			else
			{
				Pause ();
			}
		}

		if (isExtending)
		{
			// At 5 per second a full open or close takes 0.2 seconds of real time; Clamp01 returns
			// exactly 0 or 1, so the equality check ends the animation.
			extendState += deltaTime * 5 * extendDirection;
			extendState = Mathf.Clamp01 (extendState);
			if (extendState == 1 || extendState == 0)
			{
				isExtending = false;
			}
		}
	}

	/// <summary>
	/// Unity calls this with true when the application is paused, so the game returns in the pause
	/// menu; it never resumes the game by itself.
	/// </summary>
	void OnApplicationPause (bool pause)
	{
		if (pause)
		{
			Pause ();
		}
	}

	public void Pause ()
	{
		// The guard stops a second call from overwriting lastTimeScale with the 0 this method set.
		if(!isPaused)
		{
			isPaused = true;
			lastTimeScale = Time.timeScale;
			Time.timeScale = 0;
			isExtending = true;
			extendDirection = 1;
		}
	}
	public void Resume ()
	{
		if (isPaused)
		{
			currentScreen = PauseMenuScreen.Pause;
			isPaused = false;
			Time.timeScale = lastTimeScale;
			extendDirection = -1;
			isExtending = true;
		}
	}

	void OnGUI ()
	{
		// A lower depth draws on top of GUI scripts that have higher depth values.
		GUI.depth = -100;
		
		if (!PlayerInterfaceHandler.Visible)
		{
			return;
		}

		// MathEx.Lerp gets the pause button rect, the menu rect and extendState, so the panel rect
		// follows the open and close animation.
		Rect drawScreenRect = MathEx.Lerp (pauseButtonRect, OverlayInterface.menuBackgroundRect, extendState);

		if (!isPaused)
		{
			// While the game is unpaused or closing, only the frame is drawn at the animated rect.
			GUI.Box (drawScreenRect, new GUIContent (), OverlayInterface.menuBorderStyle);
			if (GUI.Button (pauseButtonRect, pauseTex, emptyStyle))
			{
				Pause ();
			}
		}
		else
		{
			// A background click resumes only when both the press and the release land outside the
			// panel, so a drag that starts on a button does not close the menu.
			if (Event.current.type == EventType.MouseDown)
			{
				if (!drawScreenRect.Contains (Event.current.mousePosition))
				{
					backgroundClick = true;
				}
			}
			if (Event.current.type == EventType.MouseUp)
			{
				if (!drawScreenRect.Contains (Event.current.mousePosition) && backgroundClick)
				{
					Resume ();
				}
				backgroundClick = false;
			}
			

			// The boxes take no input, so they are drawn only on Repaint.
			if (Event.current.type == EventType.Repaint)
			{
				GUI.Box (OverlayInterface.backgroundCoverRect, new GUIContent (), OverlayInterface.backgroundStyle);
				GUI.Box (drawScreenRect, new GUIContent (), OverlayInterface.menuBackgroundStyle);
				GUI.Box (drawScreenRect, new GUIContent (), OverlayInterface.menuBorderStyle);
			}
			
			// The group uses the final menu rect, and content is held back until the animation
			// stops.
			GUI.BeginGroup (OverlayInterface.menuBackgroundRect);

			if (!isExtending) // wait till background is displayed before showing the next screen
			{
				if (currentScreen == PauseMenuScreen.Pause && !isLoading)
				{
					PauseScreen ();
				}
				else if (currentScreen == PauseMenuScreen.Settings)
				{
					SettingsScreen ();
				}
			}

			GUI.EndGroup ();

			if (isLoading)
			{
				GUI.Label (new Rect (Screen.width / 2f, Screen.height / 2f, 1, 1), "Loading", OverlayInterface.buttonStyle);
			}
		}
	}
	
	void PauseScreen ()
	{
		// The button is evaluated first, so it still draws and takes the click while loading; the
		// click is then ignored.
		if (GUI.Button (playButtonRect, resumeTex, emptyStyle) && !isLoading)
		{
			Resume ();
		}
		if (GUI.Button (restartRect, "Restart", OverlayInterface.buttonStyle) && !isLoading)
		{
			isLoading = true;
			// Time.timeScale is global and survives a scene load, so it is restored before
			// loading; the resettable checkpoint list is cleared as well.
			Time.timeScale = lastTimeScale;
			CheckpointManager.ClearResetableList ();
			Application.LoadLevel (Application.loadedLevelName);
		}
		if (GUI.Button (settingsRect, "Settings", OverlayInterface.buttonStyle) && !isLoading)
		{
			currentScreen = PauseMenuScreen.Settings;
		}
		if (GUI.Button (backToMainRect, "Main Menu", OverlayInterface.buttonStyle) && !isLoading)
		{
			isLoading = true;
			Time.timeScale = lastTimeScale;
			CheckpointManager.ClearResetableList ();
			Application.LoadLevel ("Menu");
		}
	}

	void SettingsScreen ()
	{
		// The X button takes the place of the resume button and returns to the pause page.
		if (GUI.Button (playButtonRect, "X", OverlayInterface.buttonStyle))
		{
			currentScreen = PauseMenuScreen.Pause;
		}
		
		// Passing true hides the reset-progress button, so the return value can be ignored.
		OverlayInterface.SettingsScreen (true);
	}
}
