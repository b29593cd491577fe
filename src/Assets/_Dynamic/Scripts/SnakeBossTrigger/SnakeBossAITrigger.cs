/*
 * When triggered, copies this trigger's EnableAI value onto the boss.
 */
using UnityEngine;

public class SnakeBossAITrigger : SnakeBossTrigger
{
	public bool EnableAI	= false;
	
	protected override void Activate(SnakeBoss BossComponent)
	{
		BossComponent.EnableAI = EnableAI;
	}
}
