/*
 * Holds the result of a ray test that may hit either a voxel chunk or a physics collider, and
 * defines bit flags naming the sides and corners a collision check can cover.
 */
using UnityEngine;

public struct CombinedRaycastHit
{
	public float distance;
	public GameObject gameObject;
	public VoxelChunk.Index3 voxel;
	public string material;
}

public static class CollisionCheckOn
{
	/// <summary>
	/// Each flag is its own bit, so checks combine with bitwise OR; for example Front | Up is 1 +
	/// 4096 = 4097.
	/// </summary>
	public const int Front = 1 << 0; public const int FrontUp = 1 << 1; public const int FrontDown = 1 << 2;
	public const int Back = 1 << 3; public const int BackUp = 1 << 4; public const int BackDown = 1 << 5;
	public const int Left = 1 << 6; public const int LeftUp = 1 << 7; public const int LeftDown = 1 << 8;
	public const int Right = 1 << 9; public const int RightUp = 1 << 10; public const int RightDown = 1 << 11;
	public const int Up = 1 << 12; public const int Down = 1 << 13;
};
