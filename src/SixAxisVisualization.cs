using UnityEngine;

//simple class to apply a rotation to the Joycons
//matching what the sixaxis input is
public class SixAxisVisualization : MonoBehaviour {
	public FlightController controls;

	public Transform rightJoyCon;
	public Transform leftJoyCon;

	public float xAxisMaxDegrees;
	public float yAxisMaxDegrees;
	public float throttleMaxDegrees;
	void Update () {
		// Without controls, both controllers keep their last rotation.
		if (controls != null) {
			Vector2 SixAxisStick = controls.GetCurrentStick();
			float SixAxisThrottle = controls.GetCurrentThrottle();
			// Throttle turns the left controller about Y. A throttle of 0.5 with a 40 degree
			// maximum gives 20 degrees.
			leftJoyCon.localRotation = Quaternion.Euler (0.0f, SixAxisThrottle * throttleMaxDegrees, 0.0f);
			// Stick Y is negated on Z, so pushing the stick forward tilts the right controller the
			// opposite way.
			rightJoyCon.localRotation = Quaternion.Euler (0.0f, SixAxisStick.x * xAxisMaxDegrees, -SixAxisStick.y * yAxisMaxDegrees);
		}
	
	}
}
