/*
 * A trigger zone that sets whether the player's scene resets on death, applied only when the
 * player zone manager makes it the active zone.
 */
using UnityEngine;

public class PlayerZone : Zone 
{

    public bool ResetSceneOnDeath;

	// Use this for initialization
    protected override void Start() 
    {
	    base.Start();
	}

	// Update is called once per frame
    protected override void Update() 
    {

	}

    public override void SetActive(object sender)
    {
        // Senders other than a PlayerController are ignored, so this zone only ever changes
        // players.
        if (!(sender is PlayerController))
            return;

        PlayerController player = sender as PlayerController;
        player.ResetSceneOnDeath = this.ResetSceneOnDeath;
    }

    public override void onTriggerEnter(object sender) {
        if (!(sender is PlayerController))
            return;

        PlayerController player = sender as PlayerController;
        // The manager calls SetActive only if this zone now has the highest priority.
        player.PlayerZoneManager.EnteredZone( this );
    }

    public override void onTriggerExit(object sender) {
        if (!(sender is PlayerController))
            return;

        PlayerController player = sender as PlayerController;
        player.PlayerZoneManager.LeftZone(this);
    }
}
