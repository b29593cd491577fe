/*
 * When triggered, clears the boss's queued states and switches it to BossState, looping it if Loop
 * is set.
 */
using UnityEngine;

public class SnakeBossStateTrigger : SnakeBossTrigger
{
	public SnakeBoss.State BossState;
	public bool Loop	= false;
	
	protected override void Activate (SnakeBoss BossComponent)
	{
        BossComponent.ResetStateQueue();
        BossComponent.SetState(BossState, true, Loop);
	}
}
