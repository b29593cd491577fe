/*
 * Runs a timed heat trap over child plates. After a one-off delay it cycles through idle, prewarm
 * and active phases, each a coroutine that advances its own counter and then sets the next state.
 * The plates share one material copy whose alpha and texture show the heat, and HeatPlate children
 * read Damage and Damaging from here. SaveState and Reset snapshot and restore the counters,
 * material and phase for checkpoints.
 */
using UnityEngine;
using System.Collections;

public class HeatPlate : Trigger
{
	[HideInInspector]	public HeatPlateParent HeatParent;
	
	public int		Damage
	{
		get { return HeatParent.Damage; }
	}
	
	public bool		Damaging
	{
		get { return HeatParent.Damaging; }
	}
}



public class HeatPlateParent : MonoBehaviour, IResetable
{
	private enum State { Delay, Idle, Prewarm, Active };
	
	public float DelayTime;
	public float IdleTime = 3;
	public float PrewarmTime = 1;
	public float HeatTime = 3;
	
	public float DamageDelay = 1;
	public int Damage = 1;
	
	private float Volume;
	private float MaxVolume;
	private float Radius;
	public static float VolumeFallOff = 5;
	
	private float	  SaveDelayTime;
	private float	  SaveAlpha;
	private Texture	  SaveCurrentTex;
	private float SaveIdleCounter;
	private float IdleCounter;
	
	private float SavePrewarmCounter;
	private float PrewarmCounter;
	
	private float SaveHeatCounter;
	private float HeatCounter;
	
	private static Texture		PrewarmTex1;
	private static Texture		PrewarmTex2;
	private static Texture		PrewarmTex3;
	private static Texture		HeatTex;
	
	private Color				MaterialColor;
	private Material			commonMaterial;
	private Transform			AudioListenerTransform;
	private Vector3				RelativeCenterPosition;
	
	#region Properties/Getters
	public	bool	Damaging
	{
		// HeatCounter only advances during the active phase, so damage starts DamageDelay seconds
		// into it.
		get { return HeatCounter > DamageDelay; }
	}
	
	public bool		NeedReset
	{
		get { return true; }
	}
	
	private Vector3	CenterPosition
	{
		get { return RelativeCenterPosition + transform.position; }
	}
	#endregion Getters
	
	private State heatState;
	
	private State HeatState
	{
		get { return heatState; }
		set 
		{ 
			// we are not idempotent in this current formulation...
			if (value == heatState)
				return;
			heatState = value;
			UpdateCoroutines(); 
		}
	}
	private State SaveHeatState;
	
	void Awake()
	{
		Vector3 centerPosition = Vector3.zero;
		HeatPlate[] heatPlates = gameObject.GetComponentsInChildren<HeatPlate>();
		if (heatPlates.Length != 0)
		{
			for (int i = 0; i < heatPlates.Length; ++i)
			{
				heatPlates[i].HeatParent = this;
				centerPosition += heatPlates[i].transform.position;
			}
			// This is the average of the plate positions, stored relative to the parent so
			// CenterPosition follows it.
			centerPosition /= heatPlates.Length;
			RelativeCenterPosition = centerPosition - transform.position;
			
			Radius = 0;
			// One copy of the first plate's material is shared by every plate, so a single color
			// or texture change shows on all of them.
			commonMaterial = (Material)Object.Instantiate(heatPlates[0].renderer.sharedMaterial);
			for (int i = 0; i < heatPlates.Length; ++i)
			{
				heatPlates[i].renderer.sharedMaterial = commonMaterial;
				float dist = (centerPosition - heatPlates[i].transform.position).sqrMagnitude;
				// Compares squared distances and takes one square root after the loop; plates 3
				// and 4 units out give 16, so Radius is 4.
				Radius = Mathf.Max(dist, Radius);
			}
			Radius = Mathf.Sqrt(Radius);
			
			MaxVolume = audio.volume;
			// The loop starts silent and keeps playing; Update sets its volume each frame.
			audio.volume = 0;
			audio.Play();
		}
		
		if (!PrewarmTex1)
			PrewarmTex1 = Resources.Load("Textures/Traps/tex_heatplate_prewarm1") as Texture;
		if (!PrewarmTex2)
			PrewarmTex2 = Resources.Load("Textures/Traps/tex_heatplate_prewarm2") as Texture;
		if (!PrewarmTex3)
			PrewarmTex3 = Resources.Load("Textures/Traps/tex_heatplate_prewarm3") as Texture;
		if (!HeatTex)
			HeatTex = Resources.Load("Textures/Traps/tex_heatplate") as Texture;
		
		if (commonMaterial)
			MaterialColor = commonMaterial.color;
		UpdateAlpha(0);
	}
	
	// Use this for initialization
	void Start()
	{
		CheckpointManager.AddResetable(this);
		
		HeatState = State.Delay;
		SaveState();
		// This call is needed because heatState already defaults to Delay, so the setter above
		// returns without starting a coroutine.
		UpdateCoroutines();
		
		// An object tagged AudioListener must exist, or this line throws.
		AudioListenerTransform = GameObject.FindWithTag("AudioListener").transform;
	}
	
	void Update()
	{
		float distREL = (AudioListenerTransform.position - CenterPosition).magnitude;
		// Volume is full within Radius and drops linearly to zero VolumeFallOff units beyond it;
		// with radius 2, falloff 5 and the listener 4.5 away, it is 0.5.
		float falloff = 1 - Mathf.Clamp01((distREL-Radius)/VolumeFallOff);
		audio.volume = falloff * Volume * MaxVolume;
	}
	
	void UpdateCoroutines()
	{
		// Only one phase coroutine runs at a time; each one ends by setting the next state, which
		// leads back here.
		StopAllCoroutines();
		switch (HeatState)
		{
		case State.Delay:
			StartCoroutine("HeatDelay");
			break;
		case State.Idle:
			StartCoroutine("HeatIdle");
			break;
		case State.Prewarm:
			StartCoroutine("HeatPrewarm");
			break;
		case State.Active:
			StartCoroutine("HeatActive");
			break;
		}
	}
	
	void UpdateAlpha(float alpha)
	{
		Color matCol = MaterialColor;
		matCol.a = alpha;
		if (commonMaterial)
			commonMaterial.color = matCol;
	}
	
	IEnumerator HeatDelay()
	{
		// Wait for delay
		while (DelayTime > 0)
		{
			// DelayTime itself counts down, so a saved value resumes only the remaining delay.
			DelayTime -= Time.deltaTime;
			yield return null;
		}
		DelayTime = 0;
		
		HeatState = State.Idle;
	}
	
	
	IEnumerator HeatIdle()
	{
		while (true)
		{
			IdleCounter = Mathf.Clamp(IdleCounter + Time.deltaTime, 0, IdleTime);
			if (IdleCounter == IdleTime)
				break;
			
			yield return null;
		}
		IdleCounter = 0;
		
		HeatState = State.Prewarm;
	}
	
	IEnumerator HeatPrewarm()
	{
		int lastDirection = +1;
		
		if (commonMaterial)
			commonMaterial.mainTexture = PrewarmTex1;
		int currentTex = 1;
		
		while (true)
		{
			PrewarmCounter = Mathf.Clamp(PrewarmCounter + Time.deltaTime, 0, PrewarmTime);
			float t = PrewarmCounter / PrewarmTime;
			
			float Hotness = (1-Mathf.Cos(t * 18.8495f))/2;
			
			// The sign of the sine is +1 while hotness rises and -1 while it falls. A switch from
			// -1 to +1 marks a trough, where the next prewarm texture is swapped in.
			int currentDirection = (int)Mathf.Sign( (3*Mathf.PI) * Mathf.Sin(18.8495f*t));
			
			if (commonMaterial && lastDirection == -1 && currentDirection == +1)
			{
				switch (++currentTex)
				{
				case 2:
					commonMaterial.mainTexture = PrewarmTex2;
					break;
				case 3:
					commonMaterial.mainTexture = PrewarmTex3;
					break;
				}
			}
			
			lastDirection = currentDirection;
			
			Volume = Hotness;
			UpdateAlpha(Hotness);
			
			if (PrewarmCounter == PrewarmTime)
				break;
			
			yield return null;
		}
		PrewarmCounter = 0;
		
		HeatState = State.Active;
	}
	
	IEnumerator HeatActive()
	{
		if (commonMaterial)
			commonMaterial.mainTexture = HeatTex;
		
		while (true)
		{
			HeatCounter = Mathf.Clamp(HeatCounter + Time.deltaTime, 0, HeatTime);
			float t = HeatCounter / HeatTime;
			
			float f = 0.25f;
			// Dividing by 2f rather than 2 lets hotness reach 1 early and hold it. At t 0 it is 0;
			// at t 0.5 the raw value is 4, clamped to 1.
			float Hotness = Mathf.Clamp01((-Mathf.Cos(t*6.2831f)+1)/(2 * f));
			
			Volume = Hotness;
			UpdateAlpha(Hotness);
			
			if (HeatCounter == HeatTime)
				break;
			
			yield return null;
		}
		HeatCounter = 0;
		
		// The cycle returns to idle, so the delay runs only once.
		HeatState = State.Idle;
	}
	
	public void SaveState()
	{
		SaveIdleCounter = IdleCounter;
		SavePrewarmCounter = PrewarmCounter;
		SaveHeatCounter = HeatCounter;
		SaveDelayTime = DelayTime;
		
		if (commonMaterial)
		{
			SaveAlpha = commonMaterial.color.a;
			SaveCurrentTex = commonMaterial.mainTexture;
		}
		SaveHeatState = HeatState;
	}
	
	public void Reset()
	{
		IdleCounter = SaveIdleCounter;
		PrewarmCounter = SavePrewarmCounter;
		HeatCounter = SaveHeatCounter;
		DelayTime = SaveDelayTime;
		
		if (commonMaterial)
		{
			commonMaterial.mainTexture = SaveCurrentTex;
		}
		UpdateAlpha(SaveAlpha);
		
		// A changed state restarts its phase from the restored counter. An unchanged one leaves
		// the running coroutine to read the restored counters.
		HeatState = SaveHeatState;
	}
}
