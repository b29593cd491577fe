/*
 * A projectile that waits Delay seconds, flies along Direction for TTL seconds, then destroys
 * itself after spawning four copies of Projectile at its position. Each copy gets this component
 * with a one-second TTL and moves forward, left, right or back. ShotDepth drops by one with each
 * generation, and at zero nothing is spawned, which ends the chain.
 */
using UnityEngine;

public class Shotception : MonoBehaviour 
{
    public GameObject Projectile;
    public Vector3 Direction;
    public float Velocity;
    public int ShotDepth = 5;
    public float TTL = 3;
    public float Delay = 1;
    
    void Start()
    {
        // Normalising here makes Velocity the speed in units per second, whatever length Direction
        // was given in the inspector.
        Direction = Direction.normalized;
    }

	// Update is called once per frame
	void Update () 
	{
	    if (Delay != 0) {
	        // Clamping at zero lets the countdown land exactly on 0, so the != 0 test ends this
	        // phase.
	        Delay = Mathf.Clamp(Delay - Time.deltaTime, 0, Delay);
	        return;
	    }
	    if (TTL != 0) {
	        TTL = Mathf.Clamp(TTL - Time.deltaTime, 0, TTL);
	        transform.localPosition += Direction * Velocity * Time.deltaTime;
	        return;
	    }
        for (int i = 0; i < 4 && ShotDepth != 0; i++) {
            GameObject go = Instantiate(Projectile) as GameObject;
            Shotception sh = go.AddComponent<Shotception>();
            sh.TTL = 1;
            sh.ShotDepth = ShotDepth - 1;
            sh.Projectile = Projectile;
            sh.Velocity = Velocity;
            sh.Delay = 0;
            switch (i) {
                case 0:
                    sh.Direction = Vector3.forward;
                    break;
                case 1:
                    sh.Direction = Vector3.left;
                    break;
                case 2:
                    sh.Direction = Vector3.right;
                    break;
                case 3:
                    sh.Direction = Vector3.back;
                    break;
            }
            go.transform.position = transform.position;
                
        }
        Destroy(gameObject);
	}
}
