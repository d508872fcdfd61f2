/*
 * Drives a flight camera rig that follows a pilot through chase, cockpit, fly-by, target-tracking
 * and flight-assist modes, and manages the reticle GUI and speed particles. SetPuppet caches the
 * pilot's components and scales the follow offset to the craft, and Start builds the helper
 * transforms that Update relies on. Each frame Update stretches the offset and field of view with
 * throttle, places the shared lookTarget for the current mode, adds accumulated look rotation,
 * then moves the rig from lookTarget. SwitchCameraMode and ToggleGUI change the mode and show,
 * hide, spawn or destroy the GUI, raising onNewCanvas when a canvas is spawned.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class FoxRunCamera : MonoBehaviour 
{
	#region events
	public delegate void NewCanvas(Canvas newCanvas);
	/// <summary>
	/// Raised by ToggleGUI right after a fresh reticle canvas is instantiated, so listeners can
	/// bind to the new instance.
	/// </summary>
	public event NewCanvas onNewCanvas;
	#endregion

	#region properties
	public EFlightCameraMode mode;
	public float rotateSpeed = 10;
	public float rotateGravity = 0.1f;
	public float rotateStayZone = 0.5f;
	public float chaseRotateSpeed = 2;
	public float throttleSpring = 0.5f;
	public float zoomFov = 30;
	public float zoomSpeed = 10;
	public float fovSpring = 20;
	/// <summary>
	/// Multiplied by the pilot collider's z length in SetPuppet, so for a craft 4 units long it
	/// becomes (0, 2, -8).
	/// </summary>
	public Vector3 baseOffset = new Vector3(0, 0.5f, -2f);
	public Vector3 bombingOffset = new Vector3(0, -0.25f, -2.2f);
	/// <summary>
	/// Current offset in the rig's local space. Update rescales its z with throttle and zeroes it
	/// in cockpit mode, and SwitchCameraMode restores it from originalOffset.
	/// </summary>
	public Vector3 offset;
	public float bombingTilt = 20;
	public float flyByDistance = 100;
	public bool mouseControls;
	public Transform pilot, target;
	public Transform[] guiRoots;
	public Canvas reticleCanvasPrefab, reticleCanvas;
	public ParticleSystem goFastParticles;
	public ParticleSystem goFastReverseParticles;
	[HideInInspector]
	public bool forceGUIDisabled = false;
	/// <summary>
	/// Play-field box copied from the airfoil in SetPuppet; chase mode pulls the look target toward
	/// its center.
	/// </summary>
	public Bounds cameraBounds;

	private Transform targettingCone;
	private Camera cam;
	private Transform lookTarget;
	private Transform flightAssistTarget;
	private Transform cockpit;
	private FoxRunAirfoil pilotAirfoil;
	private Fighter fighter;
	private float originalNearClip;
	private Vector3 originalOffset;
	private float originalFov;

	/// <summary>
	/// Stick magnitudes at or below this are ignored. Larger ones are remapped so the look rate
	/// starts from zero at the deadzone edge.
	/// </summary>
	private float rotateDeadzone = 0.5f;
	/// <summary>
	/// Accumulated look rotation in degrees (pitch, yaw). It is applied on top of the mode's pose
	/// every frame and decayed by ResetRotateDelta when input stops.
	/// </summary>
	private Vector3 rotateDelta = Vector3.zero;
	private Vector2 oldMousePos = Vector2.zero;
	private Vector2 oldRightStick = Vector2.zero;
	private FlightController controls;
	/// <summary>
	/// Order used by NextCameraMode; TrackTarget and FlightAssist are reachable only through
	/// SwitchCameraMode.
	/// </summary>
	private List<EFlightCameraMode> cameraCycle = new List<EFlightCameraMode>() { EFlightCameraMode.Chase, EFlightCameraMode.Cockpit, EFlightCameraMode.FlyBy, };
	#endregion

	public Camera WorldCamera
	{
		get { return cam; }
	}

	public Vector3 FlightAssistVector
	{
		// Only valid after Start has created the flight assist helper.
		get { return flightAssistTarget.forward; }
	}

	/// <summary>
	/// Passing null disables this component so Update stops running. Otherwise the pilot must carry
	/// a FoxRunAirfoil and a Collider, since both are used without checks.
	/// </summary>
	public void SetPuppet (Transform newPuppet)
	{
		pilot = newPuppet;
		
		if (pilot == null) {
			this.enabled = false;
		} else {
			this.enabled = true;
			pilotAirfoil = pilot.GetComponent<FoxRunAirfoil> ();
			fighter = pilot.GetComponent<Fighter> ();
			controls = pilot.GetComponentInChildren<FlightController> ();
			// Scaling by the craft's length keeps a similar framing for small and large craft.
			offset = baseOffset * pilot.GetComponent<Collider>().bounds.size.z;
			originalOffset = offset;
			
			cameraBounds = pilotAirfoil.bounds;
			
			// A child named cockpit is optional; without it, cockpit mode sits at the pilot's
			// origin.
			cockpit = pilot.Find ("cockpit");
			
			if (cockpit == null)
				cockpit = pilot;
		}
	}
	
	private void Start ()
	{
		// create camera target objects
		GameObject lookTargetObject = new GameObject ();
		lookTargetObject.name = "CameraLookTarget";
		lookTarget = lookTargetObject.transform;
		
		GameObject flightAssistTargetObject = new GameObject ();
		flightAssistTargetObject.name = "CameraFlightAssistTarget";
		flightAssistTarget = flightAssistTargetObject.transform;
		
		// The camera is found before SetPuppet runs so that its near clip and field of view can be
		// saved as the baselines restored and sprung from later.
		cam = GetComponentInChildren<Camera> ();
		
		originalNearClip = cam.nearClipPlane;
		
		SetPuppet (pilot);
		
		// Saved again here because SetPuppet only sets it when a pilot is assigned.
		originalOffset = offset;
		originalFov = cam.fieldOfView;
	}
	
	private void Update ()
	{
		if (pilot == null)
			return;
		
		if (controls != null) {
			mouseControls = controls.mouseControls;
		}
		
		Vector2 leftStick = Vector2.zero, rightStick = Vector2.zero;
		if (controls != null && !controls.doomyControls) {
			leftStick = Vector2.zero;
			rightStick = Vector2.zero;
		}
		
		if (pilotAirfoil != null) {
			// Throttle 1 leaves the offset unchanged. With throttleSpring 0.5, throttle 2 gives a
			// factor of 1.5 and throttle 0 a factor of 0.5, pulling the camera back or in along z.
			float throttleSpring = (pilotAirfoil.throttle - 1) * this.throttleSpring;
			throttleSpring++;
			
			offset.z = originalOffset.z * throttleSpring;

			if (pilotAirfoil.throttle > 0) {
				// For example, originalFov 60, fovSpring 20 and throttle 1.5 aim at 70 degrees,
				// eased in at a rate of 10 per second.
				float targetFov = originalFov + (pilotAirfoil.throttle-1) * fovSpring;
				cam.fieldOfView = Mathf.Lerp (cam.fieldOfView, targetFov, 10f * Time.deltaTime);
			}
		}
		
		// Tracking needs a guided target from the pilot's Fighter. Once there is none, the camera
		// drops back to chase mode in the same frame.
		if (mode == EFlightCameraMode.TrackTarget) {
			target = fighter.guidedTarget;
			
			if (target == null) {
				mode = EFlightCameraMode.Chase;
			}
		} 
		
		if (mode == EFlightCameraMode.Chase) {
			lookTarget.position = pilot.position;
			
			// constrain camera to play field
			Vector3 p = lookTarget.position;
			// Only x and y are pulled toward the bounds center, by 0.8 and 0.7 of the distance.
			// With a center at (0, 10), a pilot at (10, 20) is framed from (8, 17), so the camera
			// moves less than the craft near the edges.
			Vector3 r = p - cameraBounds.center;
			
			float xModifier = 0.8f;
			float yModifier = 0.7f;
			
			p.x = cameraBounds.center.x + r.x * xModifier;
			p.y = cameraBounds.center.y + r.y * yModifier;
			
			lookTarget.position = p;
			// Follows 70% of the pilot's rotation, softening rolls and pitches in the view.
			lookTarget.rotation = Quaternion.Lerp (Quaternion.identity, pilot.rotation, 0.7f);
		} else if (mode == EFlightCameraMode.FlyBy) {
			// The camera holds still until it is more than flyByDistance from the look target,
			// which still holds last frame's pilot position here. It then jumps ahead to wait for
			// the next pass.
			if ((transform.position - lookTarget.position).magnitude > flyByDistance) {
				transform.position = GetFlyByPosition();
			}
			
			lookTarget.position = pilot.position;
			lookTarget.LookAt (pilot);
		} else if (mode == EFlightCameraMode.TrackTarget) {
			lookTarget.position = pilot.position;
			lookTarget.LookAt (target);
		} else if (mode == EFlightCameraMode.FlightAssist) {
			lookTarget.position = pilot.position;
		} else if (mode == EFlightCameraMode.Cockpit) {
			lookTarget.position = cockpit.position;
			lookTarget.rotation = cockpit.rotation;
			
			// Cleared so the camera sits exactly at the cockpit; switching modes restores it.
			offset = Vector3.zero;
		}
		
		// Flight assist steers lookTarget from its own input, so the free-look rotation is not
		// added in that mode.
		if (mode != EFlightCameraMode.FlightAssist) {
			UpdateLookControls (rightStick);
		}
		
		// Fly-by keeps its fixed position and only turns to face the pilot.
		if (mode == EFlightCameraMode.FlyBy) {
			transform.LookAt (pilot);
		} else if (mode == EFlightCameraMode.Cockpit) {
			transform.position = lookTarget.position;
			transform.rotation = lookTarget.rotation;
		} else if (mode == EFlightCameraMode.FlightAssist) {
			transform.position = lookTarget.position;
			transform.rotation = lookTarget.rotation;
			transform.Translate (offset, Space.Self);
		} else {
			transform.position = lookTarget.position;
			// Chase and TrackTarget ease toward lookTarget's rotation at chaseRotateSpeed per
			// second. They then push back by the offset along the rig's own axes, so the offset
			// follows the view.
			transform.rotation = Quaternion.Slerp (transform.rotation, lookTarget.rotation, Time.deltaTime * chaseRotateSpeed);
			transform.Translate (offset, Space.Self);   
		}
		
		// A near plane of 0.05 keeps nearby cockpit geometry from being clipped; other modes
		// return to the camera's own value.
		if (mode == EFlightCameraMode.Cockpit)
			cam.nearClipPlane = 0.05f;
		else
			cam.nearClipPlane = originalNearClip;
		
		if (goFastParticles != null) {
			// goFastReverseParticles must be assigned whenever goFastParticles is, since the
			// method uses both without checks.
			UpdateGoFastParticles (pilotAirfoil, transform, goFastParticles, goFastReverseParticles);
		}
	}

	/// <summary>
	/// Shows forward streaks when the camera looks roughly along the craft's heading and reverse
	/// streaks when it looks back. Alpha is airspeed minus an angle penalty, where goFastMod is
	/// (airspeedScalar - 0.6) * 3, so airspeed 1 gives 1.2.
	/// </summary>
	void UpdateGoFastParticles (FoxRunAirfoil airfoil, Transform cam, ParticleSystem goFastParticles, ParticleSystem goFastReverseParticles)
	{
		float minAngleOff = 50;
		float goFastScale = 3;
		
		float goFastMod = (airfoil.airspeedScalar - .6f) * goFastScale;
		float angleOff = Vector3.Angle (airfoil.transform.forward, cam.forward);
		bool goingReverseMotion = false;
		
		// Beyond 50 degrees between the craft's forward and the camera's forward, the view counts
		// as looking backward.
		if (angleOff > minAngleOff)
			goingReverseMotion = true;
		
		if (goingReverseMotion) {
			// disable forward go fast
			goFastParticles.gameObject.SetActive (false);
			
			// make goFastMod negative depending on how off we are from 90 degrees
			float targetLerp = (angleOff - minAngleOff) / (180 - minAngleOff);
			
			// The penalty falls from 1 at 50 degrees to 0 at 180. At 115 degrees targetLerp is 0.5
			// and 0.5 is subtracted, so airspeed 1 leaves an alpha of 0.7.
			goFastMod -= Mathf.Lerp (1, 0, targetLerp);
			
			if (goFastMod > 0) {
				goFastReverseParticles.gameObject.SetActive (true);
				Color c = goFastReverseParticles.startColor;
				c.a = goFastMod;
				goFastReverseParticles.startColor = c;
			} else {
				goFastReverseParticles.gameObject.SetActive (false);
			}
		} else {
			// disable reverse go fast
			goFastReverseParticles.gameObject.SetActive (false);
			
			// The forward penalty grows with the angle. At 45 degrees 0.5 is subtracted, so
			// airspeed 0.8 (mod 0.6) gives an alpha of 0.1.
			goFastMod -= angleOff / 90;
			
			if (goFastMod > 0) {
				goFastParticles.gameObject.SetActive (true);
				Color c = goFastParticles.startColor;
				c.a = goFastMod;
				goFastParticles.startColor = c;
			} else {
				goFastParticles.gameObject.SetActive (false);
			}
		}
	}

	/// <summary>
	/// Only acts when the flightAssist option is on. It turns the assist helper by the stick, or by
	/// scaled mouse motion under mouse controls, yawing from the rig's current heading and
	/// accumulating pitch in rotationY clamped to ±90 degrees. That rotation is then copied to
	/// lookTarget.
	/// </summary>
	void UpdateFlightAssist (Vector2 leftStick, Vector2 rightStick)
	{
		if (GameSettings.options.flightAssist) {
			Vector2 rightStickEffect = leftStick;
			if (mouseControls) {
				// The frame the right button goes down keeps the stick value, so that click's
				// mouse motion is not turned into steering.
				if (Input.GetMouseButtonDown (1)) {
					// ignore mouseclick
				} else {
					rightStickEffect = new Vector2 (Input.GetAxis ("mouse x"), Input.GetAxis ("mouse y"));
					rightStickEffect *= (float)GameSettings.options.mouseSensitivity;
				}
			}
			
			flightAssistTarget.position = transform.position;
			
			if (rightStickEffect.sqrMagnitude > 0) {
				float y = transform.localEulerAngles.y + rightStickEffect.x;
				rotationY += rightStickEffect.y;
				rotationY = Mathf.Clamp (rotationY, -90, 90);
				// Pitch is negated because a positive Euler x tilts the view downward in Unity.
				flightAssistTarget.localEulerAngles = new Vector3 (-rotationY, y, 0);
				lookTarget.rotation = flightAssistTarget.rotation;
			}
			
			// While tracking, the helper takes lookTarget's rotation instead, so
			// FlightAssistVector follows the tracking view.
			if (mode == EFlightCameraMode.TrackTarget) {
				flightAssistTarget.rotation = lookTarget.rotation;
			}
		}
	}
	/// <summary>
	/// Accumulated assist pitch in degrees, kept between -90 and 90.
	/// </summary>
	private float rotationY;

	/// <summary>
	/// With mouse controls, dragging with the right button adds the per-frame mouse movement times
	/// 40 times the sensitivity-scaled speed, and releasing lets the rotation decay. With a stick,
	/// the magnitude past the deadzone is remapped to 0..1 (0.75 gives 0.5), and the total is
	/// clamped to ±90 pitch and ±180 yaw.
	/// </summary>
	void UpdateLookControls (Vector2 rightStick)
	{
		float speed = rotateSpeed * (float)GameSettings.options.lookSensitivity;
		
		if (controls != null) {
			if (mouseControls) {
				if (Input.GetMouseButtonDown (1)) {
					// Resyncing on the press frame stops the first drag frame from jumping by
					// movement made while the button was up.
					oldMousePos = FlightController.GetMouseStickRaw ();
				}
				if (Input.GetMouseButton (1)) {
					Vector2 newMousePos = FlightController.GetMouseStickRaw ();
					Vector2 diff = oldMousePos - newMousePos;
					
					diff *= 40 * speed;
					
					rotateDelta += new Vector3 (diff.y, diff.x, 0);
				} else {
					ResetRotateDelta ();
				}
			} else {
				if (rightStick.magnitude > rotateDeadzone) {
					float percent = (rightStick.magnitude - rotateDeadzone) / (1 - rotateDeadzone);
					
					Vector2 effect = rightStick * percent;
					
					rotateDelta += new Vector3 (-effect.y, effect.x, 0) * speed;
					
					rotateDelta = new Vector3 (Mathf.Clamp (rotateDelta.x, -90, 90), Mathf.Clamp (rotateDelta.y, -180, 180), 0);
				} else if (rightStick == Vector2.zero) {
					ResetRotateDelta ();
				}
			}
			
			// Stored every frame so the next frame's drag difference covers only one frame of
			// movement.
			oldMousePos = FlightController.GetMouseStickRaw ();
			oldRightStick = rightStick;
		}
		
		if (rotateDelta != Vector3.zero) {
			Vector3 rd = rotateDelta;
			// Applied in lookTarget's local axes after the mode has set its pose, so the rotation
			// is relative to the current view.
			lookTarget.Rotate (rd.x, rd.y, 0, Space.Self);
		}
	}

	/// <summary>
	/// Shrinks the rotation by rotateGravity * deltaTime of itself each frame. For example, 0.1 at
	/// 60 fps removes about 0.17% per frame, easing the view back to the mode's pose.
	/// </summary>
	void ResetRotateDelta ()
	{
		if (rotateDelta == Vector3.zero)
			return;
		
		float magnitude = rotateDelta.magnitude;
		
		if (magnitude > 0) {
			rotateDelta -= rotateDelta * (rotateGravity * Time.deltaTime);
		} else if (magnitude <= 0.01f) {
			rotateDelta = Vector3.zero;
		}
	}

	public void SetLookTarget (Vector3 position)
	{
		lookTarget.position = position;
	}
	
	public void SetLaunchPosition (Transform player)
	{
		// The offset is in world axes: 5 right, 5 up and 15 back from the player, whichever way it
		// faces.
		Vector3 newPosition = player.position + new Vector3 (5, 5, -15);
		transform.position = newPosition;
		SetLookTarget (newPosition);
		transform.LookAt (player);
	}
	
	private Vector3 GetFlyByPosition ()
	{
		// Placed 0.8 of flyByDistance ahead of the pilot, for example 80 units for 100. The pilot
		// flies past, and the camera jumps again once it trails by more than 100.
		Vector3 v = pilot.position + pilot.forward * (flyByDistance * 0.8f) + offset;
		
		// make sure the camera doesn't go off the ground
		float minAltitude = 1;
		
		if (v.y < minAltitude)
			v.y = minAltitude;
			
		return v;
	}
	
	public void NextCameraMode ()
	{
		// Modes outside cameraCycle, such as TrackTarget or FlightAssist, leave the mode
		// unchanged.
		int currentModeIndex = cameraCycle.IndexOf (mode);
		if (currentModeIndex >= 0) {
			currentModeIndex++;
			
			if (currentModeIndex >= cameraCycle.Count)
				currentModeIndex = 0;
			
			SwitchCameraMode (cameraCycle [currentModeIndex]);
		}
	}
	
	public void SwitchCameraMode (EFlightCameraMode newMode)
	{
		// Undoes the cockpit zeroing before any mode change.
		offset = originalOffset;
		
		// Max steps to the next enum value and wraps to Chase once Max is reached.
		if (newMode == EFlightCameraMode.Max) {
			mode = (EFlightCameraMode)((int)mode + 1);
			if ((int)mode >= (int)EFlightCameraMode.Max) {
				mode = EFlightCameraMode.Chase;
			}
		} else {
			
			// Asking for the mode already active toggles back to Chase.
			if (mode == newMode)
				newMode = EFlightCameraMode.Chase;
			
			mode = newMode;
		}
		
		if (!forceGUIDisabled) {
			// Fly-by hides the GUI, while a forced-off GUI is left as it is.
			if (mode == EFlightCameraMode.FlyBy) {
				ToggleGUI (false);
			} else {
				ToggleGUI (true);
			}
		}
	}

	public bool isGUIEnabled
	{
		// True only when the GUI is not forced off and a reticle canvas currently exists.
		get { return !forceGUIDisabled && reticleCanvas != null;}
	}
		
	public void ForceToggleGUI ()
	{
		// Flipping the flag and passing its inverse shows the GUI when leaving forced-off mode,
		// even in fly-by.
		forceGUIDisabled = !forceGUIDisabled;
		Debug.Log ("Force toggled GUI");
		ToggleGUI (!forceGUIDisabled);
	}
	
	public void ToggleGUI (bool enabled)
	{
		// Hiding destroys the reticle canvas, while showing spawns a new one from the prefab, so
		// each show after a hide raises onNewCanvas. guiRoots must not be null, and the controller
		// must carry a ReticleRenderer.
		if (forceGUIDisabled || !enabled) {
			for (int i = 0; i < guiRoots.Length; i++) {
				Transform t = guiRoots [i];
				if (t != null) {
					Debug.Log ("Deactivating GUI: " + t.name);
					t.gameObject.SetActive (false);
				} else {
					Debug.LogWarningFormat ("Tried deactivating a GUI that was null! Index: {0}", i);
				}
			}
			
			if (controls != null)
				controls.GetComponent<ReticleRenderer>().enabled = false;
			
			if (targettingCone != null)
				targettingCone.gameObject.SetActive (false);
			
			if (reticleCanvas != null)
				Object.Destroy (reticleCanvas.gameObject);
		} else if (enabled) {
			for (int i = 0; i < guiRoots.Length; i++) {
				Transform t = guiRoots [i];
				if (t != null) {
					Debug.Log ("Activating GUI: " + t.name);
					t.gameObject.SetActive (true);
				}
			}
			
			if (controls != null)
				controls.GetComponent<ReticleRenderer>().enabled = true;
			
			if (targettingCone != null)
				targettingCone.gameObject.SetActive (true);
			
			if (reticleCanvas == null) {
				Debug.Log ("Spawning new GUI canvas");
				reticleCanvas = (Canvas)Object.Instantiate (reticleCanvasPrefab, Vector3.zero, Quaternion.identity);
				
				if (onNewCanvas != null)
					onNewCanvas (reticleCanvas);
			}
		}
	}
	
	/// <summary>
	/// Skipped in cockpit and fly-by. Otherwise SendMessage calls DoEffect with 0.5 on the camera's
	/// GameObject, which by default logs an error if no component receives it.
	/// </summary>
	public void Shake (float magnitude)
	{
		if (mode == EFlightCameraMode.Cockpit || mode == EFlightCameraMode.FlyBy) {
			// don't do anything
			return;
		}
		
		cam.SendMessage ("DoEffect", 0.5f);
	}
}
