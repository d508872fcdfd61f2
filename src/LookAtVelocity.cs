/*
 * Turns the rigidbody's object to face its velocity each physics step with world up, skipping rest
 * because LookRotation needs a nonzero direction.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class LookAtVelocity : MonoBehaviour 
{
	void FixedUpdate()
	{
		Vector3 velocity = GetComponent<Rigidbody>().velocity;
		if (velocity != Vector3.zero)
			transform.rotation = Quaternion.LookRotation(velocity, Vector3.up);
	}
}
