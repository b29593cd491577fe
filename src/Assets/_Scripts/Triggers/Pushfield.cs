using UnityEngine;

// Push field: the cube that enters it is slid along Direction until a wall stops it or it runs into another
// push field or bouncer (PlayerController.SetPush / the push step), leaving its push trail.
public class Pushfield : Trigger
{
	public Direction Direction;

	public override void onTriggerEnter(object sender)
	{
		if(!(sender is PlayerController)) return;

		Triggered = true;
		if(audio && audio.enabled)
			audio.Play();

		PlayerController Player = sender as PlayerController;
		Player.SetPush(Direction);
	}
}
