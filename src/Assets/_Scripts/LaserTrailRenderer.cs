using System.Collections.Generic;
using UnityEngine;

// The burn trail a laser leaves where it hits a voxel chunk (LazerSocket's TrailPrefab, parented to the hit chunk).
// A mesh strip in this object's local space: each node is a point on a voxel face with that face's normal; the strip
// runs flat on the faces from node to node and fades out as each node ages. With no nodes left it removes itself.
[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class LaserTrailRenderer : MonoBehaviour
{
	public float NodeLifetime = 3f;
	public float Width = .1f;
	public float MinNodeDistance = .05f;
	public float SurfaceOffset = .005f;

	private class LaserTrailNode
	{
		public Vector3 Position;
		public Vector3 Normal;
		public float TimeToLive;
	}

	private List<LaserTrailNode> nodeList = new List<LaserTrailNode>();
	private Mesh trailMesh;

	void OnEnable()
	{
		if(trailMesh == null)
		{
			trailMesh = new Mesh();
			trailMesh.hideFlags = HideFlags.HideAndDontSave;
			GetComponent<MeshFilter>().sharedMesh = trailMesh;
		}
		renderer.castShadows = false;
		renderer.receiveShadows = false;
	}

	void OnDisable()
	{
		if(trailMesh != null)
		{
			GetComponent<MeshFilter>().mesh = null;
			DestroyImmediate(trailMesh);
			trailMesh = null;
		}
	}

	// World position of the newest node (this object's position while there is none).
	public Vector3 GetLastPosition()
	{
		if(nodeList.Count == 0)
			return transform.position;
		return transform.TransformPoint(nodeList[nodeList.Count - 1].Position);
	}

	// localPosition and normal are in this object's space. A laser that stays on one spot keeps burning its last node.
	public void AddNode(Vector3 localPosition, Vector3 normal)
	{
		if(nodeList.Count != 0)
		{
			LaserTrailNode last = nodeList[nodeList.Count - 1];
			if((localPosition - last.Position).magnitude < MinNodeDistance && (normal.normalized - last.Normal).sqrMagnitude < 1e-6f)
			{
				last.TimeToLive = NodeLifetime;
				return;
			}
		}
		LaserTrailNode node = new LaserTrailNode();
		node.Position = localPosition;
		node.Normal = normal.normalized;
		node.TimeToLive = NodeLifetime;
		nodeList.Add(node);
	}

	void LateUpdate()
	{
		int removeCount = 0;
		for(int i = 0; i < nodeList.Count; i++)
		{
			nodeList[i].TimeToLive -= Time.deltaTime;
			if(nodeList[i].TimeToLive <= 0f && removeCount == i)
				removeCount++;
		}
		if(removeCount > 0)
			nodeList.RemoveRange(0, removeCount);

		if(nodeList.Count > 0)
			UpdateMesh();
		else
			Destroy(gameObject);
	}

	void UpdateMesh()
	{
		trailMesh.Clear();
		int count = nodeList.Count;
		Vector3[] vertices = new Vector3[count * 2 + 2];
		Vector2[] uv = new Vector2[count * 2 + 2];
		Vector3[] normals = new Vector3[count * 2 + 2];
		Color[] colors = new Color[count * 2 + 2];
		int[] triangles = new int[count * 6];
		float halfWidth = Width * .5f;

		// one pair of vertices per node, plus a closing pair so that a single node burns a square spot
		for(int i = 0; i <= count; i++)
		{
			LaserTrailNode node = nodeList[Mathf.Min(i, count - 1)];
			Vector3 tangent = GetTangent(i < count ? i : count - 1);
			Vector3 side = Vector3.Cross(node.Normal, tangent).normalized * halfWidth;
			Vector3 position = node.Position + node.Normal * SurfaceOffset;
			if(i == 0)
				position -= tangent * halfWidth;
			else if(i == count)
				position += tangent * halfWidth;

			int v = i * 2;
			vertices[v] = position + side;
			vertices[v + 1] = position - side;
			float u = count > 1 ? (float)Mathf.Min(i, count - 1) / (count - 1) : (float)i;
			uv[v] = new Vector2(u, 1f);
			uv[v + 1] = new Vector2(u, 0f);
			normals[v] = normals[v + 1] = node.Normal;
			Color color = Color.white;
			color.a = Mathf.Clamp01(node.TimeToLive / NodeLifetime);
			colors[v] = colors[v + 1] = color;

			if(i < count)
			{
				int t = i * 6;
				triangles[t] = v;
				triangles[t + 1] = v + 1;
				triangles[t + 2] = v + 2;
				triangles[t + 3] = v + 2;
				triangles[t + 4] = v + 1;
				triangles[t + 5] = v + 3;
			}
		}
		trailMesh.vertices = vertices;
		trailMesh.uv = uv;
		trailMesh.normals = normals;
		trailMesh.colors = colors;
		trailMesh.triangles = triangles;
	}

	// Direction of the strip at a node, flat on its face: towards the next node, else from the previous one.
	Vector3 GetTangent(int index)
	{
		Vector3 normal = nodeList[index].Normal;
		Vector3 tangent = Vector3.zero;
		if(index + 1 < nodeList.Count)
			tangent = nodeList[index + 1].Position - nodeList[index].Position;
		else if(index > 0)
			tangent = nodeList[index].Position - nodeList[index - 1].Position;
		tangent -= normal * Vector3.Dot(tangent, normal);
		if(tangent.sqrMagnitude < 1e-6f)
		{
			// no run along the face yet: any direction on it
			tangent = Vector3.Cross(normal, Vector3.up);
			if(tangent.sqrMagnitude < 1e-6f)
				tangent = Vector3.Cross(normal, Vector3.right);
		}
		return tangent.normalized;
	}
}
