using UnityEngine;

// The in-level HUD on the Player: the coins collected of the level's total and the level time, in the top left
// corner (the pause button holds the top right), drawn with OverlayInterface's styles while Visible.
public class InterfaceHandler : MonoBehaviour
{
	// coins collected so far (Collectable adds 1 per coin, 5 for a SuperCoin)
	public int Collectables { get; set; }

	// the coins the level holds: 1 per Collectable, 5 for one that is a SuperCoin
	public int MaxCollectables { get; private set; }

	// shown while the cube plays or respawns (PlayerController's phases); PauseMenu follows it
	public bool Visible { get; set; }

	private float TimerStart;
	private Texture2D CoinTexture;
	private GUIStyle LabelStyle;

	void Start()
	{
		CoinTexture = Resources.Load("Textures/Interface/HUD/Collectables") as Texture2D;

		MaxCollectables = 0;
		foreach(Collectable coin in FindObjectsOfType(typeof(Collectable)))
			MaxCollectables += coin.GetComponent<SuperCoin>() ? 5 : 1;

		ResetTimer();
	}

	// the level time starts over (when the cube lands at the level's start)
	public void ResetTimer()
	{
		TimerStart = Time.time;
	}

	void OnGUI()
	{
		if(!Visible)
			return;

		if(LabelStyle == null)
		{
			LabelStyle = new GUIStyle(OverlayInterface.textStyle);
			LabelStyle.alignment = TextAnchor.MiddleLeft;
			LabelStyle.wordWrap = false;
		}

		float size = OverlayInterface.buttonSize;
		float padding = OverlayInterface.cornerButtonDist;
		int seconds = Mathf.FloorToInt(Time.time - TimerStart);
		Rect coinRect = new Rect(padding, padding, size, size);
		Rect countRect = new Rect(padding * 2 + size, padding, size * 3, size);
		Rect timeRect = new Rect(padding * 2 + size, padding * 2 + size, size * 3, size);

		if(CoinTexture)
			GUI.DrawTexture(coinRect, CoinTexture);
		GUI.Label(countRect, Collectables + " / " + MaxCollectables, LabelStyle);
		GUI.Label(timeRect, string.Format("{0}:{1:00}", seconds / 60, seconds % 60), LabelStyle);
	}
}
