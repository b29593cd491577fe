/*
 * Runs one raycast per instance in the constructor, with a helper that picks the nearest hit among
 * several.
 */
using UnityEngine;
using System.Collections.Generic;

public class CubicCollision 
{
	public bool Hit;
	public Ray HitRay;
	public float Distance;
	public CombinedRaycastHit HitInfo;
	
	public CubicCollision(GameObject sender, Vector3 origin, Vector3 direction, float distance = Mathf.Infinity)
	{
		HitRay = new Ray(origin, direction);
		Hit = VoxelManager.CombinedRaycast(HitRay, out HitInfo, distance, 0);
		// Keeps the requested maximum length; the actual hit distance is HitInfo.distance.
		Distance = distance;
		
		if (Hit) 
		{
			// A hit on the caster itself or at zero distance does not count.
			if (HitInfo.gameObject == sender || HitInfo.distance <= 0) Hit = false;
		}
	}
	
	public static CubicCollision GetShortestCollision(List<CubicCollision> CollisionList)
	{
		CubicCollision ShortestCollision = null;
		
		for (int i=0; i<CollisionList.Count; ++i)
		{
			CubicCollision item = CollisionList[i];
			
			if (item.Hit)
			{
				if (ShortestCollision == null || item.HitInfo.distance < ShortestCollision.HitInfo.distance)
					ShortestCollision = item;
			}
		}
		
		return ShortestCollision;
	}
}
