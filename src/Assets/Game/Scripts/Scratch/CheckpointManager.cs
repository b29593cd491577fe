/*
 * Static registry of resettable objects: SaveState and DoReset visit only entries whose NeedReset
 * is true, and DoReset first destroys every object tagged "RespawnDestroy".
 */
using UnityEngine;
using System.Collections.Generic;

public static class CheckpointManager
{
	private static List<IResetable> resetables = new List<IResetable>();
	
	public static void AddResetable(IResetable item)
	{
		resetables.Add(item);
	}

	public static void RemoveResetable(IResetable item)
	{
		resetables.Remove(item);
	}

	public static void ClearResetableList()
	{
		resetables.Clear();
	}

	public static void SaveState()
	{
		// Callbacks must not add or remove entries, since changing a List during foreach throws.
		foreach (IResetable item in resetables)
		{
			if (item.NeedReset)
				item.SaveState();
		}
	}
		
	public static void DoReset()
	{
		GameObject[] objects = GameObject.FindGameObjectsWithTag("RespawnDestroy");

		foreach(GameObject go in objects) GameObject.Destroy(go);

		foreach (IResetable item in resetables)
		{
			if (item.NeedReset)
				item.Reset();
		}
	}
}
