// The start program's scene-building helpers: what Unity's scene files would hold, made in code.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityHost;

public static partial class Scenes
{
	/// <summary>
	/// Boss() goes last so that the pieces it builds on are registered before it.
	/// </summary>
	public static void Register()
	{
		Resources();
		Level();
		Menu();
		Boss();
	}

	static readonly List<GameObject> pending = new List<GameObject>();

	// A root object, inactive until Done(): its fields are set before Awake, as a scene file would have them.
	public static GameObject Root(string name, Vector3 position, string tag = null, int layer = 0)
	{
		GameObject go = new GameObject(name);
		// The object is made inactive before its tag and fields are set, so its Awake waits for
		// Done().
		go.SetActive(false);
		go.transform.position = position;
		if (tag != null)
			go.tag = tag;
		go.layer = layer;
		pending.Add(go);
		return go;
	}

	public static GameObject Child(GameObject parent, string name, Vector3 localPosition, int layer = -1)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		go.transform.localPosition = localPosition;
		// Without a layer (-1), the child takes its parent's layer.
		go.layer = layer < 0 ? parent.layer : layer;
		return go;
	}

	// Keeps a root inactive after Done(), as a scene object disabled in the editor.
	public static void Hide(GameObject go)
	{
		pending.Remove(go);
	}

	// A prefab asset served by Resources.Load(path) (never in the scene itself).
	public static GameObject Prefab(string path, GameObject go)
	{
		pending.Remove(go);
		Host.RegisterResource(path, go);
		return go;
	}

	// Wakes the scene's roots in the order they were made.
	public static void Done()
	{
		// The list is copied and cleared before anything wakes, so roots made inside an Awake go
		// to the next Done(), not to this loop.
		List<GameObject> roots = new List<GameObject>(pending);
		pending.Clear();
		foreach (GameObject go in roots)
			go.SetActive(true);
	}

	// A voxel chunk whose cell (x, y, z) lies at world cell origin + (x, y, z); solid(x, y, z) tells which cells hold a block.
	// VoxelChunk keeps its transform and mesh from OnEnable on and Resize/SetVoxel need them, so the chunk wakes first
	// (setup may add components such as a Platform, or set fields, before that), then gets its size (Resize sets the
	// raster offset for it) and blocks. A chunk needs no other object at its start (only LevelSettings, if any, must be
	// awake first), so it is not held back until Done().
	public static VoxelChunk Chunk(string name, Vector3 origin, int w, int h, int d, Func<int, int, int, bool> solid = null, GameObject parent = null, Action<VoxelChunk> setup = null)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		go.layer = 8;
		go.AddComponent<MeshFilter>();
		go.AddComponent<MeshRenderer>();
		VoxelChunk chunk = go.AddComponent<VoxelChunk>();
		if (setup != null)
			setup(chunk);
		go.SetActive(true);
		chunk.Resize((uint)w, (uint)h, (uint)d);
		for (int x = 0; x < w; x++)
			for (int y = 0; y < h; y++)
				for (int z = 0; z < d; z++)
					if (solid == null || solid(x, y, z))
						chunk.SetVoxel((uint)x, (uint)y, (uint)z, VoxelChunk.BlockType.SOLID);
		// The chunk's centre is moved to origin + (size − 1) / 2: a floor 18 wide at x 0 centres
		// at 8.5 and covers cells 0..17.
		go.transform.position = origin + new Vector3(w - 1, h - 1, d - 1) * 0.5f;
		if (parent != null)
			go.transform.parent = parent.transform;
		return chunk;
	}

	// A visible body: mesh filter and renderer with a blank material of its own.
	public static Renderer Renderable(GameObject go, string material = null)
	{
		go.AddComponent<MeshFilter>();
		Renderer r = go.AddComponent<MeshRenderer>();
		r.sharedMaterial = BlankMaterial(material ?? go.name);
		return r;
	}

	// A component the object may have already (a RequireComponent of another brings it along).
	public static T Need<T>(GameObject go) where T : Component
	{
		T c = go.GetComponent<T>();
		return c != null ? c : go.AddComponent<T>();
	}
}
