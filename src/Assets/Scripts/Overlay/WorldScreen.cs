/*
 * World select page that unlocks worlds and levels from saved scores and draws a lock overlay over
 * worlds that are still closed. Each time the object is enabled, Init opens this world if the
 * saved score of the previous world reaches scoreToUnlock. For an open world it then sums the
 * level scores, unlocks the levels whose thresholds that sum meets, turns the level named by
 * SaveGame.LastUnlock white and saves the total. StartUnlock repeats the level check with an
 * animation and a colour fade. While the world is locked, OnGUI draws the coins of the previous
 * world around the panel edge with a lock in the centre, and any mouse release returns to the main
 * screen.
 */
using UnityEngine;
using System.Collections;

public class WorldScreen : MenuScreen
{
	public Vector3 MenuCoinDirection;
	public float MenuCoinExitAngle;
	public int worldNumber;
	public int maxScore;
	public TextMesh UnlockCounterText;
	public int scoreToUnlock;
	public string[] LevelOrder;
	
	private string worldName;
	private int worldScore;
	
	/// <summary>
	/// A dark grey tint that Init applies to every level button before tinting any of them white.
	/// </summary>
	private static Color32 lockedColor = new Color32 (48, 48, 48, 255);
	
	private Transform levelRoot;
	private LevelSelectItem[] levels;
	
	private Texture2D lockTexture;
	private Texture2D coinTexture;
	private Texture2D emptyCoinTexture;

	/// <summary>
	/// Alpha of the lock overlay: Update raises it by 1 per second, FadeOutLock lowers it by 10 per
	/// second, and both clamp it to 0..1.
	/// </summary>
	private float lockScreenFadeIn;

	private bool IsUnlocked
	{
		// True once this world has a saved score above -1; world 1 always counts as unlocked.
		get { return SaveGame.GetWorldScore (worldName) > -1 || worldNumber == 1; }
	}

	/// <summary>
	/// The saved score of the previous world, read only while this world is locked; OnGUI fills
	/// that many coins.
	/// </summary>
	private int lastWorldScore;

	void Awake ()
	{
		lockTexture = (Texture2D)Resources.Load ("Textures/Interface/Menu/Lock");
		
		coinTexture = (Texture2D)Resources.Load ("Textures/Interface/HUD/Collectables");
		emptyCoinTexture = (Texture2D)Resources.Load ("Textures/Interface/HUD/CollectablesEmpty");

		UnlockCounterText.gameObject.SetActive (false);
		levelRoot = transform.FindChild ("Buttons");
	}
	
	void OnEnable ()
	{
		Init ();
	}
	
	public void Init ()
	{
		// IsUnlocked looks worldName up in SaveGame, so it must be set first.
		worldName = "World " + worldNumber;
		
		if (!IsUnlocked && worldNumber > 1)
		{
			lastWorldScore = SaveGame.GetWorldScore ("World " + (worldNumber - 1));
			if (lastWorldScore >= scoreToUnlock)
			{
				// Saving a score of 0 is what unlocks the world, because IsUnlocked then sees a
				// value above -1. For example, scoreToUnlock 20 and a saved score of 23 for world
				// 2 open world 3.
				SaveGame.SetWorldScore (worldName, 0);
			}
		}
		
		// Every child of Buttons must carry a LevelSelectItem; the levels keep the order of the
		// hierarchy.
		levels = new LevelSelectItem[levelRoot.childCount];
		
		for (int i = 0; i < levelRoot.childCount; i++)
		{
			levels [i] = levelRoot.GetChild (i).GetComponent<LevelSelectItem> ();
			levels [i].SetLockColor (lockedColor);
		}
		
		if (IsUnlocked)
		{
			UnlockCounterText.gameObject.SetActive (true);
			worldScore = 0;

			for (int i = 0; i < levelRoot.childCount; i++)
			{
				// Looked up by the name of the child object, and negative scores add nothing;
				// saved scores of 3, 5 and -1 sum to 8.
				int score = SaveGame.GetLevelScore (levels [i].name);
				// Right after a level ends, the score of the completed level comes from
				// MenuManager instead of the save.
				if (MenuManager.levelEnd && levels [i].name == SaveGame.LastCompletedLevel)
				{
					score = MenuManager.completedLevelLastScore;
				}
				if (score > 0)
					worldScore += score;
			}

			for (int i = 0; i < levels.Length; i++)
			{
				string levelName = levels [i].name;
				int levelScore = SaveGame.GetLevelScore (levelName);
				LevelSelectItem item = levels [i];
				// Unlocks a still-locked level (score -1) without animation; StartUnlock makes the
				// same check with an animation.
				if (levelScore == -1 && worldScore >= item.scoreToUnlock)
				{
					SaveGame.UnlockLevel (levelName);
				}
			}
			
			int unlockWorld; int unlockLevel;
			// The level number from LastUnlock indexes LevelOrder; if the world number matches,
			// the button with that name is tinted white.
			LuxGameUtilities.ParseSceneName (SaveGame.LastUnlock, out unlockWorld, out unlockLevel);
			if (unlockWorld == worldNumber)
			{
				int lockedLevel = unlockLevel;
				if (lockedLevel < LevelOrder.Length)
				{
					Transform targetTrans = levelRoot.FindChild (LevelOrder [lockedLevel]);
					LevelSelectItem target = targetTrans.GetComponent<LevelSelectItem> ();
					target.SetLockColor (Color.white);
				}
			}
			
			// Saving the total keeps the world score above -1, so the world stays unlocked.
			SetWorldScore (worldScore);
		}
		else
		{
			SetWorldScoreText ();
		}
	}
	
	public void SetWorldScore (int newWorldScore)
	{
		worldScore = newWorldScore;
		SaveGame.SetWorldScore (worldName, newWorldScore);
		SetWorldScoreText ();
	}
	
	void SetWorldScoreText ()
	{
		UnlockCounterText.text = worldScore + " / " + maxScore;
	}
	
	/// <summary>
	/// Needs levels and worldScore from Init. Each locked level whose threshold is met gets a
	/// StartUnlockAnimation message, which raises no error if nothing handles it, and is saved as
	/// unlocked. After that, SaveGame.LastUnlock is read again and its level fades from grey to
	/// white.
	/// </summary>
	public void StartUnlock ()
	{
		for (int i = 0; i < levels.Length; i++)
		{
			string levelName = levels [i].name;
			int levelScore = SaveGame.GetLevelScore (levelName);
			LevelSelectItem item = levels [i];
			if (levelScore == -1 && worldScore >= item.scoreToUnlock)
			{
				item.SendMessage ("StartUnlockAnimation", SendMessageOptions.DontRequireReceiver);
				SaveGame.UnlockLevel (levelName);
				
				int unlockWorld; int unlockLevel;
				LuxGameUtilities.ParseSceneName (SaveGame.LastUnlock, out unlockWorld, out unlockLevel);
				if (unlockWorld == worldNumber)
				{
					int lockedLevel = unlockLevel;
					if (lockedLevel < LevelOrder.Length)
					{
						Transform targetTrans = levelRoot.FindChild (LevelOrder [lockedLevel]);
						LevelSelectItem target = targetTrans.GetComponent<LevelSelectItem> ();
						StartCoroutine (LerpLockColor (target));
					}
				}
			}
		}
	}
	
	void EnterScreen ()
	{
		// Cancels any running lock fade-out or colour fade.
		StopAllCoroutines ();
	}
	
	void LeaveScreen ()
	{
		if (!IsUnlocked)
		{
			StartCoroutine (FadeOutLock ());
		}
	}
	
	IEnumerator FadeOutLock ()
	{
		while (lockScreenFadeIn > 0)
		{
			lockScreenFadeIn -= Time.deltaTime * 10;
			lockScreenFadeIn = Mathf.Clamp01 (lockScreenFadeIn);
			// Yielding 0 resumes on the next frame.
			yield return 0;
		}
	}
	
	IEnumerator LerpLockColor (LevelSelectItem target)
	{
		float t = 0;
		
		while (t < 1)
		{
			// At 2 per second the fade to white takes half a second.
			t += Time.deltaTime * 2;
			t = Mathf.Clamp01 (t);

			target.SetLockColor (Color.Lerp (lockedColor, Color.white, t));
			yield return 0;
		}
	}
	
	void Update ()
	{
		// The overlay fades in over one second. While FadeOutLock runs it subtracts 10 per second
		// against this 1, a net change of -9 per second.
		lockScreenFadeIn += Time.deltaTime;
		lockScreenFadeIn = Mathf.Clamp01 (lockScreenFadeIn);
	}
	
	void OnGUI ()
	{
		// if world is unlocked return
		if (IsUnlocked)
		{
			return;
		}

		// if world is locked go back to map on mouse release
		if (Event.current.type == EventType.MouseUp)
		{
			// Any mouse release on a locked world goes back to the main screen, wherever it lands.
			MenuManager.Instance.SetMainScreen (false);
		}

		// draw the lock screen background
		if (Event.current.type != EventType.Repaint)
		{
			return;
		}

		Color startColor = GUI.color;
		startColor.a = lockScreenFadeIn;
		GUI.color = startColor;
		
		float height = OverlayInterface.menuHeight;
		float width = OverlayInterface.menuWidth;
		float padding = 10;

		// Eleven coin widths fit across the padded width, and each step between coins is two
		// widths; a width of 828 gives a coin size of 74.36 and a step of 148.73.
		float scoreCoinSize = (width - padding) / 11;
		float scoreCoinPadding = scoreCoinSize * 2;
		
		Rect backgroundRect = new Rect (Screen.width * 0.5f - width * 0.5f, Screen.height * 0.5f - height * 0.5f, width, height);
		GUI.DrawTexture (OverlayInterface.backgroundCoverRect, OverlayInterface.backgroundTex);
		GUI.DrawTexture (backgroundRect, OverlayInterface.menuBackgroundTex);
		
		// Coins walk around the panel edge from its top-left corner: right along the top, then
		// down, left along the bottom and up.
		Vector2 totalOffset = new Vector2 (scoreCoinPadding, 0);
		Vector2 scorePos = new Vector2 (backgroundRect.xMin + 5, backgroundRect.yMin + 5);
		
		for (int i = 0; i < scoreToUnlock; i++)
		{
			// The first lastWorldScore of the scoreToUnlock slots get a filled coin; the rest stay
			// empty.
			Texture2D tex = lastWorldScore > i ? coinTexture : emptyCoinTexture;
			GUI.DrawTexture (new Rect (scorePos.x, scorePos.y, scoreCoinSize, scoreCoinSize), tex);
			scorePos += totalOffset;
			// When a step overshoots an edge, it is undone and the position moves one step in the
			// new direction, turning the corner.
			if (scorePos.x + scoreCoinSize > backgroundRect.xMax)
			{
				scorePos.x -= scoreCoinPadding;
				totalOffset.x = 0;
				totalOffset.y = scoreCoinPadding;
				scorePos += totalOffset;
			}
			if (scorePos.y + scoreCoinSize > backgroundRect.yMax)
			{
				scorePos.y -= scoreCoinPadding;
				totalOffset.x = -scoreCoinPadding;
				totalOffset.y = 0;
				scorePos += totalOffset;
			}
			if (scorePos.x < backgroundRect.xMin)
			{
				scorePos.x += scoreCoinPadding;
				totalOffset.x = 0;
				totalOffset.y = -scoreCoinPadding;
				scorePos += totalOffset;
			}
			if (scorePos.y < backgroundRect.yMin)
			{
				scorePos.y += scoreCoinPadding;
				totalOffset.x = scoreCoinPadding;
				totalOffset.y = 0;
				scorePos += totalOffset;
			}
		}

		// draw lock icon
		float lockSize = (backgroundRect.height - scoreCoinSize * 2) * 0.33f;
		GUI.DrawTexture (new Rect (Screen.width * 0.5f - lockSize * 0.5f, Screen.height * 0.5f - lockSize * 0.5f, lockSize, lockSize), lockTexture);
	}
}
