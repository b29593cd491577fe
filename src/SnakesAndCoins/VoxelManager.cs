/*
 * Keeps a shared registry of voxel chunks, builds an octree over them at startup, and answers ray
 * queries against the octree, against a given chunk list, or against voxels and physics colliders
 * together. The octree is built from the chunks registered by the time Start runs; RegisterChunk
 * alone does not inject a chunk. Chunks carrying a Platform are tracked with their octree node,
 * and LateUpdate moves any flagged platform that has left its node. All state is static, so every
 * caller shares one octree.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Pairs a platform chunk with its Platform and MeshRenderer; the renderer's bounds decide when the
/// chunk must move to another octree node.
/// </summary>
public class DynamicObject
{
    public VoxelChunk chunk;
    public Platform platform;
    public MeshRenderer renderer;

    public DynamicObject( VoxelChunk _chunk, Platform _platform, MeshRenderer _renderer )
    {
        chunk = _chunk;
        platform = _platform;
        renderer = _renderer;
    }
}

public class VoxelManager : MonoBehaviour
{
    private static List< VoxelChunk > chunkList = new List< VoxelChunk >();
    private static Octree octree = null;

    /// <summary>
    /// LayerMask is the single-bit mask for layer 8, that is 1 &lt;&lt; 8 = 256, and
    /// CombinedRaycast uses it to keep that layer out of the physics ray.
    /// </summary>
    private static int _layer = 8;
    public static int LayerMask { get { return 1 << _layer; } }
    public static int Layer { get { return _layer; } }

    private static List<KeyValuePair<DynamicObject, OctreeNode>> platformList =
        new List<KeyValuePair<DynamicObject, OctreeNode>>();

    public static void RegisterChunk( VoxelChunk chunk )
    {
        // Duplicates are skipped so each chunk is injected into the octree only once per build.
        if(!chunkList.Contains(chunk))
            chunkList.Add(chunk);
    }

    public static void UnregisterChunk( VoxelChunk chunk )
    {
        chunkList.Remove( chunk );
    }

    void InitializeOctree()
    {
        platformList.Clear();

        // The octree is built only while null; Start clears it first, so each Start rebuilds it
        // from the current chunk list.
        if (octree == null)
        {
            Bounds currentBounds = chunkList[0].renderer.bounds;

            int length = chunkList.Count;
            for (int i = 0; i < length; i++)
            {
                VoxelChunk chunk = chunkList[i];

                // The first chunk's bounds seed the box whatever its name, but other chunks named
                // "Main Ground" do not widen it, though they are still injected below.
                if (chunk.name != "Main Ground")
                    currentBounds.Encapsulate(chunk.renderer.bounds);
            }

            octree = new Octree(currentBounds, 6);

            for (int i = 0; i < length; i++)
            {
                VoxelChunk chunk = chunkList[i];
                // Inject returns the node holding the chunk; platforms keep that node so
                // LateUpdate can check and move them later.
                OctreeNode node = octree.Inject(chunk);

                Platform platform = chunk.GetComponent<Platform>();
                if (platform)
                {
                    platformList.Add(new KeyValuePair<DynamicObject, OctreeNode>(
                        new DynamicObject(chunk, platform, platform.GetComponent<MeshRenderer>()), node));

                }
            }
        }
    }

    /// <summary>
    /// Queries the shared octree, so it depends on Start having built it.
    /// </summary>
    public static bool Raycast( Ray ray, out VoxelChunk.VoxelRaycastHit hitInf, float distance)
    {
        return octree.Raycast(ray, out hitInf, distance);
    }

    public static bool RaycastList( Ray ray, out VoxelChunk.VoxelRaycastHit hitInf, float distance, List<VoxelChunk> chunks )
    {
        hitInf = new VoxelChunk.VoxelRaycastHit();
        // Starting at float.MaxValue lets the first real hit always win the comparison.
        hitInf.distance = float.MaxValue;

        int count = chunks.Count;
        for (int i = 0; i < count; i++)
        {
            VoxelChunk.VoxelRaycastHit currentHit;
            if (chunks[i].Raycast(ray, out currentHit, distance, true))
            {
                if (currentHit.distance < hitInf.distance)
                {
                    // Narrowing distance limits later chunk tests to the nearest hit so far; after
                    // a hit at 3, the next chunk is searched only within 3.
                    distance = currentHit.distance;
                    hitInf = currentHit;
                }
            }
        }

        // A hit is reported only if some chunk filled hitInf.chunk, which stays null in the
        // freshly created struct.
        if (hitInf.chunk != null)
        {
            return true;
        }

        return false;
    }

    public static bool CombinedRaycast( Ray ray, out CombinedRaycastHit info, float maxDistance = Mathf.Infinity, int ignoreLayerMask = 0 )
    {
        // The physics ray skips the voxel layer and any layers the caller adds; ignoreLayerMask 4
        // gives layerMask ~(256 | 4).
        int layerMask = ~(LayerMask | ignoreLayerMask);

        RaycastHit rayInf;
        bool physhit = Physics.Raycast( ray, out rayInf,maxDistance, layerMask );
        VoxelChunk.VoxelRaycastHit voxelInf;
        bool voxelhit = Raycast(ray, out voxelInf, maxDistance);

        info = new CombinedRaycastHit();

        if (voxelhit)
        {
            // The voxel hit wins when physics missed or it is nearer, unless its chunk sits on
            // layer 2, Unity's Ignore Raycast layer, in which case the physics result is used if
            // there is one.
            if (!physhit || (voxelInf.distance < rayInf.distance))
            {
                if (voxelInf.chunk.gameObject.layer != 2)
                {
                    info.distance = voxelInf.distance;
                    info.material = string.Empty;
                    info.voxel = voxelInf.voxel;
                    info.gameObject = voxelInf.chunk.gameObject;
                    return true;
                }      
            }
        }

        if (physhit)
        {
            info.distance = rayInf.distance;
            // Physics hits carry the collider material's name and an invalidated voxel index,
            // while voxel hits carry an empty material name.
            info.material = rayInf.collider.material.name;
            info.gameObject = rayInf.transform.gameObject;
            info.voxel.Invalidate();
        }

        // Once the voxel hit is passed over, only the physics result decides the return value.
        return physhit;
    }

    void Start()
    {
        // Clearing the static octree forces a rebuild even if another instance already built one.
        octree = null;
        InitializeOctree();
    }

    void LateUpdate()
    {
        int count = platformList.Count;
        for (int i = 0; i < count; i++)
        {
            KeyValuePair<DynamicObject, OctreeNode> pair = platformList[i];
            DynamicObject dynamicObject = pair.Key;
            OctreeNode node = pair.Value;

            // Only platforms that raised NeedsOctreeUpdate are checked, and the flag is cleared
            // afterwards whether or not the platform moved.
            if (!dynamicObject.platform.NeedsOctreeUpdate)
                continue;

            // A platform still inside its node stays put; otherwise it is removed from that node,
            // re-injected, and the new node is stored for the next check.
            if (!node.FitsInside(dynamicObject.renderer.bounds))
            {
                node.Objects.Remove(dynamicObject.chunk);
                platformList[i] = new KeyValuePair<DynamicObject, OctreeNode>(dynamicObject,
                    octree.Inject(dynamicObject.chunk));
            }

            dynamicObject.platform.NeedsOctreeUpdate = false;
        }
    }
}
