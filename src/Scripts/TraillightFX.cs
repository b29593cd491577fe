using UnityEngine;

// The light mark the cube leaves on a face it rolls over (PlayerController's TrailLightFX, placed by
// Effect.CreateOnSurface, tinted and parented to the block). It fades out over Lifetime; Counter (1 = full, 0 = gone)
// scales it on top, so a DissolvingBlock fades its marks together with itself.
public class TraillightFX : MonoBehaviour
{
	public float Lifetime = 3f;
	public float Counter = 1f;

	private float Age;
	private Material[] Materials;
	private Color[] Colors;
	private Light[] Lights;
	private float[] Intensities;

	void Start()
	{
		// read after Effect.CreateOnSurface has tinted the instance
		Renderer[] renderers = GetComponentsInChildren<Renderer>();
		Materials = new Material[renderers.Length];
		Colors = new Color[renderers.Length];
		for(int i = 0; i < renderers.Length; i++)
		{
			// A renderer without a material leaves a null slot, which Update skips.
			if(!renderers[i].sharedMaterial)
				continue;
			// Reading material gives each renderer its own copy, so the fade never changes the
			// shared material.
			Materials[i] = renderers[i].material;
			Colors[i] = Materials[i].color;
		}
		Lights = GetComponentsInChildren<Light>();
		Intensities = new float[Lights.Length];
		for(int i = 0; i < Lights.Length; i++)
			Intensities[i] = Lights[i].intensity;
	}

	void Update()
	{
		Age += Time.deltaTime;
		// Example: Lifetime 3, Age 1.5 and Counter 0.5 give 0.5 × 0.5 = 0.25 of the starting alpha
		// and light intensity.
		float strength = Mathf.Clamp01(Counter) * (1f - Mathf.Clamp01(Age / Lifetime));
		for(int i = 0; i < Materials.Length; i++)
		{
			if(!Materials[i])
				continue;
			Color color = Colors[i];
			color.a *= strength;
			Materials[i].color = color;
		}
		for(int i = 0; i < Lights.Length; i++)
			Lights[i].intensity = Intensities[i] * strength;

		// Reached once Age reaches Lifetime, or at once when Counter is 0 or below.
		if(strength <= 0f)
			Destroy(gameObject);
	}

	// the instanced copies of the materials go with the mark
	void OnDestroy()
	{
		// Materials is still null when the object is destroyed before Start has run.
		if(Materials == null)
			return;
		foreach(Material material in Materials)
			Destroy(material);
	}
}
