/*
 * Keeps each registered collectable's shadow on the ground below it, refreshing one entry per
 * frame with a downward ray up to MaxShadowDepth. Index i in both lists belongs to the same
 * collectable.
 */
using UnityEngine;
using System.Collections.Generic;

public class CollectableShadowManager : MonoBehaviour
{
	private static CollectableShadowManager mInstance;
	private List<Transform> CollectableList;
	private List<Transform> CollectableShadowList;
	
	private int CurrentIndex;
	private float MaxShadowDepth = 5;

	private static int _ignoreLayer = 12;
	
	public static int IgnoreLayerMask { get { return 1 << _ignoreLayer; } }
	public static int IgnoreLayer { get { return _ignoreLayer; } }
	public static CollectableShadowManager Instance { get; private set; }
	
	void Awake()
	{
		Instance = this;
		
		CollectableList = new List<Transform>();
		CollectableShadowList = new List<Transform>();
	}
	
	public void AddToList(Transform Object, Transform Shadow)
	{
		CollectableList.Add(Object);
		CollectableShadowList.Add(Shadow);
	}
	
	public void RemoveFromList(Transform Object)
	{
		int i = CollectableList.FindIndex(ListObject => ListObject == Object);

		// Removes the same index from both lists to keep them aligned; the object must be
		// registered, since index -1 makes RemoveAt throw.
		CollectableList.RemoveAt(i);
		CollectableShadowList.RemoveAt(i);
	}
	
	void Update()
	{
		if (CollectableList.Count == 0) return;
		
		// With three entries the order is 1, 2, 0, 1; a list that has shrunk wraps as well.
		if (++CurrentIndex >= CollectableList.Count) CurrentIndex = 0;
		
		Ray R = new Ray(CollectableList[CurrentIndex].position, Vector3.down);

		CombinedRaycastHit Info;
		Transform Shadow = CollectableShadowList[CurrentIndex];
		
		if (!Shadow) return;
		
		if (VoxelManager.CombinedRaycast(R, out Info, MaxShadowDepth, IgnoreLayerMask))
		{
			// Only on a new surface is the shadow reparented and dropped to the hit height; after
			// that it moves with that surface.
			if (Shadow.parent != Info.gameObject.transform)
			{
				Shadow.gameObject.renderer.enabled = true;
				Shadow.parent = Info.gameObject.transform;
				Shadow.position = new Vector3(Shadow.position.x, R.GetPoint(Info.distance).y, Shadow.position.z); 
			}
		}
		else 
		{
			Shadow.parent = null;
			Shadow.gameObject.renderer.enabled = false;
		}
	}
}
