using UnityEngine;

// Per-level settings, on the object tagged "LevelSettings".
public class LevelConstants : MonoBehaviour
{
	// World heights (Y) between which the voxels' colour gradient runs, bottom colour to top colour (VoxelChunk).
	// Defaults span the four layers a chunk uses without settings.
	public int VoxelLowerColorPosition = 0;
	public int VoxelUpperColorPosition = 4;
}
