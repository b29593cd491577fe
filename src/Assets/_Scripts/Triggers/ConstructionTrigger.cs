/*
 * Drives voxelChunk's construction value toward To on trigger entry and toward From on exit, over
 * Duration. It can optionally set From at once in Start. When Permanent, the first entry builds
 * once and exits do nothing. Otherwise every entry and exit restarts the change. Any sender
 * counts, not only the player.
 */
using System;
using UnityEngine;

public class ConstructionTrigger : Trigger
{
	public float Duration = 3.0f;
	public float To       = 1.0f;
	
	public float From;
	private bool isConstructed;
	
	public VoxelChunk voxelChunk;
	
	public bool SetValuesOnStart;
	public bool Permanent;
	
	protected override void Start()
	{
		if(SetValuesOnStart)
		{
			voxelChunk.Construct(From);
		}
		isConstructed = false;
		
		base.Start();
	}
	
	/// <summary>
	/// An empty override, so the base class Update does not run for this trigger.
	/// </summary>
	protected override void Update() {}
	
	public override void onTriggerEnter(System.Object sender)
	{
		if(!isConstructed || !Permanent)
		{
			isConstructed = true;
			voxelChunk.Construct(Duration, To);
		}
	}
	
	public override void onTriggerExit(System.Object sender)
	{
		if(!Permanent)
		{
			isConstructed = false;
			voxelChunk.Construct(Duration, From);
		}
	}
}
