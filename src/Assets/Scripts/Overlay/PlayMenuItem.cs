/*
 * Continue button. Start labels the WorldText and LevelText children with the world and level
 * names taken from SaveGame.ContinueLevel. OnClick asks the object tagged MenuManager to load that
 * level.
 */
using UnityEngine;

public class PlayMenuItem : MonoBehaviour
{
	/// <summary>
	/// Cleared on the first click, so further clicks cannot start a second load coroutine.
	/// </summary>
	bool Clickable = true;

	void Start ()
	{
		TextMesh worldText = transform.FindChild ("WorldText").GetComponent<TextMesh> ();
		TextMesh levelText = transform.FindChild ("LevelText").GetComponent<TextMesh> ();
		
		string worldName;
		string levelName;
		LuxGameUtilities.GetWorldAndLevelNameFromSceneName (SaveGame.ContinueLevel, out worldName, out levelName);
		
		worldText.text = worldName;
		levelText.text = levelName;
	}
	
	public void OnClick ()
	{
		if (Clickable)
		{
			Clickable = false;
			GameObject menuManager = GameObject.FindWithTag ("MenuManager");
			MenuManager manager = menuManager.GetComponent<MenuManager> ();
			manager.StartCoroutine (manager.LoadLevel (SaveGame.ContinueLevel));
		}
	}
}
