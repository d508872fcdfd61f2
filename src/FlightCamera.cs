using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using AsciiImageEffect;
using Rewired;

[System.Serializable]
public class FlightCamera : MonoBehaviour
{
	public bool mouseControls;
	
	public Transform pilot; //The puppet we're attached to
	
	//Current target to look at (when tracking a target)
	public Transform target;

	//Camera Parameters
	public EFlightCameraMode mode;
	
	public bool trackTarget; //Is this camera force-tracking a specified target?

	public float rotateSpeed = 10; //how fast to turn the camera to the direction we're facing
	public float rotateGravity = 0.1f; //How fast does mouselook re-center
	public float rotateStayZone = 0.5f; //When to stop reseting
	public float chaseRotateSpeed = 2; //How fast the actual camera interpolates to the lookTarget
	public float throttleSpring = 0.5f; //How much the added/subtracted value from throttle for camera distance
	public float zoomFov = 30; //FOV to use when zoomed
	public float zoomSpeed = 10; //How fast to zoom in & out
	public float fovSpring = 20; //How much the FOV is affected by the current throttle value
	public float recoil; //Recoil from gunfire. This is a float for easier dynamic usage w/ animation
	public float recoilAmount = 5; //How much recoil can spread our targeting
	public float recoilDecay = 4; //How fast recoil decays
	public Vector3 baseOffset = new Vector3(0, 0.5f, -2f); //Base offset for camera position, multiplied by object size
	public Vector3 bombingOffset = new Vector3(0, -0.25f, -2.2f); //Base offset for camera position when in bombing mode
	public Vector3 wingcamOffset = new Vector3(0.5f, 0.0f, -1.5f); //Offset for wingcam position to avoid being too far behind the wing
	public Vector3 offset; //Current offset. Z value is modified by throttle
	public float bombingTilt = 20;
	public float flyByDistance = 100; //How close to get to the target when staring at it
	public Transform[] guiRoots; //'Root object that when toggled, enables/disables all GUI elements.
	public Canvas reticleCanvasPrefab;
	public Canvas reticleCanvas;

	public ParticleSystem goFastParticles;
	public ParticleSystem goFastReverseParticles;
	
	//References
	private Camera cam;
	private Camera farCam;
	private Transform lookTarget;
	private Transform flightAssistTarget;
	private Transform cockpit;
	private Transform graphicsRoot;

	public delegate void NewCanvas(Canvas newCanvas);
	public event NewCanvas onNewCanvas;

	private Airfoil pilotAirfoil;
	private Fighter fighter;
	private Vector3 originalOffset;
	private float originalFov;
	private Vector3 rotateDelta = Vector3.zero;
	
	private Vector2 oldMousePos = Vector2.zero;
	private Vector2 oldRightStick = Vector2.zero;
	
	private FlightController controls;
	
	//Targeting
	public AsciiImageEffect.Ascii damageEffectAscii;
	
	private Transform targettingCone;
	 private float originalNearClip;
	private const float cockpitNearClip = 0.1F;
	private const float cockpitNoGraphicsNearClip = 5F;
	
	public bool disableRotationSmoothing;

	public bool IsInCockpit
	{
		get {
			return mode == EFlightCameraMode.Cockpit || mode == EFlightCameraMode.GlassCockpit;
		}
	}

	public Camera WorldCamera
	{
		get {
			return cam;
		}
	}

	public Vector3 FlightAssistVector
	{
		get {
			return flightAssistTarget.forward;
		}
	}

	public void SetPuppet(Transform newPuppet)
	{
		pilot = newPuppet;
		if (pilot == null) {
			enabled = false;
			return;
		}
		
		enabled = true;
		
		//Set up references
		pilotAirfoil = pilot.GetComponent<Airfoil>();
		fighter = pilot.GetComponent<Fighter>();

		controls = pilot.GetComponentInChildren<FlightController>();
		if (controls != null) {
			// Rewired players are zero-based while playerNumber is one-based.
			player = ReInput.players.GetPlayer(controls.playerNumber - 1);
			targettingCone = controls.transform.Find("reticle_targettingcone");
		}

		// Offsets are scaled by the collider's z length, so larger aircraft get a proportionally
		// farther camera. The pilot must have a Collider.
		offset = baseOffset * pilot.GetComponent<Collider>().bounds.size.z;
		originalOffset = offset;

		//Get the cockpit & hide it by default
		cockpit = pilot.Find("cockpit");
		if (cockpit != null) {
			cockpit.gameObject.SetActive(false);
		}

		graphicsRoot = PrefabUtils.GetGraphicsRoot(pilot.gameObject, null);
	}
	
	
	void Start()
	{
		//Set up targets
		var lookTargetGO = new GameObject();
		lookTargetGO.name = "CameraLookTarget";
		lookTarget = lookTargetGO.transform;
		var flightAssistTargetGO = new GameObject();
		flightAssistTargetGO.name = "CameraFlightAssistTarget";
		flightAssistTarget = flightAssistTargetGO.transform;

		//Set up Camera
		cam = GetComponentInChildren<Camera>();
		// The far camera must be the first child of the main camera; its FOV is copied from the
		// main camera whenever that changes.
		farCam = cam.transform.GetChild(0).GetComponent<Camera>();
		originalNearClip = cam.nearClipPlane;
		
		//Set up puppet
		SetPuppet(pilot);

		//Save this for reset
		originalOffset = offset;
		
		// A zero or negative setting means no user FOV, so the camera's authored FOV is kept.
		if (GameSettings.options.cameraFov > 0) {
			originalFov = GameSettings.options.cameraFov;
		} else {
			originalFov = cam.fieldOfView;
		}
	}






	private void ToggleBombCamera()
	{
		if (fighter.currentWeaponInfo != null && fighter.currentWeaponInfo.isBomb) {
			lookTarget.LookAt(Weapon.BombPrediction(fighter.transform, fighter.GetComponent<Rigidbody>().velocity, 0.0f));
		}
	}

	
	
	// Update is called once per frame
	void Update()
	{
		if (pilot == null) {
			return;
		}

		if (controls != null) {
			mouseControls = controls.mouseControls;
		}

		//Get input
		Vector2 leftStickRaw = Vector2.zero;
		Vector2 rightStickRaw = Vector2.zero;
		if (controls != null && !controls.doomyControls) {
			leftStickRaw = player.GetAxis2D("Roll", "Pitch");
			rightStickRaw = player.GetAxis2D("LookHorizontal", "LookVertical");			
			if (GameSettings.options.invertXLook) {
				rightStickRaw.x *= -1;
			}
			if (GameSettings.options.invertYLook) {
				rightStickRaw.y *= -1;
			}
		}

		//Update Throttle FOV Offset
		if (pilotAirfoil != null) {
			//Z
			float multiplier = (pilotAirfoil.throttle - 1) * throttleSpring;
			multiplier += 1;
			
			offset.z = originalOffset.z * multiplier;
			
			//FOV
			bool bSkipThrottleCheck = false;
			if (player != null) {
				bool bDoPlayerCheck = player.GetButton("Zoom");
				bool bDoorwayMode = GameSettings.twoButtonZoom && InputHelper.GetAxisBothButtons(player, "Yaw");
				if (bDoPlayerCheck || bDoorwayMode) {
					bSkipThrottleCheck = true;
					cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, zoomFov, zoomSpeed * Time.deltaTime);
					farCam.fieldOfView = cam.fieldOfView; //UNITY 4.3 UPGRADE
				} else if (GameSettings.options.gunCamera && fighter != null && fighter.currentWeaponInfo != null ) {
					if (player.GetButton("Gun") || (fighter.currentWeaponInfo.isGun && player.GetButton("Fire"))) {
						bSkipThrottleCheck = true;
						// Gun zoom aims halfway between the default and full zoom FOV.
						float tempFOV = Mathf.Lerp(originalFov, zoomFov, 0.5f);
						cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, tempFOV, zoomSpeed * Time.deltaTime);
						farCam.fieldOfView = cam.fieldOfView; //UNITY 4.3 UPGRADE
					}
				}
			}
			// At zero or negative throttle the FOV is left where it is instead of shrinking below
			// the default.
			if ( (! bSkipThrottleCheck) && pilotAirfoil.throttle > 0) {
				//FOV should start at the current default, and deviate negatively once the puppet starts to slow down or positively if speeding
				float newFOV = originalFov + (pilotAirfoil.throttle - 1) * fovSpring;
				float thisFOV = Mathf.Lerp(cam.fieldOfView , newFOV, 10 * Time.deltaTime);
				cam.fieldOfView = thisFOV;
				farCam.fieldOfView = cam.fieldOfView; //UNITY 4.3 UPGRADE
			}
		}
		
		if (trackTarget) {
			target = fighter.guidedTarget;
			if (target == null) {
				trackTarget = false;
			}
		}

		if (mode == EFlightCameraMode.Wing) {
			// Wing offset replaces the throttle-scaled offset every frame, so throttle does not
			// move the wing camera.
			offset = wingcamOffset * pilot.GetComponent<Collider>().bounds.size.z;
		}

		//Handle specialized modes
		if (mode == EFlightCameraMode.Chase || mode == EFlightCameraMode.Wing) {
			lookTarget.position = pilot.position;
			if (GameSettings.options.flightAssist) {
				Vector3 e = pilot.rotation.eulerAngles;
				// With flight assist the roll is dropped so the chase view stays level with the
				// horizon.
				e.z = 0;
				lookTarget.rotation = Quaternion.Euler(e);
			} else {
				lookTarget.rotation = pilot.rotation;
			}
		} else if (mode == EFlightCameraMode.FlyBy) {
			//If the camera is too far from the lookTarget, reset it to an appropriate range
			if ((transform.position - lookTarget.position).magnitude > flyByDistance) {
				transform.position = GetFlyByPosition();
			}
			lookTarget.position = pilot.position;
			lookTarget.LookAt(pilot);
		} else if (mode == EFlightCameraMode.FlightAssist) {
			lookTarget.position = pilot.position;
		} else if (IsInCockpit) {
			if (cockpit != null) {
				lookTarget.position = cockpit.position;
				lookTarget.rotation = cockpit.rotation;
			} else {
				lookTarget.position = pilot.position;
				lookTarget.rotation = pilot.rotation;
			}
			// Cockpit views sit exactly at the look target, so no offset is applied.
			offset = Vector3.zero;
		}
		
		if (trackTarget) {
			//Snap to target
			lookTarget.LookAt(target);
		} else if (mode == EFlightCameraMode.Chase || IsInCockpit) {
			if (GameSettings.options.bombCamera) {
				ToggleBombCamera();
			}
		}
		
		if (mode != EFlightCameraMode.FlightAssist) {
			UpdateLookControls(rightStickRaw);
		}
		
		//Recoil
		if (recoil > 0) {
			recoil -= Time.deltaTime * recoilDecay;
			// Recoil is clamped at zero so decay cannot drive it negative.
			if (recoil < 0) {
				recoil = 0;
			}
		}

		if (mode == EFlightCameraMode.FlyBy) {
			transform.LookAt(pilot);
		} else if (IsInCockpit) {
			transform.position = lookTarget.position;
			if (disableRotationSmoothing) {
				transform.rotation = lookTarget.rotation;
			} else {
				// Cockpit rotation smooths three times faster than chase to keep the view locked
				// to the airframe.
				transform.rotation = Quaternion.Slerp(transform.rotation, lookTarget.rotation, Time.deltaTime * chaseRotateSpeed * 3);
			}
		} else if (mode == EFlightCameraMode.FlightAssist) {
			transform.position = lookTarget.position;
			transform.rotation = lookTarget.rotation;
			transform.Translate(offset, Space.Self);
		} else {
			//Add viewpoint jitter from recoil
			if (mode == EFlightCameraMode.Chase) {
				// Jitter is added to the look target, not the camera, so it shows in the chase
				// view as position shake.
				lookTarget.position += UnityEngine.Random.insideUnitSphere * recoil * recoilAmount;
			}
			
			transform.position = lookTarget.position;
			if (disableRotationSmoothing) {
				transform.rotation = lookTarget.rotation;
			} else {
				transform.rotation = Quaternion.Slerp(transform.rotation, lookTarget.rotation, Time.deltaTime * chaseRotateSpeed);
			}
			transform.Translate(offset, Space.Self);
		}
		
		if (mode == EFlightCameraMode.Cockpit) {
			if (fighter.hideGraphicsWhenInCockpit) {
				cam.nearClipPlane = cockpitNoGraphicsNearClip;
			} else {
				cam.nearClipPlane = cockpitNearClip;
			}
			
		} else {
			cam.nearClipPlane = originalNearClip;
		}

		if (goFastParticles != null) {
			UpdateGoFastParticles(pilotAirfoil, transform, goFastParticles, goFastReverseParticles);
		}
	}

	void UpdateGoFastParticles(Airfoil airfoil, Transform cam, ParticleSystem goFastParticles, ParticleSystem goFastReverseParticles)
	{
		float goFastThreshold = 0.6f; //how fast must be be going, in airspeed scalar, before we start rendering effect, where 1.0 is cruise
		float goFastLimit = 50; //how off axis can we be before we stop displaying the particles
		float brightnessMultiplier = 3; //how bright the values are

		// Below the threshold brightness is negative and the particles stay off; at airspeed
		// scalar 1.0 it is 1.2 before the angle penalty.
		float brightness = (airfoil.airspeedScalar - goFastThreshold) * brightnessMultiplier; //how visible we want the effect to be

		float angle = Vector3.Angle(airfoil.transform.forward, cam.forward); //the angle between the cam and the airfoil

		float limitedBrightness;

		bool goFastReverse = false;

		if (angle > goFastLimit) {
			goFastReverse = true;
		}

		if (goFastReverse) {
			goFastParticles.gameObject.SetActive(false);
			//Distance will tell us where in the goFastReverseLimit to 180 range we are
			float goFastDistance = (angle - goFastLimit) / (180 - goFastLimit);

			//This will translate to brightness units
			brightness -= Mathf.Lerp(1, 0, goFastDistance);

			if (brightness > 0) {
				goFastReverseParticles.gameObject.SetActive(true);
				Color tmpColor = goFastReverseParticles.startColor;
				tmpColor.a = brightness;
				goFastReverseParticles.startColor = tmpColor;
			} else {
				goFastReverseParticles.gameObject.SetActive(false);
			}
		} else {
			goFastReverseParticles.gameObject.SetActive(false);

			//Now, we want to linearly translate the go fast limit to 0 to 1.0 to how visible the particles are
			limitedBrightness = angle / 90;
			brightness -= limitedBrightness;
			if (brightness > 0) {
				goFastParticles.gameObject.SetActive(true);
				Color tmpColor = goFastParticles.startColor;
				tmpColor.a = brightness;
				goFastParticles.startColor = tmpColor;
			} else {
				goFastParticles.gameObject.SetActive(false);
			}
		}
	}

	Rewired.Player player;
	float rotationY;
	void UpdateFlightAssist(Vector2 leftStick, Vector2 rightStick)
	{
		if (GameSettings.options.flightAssist) {

			Vector2 inputDelta = leftStick;
			if (mouseControls) {
				if (!player.GetButtonDown("Look")) {
					//RAW
					inputDelta = new Vector2(Input.GetAxis("mouse x"), Input.GetAxis("mouse y"));
					inputDelta *= (float)GameSettings.options.mouseSensitivity;

					if (GameSettings.options.invertXLook) {
						inputDelta.x *= -1;
					}
					if (GameSettings.options.invertYLook) {
						inputDelta.y *= -1;
					}
				}
			}

			flightAssistTarget.position = transform.position;

			//Set this every frame
			if (inputDelta.sqrMagnitude > 0) {
				// Yaw is added to the camera's current angle, while pitch builds up in rotationY
				// and is clamped to straight up or down.
				float rotY = transform.localEulerAngles.y + inputDelta.x;
				rotationY += inputDelta.y;
				rotationY = Mathf.Clamp(rotationY, -90, 90);

				flightAssistTarget.localEulerAngles = new Vector3(-rotationY, rotY, 0);

				lookTarget.rotation = flightAssistTarget.rotation;
			}

			if (trackTarget) {
				//Snap to target
				flightAssistTarget.rotation = lookTarget.rotation;
			}
		}
	}

	float rotateDeadzone = 0.5f; //A right stick value less than this won't caused changes to rotateDelta

	void UpdateLookControls(Vector2 rightStick)
	{
		float adjustedRotateSpeed = rotateSpeed * (float)GameSettings.options.lookSensitivity;
		if (controls != null) {
			if (mouseControls) {
				if (player.GetButtonDown("Look")) {
					oldMousePos = FlightController.GetMouseStickRaw();
				}
				if (player.GetButton("Look") && !player.GetButton("ChangeWeapon")) {
					Vector2 newMousePos = FlightController.GetMouseStickRaw();
					Vector2 mouseDelta = oldMousePos - newMousePos;
				
					// Mouse delta is scaled by 40 to match the stick's per-frame rate, and x and y
					// swap because screen x drives yaw and screen y drives pitch.
					mouseDelta *= 40 * adjustedRotateSpeed;

					Vector3 tempDelta = new Vector3(mouseDelta.y, mouseDelta.x, 0);
					if (GameSettings.options.invertXLook) {
						tempDelta.x *= -1;
					}
					if (GameSettings.options.invertYLook) {
						tempDelta.y *= -1;
					}
					rotateDelta += tempDelta;
				} else {
					ResetRotateDelta();
				}	
			} else if (rightStick.magnitude > rotateDeadzone) {
				//Set rotateDelta based on stick position
				float mag = (rightStick.magnitude - rotateDeadzone) / (1f - rotateDeadzone);
				Vector2 axis = rightStick * mag;
				rotateDelta += new Vector3(-axis.y, axis.x, 0) * adjustedRotateSpeed;
				// Pitch is held inside ±89 to stay off the poles and yaw inside ±179 to avoid
				// wrapping past directly behind.
				rotateDelta = new Vector3(Mathf.Clamp(rotateDelta.x, -89, 89), Mathf.Clamp(rotateDelta.y, -179, 179), 0);
			} else if (rightStick == Vector2.zero) {
				ResetRotateDelta();
			}
			
			oldMousePos = FlightController.GetMouseStickRaw();
			oldRightStick = rightStick;
		}
		
		if (rotateDelta != Vector3.zero) {
			if (trackTarget) {
				//Apply to parent
				lookTarget.Rotate(rotateDelta.x, rotateDelta.y, 0, Space.Self);
			} else {
				//Combine the player's rotation with our delta
				Quaternion deltaRotation = Quaternion.Euler(rotateDelta);
				// Without a tracked target the delta is relative to the aircraft, so letting go
				// returns the view toward the nose.
				lookTarget.rotation = pilot.rotation * deltaRotation;
			}
		}
	}

	//Slowly decrease the rotation
	void ResetRotateDelta()
	{
		if (rotateDelta == Vector3.zero) {
			return;
		}

		float deltaSqrMag = rotateDelta.sqrMagnitude;
		// Large deltas decay proportionally each frame; once the squared size drops to 1 or below
		// it snaps to zero, since proportional decay alone would never reach it.
		if (deltaSqrMag > 1) {
			rotateDelta -= rotateDelta * rotateGravity * Time.deltaTime;
		} else {
			rotateDelta = Vector3.zero;
		}
	}
	
	public void SetLookTarget(Vector3 position)
	{
		lookTarget.position = position;
	}

	//Sets the camera position to be "outside" the player, and the look target position far enough ahead on the puppet's launch vector
	public void SetLaunchPosition(Transform player)
	{
		// A fixed world-space offset behind and above the player, not relative to its facing.
		Vector3 playerPos = player.position + new Vector3(5, 5, -15);
		
		transform.position = playerPos;
		SetLookTarget(playerPos);
		transform.LookAt(transform);
	}
	
	Vector3 GetFlyByPosition()
	{
		Vector3 flyByPosition = pilot.position + pilot.forward * (flyByDistance * 0.8f) + offset;
		float minHeight = 1f;
		// Keeps fly-by shots at least 1 unit above world zero.
		if (flyByPosition.y < minHeight) {
			flyByPosition.y = minHeight;
		}
		return flyByPosition;
	}
	
	//For AI use; avoid "pressing" buttons every frame
	public void NextCameraMode()
	{
		// Modes outside cameraCycle, such as FlightAssist, give -1 and the call does nothing.
		int index = cameraCycle.IndexOf(mode);
		if (index >= 0) {
			index++;
			if (index >= cameraCycle.Count) {
				index = 0;
			}
			SwitchCameraMode(cameraCycle[index]);
		}
	}
	 //Which list of camera modes do we want to cycle through?
	List<EFlightCameraMode> cameraCycle = new List<EFlightCameraMode>{
			EFlightCameraMode.Chase,
			EFlightCameraMode.Cockpit,
			EFlightCameraMode.GlassCockpit,
			EFlightCameraMode.Wing,
			EFlightCameraMode.FlyBy,
	};

	public void SwitchCameraMode(EFlightCameraMode newMode)
	{
		offset = originalOffset; //Always reset to the original offset

		//Handle 'Max' for easy cycling
		if (newMode == EFlightCameraMode.Max) {
			// Steps through the raw enum order rather than cameraCycle, wrapping to Chase on
			// reaching Max, so every enum value below Max, FlightAssist included, can be reached
			// this way.
			mode = (EFlightCameraMode)(mode + 1);
			if (mode >= EFlightCameraMode.Max) {
				mode = EFlightCameraMode.Chase;
			}
		} else {
			//If switching to the same mode, set to Chase
			if (mode == newMode) {
				newMode = EFlightCameraMode.Chase;
			}

			mode = newMode;
		}

		if (!forceGUIDisabled) {
			if (mode == EFlightCameraMode.FlyBy) {
				ToggleGUI(false);
			} else {
				ToggleGUI(true);
			}
		}

		if (mode == EFlightCameraMode.Cockpit) {
			//If there isn't a child object of the cockpit, default to the other cockpit type
			bool hasModel = cockpit != null && (cockpit.childCount > 0 || cockpit.GetComponent<MeshFilter>() != null);
			if (!hasModel) {
				mode = EFlightCameraMode.GlassCockpit;
			}
		}

		//Reset any existing cockpits
		if (cockpit != null) {
			if (mode == EFlightCameraMode.Cockpit) {
				cockpit.gameObject.SetActive(true);
			} else {
				cockpit.gameObject.SetActive(false);
			}
		}
		// Hiding the aircraft graphics for the glass cockpit only happens with one player, since
		// the same model is visible to other players' cameras in split screen.
		if (GameSettings.playerCount == 1) {
			graphicsRoot.gameObject.SetActive(mode != EFlightCameraMode.GlassCockpit);
		}
	}
	
	[HideInInspector]
	public bool forceGUIDisabled = false;
	public bool isGUIEnabled {
		get {
			return !forceGUIDisabled && reticleCanvas != null;
		}
	}
	public void ForceToggleGUI()
	{
		forceGUIDisabled = !forceGUIDisabled;
		Debug.Log("Force toggled GUI");
		ToggleGUI(!forceGUIDisabled);
	}

	public void ToggleGUI(bool enabled)
	{
		// A forced GUI disable wins over an enable request, so SwitchCameraMode and ForceToggleGUI
		// cannot bring the reticle back while it is set.
		if (forceGUIDisabled || !enabled) {
			//Enable/disable 'GUI Roots'
			//This should handle any GUI elements directly attached to the camera
			for (int i = 0; i < guiRoots.Length; ++i) {
				Transform root = guiRoots[i];
				if (root != null) {
					Debug.Log("Deactivating GUI: "+root.name);
					root.gameObject.SetActive(false);
				} else {
					Debug.LogWarningFormat("Tried deactivating a GUI that was null! Index: {0}", i);
				}
			}

			if (controls != null) {
				controls.GetComponent<ReticleRenderer>().enabled = false;
			}
			if (targettingCone != null) {
				targettingCone.gameObject.SetActive(false);
			}

			//Remove the reticle canvas
			//There's a sequence of events that sometimes results in the reticle canvas not getting destroyed.
			//This ensures it does.
			if (reticleCanvas != null) {
				Destroy(reticleCanvas.gameObject);
			}
		} else if (enabled) {
			for (int i = 0; i < guiRoots.Length; ++i) {
				Transform root = guiRoots[i];
				if (root != null) {
					Debug.Log("Activating GUI: "+root.name);
					root.gameObject.SetActive(true);
				}
			}
			
			// Like the disable path, controls and targettingCone are only touched when present.
			if (controls != null) {
				controls.GetComponent<ReticleRenderer>().enabled = true;
			}
			if (targettingCone != null) {
				targettingCone.gameObject.SetActive(true);
			}

			//Add the new reticle render, which handles the canvas
			InitReticleCanvas();
		}
	}

	void InitReticleCanvas()
	{
		// Only one reticle canvas is spawned; subscribers to onNewCanvas hear about it once per
		// spawn, and the disable path destroys it so the next enable spawns a fresh one.
		if (reticleCanvas == null) {
			Debug.Log("Spawning new GUI canvas");
			reticleCanvas = Instantiate(reticleCanvasPrefab, Vector3.zero, Quaternion.identity);
			if (onNewCanvas != null) {
				onNewCanvas(reticleCanvas);
			}
		}
	}

	public void Shake(float magnitude = 0.5f, float time = 0.5f)
	{
		if (mode == EFlightCameraMode.FlyBy || GameSettings.options.reduceCameraMotion) {
			time = 0;
			magnitude = 0;
		} else if (IsInCockpit) {
			magnitude *= 0.05f;
		}
		cam.GetComponent<Shake>().OnShake(time, magnitude);
	}

	public void OnDamage(DamageEvent d)
	{
		float maxAmount = 1f;
		// Reuses the cockpit near clip value (0.1) as the lowest distortion amount, so changing
		// that constant also changes damage distortion.
		float minAmount = cockpitNearClip;
		
		float minTime = 1f;
		// Despite the names, time runs from 0.4 at zero damage to 1 at full damage.
		float maxTime = 0.4f;
		
		float minShake = 0.5f;
		float maxShake = 10f;
		
		float maxDamage = 100;
		
		// Damage above 100 gives a factor above 1, and Mathf.Lerp clamps it, so any hit of 100 or
		// more uses the max values. Negative damage clamps to the min values.
		float damageFactor = d.damage / maxDamage;
		
		//How much do we want to give the distortion effect?
		float time = Mathf.Lerp(maxTime, minTime, damageFactor);
		
		//How much do we max out the distortion effect?
		float amount = Mathf.Lerp(minAmount, maxAmount, damageFactor);
		
		//How much do we want to shake the camera?
		float shakeAmount = Mathf.Lerp(minShake, maxShake, damageFactor);

		if (SystemInfo.supportsImageEffects && !GameSettings.options.lowGraphics) {
			StartCoroutine(DoDamageEffect(amount, time));
		}
		transform.Rotate(UnityEngine.Random.insideUnitSphere * shakeAmount);
	}

	private IEnumerator DoDamageEffect(float amount, float time)
	{
		// Linear falloff so the effect reaches zero after roughly "time" seconds; for example
		// amount 0.7 over time 0.55 drops about 1.27 per second. A zero time gives an infinite or
		// NaN rate.
		float falloffPerSecond = amount / time;
		damageEffectAscii.enabled = true;
		damageEffectAscii.amount = amount;
		// The loop ends on the first frame amount goes at or below zero, and amount is left
		// slightly negative when the effect is disabled.
		while (damageEffectAscii.amount > 0) {
			damageEffectAscii.amount -= falloffPerSecond * Time.deltaTime;
			yield return Utils.waitForEndOfFrame;
		}
		damageEffectAscii.enabled = false;
	}
}
