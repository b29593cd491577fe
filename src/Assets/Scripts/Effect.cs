using UnityEngine;

// One-shot effects (particles, light marks): the prefab carries what ends it (ParticleSelfDestruct, TraillightFX).
public static class Effect
{
	public static GameObject Create(GameObject prefab, Vector3 position)
	{
		if(!prefab)
			return null;
		return Create(prefab, position, prefab.transform.rotation);
	}

	public static GameObject Create(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		if(!prefab)
			return null;
		return Object.Instantiate(prefab, position, rotation) as GameObject;
	}

	// The effect lies on the face that hit found next to self (the face turned towards self): its up along the face
	// normal, tinted with color, and parented to parent where given (so it rides along with its block or platform).
	public static GameObject CreateOnSurface(Transform self, CombinedRaycastHit hit, GameObject prefab, Transform parent, Color color)
	{
		if(!prefab || !hit.gameObject)
			return null;

		Transform surface = hit.gameObject.transform;
		Vector3 selfLocal = surface.InverseTransformPoint(self.position);
		Vector3 faceLocal, localNormal;
		VoxelChunk chunk = hit.gameObject.GetComponent<VoxelChunk>();
		if(chunk && !hit.voxel.IsInvalid())
		{
			// the centre of the hit voxel's face
			faceLocal = chunk.GetLocalPosition(hit.voxel);
			localNormal = FaceNormal(selfLocal - faceLocal, Vector3.one * .5f);
			faceLocal += localNormal * .5f;
		}
		else
		{
			// the point of the object's box (its BoxCollider, else a unit cube) right beside self
			BoxCollider box = hit.gameObject.GetComponent<BoxCollider>();
			Vector3 halfSize = (box ? box.size : Vector3.one) * .5f;
			localNormal = FaceNormal(selfLocal, halfSize);
			faceLocal = selfLocal;
			for(int i = 0; i < 3; i++)
			{
				if(localNormal[i] != 0f)
					faceLocal[i] = localNormal[i] * halfSize[i];
			}
		}
		Vector3 normal = surface.rotation * localNormal;
		Vector3 position = surface.TransformPoint(faceLocal);

		Vector3 forward = Vector3.Cross(self.right, normal);
		if(forward.sqrMagnitude < .01f)
			forward = Vector3.Cross(normal, self.up);
		GameObject instance = Create(prefab, position, Quaternion.LookRotation(forward, normal));

		foreach(Renderer renderer in instance.GetComponentsInChildren<Renderer>())
		{
			if(renderer.sharedMaterial)
				renderer.material.color = color;
		}
		foreach(Light light in instance.GetComponentsInChildren<Light>())
			light.color = color;

		if(parent)
			instance.transform.parent = parent;
		return instance;
	}

	// Normal of the box face (half extents halfSize) that the offset from the box's centre points through.
	static Vector3 FaceNormal(Vector3 offset, Vector3 halfSize)
	{
		for(int i = 0; i < 3; i++)
			offset[i] = halfSize[i] > 0f ? offset[i] / halfSize[i] : 0f;
		Vector3 normal = offset.NormalizedAxis();
		return normal.sqrMagnitude == 0f ? Vector3.up : normal;
	}
}
