/*
 * Each frame, turns the stick bone and moves the throttle bone toward targets read from the
 * controller. With no controller at Start, it disables itself and hides its children until
 * SetController turns both back on.
 */
using UnityEngine;

// animates the control stick and throttle lever to match the player's inputs
public class CockpitAnimator : MonoBehaviour {

	public FlightController controller;
	public Transform stickBone;
	public Transform throttleBone;

	private const float slerpSpeed = 0.075f;
	private const float lerpSpeed = 0.15f;

	public float maxStickPitch = 20.0f;
	public float maxStickRoll = 40.0f;
	public float maxThrottle = 0.0725f;

	void Start () {
		// no controller defined, so hide the cockpit parts
		if (controller == null) {
			this.enabled = false;
			foreach (Transform child in transform) {
				child.gameObject.SetActive(false);
			}
			return;
		}
	}

	public void SetController(FlightController newController) {
		controller = newController;
		
		this.enabled = true;
		foreach (Transform child in transform) {
			child.gameObject.SetActive(true);
		}
		// In multiplayer, a cockpit still on the Default layer moves to the P1Only or P2Only layer
		// that matches the controller's player.
		if (GameSettings.playerCount > 1 && gameObject.layer == LayerMask.NameToLayer("Default")) {
			if (controller.playerNumber == 1) {
				Utils.SetLayerRecursively(gameObject, LayerMask.NameToLayer("P1Only"));
			}
			if (controller.playerNumber == 2) {
				Utils.SetLayerRecursively(gameObject, LayerMask.NameToLayer("P2Only"));
			}
		}
	}

	void Update () {
		// controller could be deleted on respawn, wait until assigned
		if (controller == null || GameTime.isPaused) {
			return;
		}

		Vector2 stick = controller.GetCurrentStick();
		float throttle = controller.GetCurrentThrottle();
		// At the default limits, full stick deflection of 1 gives 20 degrees of pitch and 40
		// degrees of roll, with the roll sign reversed.
		Quaternion stickDesiredRotation = Quaternion.Euler(stick.y*maxStickPitch, 0, -stick.x*maxStickRoll);
		Vector3 throttleDesiredPosition = Vector3.forward * throttle * maxThrottle;

		// The blend factors are fixed per frame, so how fast the bones ease toward their targets
		// depends on the frame rate.
		stickBone.localRotation = Quaternion.Slerp(stickBone.localRotation, stickDesiredRotation, slerpSpeed);
		throttleBone.localPosition = Vector3.Lerp(throttleBone.localPosition, throttleDesiredPosition, lerpSpeed);
	}
}
