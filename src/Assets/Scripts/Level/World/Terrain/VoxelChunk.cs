using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Container for voxel structure
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
public class VoxelChunk : MonoBehaviour
{
	/// <summary>
	/// Enumeration of block types
	/// </summary>
	public enum BlockType : byte
	{
		/// <summary>
		/// Identifier for an empty block
		/// </summary>
		EMPTY = 0x00,

		/// <summary>
		/// Identifier for a solid block
		/// </summary>
		SOLID = 0x01
	}

	/// <summary>
	/// Determines the shading method of the voxel
	/// </summary>
	public enum VoxelShader
	{
		/// <summary>
		/// Standard voxel material
		/// </summary>
		NORMAL,

		/// <summary>
		/// Material that allows voxel to fade in on spawn
		/// </summary>
		CONSTRUCTION,

		FLAB,

		BACKGROUNDFLAB,

		/// <summary>
		/// Darker shading
		/// </summary>
		BACKGROUND,

		/// <summary>
		/// Material that acts like a backlit surface
		/// </summary>
		AUDIO,
		
		/// <summary>
		/// Material that allows voxels to be colored by a center overlay
		/// </summary>
		VORTEX
	}
	
	/// <summary>
	/// Determines the visual style of this voxel
	/// </summary>
	public enum VoxelTheme
	{
		/// <summary>
		/// No special materials
		/// </summary>
		NORMAL,

		/// <summary>
		/// Icey looking voxels
		/// </summary>
		ICE,

		/// <summary>
		/// Sand looking voxels
		/// </summary>
		SAND,

		/// <summary>
		/// Black and red shades
		/// </summary>
		LAVA
	}

	/// <summary>
	/// Represents the index of a Voxel
	/// </summary>
	public struct Index3
	{
		/// <summary>
		/// The x component
		/// </summary>
		public uint x;

		/// <summary>
		/// The y component
		/// </summary>
		public uint y;

		/// <summary>
		/// The z component
		/// </summary>
		public uint z;

		/// <summary>
		/// Constructs a new voxel index
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="z"></param>
		public Index3(uint x, uint y, uint z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		/// <summary>
		/// Allows the use of array accessors to access individual components
		/// </summary>
		/// <param name="index">The index of the component</param>
		/// <returns></returns>
		public uint this[uint index]
		{
			get
			{
				switch(index)
				{
					case 0:
						return x;
					case 1:
						return y;
					case 2:
						return z;
				}
				// Any index other than 0, 1 or 2 throws.
				throw new ArgumentException("Index must be between 0 and 2", "index");
			}
			set
			{
				switch (index)
				{
					case 0:
						x = value;
						break;
					case 1:
						y = value;
						break;
					case 2:
						z = value;
						break;
					default:
						throw new ArgumentException("Index must be between 0 and 2", "index");
				}
			}
		}

		/// <summary>
		/// Invalidates this index. All components will be set to uint.MaxValue.
		/// (Since there should never be an index with a component of uint.MaxValue this means
		/// the index is invalid)
		/// </summary>
		public void Invalidate()
		{
			x = uint.MaxValue;
			y = uint.MaxValue;
			z = uint.MaxValue;
		}

		/// <summary>
		/// Returns whether this index is an invalid index
		/// (see invalidate)
		/// </summary>
		/// <returns></returns>
		public bool IsInvalid()
		{
			// All three components must be uint.MaxValue; one MaxValue component alone does not
			// count.
			return x == uint.MaxValue && y == uint.MaxValue && z == uint.MaxValue;
		}

		/// <summary>
		/// See <see cref="object.Equals(object)"/>
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
            // obj must be a boxed Index3. Any other type, or null, throws on this cast.
            Index3 other          = (Index3) obj;
			return x == other.x && y == other.y && z == other.z;
		}

		/// <summary>
		/// See <see cref="object.GetHashCode()"/>
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// Components are cast to int and the arithmetic wraps on overflow. (1,2,3) hashes to
			// (83+2)*83+3 = 7058, and an invalidated index hashes as (-1,-1,-1).
			return ((int)x * 83 + (int)y) * 83 + (int)z;
		}

        public static Index3 operator+(Index3 left, Index3 right)
        {
            return new Index3(left.x + right.x, left.y + right.y, left.z + right.z);
        }

        public static Index3 operator-(Index3 left, Index3 right)
        {
            // Subtraction wraps when a right component is larger: 1 - 2 gives uint.MaxValue.
            return new Index3(left.x - right.x, left.y - right.y, left.z - right.z);
        }

        public static bool operator==(Index3 left, Index3 right)
        {
            // Equality goes through Equals, which boxes right.
            return left.Equals(right);
        }

        public static bool operator!=(Index3 left, Index3 right)
        {
            return !left.Equals(right);
        }
	}

	/// <summary>
	/// A int version of a vector3
	/// </summary>
	public struct Vector3I
	{
		/// <summary>
		/// The x component
		/// </summary>
		public int x;

		/// <summary>
		/// The y component
		/// </summary>
		public int y;

		/// <summary>
		/// The z component
		/// </summary>
		public int z;

		/// <summary>
		/// Constructs a new Vector3I
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="z"></param>
		public Vector3I(int x, int y, int z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		/// <summary>
		/// Allows array access to the Vector3I components
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public int this[uint index]
		{
			get
			{
				switch (index)
				{
					case 0:
						return x;
					case 1:
						return y;
					case 2:
						return z;
				}
				throw new ArgumentException("Index must be between 0 and 2", "index");
			}
			set
			{
				switch (index)
				{
					case 0:
						x = value;
						break;
					case 1:
						y = value;
						break;
					case 2:
						z = value;
						break;
					default:
						throw new ArgumentException("Index must be between 0 and 2", "index");
				}
			}
		}

		/// <summary>
		/// See <see cref="object.Equals(object)"/>
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			Vector3I other = (Vector3I) obj;
			return x == other.x && y == other.y && z == other.z;
		}

		/// <summary>
		/// See <see cref="object.GetHashCode()"/>
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// Products wrap on overflow: (1,2,3) hashes to 7058.
			return (x * 83 + y) * 83 + z;
		}

		public static Vector3I operator +(Vector3I left, Vector3I right)
		{
			return new Vector3I(left.x + right.x, left.y + right.y, left.z + right.z);
		}

		public static Vector3I operator -(Vector3I left, Vector3I right)
		{
			return new Vector3I(left.x - right.x, left.y - right.y, left.z - right.z);
		}

		public static Vector3I operator -(Vector3I left)
		{
			return new Vector3I(-left.x, -left.y, -left.z);
		}

		public static Vector3I operator *(Vector3I left, int scalar)
		{
			return new Vector3I(left.x * scalar, left.y * scalar, left.z * scalar);
		}

		public static Vector3I operator /(Vector3I left, int scalar)
		{
			// Integer division truncates toward zero: (-3,3,5)/2 gives (-1,1,2).
			return new Vector3I(left.x / scalar, left.y / scalar, left.z / scalar);
		}

		public static bool operator ==(Vector3I left, Vector3I right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(Vector3I left, Vector3I right)
		{
			return !left.Equals(right);
		}
	}

	/// <summary>
	/// Represents a voxel hit from a raycast
	/// </summary>
	public struct VoxelRaycastHit
	{
		/// <summary>
		/// The voxel index that was hit
		/// </summary>
		public VoxelChunk.Index3 voxel;
		/// <summary>
		/// The distance to the voxel
		/// </summary>
		public float distance;
		/// <summary>
		/// The chunk this voxel is part of
		/// </summary>
		public VoxelChunk chunk;
	}

	/// <summary>
	/// Stores the voxel data for minimal memory use
	/// </summary>
	[Serializable]
	public class VoxelData
	{
		/// <summary>
		/// Constructs VoxelData of the specified dimensions
		/// </summary>
		/// <param name="width">The width of the data to create</param>
		/// <param name="height">The height of the data to create</param>
		/// <param name="depth">The depth of the data to create</param>
		public VoxelData(uint width, uint height, uint depth)
		{
			this.width = (int) width;
			this.height = (int) height;
			this.depth = (int) depth;

			// The array length is the product of the sizes, so a zero dimension gives an empty
			// array.
			data = new BlockType[width * height * depth];
		}

		[SerializeField]
		BlockType[] data;
		[SerializeField]
		int width;
		[SerializeField]
		int height;
		[SerializeField]
		int depth;

		/// <summary>
		/// The width of this data
		/// </summary>
		public int Width
		{
			get { return width; }
		}

		/// <summary>
		/// The height of this data
		/// </summary>
		public int Height
		{
			get { return height; }
		}

		/// <summary>
		/// The depth of this data
		/// </summary>
		public int Depth
		{
			get { return depth; }
		}

		/// <summary>
		/// Allows array access to the data
		/// </summary>
		/// <param name="x">The x component of the index</param>
		/// <param name="y">The y component of the index</param>
		/// <param name="z">The z component of the index</param>
		/// <returns></returns>
		public BlockType this[uint x, uint y, uint z]
		{
			// x varies fastest, then y, then z. In 10x10x10 data, (3,2,1) is at 1*100 + 2*10 + 3 =
			// 123. Axes are not checked one by one: an x equal to Width addresses (0, y+1, z), and
			// only the total index is bounds-checked by the array.
			get { return data[z * height * width + y * width + x]; }
			set { data[z * height * width + y * width + x] = value; }
		}

		/// <summary>
		/// Converts a voxel position to the corresponding index
		/// </summary>
		/// <param name="x">The x component of the voxel</param>
		/// <param name="y">The y component of the voxel</param>
		/// <param name="z">The z component of the voxel</param>
		/// <returns></returns>
		public uint VoxelToIndex(uint x, uint y, uint z)
		{
            return (uint) (z * height * width + y * width + x);
		}

		/// <summary>
		/// Simply takes the voxeldata from sourceMin to sourceMax and copies it to targetMin to targetMin + (sourceMax-sourceMin)
		/// </summary>
		/// <param name="sourceMin"></param>
		/// <param name="sourceMax"></param>
		/// <param name="targetMin"></param>
		public void CopyRange(Index3 sourceMin, Index3 sourceMax, Index3 targetMin)
		{
			// sourceMax must be at least sourceMin on every axis, since uint subtraction wraps.
			// The range is inclusive, hence the +1: min (0,0,0) and max (2,1,0) copy 3x2x1 = 6
			// cells.
			Index3 diff = sourceMax - sourceMin;
			diff.x++;
			diff.y++;
			diff.z++;

			// Going through a buffer lets the source and target ranges overlap without reading
			// cells already overwritten.
			BlockType[] sourceData = new BlockType[diff.x * diff.y * diff.z];

			{
				uint dz = 0;
				for (uint z = sourceMin.z; dz < diff.z; z++, dz++)
				{
					uint dy = 0;
					for (uint y = sourceMin.y; dy < diff.y; y++, dy++)
					{
						uint dx = 0;
						for (uint x = sourceMin.x; dx < diff.x; x++, dx++)
						{
							sourceData[dz * diff.y * diff.x + dy * diff.x + dx] = this[x, y, z];
						}
					}
				}
			}

			{
				uint dz = 0;
				for (uint z = targetMin.z; dz < diff.z; z++, dz++)
				{
					uint dy = 0;
					for (uint y = targetMin.y; dy < diff.y; y++, dy++)
					{
						uint dx = 0;
						for (uint x = targetMin.x; dx < diff.x; x++, dx++)
						{
							// Only writes are clipped to the data; the source range must lie
							// inside it.
							if (dx < Width && x < Width && dy < Height && y < Height && dz < Depth && z < Depth)
							{
								this[x, y, z] = sourceData[dz * diff.y * diff.x + dy * diff.x + dx];
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Resizes this data to the specified dimensions
		/// </summary>
		/// <param name="newWidth"></param>
		/// <param name="newHeight"></param>
		/// <param name="newDepth"></param>
		public void Resize(uint newWidth, uint newHeight, uint newDepth)
		{
			BlockType[] newData = new BlockType[newWidth * newHeight * newDepth];

			//offset is the lower left corner of the old data when expanded to the new size
			int offsetX = 0;
			int offsetY = 0;
			int offsetZ = 0;

			// RIGHT (the default) leaves the offset at 0 and keeps old cells at the low end. LEFT
			// keeps them at the high end and MIDDLE centers them. Width 10 to 14 gives offset 4
			// for LEFT and 2 for MIDDLE. uint minus int is computed as long, so shrinking 10 to 6
			// with LEFT gives -4.
			switch (widthMode)
			{
				case ExpandMode.LEFT:
					offsetX = (int) (newWidth - width);
					break;
				case ExpandMode.MIDDLE:
					offsetX = (int) ((newWidth - (long) width) / 2);
					break;
			}

			switch (heightMode)
			{
				case ExpandMode.LEFT:
					offsetY = (int) (newHeight - height);
					break;
				case ExpandMode.MIDDLE:
					offsetY = (int) ((newHeight - (long) height) / 2);
					break;
			}

			switch (depthMode)
			{
				case ExpandMode.LEFT:
					offsetZ = (int) (newDepth - depth);
					break;
				case ExpandMode.MIDDLE:
					offsetZ = (int) ((newDepth - (long) depth) / 2);
					break;
			}

			for (uint z = 0; z < depth; z++)
			{
				for (uint y = 0; y < height; y++)
				{
					for (uint x = 0; x < width; x++)
					{
						// Cells shifted below zero wrap to large uint values. Like cells past the
						// new size, they fail the test and are dropped.
						uint newX = (uint) (x + offsetX);
						uint newY = (uint) (y + offsetY);
						uint newZ = (uint) (z + offsetZ);
						if (newX < newWidth && newY < newHeight && newZ < newDepth)
						{
							newData[newZ * newHeight * newWidth + newY * newWidth + newX] = this[x, y, z];
						}
					}
				}
			}

			// Dimensions are updated after the copy, since the loop and this[] read the old ones.
			data = newData;
			width = (int) newWidth;
			height = (int) newHeight;
			depth = (int) newDepth;
		}
	}

	/// <summary>
	/// Specifies the way in which the voxel data expands/contracts when resized
	/// </summary>
	public enum ExpandMode
	{
		/// <summary>
		/// The edges of the voxel chunk will be shifted to the left
		/// </summary>
		LEFT,

		/// <summary>
		/// The edges of the voxel chunk will not be shifted
		/// </summary>
		MIDDLE,

		/// <summary>
		/// The edges of the voxel chunk will be shifted to the right
		/// </summary>
		RIGHT
	}


    [SerializeField] [HideInInspector]
    Mesh mesh;

    [SerializeField] [HideInInspector]
    VoxelData voxelData = new VoxelData(10, 10, 10);
    Bounds bounds;
    /// <summary>
    /// Raster offset to use when extracting the voxel grid from the visual mesh
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public Vector3 RasterOffset = Vector3.zero;

    /// <summary>
    /// The width of the underlying VoxelDaata
    /// </summary>
    public int Width { get { return voxelData.Width; } }

	/// <summary>
	/// The height of the underlying VoxelData
	/// </summary>
    public int Height { get { return voxelData.Height; } }

	/// <summary>
	/// The depth of the underlying VoxelData
	/// </summary>
    public int Depth { get { return voxelData.Depth; } }

    public VoxelShader shadeMode;
    public VoxelTheme voxelTheme;

    public bool FlipSurfaceColor = false;
    public bool useAmbientOcclusion;
    
    /// <summary>
    /// These are static, so one setting applies to every chunk. VoxelData.Resize and GetNewPosition
    /// read the same modes, so data and position shift together.
    /// </summary>
    public static ExpandMode widthMode = ExpandMode.RIGHT;
    public static ExpandMode heightMode = ExpandMode.RIGHT;
    public static ExpandMode depthMode = ExpandMode.RIGHT;

    /// <summary>
    /// Whether this voxelchunk is registered to the voxelmanager
    /// </summary>
    public bool collision
    {
        get
        {
            return Registered;
        }
        
        set
        {
            // The setter acts only on a change. Layer 2 is Unity's built-in Ignore Raycast layer;
            // VoxelManager.Layer puts the chunk back on the voxel layer.
            if (value == true && Registered == false)
            {
                Registered = true;
                gameObject.layer = VoxelManager.Layer;
            }
            else if (value == false && Registered == true)
            {
                Registered = false;
                gameObject.layer = 2;
            }
        }
    }
    /// <summary>
    /// Chunks start registered.
    /// </summary>
    bool Registered = true;

	private static Color32 lowerCol = new Color32(50, 50, 50, 255);
	private static Color32 upperCol = new Color32(255, 255, 255, 255);

	private static Color32 lightSurface = new Color32(255, 255, 255, 255);
	private static Color32 darkSurface = new Color32(220, 220, 220, 255);

	private static float outlineWidth = 0.03f;

	private Material SolidMaterial;
	private Material ConstructionMaterial;

	bool createOutline = false;
    GameObject outlineChild;
    Transform transform;
    [SerializeField][HideInInspector]
    Mesh outlineMesh;

    /// <summary>
    /// Called when the chunk is loaded.
    /// While playing it loads the shared materials; it also sets the layer and the raster offset.
    /// </summary>
    private void Awake()
    {
		if (Application.isPlaying)
		{
			if (!SolidMaterial)
			{
				SolidMaterial = Resources.Load("Materials/Voxel/" + voxelTheme.ToString() + "/Voxel") as Material;
			}

			if (!ConstructionMaterial)
			{
				ConstructionMaterial = Resources.Load("Materials/Voxel/" + voxelTheme.ToString() + "/VoxelConstruction") as Material;
			}
		}

        // The object named "Main Ground" keeps its own layer.
        if (name != "Main Ground")
        {
            gameObject.layer = VoxelManager.Layer;
        }
        // 0.5 on axes with an even size and 0 on odd ones. With width 10, voxel centers sit on
        // half units from the chunk center (x=0 at -4.5); with width 9 they sit on whole units.
        RasterOffset = new Vector3((voxelData.Width + 1) % 2, (voxelData.Height + 1) % 2, (voxelData.Depth + 1) % 2) * 0.5f;
    }

    /// <summary>
    /// Called when the object starts being rendered.
    /// Will initialize references that couldn't be set during clone and registers this object to the voxel manager.
    /// The mesh is also recalculated
    /// </summary>
    private void OnEnable()
    {
        // This field shadows Component.transform, and the other methods read it, so it is assigned
        // before anything else.
        transform = base.transform;
        InitializeChunk(false);
        VoxelManager.RegisterChunk(this);

		// bounds lives in voxel space, from 0 to the size on each axis, which is the frame Raycast
		// uses.
		bounds = new Bounds(new Vector3(voxelData.Width / 2.0f, voxelData.Height / 2.0f, voxelData.Depth / 2.0f), new Vector3(voxelData.Width, voxelData.Height, voxelData.Depth));
        if (shadeMode == VoxelShader.CONSTRUCTION && Application.isPlaying)
        {
            // Reapplies the construction state using the factor already on the material.
            Construct(GetComponent<Renderer>().material.GetFloat("_LerpFactor"));
        }
    }

    private void OnDisable()
    {
        VoxelManager.UnregisterChunk(this);
    }

    /// <summary>
    /// Called when the object gets destroyed.
    /// Destroys the outline child and the generated meshes
    /// </summary>
    private void OnDestroy()
    {
        if (outlineChild != null) 
        {
			// isEditor also holds in play mode inside the editor, so the child is destroyed
			// immediately there too.
			if (Application.isEditor)
			{
				DestroyImmediate(outlineChild);
			}
			else
			{
				Destroy(outlineChild);
			}
			outlineChild = null;
        }

        if (mesh != null)
        {
            // The mesh is detached before it is destroyed so the filter holds no destroyed mesh.
            // DestroyImmediate is used because Destroy cannot run outside play mode.
            GetComponent<MeshFilter>().sharedMesh = null;
            DestroyImmediate(mesh);
            mesh = null;
        }

        if (outlineMesh != null)
        {
            if (outlineChild != null)
            {
                outlineChild.GetComponent<MeshFilter>().sharedMesh = null;
            }
            DestroyImmediate(outlineMesh);
            outlineMesh = null;
        }
    }

	/// <summary>
	/// Makes the chunk into a construction chunk when spawned
	/// </summary>
	/// <param name="duration"></param>
	/// <param name="to"></param>
	/// <returns></returns>
	IEnumerator ConstructionInterpolation(float duration, float to)
	{
		// Below 0.9, collision is turned off and the construction material swapped in before the
		// fade starts.
		if (to < 0.9f)
		{
			collision = false;
			GetComponent<Renderer>().material = ConstructionMaterial;
		}

		// Renderer.material returns this renderer's own instance, so _LerpFactor changes affect
		// only this chunk.
		Material constructionMaterial = GetComponent<Renderer>().material;

		float timer = 0;
		float from = constructionMaterial.GetFloat("_LerpFactor");

		while (true)
		{
			// Clamping lets timer land exactly on duration, so the equality test ends the loop.
			timer = Mathf.Clamp(timer + Time.deltaTime, 0, duration);
			float factor = Mathf.Lerp(from, to, timer / duration);
			constructionMaterial.SetFloat("_LerpFactor", factor);
			if (timer == duration)
			{
				// Only a fade ending at 0.9 or above restores the solid material and collision.
				if (factor >= 0.9f)
				{
					collision = true;
					GetComponent<Renderer>().material = SolidMaterial;
				}
				break;
			}
			// Waits one frame between steps.
			yield return 0;

		}
		yield break;
	}

	/// <summary>
	/// Makes the chunk into a construction chunk (when spawned)
	/// </summary>
	/// <param name="to">The end lerp factor of the construction chunk (1.0f is normal, if the factor is > 0.9 the shader turns off)</param>
	public void Construct(float to = 1.0f)
	{
		// Above 0.9 the chunk becomes solid at once. Otherwise it shows the construction material
		// at factor to and has no collision.
		if (to > 0.9f)
		{
			collision = true;
			GetComponent<Renderer>().material = SolidMaterial;
		}
		else
		{
			collision = false;
			GetComponent<Renderer>().material = ConstructionMaterial;
			GetComponent<Renderer>().material.SetFloat("_LerpFactor", to);
		}
	}

	/// <summary>
	/// Makes the chunk into a construction chunk (when spawned)
	/// </summary>
	/// <param name="duration">The duration the construction should happen</param>
	/// <param name="to">The end lerp factor of the construction chunk (1.0f is normal, if the factor is > 0.9 the shader turns off)</param>
	public void Construct(float duration, float to)
	{
		if (shadeMode == VoxelShader.CONSTRUCTION)
		{
			// Stops any running fade so two never write _LerpFactor at once. This also stops every
			// other coroutine on this component.
			StopAllCoroutines();
			StartCoroutine(ConstructionInterpolation(duration, to));
		}
	}

    /// <summary>
    /// Called when gizmos are being drawn (always when in scene view, if gizmos are turned on)
    /// This draws a wire cuebe around the chunk
    /// </summary>
    private void OnDrawGizmos()
    {
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.color = new Color(0, 0.5f, 1);
		Gizmos.DrawWireCube(Vector3.zero, new Vector3(voxelData.Width, voxelData.Height, voxelData.Depth));
    }

    /// <summary>
    /// Resets and destroys all mesh data
    /// </summary>
    public void ResetMesh()
    {
        if (mesh != null)
        {
            GetComponent<MeshFilter>().sharedMesh = null;
            DestroyImmediate(mesh);
            mesh = null;
        }

        if (outlineMesh != null)
        {
            if (outlineChild != null)
            {
                outlineChild.GetComponent<MeshFilter>().sharedMesh = null;
            }
            DestroyImmediate(outlineMesh);
            outlineMesh = null;
        }

        if (outlineChild != null)
        {
			if (Application.isEditor)
			{
				DestroyImmediate(outlineChild);
			}
			else
			{
				Destroy(outlineChild);
			}
            outlineChild = null;
        }
    }

    /// <summary>
    /// Returns the bitoffset of the index to the vertexOffset according to standard indices.
    /// This is uses to check whether a specific voxel position has neighboring voxels by constructing an index to that position.
    /// Then the ao mask is manipulated with the returned offset to retrieve ao information for the current voxel position.
    /// </summary>
    /// <param name="vertexOffset">Offset (+-1) relative to the voxel position</param>
    /// <returns>The bit representation of this vertex offset</returns>
    float VertexToBitOffset(Vector3 vertexOffset)
    {
        // Maps a corner offset to an index 0 to 7, with x as bit 1, y as bit 2 and z as bit 4.
        // Zero counts as the negative side, so (+1,-1,+1) gives 5.
        int x = 0, y = 0, z = 0;

        if(vertexOffset.x > 0)
            x = 1;
        if(vertexOffset.y > 0)
            y = 2;
        if(vertexOffset.z > 0)
            z = 4;
        return x | y | z;
    }

    /// <summary>
    /// Initializes this chunk by depending on the shader type to decide what material to use.
    /// Will instantiate the shader instances too, so those will have a unique instance, unless the already exist.
    /// </summary>
    /// <param name="forceMeshGeneration">Will generate all mesh data from scratch</param>
    public void InitializeChunk(bool forceMeshGeneration = false)
    {
        bool NewMesh = forceMeshGeneration;
        
        MeshFilter filter = GetComponent<MeshFilter>();

        // Reuses a mesh already on the filter instead of building a new one. Only a newly created
        // mesh or forceMeshGeneration triggers a rebuild.
        if (mesh == null)
        {
            if (filter.sharedMesh != null)
                mesh = filter.sharedMesh;
            else
            {
                NewMesh = true;
                mesh = new Mesh();
                mesh.name = "Voxel Geometry";
                mesh.hideFlags = HideFlags.HideInInspector;
            }
        }

        if (filter.sharedMesh == null)
            filter.sharedMesh = mesh;

        // The outline depends on a Platform component. createOutline is never set back to false
        // here.
        if(GetComponent<Platform>())
            createOutline = true;

        if(createOutline && outlineMesh == null)
        {
            NewMesh = true;
            outlineMesh = new Mesh();
            outlineMesh.name = "Outline Geometry";
            outlineMesh.hideFlags = HideFlags.HideInInspector;
        }

        // The outline child is made only while playing, and DontSave keeps it out of saved scenes.
        if(createOutline && outlineChild == null && Application.isPlaying)
        {
            outlineChild = new GameObject();
            outlineChild.name = "Voxel Outline";
            outlineChild.hideFlags = HideFlags.DontSave;
            MeshFilter outlineFilter = outlineChild.AddComponent<MeshFilter>();
            outlineFilter.sharedMesh = outlineMesh;

            MeshRenderer outlineRenderer = outlineChild.AddComponent<MeshRenderer>();
            outlineRenderer.castShadows = false;
            outlineRenderer.receiveShadows = false;
			outlineRenderer.sharedMaterial = Resources.Load("Materials/Voxel/" + voxelTheme.ToString() + "/VoxelOutline", typeof(Material)) as Material;
			
            outlineChild.transform.parent = transform;
            outlineChild.transform.localPosition = Vector3.zero;
            outlineChild.transform.localRotation = Quaternion.identity;   
        }

        // CONSTRUCTION assigns .material to get a per-renderer copy, since each chunk animates its
        // own _LerpFactor. The other modes share materials.
        if (shadeMode == VoxelShader.CONSTRUCTION)
            GetComponent<MeshRenderer>().material = Resources.Load("Materials/Voxel/" + voxelTheme.ToString() + "/VoxelConstruction", typeof(Material)) as Material;
        else if (shadeMode == VoxelShader.FLAB)
            GetComponent<MeshRenderer>().sharedMaterial = Resources.Load("Materials/Voxel/" + voxelTheme.ToString() + "/VoxelFlab", typeof(Material)) as Material;
        else if(shadeMode == VoxelShader.AUDIO)
            GetComponent<MeshRenderer>().sharedMaterial = Resources.Load("Materials/Voxel/" + voxelTheme.ToString() + "/VoxelAudio", typeof(Material)) as Material;
		else if (shadeMode == VoxelShader.VORTEX)
			//Do nothing
		{ }
        else if (shadeMode == VoxelShader.BACKGROUNDFLAB)
            GetComponent<MeshRenderer>().sharedMaterial = Resources.Load("Materials/Voxel/" + voxelTheme.ToString() + "/VoxelBackgroundFlab", typeof(Material)) as Material;
        else if(shadeMode == VoxelShader.BACKGROUND)
			GetComponent<MeshRenderer>().sharedMaterial = Resources.Load("Materials/Voxel/BackgroundVoxel", typeof(Material)) as Material;
		else
		{
			if (!useAmbientOcclusion)
				GetComponent<MeshRenderer>().sharedMaterial = Resources.Load("Materials/Voxel/" + voxelTheme.ToString() + "/Voxel", typeof(Material)) as Material;
			else
				GetComponent<MeshRenderer>().sharedMaterial = Resources.Load("Materials/Voxel/" + voxelTheme.ToString() + "/Voxel(AO)", typeof(Material)) as Material;
		}

        if(NewMesh)
            RefreshMesh();
    }
    
    /// <summary>
    /// Refreshes the mesh data according to the shader type because of different fields that need to be set.
    /// </summary>
    public void RefreshMesh()
    {
        // NORMAL and BACKGROUND get the culled surface mesh. The other modes build every face of
        // every solid voxel, with the per-vertex data InitFullCubeMesh writes.
        if (shadeMode == VoxelShader.NORMAL || shadeMode == VoxelShader.BACKGROUND)
            InitMesh();
        else
            InitFullCubeMesh();
    }

	/// <summary>
	/// Builds six faces for every solid voxel without culling hidden ones. Tangents carry each
	/// corner's offset from the voxel center, and uv2 carries the voxel center's distance from the
	/// chunk center and its angle. Each solid voxel adds 24 vertices, so with the default 16-bit
	/// index format of at most 65535 vertices one mesh fits 2730 solid voxels.
	/// </summary>
	void InitFullCubeMesh()
	{
		mesh.Clear();

		List<Vector3> vertices = new List<Vector3>();
		List<Vector2> uvs = new List<Vector2>();
		List<Vector2> ambientOcclusionuvs = new List<Vector2>();
		List<int> triangles = new List<int>();
		List<Color32> colors = new List<Color32>();
		List<Vector4> normals = new List<Vector4>();

		//Counter clockwise order or clockwise when inverted!

		//Upper
		Vector3 p0 = new Vector3(-0.5f, 0.5f, -0.5f);
		Vector3 p1 = new Vector3(0.5f, 0.5f, -0.5f);
		Vector3 p2 = new Vector3(-0.5f, 0.5f, 0.5f);
		Vector3 p3 = new Vector3(0.5f, 0.5f, 0.5f);

		//Lower
		Vector3 p4 = new Vector3(-0.5f, -0.5f, -0.5f);
		Vector3 p5 = new Vector3(0.5f, -0.5f, -0.5f);
		Vector3 p6 = new Vector3(-0.5f, -0.5f, 0.5f);
		Vector3 p7 = new Vector3(0.5f, -0.5f, 0.5f);

		var uv0 = new Vector2(0, 1);
		var uv1 = new Vector2(1, 1);
		var uv2 = new Vector2(0, 0);
		var uv3 = new Vector2(1, 0);

		int numVertices = 4;

		int maxIndex = 4;
		int minIndex = 0;
		GameObject levelSettings = GameObject.FindWithTag("LevelSettings");
		if (levelSettings != null)
		{
			LevelConstants levelConstants = levelSettings.GetComponent<LevelConstants>();
			if (levelConstants != null)
			{
				float yPos = transform.position.y - (voxelData.Height / 2.0f);

				minIndex = levelConstants.VoxelLowerColorPosition - Mathf.CeilToInt(yPos);
				maxIndex = levelConstants.VoxelUpperColorPosition - Mathf.CeilToInt(yPos) - minIndex;
			}
		}

		var index = new Vector3(0, 0, 0);
		// index starts at the center of voxel (0,0,0). x and y are reset per row and z advances
		// per layer.
		index = GetLocalPosition(0, 0, 0);

		var vortexColor = new Color(0.25f, 0.25f, 0.25f);

		Color shadeColor = Color.white;
		float innerRadius = 0;
		float outerRadius = 0;

		if (shadeMode == VoxelShader.VORTEX)
		{
			if (GetComponent<Renderer>().sharedMaterial.HasProperty("_ColorInnerRadius") && GetComponent<Renderer>().sharedMaterial.HasProperty("_ColorOuterRadius"))
			{
				shadeColor = GetComponent<Renderer>().sharedMaterial.color;

				innerRadius = GetComponent<Renderer>().sharedMaterial.GetFloat("_ColorInnerRadius");
				outerRadius = GetComponent<Renderer>().sharedMaterial.GetFloat("_ColorOuterRadius");
			}
		}

		int offset = 0;
		for (uint z = 0; z < voxelData.Depth; z++)
		{
			index.y = -(voxelData.Height / 2.0f) + 0.5f;
			for (uint y = 0; y < voxelData.Height; y++)
			{
				index.x = -(voxelData.Width / 2.0f) + 0.5f;
				for (uint x = 0; x < voxelData.Width; x++)
				{
					if (voxelData[x, y, z] == BlockType.SOLID)
					{
						float currentMagnitude = index.magnitude;
						float angle = Mathf.Atan2(index.x, index.z);

						// alpha is 0 at minIndex and 1 at minIndex+maxIndex. Lerp clamps, so rows
						// outside keep the end colors. nextAlpha is the top of the voxel.
						float alpha = ((float)y - minIndex) / maxIndex;
						float nextAlpha = ((float)(y + 1) - minIndex) / maxIndex;

						Color c1, c2;

						var colorApplicaiton = shadeColor;

						float colorFactor = 0;

						if (shadeMode == VoxelShader.VORTEX)
						{
							//Make shading circlular
							colorFactor = 1 - Mathf.Clamp01((currentMagnitude - innerRadius) / (outerRadius - innerRadius));
							// colorFactor is 1 within innerRadius and falls linearly to 0 at
							// outerRadius.
							colorApplicaiton *= colorFactor;

							c1 = Color.Lerp(lowerCol, upperCol, alpha) * vortexColor + colorApplicaiton;
							c2 = Color.Lerp(lowerCol, upperCol, nextAlpha) * vortexColor + colorApplicaiton;
						}
						else
						{
							c1 = Color32.Lerp(lowerCol, upperCol, alpha);
							c2 = Color32.Lerp(lowerCol, upperCol, nextAlpha);
						}
									
						// - Z face

						vertices.Add(index + p1);
						vertices.Add(index + p0);
						vertices.Add(index + p5);
						vertices.Add(index + p4);

						// The tangent holds the corner's offset from the voxel center.
						normals.Add(new Vector4(p1.x, p1.y, p1.z));
						normals.Add(new Vector4(p0.x, p0.y, p0.z));
						normals.Add(new Vector4(p5.x, p5.y, p5.z));
						normals.Add(new Vector4(p4.x, p4.y, p4.z));

						uvs.Add(new Vector2(0.0f, 0.0f));
						uvs.Add(new Vector2(0.0f, 0.0f));
						uvs.Add(new Vector2(0.0f, 0.0f));
						uvs.Add(new Vector2(0.0f, 0.0f));

						// Upper corners get c2 and lower corners c1, giving a gradient inside the
						// voxel.
						colors.Add(c2);
						colors.Add(c2);
						colors.Add(c1);
						colors.Add(c1);

						triangles.Add(offset + 2);
						triangles.Add(offset + 1);
						triangles.Add(offset);
						triangles.Add(offset + 3);
						triangles.Add(offset + 1);
						triangles.Add(offset + 2);
						offset += 4;

						// + Z face

						vertices.Add(index + p3);
						vertices.Add(index + p2);
						vertices.Add(index + p7);
						vertices.Add(index + p6);

						normals.Add(new Vector4(p3.x, p3.y, p3.z));
						normals.Add(new Vector4(p2.x, p2.y, p2.z));
						normals.Add(new Vector4(p7.x, p7.y, p7.z));
						normals.Add(new Vector4(p6.x, p6.y, p6.z));

						uvs.Add(new Vector2(0.0f, 0.0f));
						uvs.Add(new Vector2(0.0f, 0.0f));
						uvs.Add(new Vector2(0.0f, 0.0f));
						uvs.Add(new Vector2(0.0f, 0.0f));

						colors.Add(c2);
						colors.Add(c2);
						colors.Add(c1);
						colors.Add(c1);

						triangles.Add(offset + 3);
						triangles.Add(offset + 0);
						triangles.Add(offset + 1);
						triangles.Add(offset + 2);
						triangles.Add(offset + 0);
						triangles.Add(offset + 3);
						offset += 4;

						// + Y face

						vertices.Add(index + p0);
						vertices.Add(index + p2);
						vertices.Add(index + p1);
						vertices.Add(index + p3);

						normals.Add(new Vector4(p0.x, p0.y, p0.z));
						normals.Add(new Vector4(p2.x, p2.y, p2.z));
						normals.Add(new Vector4(p1.x, p1.y, p1.z));
						normals.Add(new Vector4(p3.x, p3.y, p3.z));

						uvs.Add(uv1);
						uvs.Add(uv0);
						uvs.Add(uv3);
						uvs.Add(uv2);

						if (shadeMode != VoxelShader.VORTEX)
						{
							// Same checkerboard as the top faces in InitMesh.
							if (((x % 2 == 0) ^ FlipSurfaceColor && (z % 2 == 0)) || ((x % 2 == 1) ^ FlipSurfaceColor && (z % 2 == 1)))
							{
								colors.Add(lightSurface);
								colors.Add(lightSurface);
								colors.Add(lightSurface);
								colors.Add(lightSurface);
							}
							else
							{
								colors.Add(darkSurface);
								colors.Add(darkSurface);
								colors.Add(darkSurface);
								colors.Add(darkSurface);
							}
						}
						else
						{
							Color temp;

							if (((x % 2 == 0) ^ FlipSurfaceColor && (z % 2 == 0)) || ((x % 2 == 1) ^ FlipSurfaceColor && (z % 2 == 1)))
							{
								temp = vortexColor * lightSurface + colorApplicaiton;
							}
							else
							{
								temp = vortexColor * darkSurface + colorApplicaiton;
							}

							colors.Add(temp);
							colors.Add(temp);
							colors.Add(temp);
							colors.Add(temp);
						}

						triangles.Add(offset);
						triangles.Add(offset + 1);
						triangles.Add(offset + 2);
						triangles.Add(offset + 1);
						triangles.Add(offset + 3);
						triangles.Add(offset + 2);
						offset += 4;

						// + X face

						vertices.Add(index + p7);
						vertices.Add(index + p1);
						vertices.Add(index + p3);
						vertices.Add(index + p5);

						normals.Add(new Vector4(p7.x, p7.y, p7.z));
						normals.Add(new Vector4(p1.x, p1.y, p1.z));
						normals.Add(new Vector4(p3.x, p3.y, p3.z));
						normals.Add(new Vector4(p5.x, p5.y, p5.z));

						uvs.Add(new Vector2(0.0f, 0.0f));
						uvs.Add(new Vector2(0.0f, 0.0f));
						uvs.Add(new Vector2(0.0f, 0.0f));
						uvs.Add(new Vector2(0.0f, 0.0f));

						colors.Add(c1);
						colors.Add(c2);
						colors.Add(c2);
						colors.Add(c1);

						triangles.Add(offset);
						triangles.Add(offset + 1);
						triangles.Add(offset + 2);
						triangles.Add(offset + 3);
						triangles.Add(offset + 1);
						triangles.Add(offset);
						offset += 4;

						// - X face

						vertices.Add(index + p4);
						vertices.Add(index + p2);
						vertices.Add(index + p0);
						vertices.Add(index + p6);

						normals.Add(new Vector4(p4.x, p4.y, p4.z));
						normals.Add(new Vector4(p2.x, p2.y, p2.z));
						normals.Add(new Vector4(p0.x, p0.y, p0.z));
						normals.Add(new Vector4(p6.x, p6.y, p6.z));

						uvs.Add(new Vector2(0.0f, 0.0f));
						uvs.Add(new Vector2(0.0f, 0.0f));
						uvs.Add(new Vector2(0.0f, 0.0f));
						uvs.Add(new Vector2(0.0f, 0.0f));

						colors.Add(c1);
						colors.Add(c2);
						colors.Add(c2);
						colors.Add(c1);

						triangles.Add(offset);
						triangles.Add(offset + 1);
						triangles.Add(offset + 2);
						triangles.Add(offset + 3);
						triangles.Add(offset + 1);
						triangles.Add(offset);
						offset += 4;

						// - Y face

						vertices.Add(index + p7);
						vertices.Add(index + p4);
						vertices.Add(index + p5);
						vertices.Add(index + p6);

						normals.Add(new Vector4(p7.x, p7.y, p7.z));
						normals.Add(new Vector4(p4.x, p4.y, p4.z));
						normals.Add(new Vector4(p5.x, p5.y, p5.z));
						normals.Add(new Vector4(p6.x, p6.y, p6.z));

						uvs.Add(new Vector2(0.0f, 0.0f));
						uvs.Add(new Vector2(0.0f, 0.0f));
						uvs.Add(new Vector2(0.0f, 0.0f));
						uvs.Add(new Vector2(0.0f, 0.0f));

						colors.Add(c1);
						colors.Add(c1);
						colors.Add(c1);
						colors.Add(c1);

						triangles.Add(offset);
						triangles.Add(offset + 1);
						triangles.Add(offset + 2);
						triangles.Add(offset + 3);
						triangles.Add(offset + 1);
						triangles.Add(offset);
						offset += 4;

						// 6 faces of 4 vertices give 24 uv2 entries, keeping uv2 aligned with
						// vertices.
						for(uint i=0; i < numVertices*6; ++i)
							ambientOcclusionuvs.Add(new Vector2(currentMagnitude, angle));
					}
					index.x++;
				}
				index.y++;
			}
			index.z++;
		}

		// With no solid voxels these guards leave the cleared mesh empty.
		if (vertices.Count != 0)
		{
			mesh.vertices = vertices.ToArray();
		}

		if (uvs.Count != 0)
		{
			mesh.uv = uvs.ToArray();
		}

		if (ambientOcclusionuvs.Count != 0)
		{
			mesh.uv2 = ambientOcclusionuvs.ToArray();
		}

		if (normals.Count != 0)
		{
			mesh.tangents = normals.ToArray();
		}

		if (colors.Count > 0)
		{
			mesh.colors32 = colors.ToArray();
		}

		if (triangles.Count != 0)
		{
			mesh.triangles = triangles.ToArray();
		}

		if (!Application.isEditor)
		{
			mesh.Optimize();
		}
		mesh.RecalculateNormals();
	}

    /// <summary>
    /// Initializes the build mesh vertices of the faces between solid and empty cells.
    /// UV mapping is done accoring to the neighbor cells. Maps a tile which corresponds with the neighbors bitindex.
    /// Also a gradient effect is applied to the cells color vertices.
    /// </summary>
    void InitMesh()
    {
        mesh.Clear();

        var vertices = new List<Vector3>();
        var uvs = new List<Vector2>();
        var ambientOcclusionuvs = new List<Vector2>();
        var triangles = new List<int>();
        var colors = new List<Color32>();

        var outlineVertices = new List<Vector3>();
        var outlineTriangles = new List<int>();

        int numVertices = 4;

        // Without a LevelConstants object the gradient runs over rows 0 to 4 of this chunk.
        int maxIndex = 4;
        int minIndex = 0;

        Vector3I dimensions = new Vector3I(Width, Height, Depth);

        GameObject levelSettings = GameObject.FindWithTag("LevelSettings");
        if(levelSettings != null)
        {
            LevelConstants levelConstants = levelSettings.GetComponent<LevelConstants>();
            if(levelConstants != null)
            {
				// yPos is taken from position and Height only, as the world y of the chunk's lower
				// face. minIndex and maxIndex turn the level's lower and upper color heights into
				// rows of this chunk. Example: a chunk at y=5 with height 10 gives yPos 0. With
				// positions 2 and 12, minIndex is 2, maxIndex is 10, and row 7 gets alpha 0.5.
				float yPos = transform.position.y - (voxelData.Height / 2.0f);

                minIndex = levelConstants.VoxelLowerColorPosition - Mathf.CeilToInt(yPos);
                maxIndex = levelConstants.VoxelUpperColorPosition - Mathf.CeilToInt(yPos) - minIndex;
            }
        }

        //Counter clockwise order or clockwise when inverted!

        Vector2 uv0 = new Vector2(0, 1);
        Vector2 uv1 = new Vector2(1, 1);
        Vector2 uv2 = new Vector2(0, 0);
        Vector2 uv3 = new Vector2(1, 0);

        float textureOffsetHorizontal = 0.0018382353f;
        // ao0 to ao3 are the corners of one 1/16 tile, inset by textureOffsetHorizontal on each
        // side so sampling stays inside the tile.
        Vector2 ao0 = new Vector2(textureOffsetHorizontal, 1.0f / 16.0f - 2.0f * textureOffsetHorizontal);
        Vector2 ao2 = new Vector2(1.0f / 16.0f - 2.0f * textureOffsetHorizontal, 1.0f / 16.0f - 2.0f * textureOffsetHorizontal);
        Vector2 ao1 = new Vector2(1.0f / 16.0f - 2.0f * textureOffsetHorizontal, textureOffsetHorizontal);
        Vector2 ao3 = new Vector2(textureOffsetHorizontal, textureOffsetHorizontal);

        int indexOffset = 0;
        int outlineIndexOffset = 0;
        bool outlineRowState = false;

        Vector3 index = new Vector3();

        // 3 possible orientations of the cube.
        for (uint i = 0; i < 3; i++)
        {
            Vector3I normal = new Vector3I();
            normal[i] = 1;

            // v and w are the two axes of the face plane, taken cyclically after i. i=0 gives v=y,
            // w=z; i=1 gives v=z, w=x; i=2 gives v=x, w=y.
            uint v = (i + 1) % 3;
            uint w = (i + 2) % 3;

            // index is the lower corner of the current face. Along i it starts on the chunk's
            // lower boundary plane and moves one unit per layer.
            index[(int)i] = -(dimensions[i] / 2.0f);

            Vector3 Normal = new Vector3();
            Vector3 BiNormal = new Vector3();
            Vector3 Cross = new Vector3();

            // A quad spans one cell. Its corners are index, index+Normal (one step in v),
            // index+BiNormal (one step in w) and index+Cross (both).
            Normal[(int)v] = 1;
            BiNormal[(int)w] = 1;
            Cross[(int)w] = 1;
            Cross[(int)v] = 1;

            var voxelPosition = new Vector3I();
            // Starting at -1 tests the plane below the first layer, where only the cell at layer 0
            // is read. On the last layer only the lower cell is read, so both outer boundaries get
            // faces.
            voxelPosition[i] = -1;
            while (voxelPosition[i] < dimensions[i])
            {
                bool firstCondition, secondCondition;

                index[(int)w] = -(dimensions[w] / 2.0f);
                // Column runs along w are kept per v position and are reallocated for every layer,
                // so no run carries from one plane into the next.
                int[] outlineProgressArr = new int[dimensions[v]];
                bool[] outlineStateArray = new bool[dimensions[v]];
                int[] outlineOppositeProgressArr = new int[dimensions[v]];

                voxelPosition[w] = 0;
                while (voxelPosition[w] < dimensions[w])
                {
                    index[(int)v] = -(dimensions[v] / 2.0f);
                    int currentRowLength = 0;
                    int currentRowOutlineLength = 0;

                    voxelPosition[v] = 0;
                    while (voxelPosition[v] < dimensions[v])
                    {
                        firstCondition = false;
                        secondCondition = false;

                        // firstCondition is the cell below the plane along i and secondCondition
                        // the cell above. A face is emitted only where exactly one of them is
                        // solid.
                        if (voxelPosition[i] >= 0)
                            firstCondition = (voxelData[(uint)voxelPosition.x, (uint)voxelPosition.y, (uint)voxelPosition.z] == BlockType.SOLID);

                        if (voxelPosition[i] < dimensions[i] - 1)
                            secondCondition = (voxelData[(uint)(voxelPosition.x + normal.x), (uint)(voxelPosition.y + normal.y), (uint)(voxelPosition.z + normal.z)] == BlockType.SOLID);

                        // No face here, so every pending run that reached the previous cell is
                        // closed before moving on.
                        if (firstCondition == secondCondition)
                        {
                            if(createOutline)
                            {
                                if(currentRowLength > 0)
                                {
                                    Vector3 downwardsPosition = index;
                                    downwardsPosition[(int)v] -= 1;
                                    FinishOutlineRow(downwardsPosition, v, w, 1, ref currentRowLength, outlineVertices, outlineTriangles, ref outlineIndexOffset, outlineRowState);
                                }
                                if(currentRowOutlineLength > 0)
                                {
                                    Vector3 upwardsPosition = index;
                                    upwardsPosition[(int)v] -= 1;
                                    FinishOutlineRow(upwardsPosition, v, w, 0, ref currentRowOutlineLength, outlineVertices, outlineTriangles, ref outlineIndexOffset, outlineRowState);
                                }
                                if(outlineProgressArr[voxelPosition[v]] > 0)
                                {
                                    Vector3 rightPosition = index;
                                    rightPosition[(int)w] -= 1;
                                    FinishOutlineRow(rightPosition, v, w, 2, ref outlineProgressArr[voxelPosition[v]], outlineVertices, outlineTriangles, ref outlineIndexOffset, outlineStateArray[voxelPosition[v]]);
                                }
                                if(outlineOppositeProgressArr[voxelPosition[v]] > 0)
                                {
                                    Vector3 leftPosition = index;
                                    leftPosition[(int)w] -= 1;
                                    FinishOutlineRow(leftPosition, v, w, 3, ref outlineOppositeProgressArr[voxelPosition[v]], outlineVertices, outlineTriangles, ref outlineIndexOffset, outlineStateArray[voxelPosition[v]]);
                                }
                            }

                            index[(int)v]++;
                        }
                        else
                        {
                            vertices.Add(index + Cross);
                            vertices.Add(index + BiNormal);
                            vertices.Add(index + Normal);
                            vertices.Add(index);

                            // Only upward faces, whose solid cell lies below, get the tile uvs.
                            // BACKGROUND and all other faces get zero uvs.
                            if(i == 1 && firstCondition && shadeMode != VoxelShader.BACKGROUND)
                            {
                                uvs.Add(uv1);
                                uvs.Add(uv0);
                                uvs.Add(uv3);
                                uvs.Add(uv2);
                            }
                            else
                            {
                                uvs.Add(new Vector2(0.0f, 0.0f));
                                uvs.Add(new Vector2(0.0f, 0.0f));
                                uvs.Add(new Vector2(0.0f, 0.0f));
                                uvs.Add(new Vector2(0.0f, 0.0f));
                            }

                            if (createOutline)
                            {
                                //- v
                                Index3 outlineStopCheck = new Index3((uint)voxelPosition.x, (uint)voxelPosition.y, (uint)voxelPosition.z);
                                // outlineStopCheck starts on the solid cell of this face, and dir
                                // points from it toward the empty side along i.
                                int dir = 1;
                                if (secondCondition)
                                {
                                    outlineStopCheck[i]++;
                                    dir = -1;
                                }

                                // The -v edge of this face is an outline edge when the solid-side
                                // neighbor is empty or outside the grid (an outer edge), or when
                                // the empty-side cell beside it is solid (an inner corner). A flat
                                // continuation gives false. Decrementing a zero uint wraps to
                                // uint.MaxValue, which IndexIsValid rejects.
                                outlineStopCheck[v]--;
                                bool outlineStopCondition;
                                if (IndexIsValid(outlineStopCheck))
                                {
                                    outlineStopCondition = !(voxelData[outlineStopCheck.x, outlineStopCheck.y, outlineStopCheck.z] == BlockType.SOLID);
                                    if(!outlineStopCondition)
                                    {
                                        outlineStopCheck[i] = (uint)(outlineStopCheck[i] + dir);
                                        if(IndexIsValid(outlineStopCheck))
                                        {
                                            outlineStopCondition = voxelData[outlineStopCheck.x, outlineStopCheck.y, outlineStopCheck.z] == BlockType.SOLID;
                                        }
                                    }
                                }
                                else
                                {
                                    outlineStopCondition = true;
                                }

                                // A column run along w is closed when the face flips orientation,
                                // when the edge stops, or on the last row. If the edge still
                                // continues on the last row, this cell is counted first, so the
                                // strip ends here instead of one row back.
                                if (firstCondition != outlineStateArray[voxelPosition[v]] || !outlineStopCondition || voxelPosition[w] == dimensions[w] - 1)
                                {
                                    Vector3 downwardsPosition = index;
                                    bool outlineState = outlineStateArray[voxelPosition[v]];
                                    if (voxelPosition[w] != dimensions[w] - 1 || !outlineStopCondition)
                                    {
                                        downwardsPosition[(int)w] -= 1;
                                    }
                                    else
                                    {
                                        outlineProgressArr[voxelPosition[v]]++;
                                        outlineState = firstCondition;
                                    }

                                    if (outlineProgressArr[voxelPosition[v]] > 0)
                                    {
                                        FinishOutlineRow(downwardsPosition, v, w, 2, ref outlineProgressArr[voxelPosition[v]], outlineVertices, outlineTriangles, ref outlineIndexOffset, outlineState);
                                    }
                                }
                                // The edge continues through this cell, so the cell extends the
                                // run.
                                if (outlineStopCondition)
                                {
                                    outlineProgressArr[voxelPosition[v]]++;
                                }

                                //- w
                                outlineStopCheck = new Index3((uint)voxelPosition.x, (uint)voxelPosition.y, (uint)voxelPosition.z);
                                dir = 1;
                                if (secondCondition)
                                {
                                    outlineStopCheck[i]++;
                                    dir = -1;
                                }

                                outlineStopCheck[w]--;
                                if (IndexIsValid(outlineStopCheck))
                                {
                                    outlineStopCondition = !(voxelData[outlineStopCheck.x, outlineStopCheck.y, outlineStopCheck.z] == BlockType.SOLID);
                                    if (!outlineStopCondition)
                                    {
                                        outlineStopCheck[i] = (uint)(outlineStopCheck[i] + dir);
                                        if (IndexIsValid(outlineStopCheck))
                                        {
                                            outlineStopCondition = (voxelData[outlineStopCheck.x, outlineStopCheck.y, outlineStopCheck.z] == BlockType.SOLID);
                                        }
                                    }
                                }
                                else
                                {
                                    outlineStopCondition = true;
                                }

                                // The same rules apply to runs along v on the -w edge.
                                // outlineRowState holds the orientation of the previous face in
                                // this row.
                                if(firstCondition != outlineRowState || !outlineStopCondition || voxelPosition[v] == dimensions[v] - 1)
                                {
                                    Vector3 rightPosition = index;
                                    bool outlineState = outlineRowState;
                                    if (voxelPosition[v] != dimensions[v] - 1 || !outlineStopCondition)
                                    {
                                        rightPosition[(int)v] -= 1;
                                    }
                                    else
                                    {
                                        currentRowLength++;
                                        outlineState = firstCondition;
                                    }
                                    
                                    if(currentRowLength > 0)
                                    {
                                        FinishOutlineRow(rightPosition, v, w, 1, ref currentRowLength, outlineVertices, outlineTriangles, ref outlineIndexOffset, outlineState);
                                    }
                                }
                                if (outlineStopCondition)
                                {
                                    currentRowLength++;
                                }

                                //+ v
                                outlineStopCheck = new Index3((uint)voxelPosition.x, (uint)voxelPosition.y, (uint)voxelPosition.z);
                                dir = 1;
                                if (secondCondition)
                                {
                                    outlineStopCheck[i]++;
                                    dir = -1;
                                }

                                outlineStopCheck[v]++;
                                if (IndexIsValid(outlineStopCheck))
                                {
                                    outlineStopCondition = !(voxelData[outlineStopCheck.x, outlineStopCheck.y, outlineStopCheck.z] == BlockType.SOLID);
                                    if (!outlineStopCondition)
                                    {
                                        outlineStopCheck[i] = (uint)(outlineStopCheck[i] + dir);
                                        if (IndexIsValid(outlineStopCheck))
                                        {
                                            outlineStopCondition = (voxelData[outlineStopCheck.x, outlineStopCheck.y, outlineStopCheck.z] == BlockType.SOLID);
                                        }
                                    }
                                }
                                else
                                {
                                    outlineStopCondition = true;
                                }

                                if (firstCondition != outlineStateArray[voxelPosition[v]] || !outlineStopCondition || voxelPosition[w] == dimensions[w] - 1)
                                {
                                    Vector3 upwardsPosition = index;
                                    bool outlineState = outlineStateArray[voxelPosition[v]];
                                    if (voxelPosition[w] != dimensions[w] - 1 || !outlineStopCondition)
                                    {
                                        upwardsPosition[(int)w] -= 1;
                                    }
                                    else
                                    {
                                        outlineOppositeProgressArr[voxelPosition[v]]++;
                                        outlineState = firstCondition;
                                    }
                                    
                                    if(outlineOppositeProgressArr[voxelPosition[v]] > 0)
                                    {
                                        FinishOutlineRow(upwardsPosition, v, w, 3, ref outlineOppositeProgressArr[voxelPosition[v]], outlineVertices, outlineTriangles, ref outlineIndexOffset, outlineState);
                                    }
                                }
                                if (outlineStopCondition)
                                {
                                    outlineOppositeProgressArr[voxelPosition[v]]++;
                                }

                                // This is stored after both column checks, so the next row
                                // compares against this face's orientation.
                                outlineStateArray[voxelPosition[v]] = firstCondition;

                                //+ w
                                outlineStopCheck = new Index3((uint)voxelPosition.x, (uint)voxelPosition.y, (uint)voxelPosition.z);
                                dir = 1;
                                if (secondCondition)
                                {
                                    outlineStopCheck[i]++;
                                    dir = -1;
                                }

                                outlineStopCheck[w]++;
                                if (IndexIsValid(outlineStopCheck))
                                {
                                    outlineStopCondition = !(voxelData[outlineStopCheck.x, outlineStopCheck.y, outlineStopCheck.z] == BlockType.SOLID);
                                    if (!outlineStopCondition)
                                    {
                                        outlineStopCheck[i] = (uint)(outlineStopCheck[i] + dir);
                                        if (IndexIsValid(outlineStopCheck))
                                        {
                                            outlineStopCondition = (voxelData[outlineStopCheck.x, outlineStopCheck.y, outlineStopCheck.z] == BlockType.SOLID);
                                        }
                                    }
                                }
                                else
                                {
                                    outlineStopCondition = true;
                                }

                                if (firstCondition != outlineRowState || !outlineStopCondition || voxelPosition[v] == dimensions[v] - 1)
                                {
                                    Vector3 leftPosition = index;
                                    bool outlineState = outlineRowState;
                                    if (voxelPosition[v] != dimensions[v] - 1 || !outlineStopCondition)
                                    {
                                        leftPosition[(int)v] -= 1;
                                    }
                                    else
                                    {
                                        currentRowOutlineLength++;
                                        outlineState = firstCondition;
                                    }

                                    if(currentRowOutlineLength > 0)
                                    {
                                        FinishOutlineRow(leftPosition, v, w, 0, ref currentRowOutlineLength, outlineVertices, outlineTriangles, ref outlineIndexOffset, outlineState);
                                    }
                                }
                                if (outlineStopCondition)
                                {
                                    currentRowOutlineLength++;
                                }

                                // The next cell in the row compares its orientation against this
                                // face.
                                outlineRowState = firstCondition;
                            }

                            if (useAmbientOcclusion)
                            {
                                //Cache AO mask for this cell
                                byte AOMask = 0x00;

                                //Get the AO mask of the cell's neighbors (8 cells)

                                //Upper
                                Index3 aoMaskCheck = new Index3((uint)voxelPosition.x, (uint)voxelPosition.y, (uint)voxelPosition.z);
                                // AO samples the ring of eight cells around this face on its empty
                                // side. firstCondition means the solid cell is below, so the ring
                                // is taken one layer up along i.
                                if (firstCondition)
                                    aoMaskCheck[i]++;
                                // Bits follow the ring's layout, with rows along w and columns
                                // along v. Row w-1 gives 0x01, 0x02, 0x04 for v-1, v, v+1. Row w
                                // gives 0x08 and 0x10 for v-1 and v+1. Row w+1 gives 0x20, 0x40,
                                // 0x80. Cells outside the grid count as empty.
                                aoMaskCheck[w]--;
                                aoMaskCheck[v]--;
                                if (IndexIsValid(aoMaskCheck))
                                    AOMask |= (voxelData[aoMaskCheck.x, aoMaskCheck.y, aoMaskCheck.z] == BlockType.SOLID) ? (byte)0x01 : (byte)0x00;

                                aoMaskCheck[v]++;
                                if (IndexIsValid(aoMaskCheck))
                                    AOMask |= (voxelData[aoMaskCheck.x, aoMaskCheck.y, aoMaskCheck.z] == BlockType.SOLID) ? (byte)0x02 : (byte)0x00;

                                aoMaskCheck[v]++;
                                if (IndexIsValid(aoMaskCheck))
                                    AOMask |= (voxelData[aoMaskCheck.x, aoMaskCheck.y, aoMaskCheck.z] == BlockType.SOLID) ? (byte)0x04 : (byte)0x00;

                                //Middle
                                aoMaskCheck[w]++;
                                aoMaskCheck[v]-=2;
                                if (IndexIsValid(aoMaskCheck))
                                    AOMask |= (voxelData[aoMaskCheck.x, aoMaskCheck.y, aoMaskCheck.z] == BlockType.SOLID) ? (byte)0x08 : (byte)0x00;

                                aoMaskCheck[v]+=2;
                                if (IndexIsValid(aoMaskCheck))
                                    AOMask |= (voxelData[aoMaskCheck.x, aoMaskCheck.y, aoMaskCheck.z] == BlockType.SOLID) ? (byte)0x10 : (byte)0x00;

                                //Lower
                                aoMaskCheck[w]++;
                                aoMaskCheck[v]-=2;
                                if (IndexIsValid(aoMaskCheck))
                                    AOMask |= (voxelData[aoMaskCheck.x, aoMaskCheck.y, aoMaskCheck.z] == BlockType.SOLID) ? (byte)0x20 : (byte)0x00;

                                aoMaskCheck[v]++;
                                if (IndexIsValid(aoMaskCheck))
                                    AOMask |= (voxelData[aoMaskCheck.x, aoMaskCheck.y, aoMaskCheck.z] == BlockType.SOLID) ? (byte)0x40 : (byte)0x00;

                                aoMaskCheck[v]++;
                                if (IndexIsValid(aoMaskCheck))
                                    AOMask |= (voxelData[aoMaskCheck.x, aoMaskCheck.y, aoMaskCheck.z] == BlockType.SOLID) ? (byte)0x80 : (byte)0x00;

                                //Extract vertical and horizontal bit masks
                                byte verticalAOMask = (byte)((AOMask & 0xF0) >> 4);
                                // The low nibble picks the column and the high nibble the row of a
                                // 16x16 tile atlas. A mask of 0x12 gives column 2, row 1, an
                                // offset of (0.125, 0.0625).
                                byte horizontalAOMask = (byte)(AOMask & 0x0F);

                                //Use AO mask to create uv mapping to correct ao mask image
                                Vector2 aoUVOffset = new Vector2(horizontalAOMask / 16.0f, verticalAOMask / 16.0f);

                                ambientOcclusionuvs.Add(aoUVOffset + ao2);
                                ambientOcclusionuvs.Add(aoUVOffset + ao0);
                                ambientOcclusionuvs.Add(aoUVOffset + ao1);
                                ambientOcclusionuvs.Add(aoUVOffset + ao3);
                            }

                            if(i == 1)
                            {
                                if (firstCondition)
                                {
                                    // Checkerboard on x and z. Without FlipSurfaceColor a top face
                                    // is light when x and z are both even or both odd: (2,4) is
                                    // light, (3,4) is dark. The flag swaps the pattern. BACKGROUND
                                    // top faces are always light.
                                    if (((voxelPosition[0] % 2 == 0) ^ FlipSurfaceColor && (voxelPosition[2] % 2 == 0)) || (((voxelPosition[0] % 2 == 1) ^ FlipSurfaceColor && (voxelPosition[2] % 2 == 1))
                                                                                                                          || shadeMode == VoxelShader.BACKGROUND))
                                    {
                                        colors.Add(lightSurface);
                                        colors.Add(lightSurface);
                                        colors.Add(lightSurface);
                                        colors.Add(lightSurface);
                                    }
                                    else
                                    {
                                        colors.Add(darkSurface);
                                        colors.Add(darkSurface);
                                        colors.Add(darkSurface);
                                        colors.Add(darkSurface);
                                    }
                                }
                                else
                                {
                                    // Downward faces take one flat gradient color for their row.
                                    float alpha = ((float) voxelPosition[1] - minIndex) / maxIndex;
                                    var col = Color32.Lerp(lowerCol, upperCol, alpha);
                                    colors.Add(col);
                                    colors.Add(col);
                                    colors.Add(col);
                                    colors.Add(col);
                                }
                            }
                            else
                            {
                                float alpha = ((float) voxelPosition[1] - minIndex) / maxIndex;
                                float nextAlpha = ((float) (voxelPosition[1] + 1) - minIndex) / maxIndex;

                                Color32 c1 = Color32.Lerp(lowerCol, upperCol, alpha);
                                Color32 c2 = Color32.Lerp(lowerCol, upperCol, nextAlpha);

                                // The upper row lands on different corners per axis. For i=0 (v=y)
                                // the Cross and Normal corners are at y+1; for i=2 (w=y) the Cross
                                // and BiNormal corners are. Hence the two color orders.
                                if(i == 0)
                                {
                                    colors.Add(c2);
                                    colors.Add(c1);
                                    colors.Add(c2);
                                    colors.Add(c1);
                                }
                                else
                                {
                                    colors.Add(c2);
                                    colors.Add(c2);
                                    colors.Add(c1);
                                    colors.Add(c1);
                                }

                            }

                            // The solid cell is on the upper side, so the face points toward -i
                            // and the winding is reversed.
                            if (secondCondition)
                            {
                                triangles.Add(indexOffset + 2);
                                triangles.Add(indexOffset + 1);
                                triangles.Add(indexOffset);
                                triangles.Add(indexOffset + 3);
                                triangles.Add(indexOffset + 1);
                                triangles.Add(indexOffset + 2);
                            }
                            else
                            {
                                triangles.Add(indexOffset);
                                triangles.Add(indexOffset + 1);
                                triangles.Add(indexOffset + 2);
                                triangles.Add(indexOffset + 2);
                                triangles.Add(indexOffset + 1);
                                triangles.Add(indexOffset + 3);
                            }
                            indexOffset += numVertices;

                            index[(int)v]++;
                        }
                        voxelPosition[v]++;
                    }

                    index[(int)w]++;
                    voxelPosition[w]++;
                }

                index[(int)i]++;
                voxelPosition[i]++;
            }
        }

        // Vertices are assigned before triangles so the indices are checked against the new vertex
        // count. The Clear above removes old triangles that could point past a shorter vertex
        // list.
        mesh.vertices = vertices.ToArray();
        mesh.uv = uvs.ToArray();
		mesh.uv2 = ambientOcclusionuvs.ToArray();
        mesh.colors32 = colors.ToArray();
        mesh.triangles = triangles.ToArray();

        if(createOutline)
        {
            outlineMesh.Clear();

            outlineMesh.vertices = outlineVertices.ToArray();
            outlineMesh.triangles = outlineTriangles.ToArray();
        }

        // Optimize is skipped in the editor, including play mode there.
        if(!Application.isEditor)
        {
            mesh.Optimize();
        }
        mesh.RecalculateNormals();
    }

    /// <summary>
    /// Emits one outline strip for a run of rowOutlineLength cells ending at cellPos, lying in the
    /// face plane. a and b are the v and w axes. side picks the cell edge: 0 is +b, 1 is -b, 2 is
    /// -a, 3 is +a. reverse flips the winding to match the face's orientation. The run is reset and
    /// startIndex advances by four.
    /// </summary>
    internal void FinishOutlineRow(Vector3 cellPos, uint a, uint b, int side, ref int rowOutlineLength, List<Vector3> outlineVertexList, List<int> outlineTriangleList, ref int startIndex, bool reverse)
    {
        // A run of n cells ending at cellPos reaches back n-1 cells. For side 1, a length of 3
        // ending at a=5 spans a from 3 to 6.
        float start = (Mathf.Abs(rowOutlineLength)-1);
        Vector3 v0 = cellPos;
        Vector3 v1 = cellPos;
        Vector3 v2 = new Vector3();
        Vector3 v3 = new Vector3();

        switch(side)
        {
            case 0:
            v0[(int)a]++;
            v0[(int)b]++;
            v1[(int)a] -= start;
            v1[(int)b]++;
            v2 = v1;
            // The inner edge is inset by outlineWidth across the strip and shortened by
            // outlineWidth at both ends, so strips that meet at a corner are mitred.
            v2[(int)a] += outlineWidth;
            v2[(int)b] -= outlineWidth;
            v3 = v0;
            v3[(int)a] -= outlineWidth;
            v3[(int)b] -= outlineWidth;
            break;

            case 1:
            v0[(int)a] -= start;
            v1[(int)a]++;
            v2 = v1;
            v2[(int)a] -= outlineWidth;
            v2[(int)b] += outlineWidth;
            v3 = v0;
            v3[(int)a] += outlineWidth;
            v3[(int)b] += outlineWidth;
            break;

            case 2:
            v0[(int)b]++;
            v1[(int)b] -= start;
            v2 = v1;
            v2[(int)a] += outlineWidth;
            v2[(int)b] += outlineWidth;
            v3 = v0;
            v3[(int)a] += outlineWidth;
            v3[(int)b] -= outlineWidth;
            break;

            case 3:
            v1[(int)a]++;
            v1[(int)b]++;
            v0[(int)a]++;
            v0[(int)b] -= start;
            v2 = v1;
            v2[(int)a] -= outlineWidth;
            v2[(int)b] -= outlineWidth;
            v3 = v0;
            v3[(int)a] -= outlineWidth;
            v3[(int)b] += outlineWidth;
            break;
        }

        outlineVertexList.Add(v1);
        outlineVertexList.Add(v0);
        outlineVertexList.Add(v3);
        outlineVertexList.Add(v2);

        if(!reverse)
        {
            outlineTriangleList.Add(startIndex);
            outlineTriangleList.Add(startIndex + 1);
            outlineTriangleList.Add(startIndex + 2);
            outlineTriangleList.Add(startIndex + 2);
            outlineTriangleList.Add(startIndex + 3);
            outlineTriangleList.Add(startIndex);
        }
        else
        {
            outlineTriangleList.Add(startIndex + 2);
            outlineTriangleList.Add(startIndex + 1);
            outlineTriangleList.Add(startIndex);
            outlineTriangleList.Add(startIndex);
            outlineTriangleList.Add(startIndex + 3);
            outlineTriangleList.Add(startIndex + 2);
        }
        startIndex += 4;
        rowOutlineLength = 0;
    }

    /// <summary>
    /// Retrieves the alpha channel from the outline material
    /// </summary>
    /// <returns>The alpha channel</returns>
	public float GetOutlineAlpha()
	{
		if (outlineChild != null)
		{
			var render = outlineChild.GetComponent<MeshRenderer>();
			return render.material.color.a;
		}
        return 0.0f;
	}

    /// <summary>
    /// Fades the outline
    /// </summary>
    /// <param name="alpha">The new alpha channel</param>
	public void FadeOutline(float alpha)
	{
		if (outlineChild != null)
		{
			// Zero or lower alpha hides the child instead of drawing it transparent.
			if (alpha <= 0.0f)
			{
				outlineChild.SetActive(false);
			}
			else
			{
				if(!outlineChild.activeSelf)
				{
					outlineChild.SetActive(true);
				}


				var render = outlineChild.GetComponent<MeshRenderer>();

				var col = render.material.color;
				col.a = alpha;
                // Accessing .material gives this outline its own copy on first use.
                render.material.color = col;
			}
		}
	}

    /// <summary>
    /// Sets the outline color
    /// </summary>
    /// <param name="col">The new color of the outline</param>
	public void SetOutlineColor(Color col)
	{
		if (outlineChild != null)
		{
			if (col.a <= 0.0f)
			{
				outlineChild.SetActive(false);
			}
			else
			{
				if(!outlineChild.activeSelf) 
				{
					outlineChild.SetActive(true);
				}

				var render = outlineChild.GetComponent<MeshRenderer>();
				render.material.color = col;
			}
		}
	}

    /// <summary>
    /// Resizes this chunk and moves it to keep its bound right (as if it were an actual box)
    /// </summary>
    /// <param name="newWidth">The new width</param>
    /// <param name="newHeight">The new height</param>
    /// <param name="newDepth">The new depth</param>
	public void Resize(uint newWidth, uint newHeight, uint newDepth)
	{
		// The position is computed first because GetNewPosition reads the old Width, Height and
		// Depth.
		transform.position = GetNewPosition(newWidth, newHeight, newDepth);

		voxelData.Resize(newWidth, newHeight, newDepth);
		RasterOffset = new Vector3((voxelData.Width + 1) % 2, (voxelData.Height + 1) % 2, (voxelData.Depth + 1) % 2) * 0.5f;

		// bounds must follow the new size, since Raycast tests against it.
		bounds = new Bounds(new Vector3(voxelData.Width/2.0f, voxelData.Height / 2.0f, voxelData.Depth / 2.0f), new Vector3(voxelData.Width, voxelData.Height, voxelData.Depth));
		RefreshMesh();
	}

    public void SetVoxel(Index3 index, BlockType value)
    {
        SetVoxel(index.x, index.y, index.z, value);
    }

    public void SetVoxel(uint x, uint y, uint z, BlockType value)
    {
        BlockType oldValue = voxelData[x, y, z];
        // An unchanged value skips the rebuild. Every change rebuilds the whole mesh, so many
        // edits cost one full rebuild each.
        if (value != oldValue)
        {
            voxelData[x, y, z] = value;

            RefreshMesh();
        }
    }

    public BlockType GetVoxel(uint x, uint y, uint z)
    {
        return voxelData[x, y, z];
    }

    public BlockType GetVoxel(Index3 index)
    {
        return voxelData[index.x, index.y, index.z];
    }

    public bool Raycast(Ray ray)
    {
        VoxelRaycastHit inf;
        return Raycast(ray, out inf, float.PositiveInfinity);
    }

    /// <summary>
    /// Walks the voxels along the ray through this chunk and reports the first one hit. With
    /// hitOnlySolid, only SOLID cells count and hits at a distance of 0 or less are passed over.
    /// Otherwise any non-EMPTY cell ends the walk. maxDistance and the reported distance are in
    /// world units.
    /// </summary>
    public bool Raycast(Ray ray, out VoxelRaycastHit hitInf, float maxDistance = float.PositiveInfinity, bool hitOnlySolid = true)
    {
        hitInf = new VoxelRaycastHit();

        //Transform into voxel space : for the direction we need inverse transform direction so that parents of chunk are accounted for.
        Vector3 direction = transform.InverseTransformDirection(ray.direction);

        // InverseTransformDirection removes rotation but not scale, while origin below is in
        // scaled local units.
        Vector3 scale = transform.lossyScale;

        //Inverse transform point to get into local space (i.e. [0,0,0] is lower left corner instead of at the center
        Vector3 origin = transform.InverseTransformPoint(ray.origin);
        // Shifted so voxel (0,0,0) spans [0,1) on each axis, the same frame as bounds.
        origin.x += voxelData.Width / 2.0f;
        origin.y += voxelData.Height / 2.0f;
        origin.z += voxelData.Depth / 2.0f;

        //Sign only returns -1, 0, 1
        int stepX = Math.Sign(direction.x);
        int stepY = Math.Sign(direction.y);
        int stepZ = Math.Sign(direction.z);

        //No direction means no raycast, so we return immediatly
        if (stepX == 0 && stepY == 0 && stepZ == 0)
            return false;

        Vector3 hitPoint;

        //If the origin is outside the cube, we intersect with the surface of the cube to get a new origin (or none if the ray is not intersecting the surface)
        if (bounds.Contains(origin))
        {
            hitPoint = origin;
        }
        else
        {
            float boundDistance;
            // boundDistance is in local units. Scaling the offset by lossyScale turns it into a
            // world length for the maxDistance test.
            if (!bounds.IntersectRay(new Ray(origin, direction), out boundDistance) || Vector3.Scale(boundDistance * direction, scale).magnitude > maxDistance)
            {
                return false;
            }
            hitPoint = origin + boundDistance * direction;
        }

        //Because the floating point hit location should snap to either the next integer number or the lower number, we just floor the calculated point.
        Vector3I hitLocation = new Vector3I((int) hitPoint.x, (int) hitPoint.y, (int) hitPoint.z);

        //Sometimes floating point precision failes, so we simply clamp the endpoints to always be inside the cube
        if (hitLocation.x < 0)
            hitLocation.x = 0;
        else if (hitLocation.x >= voxelData.Width)
            hitLocation.x = voxelData.Width - 1;

        if (hitLocation.y < 0)
            hitLocation.y = 0;
        else if (hitLocation.y >= voxelData.Height)
            hitLocation.y = voxelData.Height - 1;

        if (hitLocation.z < 0)
            hitLocation.z = 0;
        else if (hitLocation.z >= voxelData.Depth)
            hitLocation.z = voxelData.Depth - 1;

        //Because bresenham changes the current raster position we store the cube coordinates in separate variables.
        //Also because the hit location might be exactly on the cubes edge we need to calculate cubeX, cubeY, cubeZ 
        int cubeX = hitLocation.x;
        int cubeY = hitLocation.y;
        int cubeZ = hitLocation.z;

        // min is the next grid plane crossed on each axis: the cell's upper face when stepping up,
        // its lower face otherwise.
        Vector3I min = new Vector3I(cubeX + (stepX > 0 ? 1 : 0), cubeY + (stepY > 0 ? 1 : 0), cubeZ + (stepZ > 0 ? 1 : 0));

        //Compute next  intersections
        Vector3 tMax = new Vector3((min.x - origin.x) / direction.x, (min.y - origin.y) / direction.y, (min.z - origin.z) / direction.z);
        // tMax is the ray parameter at those planes. Origin.x 2.3 and direction.x 0.5 in cell 2
        // give tMax.x 1.4 and tDelta.x 2. A zero direction component yields NaN or infinity, which
        // is forced to +infinity so that axis is never chosen.
        if (float.IsNaN(tMax.x) || float.IsNegativeInfinity(tMax.x))
            tMax.x = float.PositiveInfinity;
        if (float.IsNaN(tMax.y) || float.IsNegativeInfinity(tMax.y))
            tMax.y = float.PositiveInfinity;
        if (float.IsNaN(tMax.z) || float.IsNegativeInfinity(tMax.z))
            tMax.z = float.PositiveInfinity;

        Vector3 tDelta = new Vector3((stepX) / direction.x, (stepY) / direction.y, (stepZ) / direction.z);
        if (float.IsNaN(tDelta.x) || float.IsNegativeInfinity(tDelta.x))
            tDelta.x = float.PositiveInfinity;
        if (float.IsNaN(tDelta.y) || float.IsNegativeInfinity(tDelta.y))
            tDelta.y = float.PositiveInfinity;
        if (float.IsNaN(tDelta.z) || float.IsNegativeInfinity(tDelta.z))
            tDelta.z = float.PositiveInfinity;

        // Walk through the stepped grid.
        bool hit = false;
        while (true)
        {
            // The walk ends once it leaves the grid.
            if (cubeX < 0 || cubeX >= voxelData.Width || cubeY < 0 || cubeY >= voxelData.Height || cubeZ < 0 || cubeZ >= voxelData.Depth)
            {
                break;
            }
            if (hitOnlySolid)
            {
                if (GetVoxel((uint) cubeX, (uint) cubeY, (uint) cubeZ) == BlockType.SOLID)
                {
                    hitInf.voxel = new Index3((uint) cubeX, (uint) cubeY, (uint) cubeZ);
                    hitInf.chunk = this;

                    //We know the exact voxel that has been hit so we compute the distance to the origin in world space.
                    //Because it is easily done by using bounds we do it that way.
                    Bounds voxelBounds = new Bounds(GetWorldPosition(hitInf.voxel), scale);
                    // The distance is measured from the world ray to a world-aligned box of
                    // lossyScale size around the voxel center.
                    voxelBounds.IntersectRay(ray, out hitInf.distance);
                    if (hitInf.distance > 0)
                    {
                        //Direction is in world space so we do not need to transform it here anymore
                        if (hitInf.distance <= maxDistance)
                        {
                            return true;
                        }

                        return false;
                    }
                }
            }
            else
            {
                if (GetVoxel((uint)cubeX, (uint)cubeY, (uint)cubeZ) != BlockType.EMPTY)
                {
                    hit = true;
                    break;
                }
            }

            //Advance to the next hit checkpoint
            if (tMax.x < tMax.y && tMax.x < tMax.z)
            {
                // Steps along the axis with the nearest plane. On ties y wins over x, and z wins
                // over both.
                cubeX += stepX;
                tMax.x += tDelta.x;
            }
            else if (tMax.y < tMax.z)
            {
                cubeY += stepY;
                tMax.y += tDelta.y;
            }
            else
            {
                cubeZ += stepZ;
                tMax.z += tDelta.z;
            }
        }

        if (hit)
        {
            //We know the exact voxel that has been hit so we compute the distance to the origin in world space.
            //Because it is easily done by using bounds we do it that way.
            hitInf.voxel = new Index3((uint) cubeX, (uint) cubeY, (uint) cubeZ);

            hitInf.chunk = this;
            Bounds voxelBounds = new Bounds(GetWorldPosition(hitInf.voxel), scale);
            voxelBounds.IntersectRay(ray, out hitInf.distance);
            // In this mode a distance of zero or less is accepted.
            if (hitInf.distance <= maxDistance)
            {
                return true;
            }

            return false;
        }
        return false;
    }

	/// <summary>
	/// Returns the Local Position of the specified index. (Where (0,0,0) is the center of the chunk) The position is relative
	/// to the voxel.
	/// </summary>
	/// <param name="index">The voxel to get the position from (centered)</param>
	/// <returns>The voxelspace position of the voxel</returns>
    public Vector3 GetLocalPosition(Index3 index)
    {
		// Width 10 puts x=0 at -4.5 and x=9 at 4.5; width 9 puts x=0 at -4.
		return new Vector3(index.x - voxelData.Width / 2.0f + 0.5f, index.y - voxelData.Height / 2.0f + 0.5f, index.z - voxelData.Depth / 2.0f + 0.5f);
    }

	/// <summary>
	/// Returns the Local Position at the specific coordinates. (Where (0,0,0) is the center of the chunk) The position is relative
	/// to the voxel.
	/// </summary>
	/// <param name="x">The x coordinate of the voxel to get the position from (centered)</param>
	/// <param name="y">The y coordinate of the voxel to get the position from (centered)</param>
	/// <param name="z">The z coordinate of the voxel to get the position from (centered)</param>
	/// <returns></returns>
    public Vector3 GetLocalPosition(uint x, uint y, uint z)
    {
        return new Vector3( x - voxelData.Width / 2.0f + 0.5f, y - voxelData.Height / 2.0f + 0.5f, z - voxelData.Depth / 2.0f + 0.5f);
    }

	/// <summary>
	/// Returns the World Position of the specified voxel.The position is relative
	/// to the voxel.
	/// </summary>
	/// <param name="index">The chunkspace voxel to get the position from (centered)</param>
	/// <returns>The worldspace position of the voxel</returns>
    public Vector3 GetWorldPosition(Index3 index)
    {
		var pos = new Vector3(index.x - voxelData.Width / 2.0f + 0.5f, index.y - voxelData.Height / 2.0f + 0.5f, index.z - voxelData.Depth / 2.0f + 0.5f);
        pos = transform.TransformPoint(pos);
        return pos;
    }

	/// <summary>
	/// Returns the World Position at the specific coordinates. (Where (0,0,0) is the center of the chunk) The position is relative
	/// to the voxel.
	/// </summary>
	/// <param name="x">The x coordinate of the voxel to get the position from (centered)</param>
	/// <param name="y">The y coordinate of the voxel to get the position from (centered)</param>
	/// <param name="z">The z coordinate of the voxel to get the position from (centered)</param>
	/// <returns></returns>
    public Vector3 GetWorldPosition(uint x, uint y, uint z)
    {
		var pos = new Vector3(x - voxelData.Width / 2.0f + 0.5f, y - voxelData.Height / 2.0f + 0.5f, z - voxelData.Depth / 2.0f + 0.5f);
        pos = transform.TransformPoint(pos);
        return pos;
    }

    public Index3 GetIndexFromLocalPosition(Vector3 pos)
    {
        var index = new Index3();
        // The inverse of GetLocalPosition for points inside the chunk: -4.5 + 5 = 0.5, truncated
        // to 0.
        index.x = (uint) (pos.x + voxelData.Width / 2.0f);
        index.y = (uint) (pos.y + voxelData.Height / 2.0f);
        index.z = (uint) (pos.z + voxelData.Depth / 2.0f);

        return index;
    }

    public Vector3 GetVoxelSpacePositionFromLocal(Vector3 pos)
    {
        // Voxel centers land on whole numbers: -4.5 with width 10 gives 0.
        return new Vector3(pos.x + voxelData.Width / 2.0f - 0.5f, pos.y + voxelData.Height / 2.0f - 0.5f, pos.z + voxelData.Depth / 2.0f - 0.5f);
    }

    public bool IndexIsValid(Index3 i)
    {
        // uint and int are compared as long, so wrapped and invalidated indices fail.
        return (i.x < voxelData.Width && i.y < voxelData.Height && i.z < voxelData.Depth);
    }

    public Vector3 GetNewPosition(uint newWidth, uint newHeight, uint newDepth)
    {
		// uint minus int is computed as long, so shrinking gives a negative delta. RIGHT moves the
		// center by half the growth so the low face stays put, LEFT keeps the high face, and
		// MIDDLE keeps the center. Width 10 to 14 with RIGHT moves +2 voxels.
		var deltaX = (newWidth - Width) / 2.0f;
		var deltaY = (newHeight - Height) / 2.0f;
		var deltaZ = (newDepth - Depth) / 2.0f;

		switch (widthMode)
		{
			case ExpandMode.LEFT:
				deltaX = -deltaX;
				break;
			case ExpandMode.MIDDLE:
				deltaX = 0;
				break;
		}

		switch (heightMode)
		{
			case ExpandMode.LEFT:
				deltaY = -deltaY;
				break;
			case ExpandMode.MIDDLE:
				deltaY = 0;
				break;
		}

		switch (depthMode)
		{
			case ExpandMode.LEFT:
				deltaZ = -deltaZ;
				break;
			case ExpandMode.MIDDLE:
				deltaZ = 0;
				break;
		}

		var pos = transform.position;

		// scale so it works out
		deltaX *= transform.lossyScale.x;
		deltaY *= transform.lossyScale.y;
		deltaZ *= transform.lossyScale.z;

		// The deltas are voxel counts times lossyScale, added along world axes.
		pos.x += deltaX;
		pos.y += deltaY;
		pos.z += deltaZ;

        return pos;
    }

    public Vector3 GetRasterOffset()
    {
        return RasterOffset;
    }
}
