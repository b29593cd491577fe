using UnityEngine;

public static class Vector3Extension
{
	// The signed value of the component with the largest magnitude; index gets its axis (0 x, 1 y, 2 z).
	public static float GetLargestComponent(this Vector3 vector, out int index)
	{
		index = 0;
		for(int i = 1; i < 3; i++)
		{
			if(Mathf.Abs(vector[i]) > Mathf.Abs(vector[index]))
				index = i;
		}
		return vector[index];
	}

	// Unit vector along the dominant axis, keeping its sign; zero for a zero vector.
	public static Vector3 NormalizedAxis(this Vector3 vector)
	{
		int index;
		float value = vector.GetLargestComponent(out index);
		Vector3 axis = Vector3.zero;
		if(value != 0f)
			axis[index] = Mathf.Sign(value);
		return axis;
	}

	// On which side of forward the target lies, seen with up as up: -1 left, 0 ahead (or behind), 1 right.
	public static float AngleDirection(this Vector3 forward, Vector3 target, Vector3 up)
	{
		float side = Vector3.Dot(Vector3.Cross(forward, target), up);
		if(side > 1e-4f)
			return 1f;
		if(side < -1e-4f)
			return -1f;
		return 0f;
	}
}
