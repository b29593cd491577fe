/*
 * Casts a ray from this object along Direction, turned by its parent's rotation, and reports hits
 * on other objects only.
 */
using UnityEngine;

public partial class CubicCollider
{
	public bool Collides(Vector3 Direction, out CombinedRaycastHit Info, out Ray ray, float Distance)
	{
		Quaternion ParentRotation = (transform.parent != null) ? transform.parent.rotation : Quaternion.identity;
		ray = new Ray(transform.position, (ParentRotation * Direction).normalized);

		bool collides = VoxelManager.CombinedRaycast(ray, out Info, Distance, 0);
		return collides && Info.gameObject != gameObject;
	}
}
