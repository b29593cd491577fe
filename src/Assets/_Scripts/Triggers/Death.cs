/*
 * Sets the player's phase to Death when a PlayerController enters; other senders are ignored.
 */
using UnityEngine;

public class Death : Trigger
{	
	protected override void Start()
	{
		base.Start();
	}
       
	/// <summary>
	/// Empty override keeps the base Update from running.
	/// </summary>
	protected override void Update() {}
	
	public override void onTriggerEnter(System.Object sender)
	{
		if(!(sender is PlayerController)) return;
		
		PlayerController Player = sender as PlayerController;
		Player.Phase = PlayerPhase.Death;
	}
}
