using UnityEngine;

public class Zone : Trigger 
{

    /// <summary>
    /// Higher wins when zones overlap.
    /// </summary>
    public int Priority;

	// Use this for initialization
    protected override void Start() {
        base.Start();
    }

	// Update is called once per frame
    protected override void Update() {
	
	}

    /// <summary>
    /// Does nothing here; subclasses apply their settings to the sender.
    /// </summary>
    public virtual void SetActive( object sender ) { }

    public override void onTriggerEnter(object sender) { }

    public override void onTriggerExit(object sender) { }

    public override void onTriggerStay(object sender) { }
}
