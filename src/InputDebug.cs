/*
 * Debug overlay for a flight controller's input. Each frame it feeds stick, yaw and throttle
 * values into on-screen circles. It also draws a panel with the puppet airfoil's bank and climb
 * angles and, when six-axis is on, two motion sensors' tilt.
 */
using UnityEngine;

using Rewired;

public class InputDebug : MonoBehaviour {

	public FlightController controls;
	public DebugInputCircle[] stickCircle;

	Airfoil airfoil;
	Player input;

	// Use this for initialization
	void Start () {
		airfoil = controls.puppet.GetComponent<Airfoil>();
		// Rewired players are zero-based, so player 1 reads ReInput player 0.
		input = ReInput.players.GetPlayer(controls.playerNumber - 1);
	}

	// Update is called once per frame
	void Update () {
		if (controls == null || controls.input == null) {
			return;
		}

		//set the circles. Also disable them if they aren't used

		//individual circles
		if (controls.mouseControls) {
			// Circle 3 shows the mouse stick and is hidden without mouse controls. Circle 1 shows
			// yaw on X and circle 2 shows throttle on Y.
			stickCircle[3].gameObject.SetActive(true);
			stickCircle[3].inputVector = controls.GetMouseStick();
		} else {
			stickCircle[3].gameObject.SetActive(false);
		}

		stickCircle[0].inputVector = controls.input.GetAxis2D("Roll", "Pitch");
		stickCircle[1].inputVector = new Vector2(controls.input.GetAxis("Yaw"), 0);
		stickCircle[2].inputVector = new Vector2(0, controls.input.GetAxis("Throttle"));
	}

	void OnGUI() {
		Rect labelRect = new Rect(Screen.width-200, 300, 200, 1000);

		if (airfoil != null) {
			GUI.Box(labelRect, "Airfoil");
			GUILayout.BeginArea(labelRect);
			GUILayout.Label("Bank:  " + airfoil.bankAngle);
			GUILayout.Label("Climb: " + airfoil.climbAngle);

			if (controls.input.GetButton("Zoom") || InputHelper.GetAxisBothButtons(controls.input, "Yaw")) {
				GUILayout.Label("ZOOM!");
			}
		}

		if (GameSettings.options.sixAxis) {
			GUILayout.Label("Six Axis:");
			for (int i = 0; i < 2; i++) {
				Quaternion orientation = InputHelper.GetSixAxisRotation(input, i);

				//put into the same translation as the Airfoil
				orientation = orientation * Quaternion.Euler(Vector3.right * 90f);

				Vector3 rt = orientation * Vector3.right;
				Vector3 fw = orientation * Vector3.forward;
				// The Y components of the rotated right and forward axes are scaled to ±90, so for
				// example 0.5 becomes 45.
				float rt2 = rt.y * 90.0f;
				float fw2 = fw.y * 90.0f;

				GUILayout.Label("Sensor " + i);
				GUILayout.Label("X: " + rt2);
				GUILayout.Label("Y: " + fw2);
			}
		}

		GUILayout.EndArea();
	}
}
