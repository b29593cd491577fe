using UnityEngine;

/// <summary>
/// 
/// This script is used with Snake Boss.
/// </summary>
[System.Serializable()]
public class SnakeBossCutscenes{
	
	/// <summary>
	/// Serializable so lists of these can be edited in the Inspector.
	/// </summary>
	public Trigger Cutscene;
	public int Segment;
}
