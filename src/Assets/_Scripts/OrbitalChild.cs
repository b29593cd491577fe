/*
 * Damages a player that touches this child of an Orbital, using the parent's damage value as Shot
 * damage. The parent's audio plays only when DoDamage returns true.
 */
using UnityEngine;

public class OrbitalChild : MonoBehaviour
{
    private Orbital parent;

    private void Start()
    {
        // The parent object must carry an Orbital, or damage lookups will fail.
        parent = transform.parent.GetComponent<Orbital>();
    }

    private void OnTriggerEnter(Collider collider)
    {
        GameObject go = collider.gameObject;
        PlayerController controller = go.GetComponent<PlayerController>();
        if(controller != null)
        {          
            bool result = controller.DoDamage(
                parent.damage, DamageType.Shot, gameObject);
            if(result && parent.audio)
            {
                parent.audio.Play();
            }
        }
    }
}
