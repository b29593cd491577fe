/*
 * Runs a 3D menu built from named screens under a "Screens" root, whose renderers fade, and a
 * "ScreensVisible" root, whose same-named children hold buttons and a player. SetScreen is the
 * hub: it fades the old and new screen hierarchies, notifies their MenuScreen components and moves
 * the main camera to the new screen's "Camera" child. Update routes input to splash skipping,
 * pinch gestures, raycast clicking and horizontal dragging, and dragging past a threshold calls
 * SetScreen for the previous or next screen. Static fields carry state across scene loads, and
 * Start reads them to pick the first screen, play the intro or run the level-end coin flight.
 * Fades and camera moves are coroutines started by string name so that SetScreen can stop them by
 * name.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using UnityEngine;

public class MenuManager : MonoBehaviour
{
	/// <summary>
	/// Screen-pixel distance between press and release; a release this far or farther from the
	/// press point sends no OnClick.
	/// </summary>
	private const float maxClickDist = 50f;
	/// <summary>
	/// Maps MoveCamera's linear progress 0..1 to the interpolation factor; the default eases in and
	/// out.
	/// </summary>
	public AnimationCurve cameraCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
	public float delay = 2f;
	/// <summary>
	/// Progress per second for MoveCamera: 1 gives a move of about one second, 2 about half a
	/// second.
	/// </summary>
	public float camSpeed = 1f;
	/// <summary>
	/// Cleared by LoadLevel to block menu clicks during loading, and set again by every successful
	/// SetScreen.
	/// </summary>
	private bool isClickable = true;
	/// <summary>
	/// In dragTarget units, where 1 is a full screen offset: a drag reaching 0.15 switches screens,
	/// and a new drag only starts while dragPos is below it.
	/// </summary>
	private float dragThreshold = 0.15f;
	private float dragSpeed = 10f;
	/// <summary>
	/// False while MoveCamera runs and while a menu item is held down, so HandleDragging and
	/// pinches don't move the camera at the same time.
	/// </summary>
	private bool isDraggable = true;
	/// <summary>
	/// Pixel change in finger distance for a pinch at 200 dpi; HandlePinchToZoom scales it by
	/// Screen.dpi / 200, so at 400 dpi it is 100 pixels.
	/// </summary>
	private float pinchThreshold = 50f;
	public GameObject CoinPrefab;
	public Texture2D splashScreenTexture;
	public Texture2D teamLogo;
	public Texture2D publisherLogo;
	private GameObject clickedItem;
	private GameObject hoveredItem;
	private Transform screenRoot;
	private Transform alwaysVisibleScreenRoot;
	/// <summary>
	/// Fading part of the current screen; currentScreenAlwaysVisible is the same-named child of the
	/// always-visible root and is never faded by alpha.
	/// </summary>
	private Transform currentScreen;
	private Transform currentScreenAlwaysVisible;
	private Transform currentCamera;
	/// <summary>
	/// Previous and next screens and their cameras come from the current screen's MenuScreen names
	/// and are the targets for dragging.
	/// </summary>
	private Transform prevScreen;
	private Transform prevCamera;
	private Transform nextScreen;
	private Transform nextCamera;
	/// <summary>
	/// Read once by Start, then cleared; an unknown name falls back to "MainScreen".
	/// </summary>
	public static string startScreen;
	public static bool levelEnd;
	public static bool playIntro = true;
	/// <summary>
	/// Coin count for the level-end flight; zero skips the flight.
	/// </summary>
	public static int lastCollectedCoins = -1;
	public static int completedLevelLastScore = -1;
	private bool isPaused;
	private Vector2 clickPos;
	private Vector2 lastMousePos;
	/// <summary>
	/// Smoothed camera offset between screens: 0 is the current camera, positive moves toward the
	/// next screen, negative toward the previous, and 1 or -1 is a full step.
	/// </summary>
	private float dragPos;
	private float dragTarget;
	private bool isDragging;
	private float pinchStartDistance;
	private Vector2 pinchCenterPos;
	/// <summary>
	/// The intro objects are kept in fields so that Update can destroy them when the intro is
	/// skipped.
	/// </summary>
	private Texture2D blackTex;
	private GameObject logoObj;
	private GameObject backgroundObj;
	private static MenuManager _instance;

	// properties


	public static MenuManager Instance
	{
		// Holds the first MenuManager that ran Awake; later instances are not stored.
		get
		{
			return MenuManager._instance;
		}
	}

	// methods

	public static string GetScreenNameForScene(string sceneName)
	{
		// Whitespace is removed from the world name, so a world "Green Hills" maps to
		// "GreenHillsScreen"; the level part of the scene name is not used.
		if (sceneName == null || sceneName.Length == 0)
		{
			return null;
		}
		string worldName;
		string levelName;
		LuxGameUtilities.GetWorldAndLevelNameFromSceneName(sceneName, out worldName, out levelName);
		worldName = Regex.Replace(worldName, "\\s+", string.Empty);
		return worldName + "Screen";
	}

	/// <summary>
	/// Settings and OverlayInterface are initialised before anything else; the roots stay null when
	/// the named objects are missing, and Start iterates them.
	/// </summary>
	private void Awake()
	{
		Settings.Init();
		OverlayInterface.Init();
		if (_instance == null)
		{
			MenuManager._instance = this;
		}
		GameObject alwaysVisibleScreenRootGameObj = GameObject.Find("ScreensVisible");
		if (alwaysVisibleScreenRootGameObj)
		{
			this.alwaysVisibleScreenRoot = alwaysVisibleScreenRootGameObj.transform;
		}
		GameObject screenRootGameObj = GameObject.Find("Screens");
		if (screenRootGameObj)
		{
			this.screenRoot = screenRootGameObj.transform;
		}
	}

	/// <summary>
	/// Each frame adds speed * deltaTime to the alpha of every child renderer whose material has
	/// _Color. Progress counts the absolute step until it reaches 1, so speed 2 fades in about half
	/// a second and -2 fades out in the same time.
	/// </summary>
	public IEnumerator FadeHierarchy(FadeParameter param)
	{
		Transform target = param.transform;
		float speed = param.speed;
		target.gameObject.SetActive(true);
		Renderer[] renderers = target.GetComponentsInChildren<Renderer>();
		float t = 0f;
		do
		{
			float step = speed * Time.deltaTime;
			// The absolute value lets the loop end for both fade directions.
			t += Mathf.Abs(step);
			foreach (Renderer rend in renderers)
			{
				if (rend.material.HasProperty("_Color"))
				{
					Color col = rend.material.color;
					col.a += step;
					col.a = Mathf.Clamp01(col.a);
					rend.material.color = col;
				}
			}
			yield return null;
		}
		while (t < 1f);
		// A fade-out deactivates the hierarchy at the end, so faded screens take no raycasts or
		// rendering.
		if (speed < 0f)
		{
			target.gameObject.SetActive(false);
		}
		yield break;
	}

	/// <summary>
	/// The root is activated temporarily because GetComponentsInChildren skips inactive objects by
	/// default; its previous active state is restored afterwards.
	/// </summary>
	public static void SetHierarchyAlpha(Transform target, float a)
	{
		if (target)
		{
			bool hierarchyWasActive = target.gameObject.activeSelf;
			target.gameObject.SetActive(true);
			Renderer[] renderers = target.GetComponentsInChildren<Renderer>();
			foreach (Renderer rend in renderers)
			{
				if (rend.material.HasProperty("_Color"))
				{
					Color col = rend.material.color;
					col.a = a;
					rend.material.color = col;
				}
			}
			if (!hierarchyWasActive)
			{
				target.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Start and end poses are captured once, so moving the target during the move has no effect.
	/// Clamping makes the last frame land exactly on the target pose.
	/// </summary>
	public IEnumerator MoveCamera(Transform target)
	{
		float t = 0f;
		Vector3 curPos = Camera.main.transform.position;
		Quaternion curRot = Camera.main.transform.rotation;
		Vector3 targetPos = target.position;
		Quaternion targetRot = target.rotation;
		do
		{
			// Set every frame so that a drag can't start during the move.
			this.isDraggable = false;
			t += this.camSpeed * Time.deltaTime;
			t = Mathf.Clamp01(t);
			float x = this.cameraCurve.Evaluate(t);
			Camera.main.transform.position = Vector3.Lerp(curPos, targetPos, x);
			Camera.main.transform.rotation = Quaternion.Slerp(curRot, targetRot, x);
			yield return null;
		}
		while (t < 1f);
		this.isDraggable = true;
		yield break;
	}

	/// <summary>
	/// Starts the async load first, then shows the loading screen immediately and animates a
	/// progress bar until the load is done.
	/// </summary>
	public IEnumerator LoadLevel(string LevelName)
	{
		CheckpointManager.ClearResetableList();
		AsyncOperation op = Application.LoadLevelAsync(LevelName);
		this.SetScreen("LoadingScreen", true, true);
		// Has to follow SetScreen, which sets isClickable back to true.
		this.isClickable = false;
		Transform LoadingPlane = this.screenRoot.FindChild("LoadingScreen").FindChild("LoadingPlane");
		Color col = LoadingPlane.renderer.material.color;
		col.a = 1f;
		LoadingPlane.renderer.material.color = col;
		Vector3 StartPos = LoadingPlane.transform.localPosition;
		Vector3 TargetPos = StartPos;
		// The bar grows in x scale from 0 to 0.9 while its centre moves from -0.45 to 0, so its
		// left edge stays at -0.45: at progress 0.5, centre -0.225 and width 0.45.
		StartPos.x = -0.45f;
		TargetPos.x = 0f;
		Vector3 StartScale = LoadingPlane.transform.localScale;
		Vector3 TargetScale = StartScale;
		StartScale.x = 0f;
		TargetScale.x = 0.9f;
		while (!op.isDone)
		{
			LoadingPlane.transform.localPosition = Vector3.Lerp(StartPos, TargetPos, op.progress);
			LoadingPlane.transform.localScale = Vector3.Lerp(StartScale, TargetScale, op.progress);
			yield return null;
		}
		LoadingPlane.transform.localPosition = TargetPos;
		LoadingPlane.transform.localScale = TargetScale;
		yield break;
	}

	/// <summary>
	/// Splash texture for a second, then fade out; publisher logo fades in, holds a second and
	/// fades out; team logo does the same while the black background fades with it; then everything
	/// is destroyed and playIntro is cleared.
	/// </summary>
	private IEnumerator IntroAnimation()
	{
		this.blackTex = new Texture2D(1, 1);
		blackTex.hideFlags = HideFlags.HideAndDontSave;
		blackTex.SetPixel(0, 0, new Color(0f, 0f, 0f, 1f));
		blackTex.Apply();
		this.backgroundObj = new GameObject();
		GUITexture background = this.backgroundObj.AddComponent<GUITexture>();
		// The background sits at z -1 and the logo at z 0, so the logo draws over the black
		// full-screen texture.
		background.transform.position = new Vector3(0.5f, 0.5f, -1f);
		background.color = new Color(background.color.r, background.color.g, background.color.b, 1f);
		background.texture = this.blackTex;
		this.logoObj = new GameObject();
		GUITexture logo = this.logoObj.AddComponent<GUITexture>();
		logo.transform.position = new Vector3(0.5f, 0.5f, 0f);
		logo.color = new Color(logo.color.r, logo.color.g, logo.color.b, 1f);
		float scrAspect = (float)Screen.width / (float)Screen.height;
		float screenRatio = 0.65f;
		float fadeInSpeed = 1f;
		float fadeOutSpeed = 1f;
		logo.texture = this.splashScreenTexture;
		float texAspect = (float)this.splashScreenTexture.width / (float)this.splashScreenTexture.height;
		logo.transform.localScale = new Vector3(1f, scrAspect, 1f);
		yield return new WaitForSeconds(1f);
		// Fades at fadeOutSpeed alpha per second, about one second from full alpha.
		while (logo.color.a > 0f)
		{
			logo.color = new Color(logo.color.r, logo.color.g, logo.color.b, logo.color.a - Time.deltaTime * fadeOutSpeed);
			yield return null;
		}
		logo.texture = this.publisherLogo;
		texAspect = (float)this.publisherLogo.width / (float)this.publisherLogo.height;
		// Logo width is 65% of screen width, and height keeps the texture's aspect: on a 16:9
		// screen a 2:1 texture gets height 0.65 * 0.89 ≈ 0.58, i.e. 1248 by 624 pixels on 1920 by
		// 1080.
		logo.transform.localScale = new Vector3(screenRatio, screenRatio * (scrAspect / texAspect), 1f);
		while (logo.color.a < 1f)
		{
			logo.color = new Color(logo.color.r, logo.color.g, logo.color.b, logo.color.a + Time.deltaTime * fadeInSpeed);
			yield return null;
		}
		yield return new WaitForSeconds(1f);

		while (logo.color.a > 0f)
		{
			logo.color = new Color(logo.color.r, logo.color.g, logo.color.b, logo.color.a - Time.deltaTime * fadeOutSpeed);
			yield return null;
		}
		logo.texture = this.teamLogo;
		texAspect = (float)this.teamLogo.width / (float)this.teamLogo.height;
		logo.transform.localScale = new Vector3(screenRatio, screenRatio * (scrAspect / texAspect), 1f);
		while (logo.color.a < 1f)
		{
			logo.color = new Color(logo.color.r, logo.color.g, logo.color.b, logo.color.a + Time.deltaTime * fadeInSpeed);
			yield return null;
		}
		yield return new WaitForSeconds(1f);
		while (logo.color.a > 0f)
		{
			logo.color = new Color(logo.color.r, logo.color.g, logo.color.b, (logo.color.a - (Time.deltaTime * fadeOutSpeed)));
			background.color = new Color(background.color.r, background.color.g, background.color.b, (background.color.a - (Time.deltaTime * fadeOutSpeed)));
			yield return null;
		}
		UnityEngine.Object.Destroy(this.logoObj);
		this.logoObj = null;
		UnityEngine.Object.Destroy(this.backgroundObj);
		this.backgroundObj = null;
		UnityEngine.Object.Destroy(this.blackTex);
		this.blackTex = null;
		playIntro = false;
		yield break;
	}

	/// <summary>
	/// Hides every fading screen and player first, so the immediate SetScreen below shows only the
	/// chosen screen.
	/// </summary>
	private void Start()
	{
		foreach (Transform child in this.screenRoot)
		{
			child.gameObject.SetActive(false);
		}
		foreach (Transform visibleScreen in this.alwaysVisibleScreenRoot)
		{
			Transform playerT = visibleScreen.FindChild("Player");
			if (playerT)
			{
				PlayerController player = playerT.GetComponent<PlayerController>();
				player.SetPlayerFadeState(0f);
			}
		}
		if (MenuManager.startScreen != null)
		{
			// When the start screen exists and a level just ended, the coin animation runs on that
			// screen.
			if (!this.SetScreen(MenuManager.startScreen, true, true))
			{
				this.SetScreen("MainScreen", true, true);
			}
			else if (levelEnd)
			{
				StartLevelEndAnimation();
			}
			MenuManager.startScreen = null;
		}
		else
		{
			this.SetScreen("MainScreen", true, true);
		}
		// A level end suppresses the intro even when playIntro is still set.
		if (MenuManager.levelEnd)
		{
			MenuManager.playIntro = false;
		}
		if (MenuManager.playIntro)
		{
			base.StartCoroutine("IntroAnimation");
		}
	}

	/// <summary>
	/// Lifts the player 15 units so it falls back in; LevelEndAnimation waits for it to be
	/// grounded.
	/// </summary>
	private void StartLevelEndAnimation()
	{
		PlayerController player = null;
		if (this.currentScreenAlwaysVisible != null)
		{
			Transform playerT = this.currentScreenAlwaysVisible.FindChild("Player");
			if (playerT)
			{
				player = playerT.GetComponent<PlayerController>();
				playerT.transform.Translate(0f, 15f, 0f);
			}
		}
		this.StartCoroutine(LevelEndAnimation(player));
	}

	private IEnumerator LevelEndAnimation(PlayerController pc)
	{
		if (pc != null)
		{
			while (!pc.Grounded)
			{
				yield return null;
			}
		}
		//wait for the player to land

		if (SaveGame.LastCompletedLevel == null)
		{
			yield break;
		}
		// Waits for the whole coin flight before clearing levelEnd.
		yield return this.StartCoroutine(LevelEndCoinAnimation(pc));
		MenuManager.levelEnd = false;
	}

	/// <summary>
	/// Spawns coins in a ring around the player, expands it to radius 2 over a second and spins it
	/// at 0.75 turns per second. Each coin detaches as it passes the screen's exit angle and
	/// follows a cubic Hermite spline to the completed level's button in two seconds. When the last
	/// coin arrives, the screen's unlock starts and all coins are destroyed.
	/// </summary>
	private IEnumerator LevelEndCoinAnimation(PlayerController pc)
	{
		int numCoins = MenuManager.lastCollectedCoins;
		if (numCoins == 0)
		{
			yield break;
		}
		Transform completedLevelButton = GetButtonVisiblePart(SaveGame.LastCompletedLevel, null);
		if (completedLevelButton == null)
		{
			yield break;
		}
		Transform[] coins = new Transform[numCoins];
		Transform coinParent = new GameObject().transform;
		if (pc != null)
		{
			coinParent.parent = pc.transform;
		}
		coinParent.localPosition = Vector3.zero;
		coinParent.localRotation = Quaternion.identity;
		// A full turn split by the coin count: 8 coins gives 45 degrees apart.
		float angleStepSize = 1f / (float)numCoins * 6.28318548f;
		for (int i = 0; i < numCoins; i++)
		{
			float angle = -((float)i * angleStepSize);
			float x = Mathf.Cos(angle);
			float z = Mathf.Sin(angle);
			GameObject newCoin = (GameObject)UnityEngine.Object.Instantiate(this.CoinPrefab);
			newCoin.transform.parent = coinParent;
			newCoin.transform.localPosition = Vector3.zero;
			newCoin.transform.localRotation = Quaternion.LookRotation(new Vector3(x, 0f, z), coinParent.up);
			coins[i] = newCoin.transform;
		}
		WorldScreen screenComponent = currentScreen.GetComponent<WorldScreen>();
		float exitAngleDeg = screenComponent.MenuCoinExitAngle;
		float exitAngle = exitAngleDeg * Mathf.Deg2Rad;
		float expansion = 0f;
		float rotation = 0f;
		int looseCoins = 0;
		float[] coinProgress = new float[numCoins];
		Vector3 coinTarget = completedLevelButton.position;
		// splineStart is the exit point on the ring; two points 0.4 degrees either side give the
		// ring's direction there, which becomes a start tangent of length 50.
		Vector3 splineStart = coinParent.position + Quaternion.Euler(0f, -exitAngleDeg, 0f) * coinParent.right * 2f;
		Vector3 offsetPos1 = coinParent.position + Quaternion.Euler(0f, -exitAngleDeg + 0.4f, 0f) * coinParent.right * 2f;
		Vector3 offsetPos2 = coinParent.position + Quaternion.Euler(0f, -exitAngleDeg - 0.4f, 0f) * coinParent.right * 2f;
		Vector3 startTangent = offsetPos2 - offsetPos1;
		startTangent = startTangent.normalized * 50f;
		Vector3 endTangent = screenComponent.MenuCoinDirection;
		while (true)
		{
			if (expansion < 1f)
			{
				expansion += Time.deltaTime * 1f;
				expansion = Mathf.Clamp01(expansion);
				foreach (Transform coin in coinParent)
				{
					// Each coin moves outward along its own facing to radius SmoothStep(expansion)
					// * 2.
					coin.localPosition = coin.localRotation * new Vector3(0f, 0f, Mathf.SmoothStep(0f, 1f, expansion) * 2f);
				}
			}
			// The ring stops spinning once every coin has detached.
			if (coinParent.childCount > 0)
			{
				float rotationStep = Time.deltaTime * 6.28318548f * 0.75f;
				rotation += rotationStep;
				coinParent.localRotation = Quaternion.Euler(0f, -rotation * Mathf.Rad2Deg, 0f);
				// Clamp01 makes expansion reach exactly 1, so this equality does hold.
				if (expansion == 1f)
				{
					for (int i = looseCoins; i < numCoins; i++)
					{
						// Coin i reaches the exit angle i steps after coin 0, so coins detach in
						// index order. The loop starts at the first coin still attached and stops
						// at the first one not crossing. With exit 90 degrees and 4 coins, coin 1
						// detaches when rotation passes 180 degrees.
						float coinRotationAngle = rotation - ((float)i * angleStepSize);
						int numRounds = (int)(coinRotationAngle / 6.28318548f);
						float endAngle = (float)numRounds * 6.28318548f + exitAngle;
						// True only in the frame where the coin's angle passes the exit angle for
						// its current turn.
						if (coinRotationAngle - rotationStep < endAngle && coinRotationAngle >= endAngle)
						{
							looseCoins++;
							coins[i].parent = null;
						}
						else
						{
							break;
						}
					}
				}
			}
			for (int i = 0; i < looseCoins; i++)
			{
				// 0.5 progress per second, so each coin flies for two seconds.
				coinProgress[i] += Time.deltaTime * 0.5f;
				coinProgress[i] = Mathf.Clamp01(coinProgress[i]);
				coins[i].position = Spline.SampleCubicHermite(splineStart, coinTarget, startTangent, endTangent, coinProgress[i]);
			}
			// The last coin detaches last, so its arrival means every coin has arrived.
			if (coinProgress[numCoins - 1] == 1f)
			{
				break;
			}
			yield return null;
		}
		screenComponent.StartUnlock();
		for (int i = 0; i < numCoins; i++)
		{
			UnityEngine.Object.Destroy(coins[i].gameObject);
		}
		yield break;
	}

	/// <summary>
	/// While the intro plays, a click skips it with the same cleanup as its normal end, and all
	/// other menu input waits. Two touches are handled only as a pinch; otherwise clicking and
	/// dragging both run.
	/// </summary>
	private void Update()
	{
		if (this.isPaused)
		{
			return;
		}
		if (MenuManager.playIntro)
		{
			if (Input.GetMouseButtonDown(0))
			{
				base.StopCoroutine("IntroAnimation");
				UnityEngine.Object.Destroy(this.logoObj);
				this.logoObj = null;
				UnityEngine.Object.Destroy(this.backgroundObj);
				this.backgroundObj = null;
				UnityEngine.Object.Destroy(this.blackTex);
				this.blackTex = null;
				MenuManager.playIntro = false;
			}
			return;
		}
		Vector2 mousePos;
		if (Input.touchCount > 0)
		{
			// The first touch is preferred over the mouse position.
			mousePos = Input.touches[0].position;
		}
		else
		{
			mousePos = Input.mousePosition;
		}
		if (Input.touchCount == 2 && this.isDraggable)
		{
			this.HandlePinchToZoom();
		}
		else
		{
			if (this.isClickable)
			{
				this.HandleClicking(mousePos);
			}
			if (this.isDraggable)
			{
				this.HandleDragging();
			}
		}
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			this.SetScreen("MainScreen", false, true);
		}
		// Stored after the handlers, so HandleDragging's mouse delta spans exactly one frame.
		this.lastMousePos = mousePos;
		if (Application.isEditor && Input.GetKeyDown(KeyCode.F5))
		{
			SaveGame.ClearSaveGame();
		}
	}

	private void OnDestroy()
	{
		// Keeps the next MenuManager's Start from running the level-end animation unless levelEnd
		// is set again.
		MenuManager.levelEnd = false;
	}

	public Transform GetScreen(string name)
	{
		// Looks up a child of the fading root by name; returns null if absent.
		return this.screenRoot.FindChild(name);
	}

	public Transform GetAlwaysVisibleScreen(string name)
	{
		return this.alwaysVisibleScreenRoot.FindChild(name);
	}

	/// <summary>
	/// Returns the named child of "Buttons" under the always-visible screen, the current one when
	/// no screen name is given, or null at any missing step.
	/// </summary>
	public Transform GetButtonVisiblePart(string name, string screenName = null)
	{
		Transform screen = this.currentScreenAlwaysVisible;
		if (screenName != null)
		{
			screen = this.GetAlwaysVisibleScreen(screenName);
		}
		if (screen == null)
		{
			return null;
		}
		Transform buttonsT = screen.FindChild("Buttons");
		if (buttonsT != null)
		{
			return buttonsT.FindChild(name);
		}
		return null;
	}

	/// <summary>
	/// Same lookup as GetButtonVisiblePart, but under the fading screen hierarchy.
	/// </summary>
	public Transform GetButtonFadingPart(string name, string screenName = null)
	{
		Transform screen = this.currentScreen;
		if (screenName != null)
		{
			screen = this.GetScreen(screenName);
		}
		if (screen == null)
		{
			return null;
		}
		Transform buttonsT = screen.FindChild("Buttons");
		if (buttonsT != null)
		{
			return buttonsT.FindChild(name);
		}
		return null;
	}

	public void SetMainScreen(bool immediate = false)
	{
		this.SetScreen("MainScreen", immediate, true);
	}

	/// <summary>
	/// Returns false for an empty name, when neither root has the screen, or when the fading part
	/// is already current. Otherwise it resets dragging, updates the neighbours, fades out the old
	/// screen and player, fades in the new ones and moves the camera. immediate sets alpha and
	/// camera pose at once.
	/// </summary>
	public bool SetScreen(string name, bool immediate = false, bool moveCamera = true)
	{
		if (name.Length == 0)
		{
			return false;
		}
		Transform newScreen = this.GetScreen(name);
		Transform newScreenAlwaysVisible = this.GetAlwaysVisibleScreen(name);
		if (!newScreen && !newScreenAlwaysVisible)
		{
			return false;
		}
		// didnt switch to another screen
		if (newScreen == this.currentScreen)
		{
			return false;
		}
		this.dragPos = 0f;
		this.dragTarget = 0f;
		this.isClickable = true;
		// Stopping by name only affects coroutines that were started by name, which all of this
		// class's fades and moves are.
		base.StopCoroutine("MoveCamera");
		base.StopCoroutine("FadeHierarchy");
		MenuScreen curScreenScript = newScreen ? newScreen.GetComponent<MenuScreen>() : null;
		if (curScreenScript)
		{
			// Neighbour names come from the new screen's MenuScreen; without that component the
			// screen has no neighbours to drag to.
			if (curScreenScript.PreviousScreen.Length != 0)
			{
				this.prevScreen = this.GetScreen(curScreenScript.PreviousScreen);
				if (this.prevScreen)
				{
					this.prevCamera = this.prevScreen.FindChild("Camera");
				}
			}
			else
			{
				this.prevScreen = null;
				this.prevCamera = null;
			}
			if (curScreenScript.NextScreen.Length != 0)
			{
				this.nextScreen = this.GetScreen(curScreenScript.NextScreen);
				if (this.nextScreen)
				{
					this.nextCamera = this.nextScreen.FindChild("Camera");
				}
			}
			else
			{
				this.nextScreen = null;
				this.nextCamera = null;
			}
		}
		else
		{
			this.prevScreen = null;
			this.prevCamera = null;
			this.nextScreen = null;
			this.nextCamera = null;
		}
		PlayerController oldPC = null;
		PlayerController newPC = null;
		if (this.currentScreen)
		{
			MenuScreen oldScreenScript = this.currentScreen.GetComponent<MenuScreen>();
			if (oldScreenScript)
			{
				// LeaveScreen and EnterScreen are sent without requiring a receiver.
				oldScreenScript.SendMessage("LeaveScreen", SendMessageOptions.DontRequireReceiver);
			}
			if (this.currentScreenAlwaysVisible)
			{
				Transform playerT = this.currentScreenAlwaysVisible.FindChild("Player");
				if (playerT)
				{
					oldPC = playerT.GetComponent<PlayerController>();
				}
			}
			if (immediate)
			{
				// An immediate switch sets the old screen to alpha 0 but leaves it active.
				MenuManager.SetHierarchyAlpha(this.currentScreen, 0f);
				if (oldPC)
				{
					oldPC.SetPlayerFadeState(0f);
				}
			}
			else
			{
				base.StartCoroutine("FadeHierarchy", new FadeParameter(this.currentScreen, -2f));
				if (oldPC)
				{
					oldPC.StartFadeInOut(-2f);
				}
			}
		}
		// The new screen becomes current before EnterScreen is sent, so handlers see the new
		// state.
		this.currentScreen = newScreen;
		this.currentScreenAlwaysVisible = newScreenAlwaysVisible;
		if (this.currentScreen)
		{
			MenuScreen newScreenScript = this.currentScreen.GetComponent<MenuScreen>();
			if (newScreenScript)
			{
				newScreenScript.SendMessage("EnterScreen", SendMessageOptions.DontRequireReceiver);
			}
			if (newScreenAlwaysVisible)
			{
				Transform playerT = newScreenAlwaysVisible.FindChild("Player");
				if (playerT)
				{
					newPC = playerT.GetComponent<PlayerController>();
				}
			}
			if (immediate)
			{
				if (newPC)
				{
					newPC.SetPlayerFadeState(1f);
				}
				MenuManager.SetHierarchyAlpha(this.currentScreen, 1f);
				this.currentScreen.gameObject.SetActive(true);
			}
			else
			{
				// Starting from alpha 0 makes the fade-in begin fully transparent whatever alpha
				// the screen had before.
				MenuManager.SetHierarchyAlpha(this.currentScreen, 0f);
				base.StartCoroutine("FadeHierarchy", new FadeParameter(this.currentScreen, 2f));
				if (newPC)
				{
					newPC.StartFadeInOut(2f);
				}
			}
		}
		if (this.currentScreen)
		{
			this.currentCamera = this.currentScreen.FindChild("Camera");
			// Dragging passes moveCamera false because the drag already moved the camera partway.
			if (this.currentCamera && moveCamera)
			{
				if (immediate)
				{
					Camera.main.transform.position = this.currentCamera.position;
					Camera.main.transform.rotation = this.currentCamera.rotation;
				}
				else
				{
					base.StartCoroutine("MoveCamera", this.currentCamera);
				}
			}
		}
		return true;
	}

	/// <summary>
	/// t in [-1, 1] moves the camera from the current screen's camera toward the next one when
	/// positive or the previous one when negative; a missing camera leaves the camera where it is.
	/// </summary>
	private void LerpScreens(float t)
	{
		if (this.currentScreen)
		{
			if (t >= 0f)
			{
				if (this.currentCamera && this.nextCamera)
				{
					Camera.main.transform.position = Vector3.Lerp(this.currentCamera.position, this.nextCamera.position, t);
					Camera.main.transform.rotation = Quaternion.Slerp(this.currentCamera.rotation, this.nextCamera.rotation, t);
				}
			}
			else if (this.currentCamera && this.prevCamera)
			{
				Camera.main.transform.position = Vector3.Lerp(this.currentCamera.position, this.prevCamera.position, -t);
				Camera.main.transform.rotation = Quaternion.Slerp(this.currentCamera.rotation, this.prevCamera.rotation, -t);
			}
		}
	}

	/// <summary>
	/// Distance and midpoint are recorded when the second finger touches down. Spreading by the
	/// scaled threshold clicks a WorldSelectButton under the midpoint, and pinching in by the same
	/// amount returns to the main screen.
	/// </summary>
	private void HandlePinchToZoom()
	{
		if (Input.touchCount == 2)
		{
			float currentDist = (Input.touches[0].position - Input.touches[1].position).magnitude;
			if (Input.touches[1].phase == TouchPhase.Began)
			{
				this.pinchStartDistance = currentDist;
				this.pinchCenterPos = Input.touches[0].position + (Input.touches[1].position - Input.touches[0].position) * 0.5f;
			}
			else if (Input.touches[0].phase == TouchPhase.Moved || Input.touches[1].phase == TouchPhase.Moved)
			{
				if (currentDist - this.pinchStartDistance >= this.pinchThreshold * (Screen.dpi / 200f))
				{
					Ray ray = Camera.main.ScreenPointToRay(this.pinchCenterPos);
					RaycastHit hit;
					int mask = (1 << LayerMask.NameToLayer("MenuItems"));
					if (Physics.Raycast(ray, out hit, float.PositiveInfinity, mask) && hit.transform.tag == "WorldSelectButton")
					{
						hit.transform.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
					}
				}
				else if (currentDist - this.pinchStartDistance <= -this.pinchThreshold * (Screen.dpi / 200f))
				{
					this.SetScreen("MainScreen", false, true);
				}
			}
		}
	}

	private void HandleDragging()
	{
		Vector2 delta = new Vector2();
		// A drag only starts while the camera is close to the current screen.
		if (Input.GetMouseButtonDown(0) || (Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Began))
		{
			if (Mathf.Abs(this.dragPos) < this.dragThreshold)
			{
				this.isDragging = true;
			}
		}
		if (Input.touchCount > 0)
		{
			// x is negated so swiping left makes dragTarget positive, toward the next screen;
			// mouse drags ignore vertical motion.
			delta.x = -Input.touches[0].deltaPosition.x;
			delta.y = Input.touches[0].deltaPosition.y;
		}
		else if (Input.GetMouseButton(0))
		{
			delta = new Vector2(Input.mousePosition.x, Input.mousePosition.y) - this.lastMousePos;
			delta.x *= -1f;
			delta.y = 0f;
		}
		else
		{
			this.isDragging = false;
		}
		if (this.isDragging)
		{
			// Example: a 20-pixel move in one 60 fps frame at 200 dpi adds 20 * 0.0167 * 10 / 200
			// ≈ 0.017; 200 stands in for dpi when the screen reports 0.
			this.dragTarget += delta.x * Time.deltaTime * this.dragSpeed / ((Screen.dpi != 0f) ? Screen.dpi : 200f);
			float minX = -1f;
			float maxX = 1f;
			// With no neighbour on a side, the target can't move that way past 0.
			if (!this.prevScreen)
			{
				minX = 0f;
			}
			if (!this.nextScreen)
			{
				maxX = 0f;
			}
			this.dragTarget = Mathf.Clamp(this.dragTarget, minX, maxX);
			if (Mathf.Abs(this.dragTarget) >= this.dragThreshold)
			{
				this.isDragging = false;
				if (this.dragTarget >= 0f && this.nextScreen)
				{
					float previousDragPos = this.dragPos;
					this.SetScreen(this.nextScreen.name, false, false);
					// The old offset relative to the screen just left becomes one step less
					// relative to the new screen. This keeps the camera pose continuous when the
					// new screen's previous screen is the one just left.
					this.dragPos = previousDragPos - 1f;
				}
				else if (this.dragTarget < 0f && this.prevScreen)
				{
					float previousDragPos = this.dragPos;
					this.SetScreen(this.prevScreen.name, false, false);
					this.dragPos = previousDragPos + 1f;
				}
			}
		}
		float unusedVelocity = 0f;
		// Eases dragPos toward the target with a smoothing time of 1 / dragSpeed, then places the
		// camera there.
		this.dragPos = Mathf.SmoothDamp(this.dragPos, this.dragTarget, ref unusedVelocity, 1f / this.dragSpeed);
        this.LerpScreens(this.dragPos);
		if (!this.isDragging)
		{
			// When the drag ends the target returns to 0, so the camera settles back on the
			// current screen.
			this.dragTarget = 0f;
		}
	}

	/// <summary>
	/// Raycasts against the MenuItems layer and keeps only hits on layer 9 that lie under the
	/// current screen. It sends OnHover every frame and OnTouchDown on press. On release it sends
	/// OnTouchUp, then OnClick only if the pointer is still on the pressed item and moved less than
	/// maxClickDist.
	/// </summary>
	private void HandleClicking(Vector2 mousePos)
	{
		Ray ray = Camera.main.ScreenPointToRay(mousePos);
		this.hoveredItem = null;
		RaycastHit hit;
		int mask = 1 << LayerMask.NameToLayer("MenuItems");
		if (Physics.Raycast(ray, out hit, float.PositiveInfinity, mask))
		{
			hoveredItem = hit.transform.gameObject;
			if (hoveredItem.layer != 9)
			{
				hoveredItem = null;
			}
			if (hoveredItem)
			{
				Transform parent = hoveredItem.transform.parent;
				// Walks up the parent chain and clears the hover if no ancestor has the current
				// screen's name, so items on other screens are ignored.
				while (parent != null)
				{
					if (parent.name == this.currentScreen.name)
					{
						break;
					}
					parent = parent.parent;
					if (parent == null)
					{
						this.hoveredItem = null;
					}
				}
			}
			if (this.hoveredItem != null)
			{
				this.hoveredItem.SendMessage("OnHover", SendMessageOptions.DontRequireReceiver);
				if (Input.GetMouseButtonDown(0))
				{
					// Holding an item blocks dragging until the button is released.
					this.isDraggable = false;
					this.clickedItem = hoveredItem;
					this.clickPos = mousePos;
					this.clickedItem.SendMessage("OnTouchDown", SendMessageOptions.DontRequireReceiver);
				}
			}
		}
		if (Input.GetMouseButtonUp(0))
		{
			this.isDraggable = true;
			if (this.clickedItem)
			{
				this.clickedItem.SendMessage("OnTouchUp", SendMessageOptions.DontRequireReceiver);
				if (this.clickedItem == this.hoveredItem)
				{
					if ((this.clickPos - mousePos).magnitude < maxClickDist)
					{
						this.clickedItem.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
					}
				}
				this.clickedItem = null;
			}
		}
	}

	public void Pause()
	{
		// Pausing only stops Update; running coroutines continue.
		this.isPaused = true;
	}

	public void Resume()
	{
		this.isPaused = false;
	}

	// nested types

	public struct FadeParameter
	{
		/// <summary>
		/// Carries the target and signed speed together because StartCoroutine by name takes a
		/// single argument.
		/// </summary>
		public Transform transform;

		public float speed;

		public FadeParameter(Transform _transform, float _speed)
		{
			this.transform = _transform;
			this.speed = _speed;
		}
	}
}
