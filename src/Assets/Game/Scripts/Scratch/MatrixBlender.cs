/*
 * Blends the camera's projection matrix over time by lerping each of its 16 entries. BlendToMatrix
 * cancels any running blend and starts from the current matrix, so a new blend carries on from a
 * partly blended one.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(Camera))]
public class MatrixBlender : MonoBehaviour
{
	public static Matrix4x4 MatrixLerp(Matrix4x4 from, Matrix4x4 to, float time)
	{
		var result = new Matrix4x4();
		
		for (int i=0; i<16; i++) result[i] = Mathf.Lerp(from[i], to[i], time);

		return result;
	}
	
	IEnumerator LerpFromTo(Matrix4x4 src, Matrix4x4 dest, float duration, RenderMatrix RenderType)
	{
		float startTime = Time.time;

		if (RenderType == RenderMatrix.Perspective)	
		{
			while (Time.time - startTime < duration)
			{
				// Ease-in for perspective gives 0.25 halfway; the orthographic branch eases out
				// and gives 0.75 halfway.
				float x = (Time.time - startTime) / duration;
				
				GetComponent<Camera>().projectionMatrix = MatrixLerp(src, dest, x * x);
				
				yield return 0;
			}
		}
		else if (RenderType == RenderMatrix.Orthographic)
		{
			while (Time.time - startTime < duration)
			{
				float x = ((Time.time - startTime) / duration) - 1;
				
				GetComponent<Camera>().projectionMatrix = MatrixLerp(src, dest, -(x * x) + 1);
				
				yield return 0;
			}
		}

		// The loops stop before reaching 1, and a zero duration skips them, so this line sets the
		// exact target.
		GetComponent<Camera>().projectionMatrix = dest;
	}
	
	public Coroutine BlendToMatrix(Matrix4x4 targetMatrix, float duration, RenderMatrix RenderType)
	{
		StopAllCoroutines();
		return StartCoroutine(LerpFromTo(GetComponent<Camera>().projectionMatrix, targetMatrix, duration, RenderType));
	}
}
