/*
 * Sets the attached Airfoil's thrust direction to Vector3.up at start.
 */
using UnityEngine;

[RequireComponent(typeof(Airfoil))]
public class Helicopter : MonoBehaviour {
	Airfoil airfoil;

	void Start() {
		airfoil = GetComponent<Airfoil>();
		airfoil.thrustDirection = Vector3.up;
	}
}
