/*
 * Drives a level-select button that shows a lock or the level symbol, plus coin symbols filled up
 * to a score. Init runs once on the first enable. It collects children named "Coinsymbol", builds
 * a lock holder with a lock (when a "Symbol" child exists) and, on three-coin buttons, a text
 * showing scoreToUnlock. RefreshUnlockState then runs on every enable. After a level end, the
 * display starts at the previous score, and MenuCoin objects entering the trigger raise it coin by
 * coin. Touch feedback and clicks work only while the level is unlocked.
 */
using UnityEngine;

// VERY IMPORTANT: This class is also handling the behaviour of the Water-type smasher buttons
public class LevelSelectItem : CubeMenuItem {
  /// <summary>
  /// Shown as text on three-coin buttons while locked.
  /// </summary>
  public int scoreToUnlock;

  /// <summary>
  /// Note that the level only really counts as unlocked if realScore >= 0.
  /// But the button should show itself unlocked (get back to color, hide the lock symbol)
  /// when either displayScore >= 0 is true (we just completed this level! show it!)
  /// </summary>
  int realScore;
  /// <summary>
  /// The score we are currently displaying.
  /// Is set to higher values by collecting coins.
  /// </summary>
  int displayScore;
  
  /// <summary>
  /// Counts MenuCoin arrivals, and only for the level that was just completed.
  /// </summary>
  int coinCounter;

  /// <summary>
  /// Holds at most three symbols and is filled in child order by Init, so a button may have no more
  /// than three Coinsymbol children.
  /// </summary>
  Transform[] coinSymbols = new Transform[3];
  int numCoinSymbols;
  int maxCoins;

  string screenName;
  string worldName;
  WorldScreen worldScreen;
  GameObject lockPrefab;
  GameObject scorePrefab;
  Material coinSymbolMat;
  Material coinSymbolEmptyMat;
  Transform lockParent;
  GameObject lockObj;
  GameObject scoreObj;
  Transform textObject;
  bool isInitialized;

  /// <summary>
  /// A saved score above -1 unlocks a level, and "Level_1_1" is always unlocked.
  /// </summary>
  bool IsUnlocked {
    get {
      return (SaveGame.GetLevelScore(gameObject.name) > -1 || gameObject.name == "Level_1_1");
    }
  }

  #region Init

  void Init () {
    // Expects the grandparent to be the screen object and to carry the WorldScreen that receives
    // world score updates.
    screenName = transform.parent.parent.name;
    string uselessOut;
    // Only the world part of the level name is used.
    LuxGameUtilities.GetWorldAndLevelNameFromSceneName(gameObject.name, out worldName, out uselessOut);
    worldScreen = transform.parent.parent.GetComponent<WorldScreen>();
    coinSymbolMat = Resources.Load("Materials/Interface/CoinSymbol") as Material;
    coinSymbolEmptyMat = Resources.Load("Materials/Interface/CoinSymbolEmpty") as Material;
    
    numCoinSymbols = 0;
    for (var i = 0; i < transform.childCount; i++) {
      var child = transform.GetChild(i);
      if (child.name == "Coinsymbol") {
        coinSymbols[numCoinSymbols] = child;
        numCoinSymbols++;
      }
    }
    
    // An empty child at local identity holds the lock and score text, so both can be shown, hidden
    // or faded together.
    lockParent = new GameObject().transform;
    lockParent.parent = transform;
    lockParent.localPosition = Vector3.zero;
    lockParent.localRotation = Quaternion.identity;
    
    textObject = transform.FindChild("Symbol");
    
    if (textObject) {
      lockPrefab = Resources.Load("Prefabs/LockSymbol") as GameObject;
      lockObj = Instantiate(lockPrefab) as GameObject;
      lockObj.transform.parent = lockParent;
      lockObj.transform.position = textObject.position;
    }
    
    if (numCoinSymbols == 3) {  // If this is a water or air-type smasher button
      scorePrefab = Resources.Load("Prefabs/UnlockScoreText") as GameObject;
      scoreObj = Instantiate(scorePrefab) as GameObject;
      scoreObj.transform.parent = lockParent;
      // The unlock score text sits on the middle of the three coin symbols.
      scoreObj.transform.position = coinSymbols[1].position;
      scoreObj.GetComponent<TextMesh>().text = scoreToUnlock.ToString();
    }
    
    isInitialized = true;
  }

  #endregion

  #region Deconstruct

  void OnEnable() {
    // Init happens only once, but the state is refreshed on each enable because saved scores can
    // change between menu visits.
    if (!isInitialized)
      Init ();
    
    RefreshUnlockState();
  }
  
  void OnDestroy() {
    if (lockObj) {
      Destroy(lockObj);
      lockObj = null;
    }
    
    if (scoreObj) {
      Destroy(scoreObj);
      scoreObj = null;
    }
    
    if (lockParent) {
      Destroy(lockParent.gameObject);
      lockParent = null;
    }
  }

  #endregion


  public void RefreshUnlockState() {
    var mm = MenuManager.Instance;
    maxCoins = SaveGame.GetMaxCoinsInLevel (gameObject.name);
    realScore = SaveGame.GetLevelScore (gameObject.name);
    displayScore = realScore;
    
    // Right after finishing this level, the display starts from the score before the run, so
    // arriving coins can fill the rest.
    if (MenuManager.levelEnd &&
        SaveGame.LastCompletedLevel == gameObject.name) {
      displayScore = MenuManager.completedLevelLastScore;
    }
    
    // Symbol i is filled when i < displayScore. For example, a score of 2 fills the first two of
    // three, and a negative score leaves all empty.
    for (var i = 0; i < numCoinSymbols; i++) {
      if (i < displayScore)
        coinSymbols[i].renderer.sharedMaterial = coinSymbolMat;
      else
        coinSymbols[i].renderer.sharedMaterial = coinSymbolEmptyMat;
    }
    
    var visiblePart = mm.GetButtonVisiblePart(gameObject.name, screenName);
    Transform vox = visiblePart.FindChild("Decoration");
    
    if (vox) {
      // The Decoration part of the visible button is shown only when the saved score is above
      // zero.
      if(realScore <= 0)
      	vox.gameObject.SetActive(false);
      else
	vox.gameObject.SetActive(true);
    }
    
    // When locked, the symbol is swapped for the lock holder; three-coin buttons also swap their
    // coin symbols for the score text. Unlocking reverses both swaps.
    if (!IsUnlocked) {
      if (textObject) {
        textObject.gameObject.SetActive(false);
        lockParent.gameObject.SetActive(true);
      }
      if (scoreObj) {
        scoreObj.SetActive(true);
        for(var i = 0; i < numCoinSymbols; i++) {
          coinSymbols[i].gameObject.SetActive(false);
        }
      }
    }
    else {
      if (textObject) {
        textObject.gameObject.SetActive(true);
        lockParent.gameObject.SetActive(false);
      }
      if (scoreObj) {
        scoreObj.SetActive(false);
        for(var i = 0; i < numCoinSymbols; i++) {
          coinSymbols[i].gameObject.SetActive(true);
        }
      }
    }
  }
  
  /// <summary>
  /// Locked buttons give no press outline.
  /// </summary>
  public override void OnTouchDown () {
    if (IsUnlocked) {
      base.OnTouchDown();
    }
  }
  
  public void OnClick () {
    if (IsUnlocked) {
      SaveGame.ContinueLevel = gameObject.name;
      
      // The load coroutine runs on the MenuManager instance rather than on this button.
      MenuManager.Instance.StartCoroutine(MenuManager.Instance.LoadLevel(gameObject.name));
    }
  }
  
  void OnTriggerEnter (Collider other) {
    // Only coins tagged MenuCoin count, and only on the button of the level just completed.
    if (other.tag != "MenuCoin")
      return;
    
    if (SaveGame.LastCompletedLevel != gameObject.name)
      return;
    
    coinCounter++;
    
    SetOutlineAlpha(1f);
    // Recomputes the score from the coins counted so far. Only a rise updates the symbols and
    // world score. The world score is set to the saved value plus one each time, not increased by
    // the size of the rise.
    int newScore = LuxGameUtilities.GetScore(coinCounter, maxCoins);
    if (newScore > displayScore) {
      int thisWorldScore = SaveGame.GetWorldScore(worldName) + 1;

      worldScreen.SetWorldScore(thisWorldScore);
      displayScore = newScore;
      for (int i = 0; i < numCoinSymbols; i++) {
        if (i < displayScore)
          coinSymbols[i].renderer.sharedMaterial = coinSymbolMat;
        else
          coinSymbols[i].renderer.sharedMaterial = coinSymbolEmptyMat;
      }
    }
    
    // Once as many coins have arrived as were collected in the run, the press outline set above
    // fades out.
    if (coinCounter == MenuManager.lastCollectedCoins) {
      StartCoroutine(FadeOutline(-5f));
    }
  }

  /// <summary>
  /// Starts the un/lock animation
  /// </summary>
  public void StartUnlockAnimation() {
    StartCoroutine(UnlockCoroutine());
  }

  /// <summary>
  /// Plays the unlock anim. The button's child renderers fade in
  /// while the lock symbols fade out.
  /// </summary>
  System.Collections.IEnumerator UnlockCoroutine() {
    // t rises at 2 per second, so the animation lasts about half a second.
    var t = 0f;
    
    textObject.gameObject.SetActive(true);
    lockParent.gameObject.SetActive(true);
    for (int i = 0; i < numCoinSymbols; i++) {
      coinSymbols[i].gameObject.SetActive(true);
    }
    
    var lockedRenderers = lockParent.GetComponentsInChildren<Renderer>();
    
    while (t < 1f) {
      t += Time.deltaTime * 2f;
      t = Mathf.Clamp01(t);
      
      // Only direct children of the button fade in; the lock renderers fade out in step.
      for (var i = 0; i < transform.childCount; i++) {
        var child = transform.GetChild(i);
        if (child.renderer) {
          var col = child.renderer.material.color;
          col.a = t;
          child.renderer.material.color = col;
        }
      }
      
      for (var i = 0; i < lockedRenderers.Length; i++) {
        var col = lockedRenderers[i].material.color;
        col.a = 1f - t;
        lockedRenderers[i].material.color = col;
      }
      
      yield return 0;
    }
    
    // The lock holder is hidden once fully transparent.
    lockParent.gameObject.SetActive(false);
  }

  /// <summary>
  /// An alpha of 0 or below hides the lock holder. Any other value reactivates it if needed and
  /// sets that alpha on every lock renderer.
  /// </summary>
  public void FadeLockSymbols(float alpha) {
    if (lockParent != null) {
      if (alpha <= 0)
        lockParent.gameObject.SetActive(false);
      else {
        if (!lockParent.gameObject.activeSelf)
          lockParent.gameObject.SetActive(true);
        
        var lockedRenderers = lockParent.GetComponentsInChildren<Renderer>();
        for (var i = 0; i < lockedRenderers.Length; i++) {
          var col = lockedRenderers[i].material.color;
          col.a = alpha;
          lockedRenderers[i].material.color = col;
        }
      }
    }
  }



  /// <summary>
  /// Replaces the RGB of each lock renderer while keeping its current alpha, so colour changes do
  /// not undo a fade.
  /// </summary>
  public void SetLockColor (Color color) {
    if (lockParent) {
      var lockedRenderers = lockParent.GetComponentsInChildren<Renderer>();
      for (var i = 0; i < lockedRenderers.Length; i++) {
        var alpha = lockedRenderers[i].material.color.a;
        var col = color;
        col.a = alpha;
        lockedRenderers[i].material.color = col;
      }
    }
  }
}
