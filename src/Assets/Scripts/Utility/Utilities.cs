using UnityEngine;

// Grid helpers of the cube world: directions <-> vectors, snapping to the grid and to right angles.
// Each is usable as Utilities.X(v) and as an extension v.X().
public static class Utilities
{
	// Forward +z, Right +x, Up +y, their opposites negative, None zero.
	public static Vector3 DirectionToVector3(this Direction direction)
	{
		switch(direction)
		{
			case Direction.Forward:
				return Vector3.forward;
			case Direction.Backward:
				return Vector3.back;
			case Direction.Right:
				return Vector3.right;
			case Direction.Left:
				return Vector3.left;
			case Direction.Up:
				return Vector3.up;
			case Direction.Down:
				return Vector3.down;
		}
		return Vector3.zero;
	}

	// The direction of the vector's dominant axis; None for a zero vector.
	public static Direction Vector3ToDirection(this Vector3 vector)
	{
		int index;
		float value = vector.GetLargestComponent(out index);
		if(value == 0f)
			return Direction.None;
		switch(index)
		{
			case 0:
				return value > 0f ? Direction.Right : Direction.Left;
			case 1:
				return value > 0f ? Direction.Up : Direction.Down;
			default:
				return value > 0f ? Direction.Forward : Direction.Backward;
		}
	}

	// Opposite directions carry negated values (None stays None).
	public static Direction GetOppositeDirection(this Direction direction)
	{
		return (Direction)(-(int)direction);
	}

	// Nearest whole-numbered point.
	public static Vector3 Round(this Vector3 vector)
	{
		return new Vector3(Mathf.Round(vector.x), Mathf.Round(vector.y), Mathf.Round(vector.z));
	}

	// Nearest point of the grid that is shifted by gridOffset (cells of odd-sized parents sit on halves).
	public static Vector3 Round(this Vector3 vector, Vector3 gridOffset)
	{
		return (vector - gridOffset).Round() + gridOffset;
	}

	// Nearest orientation whose axes all lie on world axes (multiples of 90 degrees).
	public static Quaternion Round(this Quaternion rotation)
	{
		Vector3 forward = (rotation * Vector3.forward).NormalizedAxis();
		Vector3 up = rotation * Vector3.up;
		up = (up - forward * Vector3.Dot(up, forward)).NormalizedAxis();
		return Quaternion.LookRotation(forward, up);
	}

	// Bilinear resample of a texture to width x height pixels.
	public static Texture2D ScaleTexture(Texture2D source, int width, int height)
	{
		width = Mathf.Max(width, 1);
		height = Mathf.Max(height, 1);
		Texture2D result = new Texture2D(width, height);
		for(int y = 0; y < height; y++)
		{
			for(int x = 0; x < width; x++)
			{
				result.SetPixel(x, y, source.GetPixelBilinear((x + .5f) / width, (y + .5f) / height));
			}
		}
		result.Apply();
		return result;
	}
}
