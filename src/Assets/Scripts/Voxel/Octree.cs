/*
 * Loose octree of VoxelChunk objects used for ray queries. Each node precomputes its eight octant
 * bounds plus a copy of each doubled in size about the same centre; every object is stored in
 * exactly one node. Inject chooses a depth by counting how many times the smallest root-to-object
 * extent ratio halves, then descends through the octant that holds the object's centre, creating
 * nodes as needed. Raycast walks the nodes depth-first with a reused stack. It tests each node's
 * objects and pushes only children whose loose bounds the ray meets no farther away than the
 * nearest hit so far.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class OctreeNode
{
	public Bounds bounds;
	/// <summary>
	/// The root has depth 0; only FitsInside reads this value.
	/// </summary>
	private int depth;
	public List<VoxelChunk> Objects = new List<VoxelChunk>();
	public OctreeNode[] children = new OctreeNode[8];
	/// <summary>
	/// In the octant index, bit 0 selects upper x, bit 1 selects upper z and bit 2 selects upper y.
	/// </summary>
	public Bounds[] childBounds = new Bounds[8];
	/// <summary>
	/// An object whose centre lies in an octant and whose extents are no larger than the octant's
	/// fits inside these bounds.
	/// </summary>
	public Bounds[] looseChildBounds = new Bounds[8];

	public OctreeNode (Bounds _bounds, int _depth)
	{
		depth = _depth;
		bounds = _bounds;

		Vector3 center = _bounds.center;
		Vector3 min = _bounds.min;
		Vector3 max = _bounds.max;
		childBounds [0].SetMinMax (min, center);
		childBounds [1].SetMinMax (new Vector3 (center.x, min.y, min.z), new Vector3 (max.x, center.y, center.z));
		childBounds [2].SetMinMax (new Vector3 (min.x, min.y, center.z), new Vector3 (center.x, center.y, max.z));
		childBounds [3].SetMinMax (new Vector3 (center.x, min.y, center.z), new Vector3 (max.x, center.y, max.z));
		childBounds [4].SetMinMax (new Vector3 (min.x, center.y, min.z), new Vector3 (center.x, max.y, center.z));
		childBounds [5].SetMinMax (new Vector3 (center.x, center.y, min.z), new Vector3 (max.x, max.y, center.z));
		childBounds [6].SetMinMax (new Vector3 (min.x, center.y, center.z), new Vector3 (center.x, max.y, max.z));
		childBounds [7].SetMinMax (center, max);
		
		for (int i = 0; i < 8; i++)
		{
			looseChildBounds [i] = childBounds [i];
			// Setting size keeps the centre, so the octant grows outward by half its size on every
			// side.
			looseChildBounds [i].size *= 2;
		}
	}

	/// <summary>
	/// True only when the object's centre lies inside this node and Inject's depth rule for its
	/// size gives this node's depth.
	/// </summary>
	public bool FitsInside (Bounds objBounds)
	{
		if (!bounds.Contains (objBounds.center))
		{
			return false;
		}
		Vector3 scale;
		scale.x = bounds.extents.x / objBounds.extents.x;
		scale.y = bounds.extents.y / objBounds.extents.y;
		scale.z = bounds.extents.z / objBounds.extents.z;

		int smallestIndex = 0;
		if (scale.y < scale.x)
		{
			smallestIndex = 1;
		}
		if (scale.z < scale [smallestIndex])
		{
			smallestIndex = 2;
		}
		
		int ratio = (int)scale [smallestIndex];
		int curDepth = 0;
		while ( (ratio >> curDepth) >= 2)
		{
			curDepth++;
		}
		
		return curDepth == depth;
	}
}

// root node of the tree
public class Octree
{
	Bounds rootBounds;
	int maxDepth;
	OctreeNode root;
	/// <summary>
	/// Reused across calls to avoid allocating; each Raycast pops it empty before returning.
	/// </summary>
	Stack<OctreeNode> traversalStack = new Stack<OctreeNode>();

	public Octree (Bounds _bounds, int _maxDepth = 6)
	{
		maxDepth = _maxDepth;
		rootBounds = _bounds;
		root = new OctreeNode (rootBounds, 0);
	}
	
	/// <summary>
	/// Drops every node and stored chunk; the bounds and maxDepth are kept.
	/// </summary>
	public void Clear ()
	{
		root = new OctreeNode (rootBounds, 0);
	}

	// Inject Object, descending to the depth that matches its size
	public OctreeNode Inject (VoxelChunk obj)
	{
		Bounds objBounds = obj.renderer.bounds;
		Vector3 objBoundsExt = objBounds.extents;
		Vector3 objCenter = objBounds.center;

		Vector3 rootExtents = rootBounds.extents;
		Vector3 scale;
		scale.x = rootExtents.x / objBoundsExt.x;
		scale.y = rootExtents.y / objBoundsExt.y;
		scale.z = rootExtents.z / objBoundsExt.z;

		int smallestIndex = 0;
		if (scale.y < scale.x)
		{
			smallestIndex = 1;
		}
		if (scale.z < scale [smallestIndex])
		{
			smallestIndex = 2;
		}
		
		// The loop computes floor(log2) of the truncated smallest ratio. With a root extent of 64
		// and an object extent of 5, the ratio is 12.8, truncated to 12; halving gives 6, 3 and
		// then 1, so the depth is 3.
		int ratio = (int)scale [smallestIndex];
		int curDepth = 0;
		while ( (ratio >> curDepth) >= 2)
		{
			curDepth++;
		}

		OctreeNode curNode = root;
		// Descends from the root one level per step and stops at the computed depth, at maxDepth,
		// or when no octant contains the centre.
		for (int depth = 0; depth <= maxDepth; depth++)
		{		
			// query which child to go under
			int childIndex = -1;
			for (int i = 0; i < 8; i++)
			{
				if (curNode.childBounds [i].Contains (objCenter))
				{
					childIndex = i; // only one index will fit
					break;
				}
			}
			
			// A centre outside the root leaves childIndex at -1, so the object stays at the root.
			if (depth == curDepth || depth == maxDepth || childIndex < 0) // stay in the current node
			{
				break;
			}
			else // descend, creating the child if needed
			{
				if (curNode.children [childIndex] == null)
				{
					curNode.children [childIndex] = new OctreeNode (curNode.childBounds [childIndex], depth + 1);
				}
				curNode = curNode.children [childIndex];
			}
		}
		curNode.Objects.Add (obj);

		return curNode;
	}

	/// <summary>
	/// Returns true when the nearest hit within distance has set hitInf.chunk. Each closer hit
	/// shrinks distance, and that cuts later child tests short.
	/// </summary>
	public bool Raycast (Ray ray, out VoxelChunk.VoxelRaycastHit hitInf, float distance)
	{
		hitInf = new VoxelChunk.VoxelRaycastHit ();
		hitInf.distance = float.MaxValue;

		traversalStack.Push (root);

		while (traversalStack.Count > 0)
		{
			OctreeNode curNode = traversalStack.Pop ();
			
			// raycast all local objects
			List<VoxelChunk> localObjects = curNode.Objects;
			int localObjectCount = curNode.Objects.Count;
			for (int i = 0; i < localObjectCount; i++)
			{
				VoxelChunk.VoxelRaycastHit newHitInf;
				if (localObjects [i].Raycast (ray, out newHitInf, distance, true))
				{
					if (newHitInf.distance < hitInf.distance)
					{
						distance = newHitInf.distance;
						hitInf = newHitInf;
					}
				}
			}
			
			// determine child nodes and raycast them if bounds are hit and if distance is smaller than current hit
			for (int i = 0; i < 8; i++)
			{
				float childBoundsDistance;
				// Loose bounds are tested because a child's objects can reach past its octant.
				// Children are not visited in distance order, so pruning relies only on hits
				// already found.
				if (curNode.looseChildBounds [i].IntersectRay (ray, out childBoundsDistance)
				    && curNode.children [i] != null
				    && childBoundsDistance <= distance)
				{
					traversalStack.Push (curNode.children [i]);
				}
			}
		}
		
		if (hitInf.chunk != null)
		{
			return true;
		}
		return false;
	}
}
