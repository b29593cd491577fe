/*
 * Enables named MonoBehaviour components on Objects and its direct children when the player enters
 * or leaves. Start turns the enter script off on all of them so it waits for the player.
 * onTriggerEnter and onTriggerExit each enable their own named script; neither turns anything off.
 * Components are found by type name string, and names that match nothing are skipped.
 */
using UnityEngine;


public class ActivateScriptOnObject : Trigger
{
	public string ScriptOnTriggerEnter;
	public string ScriptOnTriggerExit;

	public GameObject Objects;

	protected override void Start()
	{
		collider.isTrigger = true;
		MonoBehaviour Script = (MonoBehaviour)Objects.GetComponent(ScriptOnTriggerEnter);
		if(Script)
		{
			Script.enabled = false;
		}

		// Iterating a Transform visits only direct children, not deeper descendants.
		foreach(Transform sub in Objects.transform)
		{
			Script = (MonoBehaviour)sub.GetComponent(ScriptOnTriggerEnter);
            if(Script)
            {
                Script.enabled = false;
            }
		}
	}

	/// <summary>
	/// Sets enabled on the named component of Objects and of each direct child that has one.
	/// </summary>
	private void EnableComponent(string Component, bool Enabled)
	{
		MonoBehaviour Script = (MonoBehaviour)Objects.transform.GetComponent(Component);
        
		if(Script)
		{
			Script.enabled = Enabled;
		}
		
		foreach(Transform sub in Objects.transform)
		{
			Script = (MonoBehaviour)sub.GetComponent(Component);
            if(Script)
            {
                Script.enabled = Enabled;
            }
		}
	}

	public override void onTriggerEnter(System.Object sender)
	{
		// An empty name or a sender that is not a PlayerController does nothing.
		if(ScriptOnTriggerEnter != string.Empty && sender is PlayerController)
		{
			EnableComponent(ScriptOnTriggerEnter, true);
		}
	}
	
	public override void onTriggerExit(System.Object sender)
	{
		if(ScriptOnTriggerExit != string.Empty && sender is PlayerController)
		{
			EnableComponent(ScriptOnTriggerExit, true);
		}
	}
}
