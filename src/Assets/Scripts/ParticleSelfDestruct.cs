using UnityEngine;

public class ParticleSelfDestruct : MonoBehaviour {
	// Update is called once per frame
	void Update () {
		// Removes the object once its particle system has no live particles left.
		if (!particleSystem.IsAlive())
			Destroy(gameObject);
	}
}
