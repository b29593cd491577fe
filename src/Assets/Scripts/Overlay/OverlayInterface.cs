/*
 * Shared static styling and layout for the immediate-mode GUI overlays. Init works out every size
 * from Screen.height, builds one-pixel colour textures, loads and scales a border texture and a
 * font, and fills the static GUIStyles and rects. Other overlay scripts read these statics, so
 * Init must run before any of them draws, and the values match the screen size at the time Init
 * last ran. SettingsScreen draws the shared column of SFX, music and reset-progress buttons and
 * reports whether reset was pressed.
 */
using UnityEngine;

public class OverlayInterface
{
	/// <summary>
	/// The styles start out empty when the type loads and Init fills them in; textStyle is replaced
	/// outright by a copy of buttonStyle.
	/// </summary>
	public static GUIStyle menuBackgroundStyle = new GUIStyle ();
	public static GUIStyle menuBorderStyle = new GUIStyle ();
	public static GUIStyle buttonStyle = new GUIStyle ();
	public static GUIStyle textStyle = new GUIStyle ();
	public static GUIStyle backgroundStyle = new GUIStyle ();

	public const float cornerButtonDist = 10f;
	public const float menuHeightRatio = 0.76666665f;
	private const float buttonHeightRatio = 0.0625f;
	public static Texture2D buttonTex;
	public static Texture2D menuBorderTex;
	public static Texture2D menuBackgroundTex;
	public static Texture2D backgroundTex;
	public static Rect menuBackgroundRect;
	public static Rect backgroundCoverRect;
	public static float buttonSize;
	public static float menuWidth;
	public static float menuHeight;

	public static void Init ()
	{
		// buttonSize is a fixed share of the screen height: on a 1080-pixel screen, 1080 * 0.0625
		// = 67.5 pixels.
		buttonSize = (float)Screen.height * buttonHeightRatio;
		// Width uses the same ratio of the height, so the menu is a square whose side follows the
		// screen height, not its width.
		menuWidth = menuHeightRatio * (float)Screen.height;
		menuHeight = menuHeightRatio * (float)Screen.height;
		// Font size is the screen height divided by cornerButtonDist, so a height of 1080 gives
		// 108; textStyle later halves it.
		int fontSize = (int)((float)Screen.height / cornerButtonDist);
		
		backgroundCoverRect = new Rect (0, 0, Screen.width, Screen.height);
		// Centres the square menu by offsetting half its size from the screen centre.
		menuBackgroundRect = new Rect (Screen.width / 2f - menuWidth / 2f, Screen.height / 2f - menuHeight / 2f, menuWidth, menuHeight );
		
		// Background Colors
		backgroundTex = new Texture2D (1, 1);
		// A one-pixel texture stretched by a style gives a flat fill, here half-transparent black
		// for the full-screen dimming cover; Apply is needed for the SetPixel change to take
		// effect.
		backgroundTex.SetPixel (0, 0, new Color (0, 0, 0, 0.5f));
		backgroundTex.Apply ();
		backgroundStyle.normal.background = backgroundTex;
		
		menuBackgroundTex = new Texture2D (1, 1);
		// This fill is a near-opaque black used for the panel itself.
		menuBackgroundTex.SetPixel (0, 0, new Color (0, 0, 0, 0.9f));
		menuBackgroundTex.Apply ();

		// Load Menu Border
		Texture2D tempTex = Resources.Load ("Textures/Interface/HUD/Box2") as Texture2D;
		// refSize is 2.5% of the menu width, and ratio scales the border texture by refSize / 16;
		// a 432-pixel menu gives refSize 10.8 and ratio 0.675.
		float refSize = menuWidth * 0.025f;
		float ratio = refSize / 16;
		// If the resource is missing or is not a Texture2D, the "as" cast yields null and reading
		// tempTex.width throws.
		menuBorderTex = Utilities.ScaleTexture (tempTex, (int)(tempTex.width * ratio), (int)(tempTex.height * ratio));
		
		// Load Font
		Font font = (Font)Resources.Load ("Fonts/Megaton/Megaton");
		
		// Button Style
		buttonTex = new Texture2D (1, 1);
		// The fill for hover and active is fully transparent, so buttons show only their text,
		// which turns grey while pressed.
		buttonTex.SetPixel (0, 0, new Color (0, 0, 0, 0));
		buttonTex.Apply ();
		buttonStyle.normal.textColor = Color.white;
		buttonStyle.hover.textColor = Color.white;
		buttonStyle.hover.background = buttonTex;
		buttonStyle.active.textColor = new Color (0.6f, 0.6f, 0.6f);
		buttonStyle.active.background = buttonTex;
		buttonStyle.font = font;
		buttonStyle.alignment = TextAnchor.MiddleCenter;
		
		buttonStyle.fontSize = fontSize;
		
		// textStyle copies the font, colours and centring of buttonStyle, then takes half the font
		// size and wraps words.
		textStyle = new GUIStyle (buttonStyle);
		textStyle.fontSize = (fontSize / 2);
		textStyle.wordWrap = true;
		
		// other Styles
		menuBackgroundStyle.normal.background = menuBackgroundTex;
		menuBorderStyle.normal.background = menuBorderTex;
		
		// The border keeps refSize-pixel corners unstretched, and the overflow draws the frame
		// half that distance outside the rect.
		menuBorderStyle.border = new RectOffset ((int)refSize, (int)refSize, (int)refSize, (int)refSize);
		menuBorderStyle.overflow = new RectOffset ((int)refSize / 2, (int)refSize / 2, (int)refSize / 2, (int)refSize / 2);
	}

	/// <summary>
	/// Lays out a vertical column the size of the menu rect inside whatever group the caller
	/// opened; flexible space centres the buttons. The toggles write to Settings as soon as they
	/// are clicked. The reset button appears only when isIngame is false, and true is returned only
	/// for the GUI event in which it was clicked, so the caller must hold any confirmation state
	/// itself.
	/// </summary>
	public static bool SettingsScreen (bool isIngame)
	{
		bool reset = false;
		GUILayout.BeginVertical (GUILayout.Width (menuBackgroundRect.width), GUILayout.Height (menuBackgroundRect.height));
		GUILayout.FlexibleSpace ();
		
		if (GUILayout.Button ("SFX: " + (Settings.SoundFx ? "On" : "Off"), buttonStyle))
		{
			Settings.SoundFx = !Settings.SoundFx;
		}
		if (GUILayout.Button ("Music: " + (Settings.Music ? "On" : "Off"), buttonStyle))
		{
			Settings.Music = !Settings.Music;
		}
		if (!isIngame)
		{
			GUILayout.FlexibleSpace ();
			if (GUILayout.Button ("Reset\nProgress", buttonStyle))
			{
				reset = true;
			}
		}
		GUILayout.FlexibleSpace ();
		GUILayout.EndVertical ();
		return reset;
	}
}
