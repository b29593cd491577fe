using UnityEngine;

public class SpriteAnimation : MonoBehaviour {
	
	public int colCount = 4;
	public int rowCount = 4;
	
	public int rowNumber = 0;
	public int colNumber = 0;
	 
	public int totalCells = 4;
	public int fps = 10;
	 
	private Vector2 offset;
	
	void Update()
	{
		SetSpriteAnimation(colCount,rowCount,rowNumber,colNumber,totalCells,fps);
	}
	 
	void SetSpriteAnimation(int colCount ,int rowCount ,int rowNumber ,int colNumber,int totalCells,int fps)
	{
		// Calculate index
		int index = (int)(Time.time * fps);
		// Repeat when exhausting all cells
		index = index % totalCells;
	 
		// Size of every cell
		float sizeX = 1.0f / colCount;
		float sizeY = 1.0f / rowCount;
		Vector2 size =  new Vector2(sizeX,sizeY);
	 
		// split into horizontal and vertical index
		int uIndex = index % colCount;
		int vIndex = (int)index / colCount;
		// build offset
		// v coordinate is the bottom of the image in opengl so we need to invert.
		float offsetY = 1.0f - size.y - vIndex * size.y;
		Vector2 offset = new Vector2((uIndex + colNumber) * size.x, offsetY - rowNumber * size.y );
	 
		// Accessing renderer.material gives this object its own material copy.
		renderer.material.SetTextureOffset ("_MainTex", offset);
		renderer.material.SetTextureScale ("_MainTex", size);
	}
}
