/*
 * Shows a pressed button: Activate(true) sinks the "Model" child and over about one second fades
 * the "FX" material's _SecondColor alpha to 0 while tinting the model toward ButtonTriggeredColor.
 * Activate(false) raises the model and restores both at once.
 */
using UnityEngine;
using System.Collections;

public class Button : MonoBehaviour 
{
	public Color ButtonTriggeredColor;
	
	private Color ButtonColor;
	private Transform ButtonTransform;
	private Material ButtonMaterial;
	private Material FXMaterial;

	void Start () 
	{
		ButtonTransform = transform.FindChild("Model");
		
		if (ButtonTransform)
		{
			ButtonMaterial = ButtonTransform.renderer.material;
			
			if (ButtonMaterial) 
				ButtonColor = ButtonMaterial.color;
		}
	
		Transform FXTransform = transform.FindChild("FX");
		
		if (FXTransform)
			FXMaterial = FXTransform.renderer.material;
	}
	
	public void Activate(bool state)
	{
		Transform FXTransform = transform.FindChild("FX");
		
		if (FXTransform)
		{
			// Stops a running fade first so that it cannot overwrite the reset.
			StopAllCoroutines();
			
			if (state) StartCoroutine(FadeOut());
			else ResetMaterial();
		}
		
		Transform ModelTransform = transform.FindChild("Model");
		
		if (ModelTransform)
			ModelTransform.transform.localPosition = new Vector3(0,state ? -0.56f : -0.5f,0);
	}
	
	void ResetMaterial()
	{
		if (FXMaterial) 
		{
			Color tempColor = FXMaterial.GetColor("_SecondColor");
			tempColor.a = 1.0f;
			FXMaterial.SetColor("_SecondColor", tempColor);
		}
		
		if (ButtonMaterial) 
			ButtonMaterial.color = ButtonColor;
	}
	
	IEnumerator FadeOut()
	{
		if (FXMaterial && ButtonMaterial)
		{
			float Counter = 1.0f;
			Color FXColor = FXMaterial.GetColor("_SecondColor");
			
			while(true)
			{
				Counter = Mathf.Clamp01(Counter - Time.deltaTime);
				Color NewColor = FXColor; 	NewColor.a = Counter;
				
				FXMaterial.SetColor("_SecondColor", NewColor);
				// Counter falls from 1 to 0, so the colour moves from ButtonColor to
				// ButtonTriggeredColor.
				ButtonMaterial.color = Color.Lerp(ButtonTriggeredColor, ButtonColor, Counter);
				
				// Clamp01 lands exactly on 0, so this equality ends the loop.
				if (Counter == 0.0f) break;
				yield return null;
			}
		}

		yield break;
	}
}
