/*
 * Ends a level when the player reaches this goal. The player rises by EndHeight while turning, a
 * holo column fades out and the camera swings to a fixed offset. Progress is then saved and the
 * preloaded Menu scene is activated. Awake builds the holo column to fit EndHeight. Activate
 * accepts only the first call from a PlayerController. MoveTransform runs the animation over
 * Duration seconds, then writes results to SaveGame and to static MenuManager fields that the menu
 * reads after loading.
 */
using UnityEngine;

public class LevelEnd : MonoBehaviour {
  public string LevelName;
  public float EndHeight;
  public float Duration;
  private bool Finished = false;
  private Material LevelEndHoloMat;

  /// <summary>
  /// The default curve eases from 0 to 1 with flat tangents at both ends and maps normalized time
  /// to lift progress.
  /// </summary>
  public AnimationCurve Curve = new AnimationCurve(new Keyframe(0, 0, 0, 0), new Keyframe(1, 1, 0, 0));

  void Awake () {
    var obj = Instantiate(Resources.Load("Prefabs/Interactives/LevelEndHolo")) as GameObject;
    obj.transform.parent = transform;
    // The column's centre sits half of EndHeight plus 0.5 above this object, with a y scale of
    // half EndHeight. For example, EndHeight 10 gives a centre at 5.5 and a scale of 5.
    obj.transform.localPosition = new Vector3(0, EndHeight / 2 + 0.5f, 0);
    
    var scale = obj.transform.localScale;
    scale.y = EndHeight / 2;
    obj.transform.localScale = scale;

    // The material instance is kept so MoveTransform can fade its "_SecondColor" alpha each frame.
    LevelEndHoloMat = obj.renderer.material;
  }

  public void Activate(object sender) {
    if (!(sender is PlayerController))
      return;
    
    var controller = sender as PlayerController;
    if (!Finished) {


      if (audio)
	audio.Play ();
      
      // Finished is set before the sequence starts, so later calls from the player do nothing
      // instead of restarting the animation and the level load.
      Finished = true;
      StopAllCoroutines();
      StartCoroutine(MoveTransform(controller.transform));
    }
  }

  System.Collections.IEnumerator MoveTransform(Transform Player) {

    string currentLevelName = Application.loadedLevelName;

    //Preload the menu scene so we can access it's settings without too much loading time
    var asyncOp = Application.LoadLevelAsync("Menu");
    // The menu loads in the background, but activation is held back until the save data below has
    // been written.
    asyncOp.allowSceneActivation = false;

    var StartTime = Time.time;
    var StartPosition = Player.position;
    var TargetPosition = Player.position + new Vector3(0f, EndHeight, 0f);

    // Rotation is reset first so that start and target angles come from a known zero baseline.
    Player.rotation = Quaternion.identity;

    var StartRotation = Player.rotation.eulerAngles;
    // Adds a quarter turn for each full 10 units of EndHeight. For example, EndHeight 25 gives
    // floor(2.5) = 2, which is 180 degrees.
    var TargetRotation = StartRotation + new Vector3(0, 90 * Mathf.Floor(EndHeight / 10), 0);

    var MainCamera = Camera.main;
    var CamController = MainCamera.GetComponent<CameraController>();
    // Disables the camera controller so it does not compete with the scripted camera moves below.
    if (CamController) {
      CamController.StopAllCoroutines();
      CamController.enabled = false;
    }

    var CamStartPositionOffset = MainCamera.transform.position - Player.position;
    var CamStartRotation = MainCamera.transform.rotation;
    var CamTargetRotation = Quaternion.Euler(new Vector3(0, 5, 180));
    var CamTargetPositionOffset = new Vector3(-0.2994784f, 0, -2.453227f);
    while (Time.time - StartTime < Duration) {
      // t is elapsed time normalized to 0..1, and Curve shapes only the vertical lift.
      var t = (Time.time - StartTime) / Duration;
      var prog = Curve.Evaluate(t);

      Player.position = Vector3.Lerp (StartPosition, TargetPosition, prog);
      var HoloColor = LevelEndHoloMat.GetColor("_SecondColor");
      // The holo's second-colour alpha falls as the lift proceeds and reaches 0 at half the lift
      // progress.
      HoloColor.a = 1 - 2 * prog;
      LevelEndHoloMat.SetColor("_SecondColor", HoloColor);

      // Rotation and camera use their own cosine ease, independent of Curve. For example, t = 0.25
      // gives about 0.146 and t = 0.5 gives 0.5.
      prog = (-Mathf.Cos(t * Mathf.PI) + 1) / 2;
      Player.rotation = Quaternion.Euler(Vector3.Slerp (StartRotation, TargetRotation, prog));
      MainCamera.transform.position = Player.position + Vector3.Lerp(CamStartPositionOffset, CamTargetPositionOffset, prog);
      MainCamera.transform.rotation = Quaternion.Lerp(CamStartRotation, CamTargetRotation, prog);

      yield return 0;
    }

    // The last loop frame can stop short of t = 1, so the final pose of player and camera is set
    // explicitly below.
    var playerController = Player.GetComponent<PlayerController>();
    //make sure we dont die in the next second
    var interfaceHandler = Player.GetComponent<InterfaceHandler>();
    playerController.enabled = false;

    Player.rotation = Quaternion.Euler(TargetRotation);
    Player.position = TargetPosition;

    MainCamera.transform.position = Player.position + CamTargetPositionOffset;
    MainCamera.transform.rotation = CamTargetRotation;

    //Delete checkpoint stuff, so the player wont respawn on it, when you go back to the main Menu.
    CheckpointManager.ClearResetableList();

    // Detaches the object tagged BGM and keeps it across the scene load so the music carries into
    // the menu.
    var BGM = GameObject.FindWithTag("BGM");
    BGM.transform.parent = null;
    DontDestroyOnLoad(BGM);

    // Computes the score from collected coins against the level's total.
    var newScore = LuxGameUtilities.GetScore(interfaceHandler.Collectables, interfaceHandler.MaxCollectables);

    //Do things that make it look as if the player just entered a doorway and then return to the menu
    SaveGame.ContinueLevel = LevelName;
    // These static fields tell the menu which screen to open and how many coins to replay on the
    // level's button.
    MenuManager.startScreen = MenuManager.GetScreenNameForScene(currentLevelName);
    MenuManager.lastCollectedCoins = interfaceHandler.Collectables;
    MenuManager.levelEnd = true;
    SaveGame.LastCompletedLevel = currentLevelName;
    var lastScore = SaveGame.GetLevelScore(currentLevelName);
    MenuManager.completedLevelLastScore = lastScore;

    // The saved score only ever rises; the previous best is kept for the menu's display.
    if (newScore > lastScore)
      SaveGame.SetLevelScore(currentLevelName, newScore);
    SaveGame.SetMaxCoinsInLevel(currentLevelName, interfaceHandler.MaxCollectables);
    
    //Finish the async level loading now.
    asyncOp.allowSceneActivation = true;
    // Activates the preloaded menu and waits for the load to finish.
    yield return asyncOp;
  }


  /// <summary>
  /// In the editor, draws a line from this object up to the end height and a box at its base.
  /// </summary>
  void OnDrawGizmos() {
    RenderUtilities.CreateLineMaterial();
    var endPos = transform.TransformPoint(new Vector3(0, EndHeight, 0));
    Gizmos.color = new Color(.5f, .5f, 0);
    Gizmos.DrawLine (transform.position, endPos);
    RenderUtilities.DrawBox(transform.position, transform.rotation, Gizmos.color);
  }
}
