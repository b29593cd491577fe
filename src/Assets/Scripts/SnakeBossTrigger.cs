/*
 * Base trigger volume: when an object of the chosen kind enters, it finds the object tagged
 * "Boss", takes its SnakeBoss component and passes it to the overridable Activate, where
 * subclasses apply their effect. Triggered is set only once a SnakeBoss is found, so TriggerOnce
 * blocks later entries only after a successful activation.
 */
using UnityEngine;

public class SnakeBossTrigger : MonoBehaviour
{
    public enum Triggerer { Player, Boss };
    protected bool Triggered                   = false;
    public bool TriggerOnce                    = true;
    public Triggerer TriggeringObject	        = Triggerer.Player;
	
    public virtual void OnDrawGizmos() { }
	protected virtual void Activate(SnakeBoss BossComponent) { }
    void OnTriggerEnter(Collider c)
    {
        if (TriggerOnce && Triggered)
            return;
        
        // The player case looks for a PlayerController on the entering collider, and the boss case
        // looks for a SnakeBossHead, so other boss parts do not fire it.
        if (TriggeringObject == Triggerer.Player && c.GetComponent<PlayerController>() ||
            TriggeringObject == Triggerer.Boss && c.transform.GetComponent<SnakeBossHead>())
        {
            GameObject BossObject = GameObject.FindWithTag("Boss");
            if (BossObject) {
                SnakeBoss BossComponent = BossObject.GetComponent<SnakeBoss>();
                if (BossComponent) {
                    Triggered = true;
                    Activate(BossComponent);
                } else {
                    Debug.LogWarning("There is no Boss to be Triggered");
                }
            }
        }
    }
}
