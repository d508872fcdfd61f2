using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class LookAtVelocity : MonoBehaviour 
{
	/// <summary>
	/// Runs in the physics step so it follows the rigidbody's current velocity, keeping world up as
	/// up.
	/// </summary>
	void FixedUpdate()
	{
		transform.rotation = Quaternion.LookRotation(GetComponent<Rigidbody>().velocity, Vector3.up);
	}
}
