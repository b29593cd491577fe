/*
 * A launch pad. When the Trigger base reports the player, it snaps the player to the pad and
 * starts a jump in the player's current horizontal direction, using the configured height, length,
 * duration and rotation speed. It plays the pad sound if enabled and starts the Float child's
 * flick animation. Unity's own trigger callbacks separately start and stop the float's standby
 * animation.
 */
using UnityEngine;

public class Bouncer : Trigger
{
	public float LineLength = 1;
	public float JumpLength;
	public float JumpHeight;
	public float JumpDuration;
    public float JumpRotationSpeed;
    private BouncerFloat floater;

	protected override void Start()
	{
		collider.isTrigger = true;
        // Start needs a child named Float carrying a BouncerFloat.
        floater = transform.FindChild("Float").GetComponent<BouncerFloat>();
    }

    private void OnDrawGizmos()
    {
        var collider = GetComponent<BoxCollider>();
	    if (collider)
	    {
            RenderUtilities.CreateLineMaterial();
            RenderUtilities.DrawBox(collider.bounds.center, transform.rotation, Color.cyan, collider.size);

            RenderUtilities.DrawUpperHalfOval(collider.bounds.center, transform.rotation, Color.cyan, JumpLength, JumpHeight);
            // The quaternion (0, 0.7071068, 0, 0.7071068) is a 90 degree turn about Y, so the
            // second arc is drawn across the first.
            RenderUtilities.DrawUpperHalfOval(collider.bounds.center, transform.rotation * new Quaternion(0, 0.7071068f, 0, 0.7071068f), Color.cyan, JumpLength, JumpHeight);
	    }
    }

    public override void onTriggerEnter(System.Object sender)
	{
		if(!(sender is PlayerController)) return;
		
		if(audio && audio.enabled)
			audio.Play();
		
		PlayerController Player = sender as PlayerController;
		
		CubicMovement Movement = Player.GetComponent<CubicMovement>();
		// The player is moved to the pad before SetJump, so the jump arc starts from the pad's
		// position.
		Player.gameObject.transform.position = transform.position;
		Player.SetJump(Movement.HDirection, JumpHeight, JumpLength, JumpDuration, JumpRotationSpeed);

        floater.StartLaunchAnimation();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.GetComponent<PlayerController>() == null) return;
        floater.StartStandbyAnimation();
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.GetComponent<PlayerController>() == null) return;
        floater.StopStandbyAnimation();
    }
}
