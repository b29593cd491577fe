using UnityEngine;

/// <summary>
/// Behaviour of Boss_01 (Boss_01_CanonLookAtPlayer)
/// This script redirects the rotation to the Player.
/// </summary>
public class Boss_01_CanonLookAt : MonoBehaviour{

	GameObject Player;
	Quaternion OffsetRotation;

	// Use this for initialization
	void Start () {
		// The inverse of the start rotation, applied on the right each frame as a fixed local
		// correction.
		OffsetRotation = Quaternion.Inverse(transform.rotation);
		// Needs an object tagged Player already present at Start.
		Player = GameObject.FindWithTag("Player");
	}
	
	// Update is called once per frame
	void Update () {
		Debug.DrawLine(Player.transform.position, transform.position, Color.red);
		transform.rotation = Quaternion.LookRotation(Player.transform.position - transform.position) * OffsetRotation;
	}
}

/// <summary>
/// Behaviour of Boss_01 (Boss_01_CanonRotation)
/// Enable to rotation of Canons.
/// </summary>
public class Boss_01_CanonRotator : MonoBehaviour{
	public Vector3 RotationSpeed;

	Quaternion OffsetRotation;
	Quaternion CurrentRotation;

	// Use this for initialization
	void Start () {
		CurrentRotation = Quaternion.identity;
		OffsetRotation = transform.localRotation;
	}
	
	// Update is called once per frame
	void Update () {
		// RotationSpeed is degrees per second per axis. It accumulates around the start pose;
		// (0,90,0) turns a quarter per second.
		CurrentRotation = CurrentRotation * Quaternion.Euler(RotationSpeed * Time.deltaTime);
		transform.localRotation = CurrentRotation * OffsetRotation;
	}
}

/// <summary>
/// Behaviour of Boss_01 (Boss_01_Idle)
/// </summary>
public class Boss_01_Idle : MonoBehaviour{

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
