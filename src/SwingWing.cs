/*
 * Each physics step, maps the Airfoil throttle onto a 0–1 fraction and uses it to sweep both wings
 * by mirrored yaw angles. The same fraction can also slide the wings and engine section along
 * local forward. With default settings, a throttle of 1.0 gives (1.0−0.5)/1.0 = 0.5, which is a
 * 17.5° sweep.
 */
using UnityEngine;

[RequireComponent(typeof(Airfoil))]
public class SwingWing : MonoBehaviour {
	public Transform wingRight;
	public Transform wingLeft;

	public Transform engineSection;

	public float minWingSwing = 0f;
	public float maxWingSwing = 35f;

	public float maxEnginePush = -0.05f;

	public float maxWingPush = 0f;

	[Range(0.5f, 1.5f)]
	public float minThrottle = 0.5f;
	[Range(0.5f, 1.5f)]
	public float maxThrottle = 1.5f;
	
	private Airfoil airfoil;
	
	void Start () {
		airfoil = GetComponent<Airfoil>();
	}
	
	void FixedUpdate () {
		float powerFraction = (airfoil.throttle - minThrottle) / (maxThrottle - minThrottle);
		powerFraction = Mathf.Clamp(powerFraction, 0f, 1f);

		float angle = Mathf.Lerp(minWingSwing, maxWingSwing, powerFraction);
		wingRight.localRotation = Quaternion.Euler(0, angle, 0);
		wingLeft.localRotation = Quaternion.Euler(0, -angle, 0);
		
		// A zero push leaves the wing positions as placed in the scene, instead of snapping them
		// to the origin.
		if (maxWingPush != 0) {
			wingRight.localPosition = Vector3.forward * maxWingPush * powerFraction;
			wingLeft.localPosition = Vector3.forward * maxWingPush * powerFraction;
		}

		if (engineSection != null) {
			engineSection.localPosition = Vector3.forward * maxEnginePush * powerFraction;
		}
	}
}
