/*
 * Draws debug wireframes (boxes, circles, ovals, half ovals, lines and arrows) with Unity's
 * immediate-mode GL API, using one shared material built on demand. CreateLineMaterial must run
 * before any call that relies on the default material, because every shape except the DrawBox
 * overloads that take a Material passes lineMat to SetPass. Each shape method sets the pass,
 * pushes a TRS matrix when it takes a position and rotation, emits GL.LINES vertex pairs, and then
 * pops the matrix. DrawLine and DrawArrow instead draw in whatever matrix is already loaded.
 */
using UnityEngine;
using System.Collections.Generic;

public class RenderUtilities
{
	/// <summary>
	/// Shared by every call that takes no Material. It stays null until CreateLineMaterial runs,
	/// and DefaultMaterial exposes it read-only.
	/// </summary>
	private static Material lineMat = null;
	
	public static Material DefaultMaterial
	{
		get
		{
			return lineMat;
		}
	}
	
	/// <summary>
	/// Builds the material only once: the implicit bool check on a Unity object skips creation
	/// while lineMat is alive, so repeated calls cost nothing.
	/// </summary>
	public static void CreateLineMaterial() {
	    if (!lineMat) {
	        // Shader source compiled from a string. It blends by source alpha, turns culling and
	        // fog off, draws in the overlay queue, and binds vertex position and color straight
	        // through, so GL.Color sets each line's color.
	        lineMat = new Material ("Shader \"Lines/Colored Blended\" {" +
	            "SubShader {        Tags {\"Queue\" = \"Overlay\" }" +
	            "       Pass {" +
	            "            Blend SrcAlpha OneMinusSrcAlpha" +
	            "            Cull Off Fog { Mode Off }" +
	            "            BindChannels {" +
	            "               Bind \"vertex\", vertex Bind \"color\", color }" +
	            "} } }" );
	        // HideAndDontSave keeps the material and shader out of the hierarchy and out of saved
	        // scenes. Both objects need the flag because the shader is a separate object.
	        lineMat.hideFlags = HideFlags.HideAndDontSave;
	        lineMat.shader.hideFlags = HideFlags.HideAndDontSave;
	    }
	}
	
	/// <summary>
	/// All DrawBox overloads funnel into the eight-argument version, filling in lineMat for the
	/// material, 1 for each dimension and Vector3.one for scale as needed.
	/// </summary>
	public static void DrawBox(Vector3 pos, Quaternion rot, Color col)
	{
		DrawBox(pos,rot,col,lineMat,1.0f,1.0f,1.0f);
	}
	
	public static void DrawBox(Vector3 pos, Quaternion rot, Color col, Material mat)
	{
		DrawBox(pos,rot,col,mat,1.0f,1.0f,1.0f);
	}
	
	public static void DrawBox(Vector3 pos, Quaternion rot, Color col, float width, float height, float depth)
	{
		DrawBox(pos,rot,col,lineMat,width,height,depth);
	}
	
	public static void DrawBox(Vector3 pos, Quaternion rot, Vector3 scale, Color col, float width, float height, float depth)
	{
		DrawBox(pos,rot,scale,col,lineMat,width,height,depth);
	}
	
	public static void DrawBox(Vector3 pos, Quaternion rot, Color col, Vector3 size)
	{
		DrawBox(pos,rot,col,lineMat,size.x,size.y,size.z);
	}
	
	public static void DrawBox(Vector3 pos, Quaternion rot, Material mat, Color col, Vector3 size)
	{
		DrawBox(pos,rot,col,mat,size.x,size.y,size.z);
	}
	
	public static void DrawBox(Vector3 pos, Quaternion rot, Color col, Material mat, float width, float height, float depth)
	{
		DrawBox(pos,rot,Vector3.one, col,mat,width,height,depth);
	}
	
	/// <summary>
	/// The box is centered on the local origin and extends half of width, height and depth each
	/// way, so scale and size multiply: scale (2,1,1) with width 3 spans 6 units on x.
	/// </summary>
	public static void DrawBox(Vector3 pos, Quaternion rot, Vector3 scale, Color col, Material mat, float width, float height, float depth)
	{
		// SetPass must come before GL.Begin so the lines use this material's shader.
		mat.SetPass(0);

		// Push and Pop bracket the MultMatrix so the TRS applied here does not leak into later GL
		// drawing.
		GL.PushMatrix();
		
		// Set transformation matrix for drawing to
		// match our transform
		Matrix4x4 mtx = new Matrix4x4();
		mtx.SetTRS(pos, rot, scale);
		GL.MultMatrix(mtx);
		
		// Draw box 
		GL.Begin(GL.LINES);
		GL.Color(col);
		
		// Eight corners at plus or minus half of each dimension.
		Vector3 topLeftBack = new Vector3(width * -0.5f,height *  0.5f, depth * -0.5f);
		Vector3 topRightBack = new Vector3(width *  0.5f, height *  0.5f, depth * -0.5f);
		Vector3 topLeftFwd = new Vector3(width *  -0.5f, height * 0.5f, depth * 0.5f);
		Vector3 topRightFwd = new Vector3(width *  0.5f, height * 0.5f, depth * 0.5f);
		
		Vector3 bottomLeftBack = new Vector3(width * -0.5f, height * -0.5f, depth * -0.5f);
		Vector3 bottomRightBack = new Vector3(width *  0.5f, height * -0.5f, depth * -0.5f);
		Vector3 bottomLeftFwd = new Vector3(width *  -0.5f, height * -0.5f, depth * 0.5f);
		Vector3 bottomRightFwd = new Vector3(width *  0.5f, height * -0.5f, depth * 0.5f);
		
        // GL.LINES takes vertices in pairs, so these 24 vertices give the box's 12 edges: four on
        // top, four on the bottom and four vertical.
        GL.Vertex(topLeftBack); GL.Vertex(topRightBack); // top
        GL.Vertex(topLeftFwd); GL.Vertex(topRightFwd);
        GL.Vertex(topRightBack); GL.Vertex(topRightFwd);
        GL.Vertex(topLeftBack); GL.Vertex(topLeftFwd);

        GL.Vertex(bottomLeftBack); GL.Vertex(bottomRightBack); // bottom
        GL.Vertex(bottomLeftFwd); GL.Vertex(bottomRightFwd);
        GL.Vertex(bottomRightBack); GL.Vertex(bottomRightFwd);
        GL.Vertex(bottomLeftBack); GL.Vertex(bottomLeftFwd);

        GL.Vertex(topRightBack); GL.Vertex(bottomRightBack); // sides
        GL.Vertex(topLeftBack); GL.Vertex(bottomLeftBack);
        GL.Vertex(topLeftFwd); GL.Vertex(bottomLeftFwd);
        GL.Vertex(topRightFwd); GL.Vertex(bottomRightFwd);
		
		GL.End();
		GL.PopMatrix();
	}
	
	public static void DrawCircle(Vector3 pos, Quaternion rot, Color col, float radius)
	{
		lineMat.SetPass(0);

		GL.PushMatrix();
		
		// Set transformation matrix for drawing to
		// match our transform
		Matrix4x4 mtx = new Matrix4x4();
		// The circle lies in the local XY plane, so rot decides which way it faces. Scale is fixed
		// at one, so radius alone sets its size.
		mtx.SetTRS(pos, rot, Vector3.one);
		GL.MultMatrix(mtx);
		
		// Draw a rough circle
		GL.Begin(GL.LINES);
		GL.Color(col);
		
		// Each loop point is emitted twice so consecutive pairs chain into segments. The leading
		// (radius,0) pairs with the first point, each point's second copy pairs with the next
		// point's first, and the trailing (radius,0) closes the loop. A step of 0.05π gives about
		// 40 points, and the first segment has zero length.
		GL.Vertex3(radius,0,0f);
		for(float f = 0; f < 2 * Mathf.PI; f += 0.05f * Mathf.PI)
		{
			float c = Mathf.Cos (f); // calculate the x component
	        float s = Mathf.Sin (f); // calculate the y component
			GL.Vertex3(radius * c,radius * s, 0f);
			GL.Vertex3(radius * c,radius * s, 0f);
		}
		GL.Vertex3(radius,0f,0f);
		
		GL.End();
		GL.PopMatrix();
	}
	
	public static void DrawUpperHalfOval(Vector3 pos, Quaternion rot, Color col, float halfWidth, float halfHeight)
	{
		lineMat.SetPass(0);

		GL.PushMatrix();
		
		// Set transformation matrix for drawing to
		// match our transform
		Matrix4x4 mtx = new Matrix4x4();
		mtx.SetTRS(pos, rot, Vector3.one);
		GL.MultMatrix(mtx);
		
		// Draw a rough half oval
		GL.Begin(GL.LINES);
		GL.Color(col);
		
		// Uses the same doubled-vertex chaining with a finer 0.025π step over 0 to π, so the arc
		// runs from (halfWidth,0) through (0,halfHeight) to the left. The final (-halfWidth,0)
		// closes the last pair even if float accumulation stops the loop short of π.
		GL.Vertex3(halfWidth,0,0f);
		for(float f = 0; f <= Mathf.PI; f += 0.025f * Mathf.PI)
		{
			float c = Mathf.Cos (f); // calculate the x component
	        float s = Mathf.Sin (f); // calculate the y component
			GL.Vertex3(halfWidth * c,halfHeight * s, 0f);
			GL.Vertex3(halfWidth * c,halfHeight * s, 0f);
		}
		GL.Vertex3(-halfWidth,0f,0f);
		
		GL.End();
		GL.PopMatrix();
	}
	
	public static void DrawOval(Vector3 pos, Quaternion rot, Color col, float halfWidth, float halfHeight)
	{
		lineMat.SetPass(0);

		GL.PushMatrix();
		
		// Set transformation matrix for drawing to
		// match our transform
		Matrix4x4 mtx = new Matrix4x4();
		mtx.SetTRS(pos, rot, Vector3.one);
		GL.MultMatrix(mtx);
		
		// Draw a rough oval
		GL.Begin(GL.LINES);
		GL.Color(col);
		
		// Uses the same chaining as DrawCircle but with separate x and y radii; equal halfWidth
		// and halfHeight reproduce DrawCircle.
		GL.Vertex3(halfWidth,0,0f);
		for(float f = 0; f < 2 * Mathf.PI; f += 0.05f * Mathf.PI)
		{
			float c = Mathf.Cos (f); // calculate the x component
	        float s = Mathf.Sin (f); // calculate the y component
			GL.Vertex3(halfWidth * c,halfHeight * s, 0f);
			GL.Vertex3(halfWidth * c,halfHeight * s, 0f);
		}
		GL.Vertex3(halfWidth,0f,0f);
		
		GL.End();
		GL.PopMatrix();
	}
	
	public static void DrawLine(Vector3 from, Vector3 to, Color col)
	{
		// No matrix is pushed here, so from and to are taken in whatever matrix GL currently has
		// loaded.
		lineMat.SetPass(0);

		GL.Begin(GL.LINES);
		GL.Color(col);
		GL.Vertex3(from.x,from.y,from.z);
		GL.Vertex3(to.x,to.y,to.z);
		GL.End();
	}
	
	public static void DrawArrow(Vector3 from, Vector3 to, Color col)
	{
		lineMat.SetPass(0);
		
		GL.Begin(GL.LINES);
		GL.Color(col);
		GL.Vertex3(from.x,from.y,from.z);
		GL.Vertex3(to.x,to.y,to.z);
		
		// Head segments have length one whatever the arrow's length, because dir is normalized.
		// firstEnd and secondEnd are -dir turned 30 degrees each way about the cross axis.
		Vector3 dir = (to-from).normalized;
		Vector3 cross = Vector3.Cross(from,to);	
		Vector3 firstEnd = Quaternion.AngleAxis(30.0f, cross) * -dir;
		Vector3 arrowEnd= to + firstEnd;
		Vector3 secondEnd = to + Quaternion.AngleAxis(-30.0f, cross) * -dir;
		
		// Rotating firstEnd a quarter turn each way around the shaft adds two more head lines,
		// giving four barbs around the tip.
		Vector3 third = to + Quaternion.AngleAxis(90.0f, dir) * firstEnd;
		Vector3 fourth = to + Quaternion.AngleAxis(-90.0f, dir) * firstEnd;
		
		// Four pairs, each starting at the tip, one per barb.
		GL.Vertex3(to.x,to.y,to.z);
		GL.Vertex3(arrowEnd.x,arrowEnd.y,arrowEnd.z);
		GL.Vertex3(to.x,to.y,to.z);
		GL.Vertex3(secondEnd.x,secondEnd.y,secondEnd.z);
		GL.Vertex3(to.x,to.y,to.z);
		GL.Vertex3(third.x,third.y,third.z);
		GL.Vertex3(to.x,to.y,to.z);
		GL.Vertex3(fourth.x,fourth.y,fourth.z);

		GL.End();
	}
}
