using UnityEngine;

public static class MathEx
{
	// Interpolation that runs on past both ends (t outside 0..1 overshoots).
	public static float LerpUnclamped(float from, float to, float t)
	{
		return from + (to - from) * t;
	}

	public static Vector3 LerpUnclamped(Vector3 from, Vector3 to, float t)
	{
		return from + (to - from) * t;
	}

	// Rect between from and to (t clamped to 0..1), e.g. a button growing into a panel.
	public static Rect Lerp(Rect from, Rect to, float t)
	{
		t = Mathf.Clamp01(t);
		return new Rect(LerpUnclamped(from.xMin, to.xMin, t), LerpUnclamped(from.yMin, to.yMin, t),
			LerpUnclamped(from.width, to.width, t), LerpUnclamped(from.height, to.height, t));
	}
}
