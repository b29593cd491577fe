/*
 * A trigger zone that, once it becomes the highest-priority zone the player is inside, copies its
 * camera settings onto the main camera's CameraController and asks it to change view. Entering and
 * leaving only register the zone with the player's camera zone manager, which decides whether
 * SetActive runs.
 */
using UnityEngine;

public class CameraZone : Zone {

    public CameraFocusType FocusType;
    public GameObject ObjectToFocus;
    public string TagToFocus;
    public Vector3 CameraOffset;
    public bool IncludeParentRotation;
    public RenderMatrix RenderMatrix;

    public float Duration = 3.0f;
    public float OrthographicSize = 10.0f;
    public float FOV = 60.0f;
    public float Near = 0.3f;
    public float Far = 1000.0f;

	// Use this for initialization
    protected override void Start() {
        
    }

	// Update is called once per frame
    protected override void Update () {
	    
	}

    public override void SetActive(object sender)
    {
        // The controller is looked up again on every activation; if the main camera has no
        // CameraController, nothing is changed.
        CameraController controller = Camera.main.GetComponent<CameraController>();
        if (controller)
        {
            controller.FocusType = this.FocusType;
            controller.ObjectToFocus = this.ObjectToFocus;
            controller.TagToFocus = this.TagToFocus;
            controller.Duration = this.Duration;
            controller.CameraOffset = this.CameraOffset;
            controller.IncludeParentRotation = this.IncludeParentRotation;
            controller.RenderMatrix = this.RenderMatrix;
            controller.OrthographicSize = this.OrthographicSize;
            controller.FOV = this.FOV;
            controller.Near = this.Near;
            controller.Far = this.Far;
            // ChangeView runs after every field is copied, so the controller switches using the
            // complete new settings.
            controller.ChangeView();
        }
    }

    public override void onTriggerEnter(object sender) {
        // Only a PlayerController sender counts; any other object passing through the trigger is
        // ignored.
        if (!(sender is PlayerController))
            return;
        PlayerController player = sender as PlayerController;
        player.CameraZoneManager.EnteredZone( this );
    }

    public override void onTriggerExit(object sender) {
        if (!(sender is PlayerController))
            return;
        PlayerController player = sender as PlayerController;
        player.CameraZoneManager.LeftZone(this);
    }
}
