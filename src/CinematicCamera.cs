/*
 * Free-flying camera: enabling it hides the GUI roots, hands the view to MouseLook and turns off
 * the flight camera and flight controls, and disabling it undoes each of these.
 */
using UnityEngine;
using Rewired;

public class CinematicCamera : MonoBehaviour {

	public Transform[] guiRoots;
	public float speed = 500;
	public FlightController controls;

	private FlightCamera flightCamera;
	private MouseLook mouseLook;
	private Player player;

	void Awake () {
		mouseLook = GetComponent<MouseLook>();
		flightCamera = GetComponent<FlightCamera>();
		player = ReInput.players.GetPlayer(0);
	}

	void Update () {
		// Yaw and roll both move sideways and throttle and pitch both move forward, at speed units
		// per second, doubled while Shift is held.
		float h = player.GetAxis("Yaw") + player.GetAxis("Roll");
		float v = player.GetAxis("Throttle") + player.GetAxis("Pitch");
		float speed = this.speed;
		if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
			speed *= 2.0f;
		}
		Vector3 translation = new Vector3(h, 0, v) * Time.deltaTime * speed;
		transform.Translate(translation, Space.Self);
	}

	public void OnEnable()
	{
		enabled = true;
		foreach (var root in guiRoots) {
			if (root.gameObject.activeSelf) {
				root.gameObject.SetActive(false);
			}
		}

		mouseLook.enabled = true;
		flightCamera.enabled = false;
		controls.enabled = false;
	}

	public void OnDisable()
	{
		this.enabled = false;

		foreach (var root in guiRoots) {
			if (!root.gameObject.activeSelf) {
				root.gameObject.SetActive(true);
			}
		}

		mouseLook.enabled = false;
		flightCamera.enabled = true;
		controls.enabled = true;
	}
}
