using UnityEngine;

/// <summary>
///
/// Assumption in code:
/// Spline - each 8 points is a spline, the middle 2 are handles, outer 2 met with adjacent splines
/// Bezier Path - takes messy indexing and abstracts it, input spline can contain multiple paths
/// 4,8 -> 0,1,2,3,4...
/// Catmull-Rom? - relies on edge of spline to be equivalent, necessitates knot point at each end
/// 
/// </summary>
public static class Spline
{
	/// <summary>
	/// Bernstein form: t 0 returns p1 and t 1 returns p4. At t 0.5 the weights are 1/8, 3/8, 3/8,
	/// 1/8.
	/// </summary>
	static public Vector3 SampleCubicBezier(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4,
										float t)
	{
		Vector3 V = new Vector3();
		float s = 1 - t;

		V.x = s*s*s*p1.x + 3*t*s*s*p2.x + 3*t*t*s*p3.x+t*t*t*p4.x;
		V.y = s*s*s*p1.y + 3*t*s*s*p2.y + 3*t*t*s*p3.y+t*t*t*p4.y;
		V.z = s*s*s*p1.z + 3*t*s*s*p2.z + 3*t*t*s*p3.z+t*t*t*p4.z;
		
		return V;
	}

	/// <summary>
	/// http://en.wikipedia.org/wiki/Centripetal_Catmull%E2%80%93Rom_spline
	/// </summary>
	static public Vector3 SampleCubicHermite(Vector3 p1, Vector3 p2, Vector3 t1, Vector3 t2,
	                                   float t)
	{
		Matrix4x4 helpingHand = new Matrix4x4();
		helpingHand.m00 = 2; helpingHand.m01 = -3; helpingHand.m02 = 0;  helpingHand.m03 = 1;
		helpingHand.m10 =-2; helpingHand.m11 =  3; helpingHand.m12 = 0;  helpingHand.m13 = 0;
		helpingHand.m20 = 1; helpingHand.m21 = -2; helpingHand.m22 = 1;  helpingHand.m23 = 0;
		helpingHand.m30 = 1; helpingHand.m31 = -1; helpingHand.m32 = 0;  helpingHand.m33 = 0;
		float t_sqr = t*t;
		Vector4 preResult = new Vector4(t*t_sqr, t_sqr, t, 1);

		// Each row yields one basis polynomial. The x row gives 2t³-3t²+1 for p1, y gives -2t³+3t²
		// for p2, z gives t³-2t²+t for t1, and w gives t³-t² for t2. At t 0 the weights are
		// (1,0,0,0), and at t 1 they are (0,1,0,0).
		Vector4 poly = helpingHand * preResult;
		Vector3 sample = poly.x * p1 +
						 poly.y * p2 + 
						 poly.z * t1 +
						 poly.w * t2;
		return sample;
	}

	/// <summary>
	/// p1 -> p2 spline starts at p1, ends at p2
	/// </summary>
	static public Vector3 SampleCardinalSpline(Vector3 p1, Vector3 p2, 
												Vector3 p0, Vector3 p3, 
												float t, float tightness)
	{
		// The arguments come in order p1, p2, p0, p3. Tightness 0.5 matches SampleCatmullRom, and
		// 0 gives flat tangents.
		Vector3 t1 = tightness * (p2 - p0); // tangent 1 from p1 using its previous (0)
		Vector3 t2 = tightness * (p3 - p1); // tangent 2 from p2 using its next (3)
		
		return SampleCubicHermite(p1, p2, t1, t2, t);
	}

	static public Vector3 SampleCatmullRom(Vector3 p1, Vector3 p2, 
										   Vector3 p0, Vector3 p3, 
										   float t)
	{
		Vector3 t1 = 0.5f*(p2 - p0); // tangent 1 from p1 using its previous (0)
		Vector3 t2 = 0.5f*(p3 - p1); // tangent 2 from p2 using its next (3)
		
		return SampleCubicHermite(p1, p2, t1, t2, t);
	}

	// Draw Functions//=====================================================//

	static public void DrawBezierSpline(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4)
	{
		RenderUtilities.CreateLineMaterial();

		Vector3 last = Vector3.zero;
		// Fifty-one samples make fifty segments. The first sample only seeds last.
		for (int i = 0; i <= 50; ++i)
		{
			Vector3 sample = SampleCubicBezier(p1,p2,p3,p4, i/(float)50);
			if (i != 0)
				RenderUtilities.DrawLine(last, sample, Color.cyan);
			last = sample;
		}
	}

	static public void DrawBezierSpline(Vector3[] vList)
	{
		RenderUtilities.CreateLineMaterial();

		// Points are taken in separate groups of four, and one to three trailing points are
		// ignored.
		for (int i = 0; (i+3) < vList.Length; i+=4)
		{
			Vector3 last = Vector3.zero;
			for (int j = 0; j <= 50; ++j)
			{
				Vector3 sample = SampleCubicBezier(vList[i],vList[i+1],vList[i+2],vList[i+3], j/(float)50);
				if (j != 0)
					RenderUtilities.DrawLine(last, sample, Color.cyan);
				last = sample;
			}
		}
	}
}
