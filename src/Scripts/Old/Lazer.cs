using UnityEngine;

public class Lazer : MonoBehaviour
{
	void OnWillRenderObject()
	{
		Vector3 DirectionToLook = Camera.current.transform.position - transform.position;
		//	The main concern here is "rendering" a texture near-billboard-like instead of the 
		//	absolute flatness given to the collider child.
		transform.LookAt(transform.parent.position, DirectionToLook);
	}
}
