/*
 * Turns one player's input into flight commands for the aircraft it is attached to, and manages
 * the target reticles on the HUD. SetPuppet parents this object to the aircraft and caches its
 * Airfoil, Fighter and LockOn, which every per-frame step then uses. Each unpaused frame, Update
 * refreshes flight assist, feeds stick, throttle and buttons to the Airfoil, keeps the current
 * target's range label or picks a target, and moves the next-target reticle, switching to it when
 * the auto-target conditions hold. Targets picked in a cycle are remembered so that repeated
 * presses step through the detected enemies.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class FlightController : MonoBehaviour {
	/// <summary>
	/// Base mouse dead zone as a fraction of the stick range; GetMouseStick multiplies it by the
	/// deadzone option.
	/// </summary>
	public static float defaultDeadZone = 0.2f;
	/// <summary>
	/// When true, GetMouseStick keeps only the raw direction and uses the dead-zone-scaled
	/// magnitude as the length, so diagonal and straight moves reach the same deflection.
	/// </summary>
	public static bool circularizeInput = true;

	public Transform puppet;
	public FlightCamera flightCamera;
	public Camera guiCamera;

	public int reticleLayer;
	public AudioClip targetSound;
	private float detectionUpdateRate = 0.2f;

	[Header("Prefabs")]
	public GameObject targetReticlePrefab;
	public GameObject targetGroundReticlePrefab;
	public GameObject nextReticlePrefab;
	public GameObject nextGroundReticlePrefab;

	public bool disableMouseControls;
	public bool mouseControls;
	public bool doomyControls;

	// Input
	private Airfoil airfoil;
	private Fighter fighter;
	private LockOn lockon;
	private Vector2 stick = Vector2.zero;
	public int playerNumber = 1;
	private int currentWeaponGroupIndex;
	private Transform targetReticle;
	private Transform invalidReticle;
	private WorldToScreen nextReticle;

	private GUITemplate targetReticleTemplate;

	private Transform specialMount;
	private AIFlyer flightAssist;

	[Header("Misc")]
	public bool canTarget = true;

	//Detection
	private List<Destroyable> previousTargets = new List<Destroyable>(10);
	private float lastDetectionUpdate;
	
	//Auto-target
	private float autoTargetFocusTime;
	
	// Telemetry
	private float damagePerSecondOfShake = 50f; // scaling factor for converting DAMAGE into screen SHAKE
	
	/// <summary>
	/// Seconds the Target button has been held during this press; ApplyInput compares it with the
	/// hold delays and resets it on release.
	/// </summary>
	private float targetButtonDownTime;
	/// <summary>
	/// These two flags make a long press turn on tracking once and interact once per press.
	/// </summary>
	private bool toggledSinceButtonDown;
	private bool interactedSinceButtonDown;
	private InteractController interactController;
	/// <summary>
	/// Docking area the aircraft is inside, set and cleared by the docking enter and exit messages;
	/// a long Target press interacts with it.
	/// </summary>
	private DockingArea currentInteraction;

	private Rewired.Player rewiredInput;
	public Rewired.Player input {
		get { return rewiredInput; }
	}

	/// <summary>
	/// Sensor used for the stick; the stick and throttle readers swap the two IDs when the
	/// left-handed option is on.
	/// </summary>
	private int sixAxisSensorID_stick = 1;
	private int sixAxisSensorID_throttle = 0;


	void Awake() {
		flightAssist = GetComponentInChildren<AIFlyer>();
		interactController = GetComponent<InteractController>();
	}

	// Use this for initialization
	void Start() {
		// Rewired players are zero-based, while playerNumber starts at 1.
		rewiredInput = Rewired.ReInput.players.GetPlayer(playerNumber - 1);
		
		// Make sure we're controlling a real airfoil:
		SetPuppet(puppet);

		// With more than one player, player 1 loses mouse controls; Update also forces them off in
		// that case.
		if (GameSettings.playerCount > 1) {
			if (playerNumber == 1) {
				disableMouseControls = true;
			}
		}
	}

	public static bool GetButtonDown(string buttonName) {
		return Input.GetButtonDown(buttonName);
	}

	public static Vector2 GetMouseStickRaw() {
		float az = 0.3f;
		Vector2 newmouse = new Vector2 {
			x = Input.mousePosition.x / Screen.width,
			y = Input.mousePosition.y / Screen.height
		};
		// Worked example: a mouse at 75% of the width gives (0.75 - 0.5) * 2 = 0.5, then 0.5 * 1.3
		// = 0.65.
		float adjustedMouseX = (newmouse.x - 0.5f) * 2;		// gives in range [-1,1]
		float adjustedMouseY = (newmouse.y - 0.5f) * 2;		// gives in range [-1,1]
		//expands the movement of the X and Y coordinates of the on screen mouse
		adjustedMouseX *= 1.0f + az;
		adjustedMouseY *= 1.0f + az;
		
		//sets the position of the custom mouse
		Vector2 stick = new Vector2(Mathf.Clamp(adjustedMouseX, -1f, 1f), Mathf.Clamp(adjustedMouseY, -1f, 1f));
		return stick;
	}

	public Vector2 GetCurrentStick() {
		Vector2 stick;
		// Source priority is mouse, then a motion-sensing controller when that option is on and
		// one is present, then the Rewired Roll and Pitch axes with the shared dead zone.
		if (mouseControls) {
			stick = GetMouseStick();
		}
		else if (GameSettings.options.sixAxis && InputHelper.IsSixAxisControllerPresent(input)) {
			int sensorId = GameSettings.options.sixAxisLeftHanded ? sixAxisSensorID_throttle : sixAxisSensorID_stick;
			// Turning the sensor orientation 90 degrees about X lets the world-up component of its
			// forward and right vectors be read as pitch and bank, each scaled to about ±90
			// degrees.
			Quaternion rot = Quaternion.identity * InputHelper.GetSixAxisRotation(input, sensorId);
			rot *= Quaternion.Euler(Vector3.right * 90f);
			Vector3 bodyFwd = rot * Vector3.forward;
			Vector3 bodyLeft = rot * Vector3.right;

			float pitch = bodyFwd.y * 90f;
			float bank = bodyLeft.y * 90f;
			float pitchDeadzone = 10f;
			float maxPitch = 60f;
			float bankUpDeadzone = 10f;
			float bankDownDeadzone = 10f;
			
			float maxBankUp = 45; // this angle corresponds to a stick value of 1

			pitch = Mathf.Clamp(pitch, -maxPitch, maxPitch);
			bank = Mathf.Clamp(bank, -maxBankUp, maxBankUp);
			
			// The dead zone is subtracted rather than just cut off, so the output starts at zero
			// past the threshold: a pitch of 35 becomes 25, and 25 / (60 - 10) gives 0.5.
			if (Mathf.Abs(pitch) < pitchDeadzone) {
				pitch = 0f;
			} else {
				pitch -= pitchDeadzone * Mathf.Sign(pitch);
			}

			if (Mathf.Abs(bank) < bankUpDeadzone) {
				bank = 0f;
			} else {
				bank -= bankUpDeadzone * Mathf.Sign(bank);
			}

			pitch /= maxPitch - pitchDeadzone;
			// A bank at the 45-degree clamp gives (45 - 10) / 35 = 1.
			bank /= maxBankUp - bankDownDeadzone;
				
			// Left-handed mode also flips which of the two axes is negated.
			stick = new Vector2(GameSettings.options.sixAxisLeftHanded ? pitch : -pitch, GameSettings.options.sixAxisLeftHanded ? -bank : bank);
		}
		else {
			stick = GameSettings.ApplyDeadzone(rewiredInput.GetAxis2D("Roll", "Pitch"));
		}
		// With both mouse and flight assist on, vertical is flipped here first, so turning on
		// invertY as well cancels it out.
		if (mouseControls && GameSettings.options.flightAssist) {
			stick.y *= -1f;
		}
		if (GameSettings.options.invertX) {
			stick.x *= -1f;
		}
		if (GameSettings.options.invertY) {
			stick.y *= -1f;
		}
		return stick;
	}

	// gets throttle input and converts whatever to relative power
	public float GetCurrentThrottle() {
		float throttle = rewiredInput.GetAxis("Throttle");

		// A nonzero Rewired throttle axis takes priority over tilting the controller; without the
		// sixAxis option the axis is returned as read.
		if (GameSettings.options.sixAxis) {
			if (throttle != 0f) {
				return throttle;
			}

			int sensorId = GameSettings.options.sixAxisLeftHanded ? sixAxisSensorID_stick : sixAxisSensorID_throttle;
			Quaternion rot = Quaternion.identity * InputHelper.GetSixAxisRotation(input, sensorId);
			rot *= Quaternion.Euler(Vector3.right * 90f);
			Vector3 bodyLeft = rot * Vector3.right;
			
			float pitch = bodyLeft.y * 90f;
			// Worked example: a tilt of 50 degrees gives (50 - 30) / (70 - 30) = 0.5, and any tilt
			// under 30 gives zero.
			float pitchDeadzone = 30f;
			float maxPitch = 70f;
			
			pitch = Mathf.Clamp(pitch, -maxPitch, maxPitch);
			
			if (Mathf.Abs(pitch) < pitchDeadzone) {
				pitch = 0f;
			} else {
				pitch -= pitchDeadzone * Mathf.Sign(pitch);
			}
			
			pitch /= maxPitch - pitchDeadzone;
			
			throttle = GameSettings.options.sixAxisLeftHanded ? pitch : -pitch;
		} 
		return throttle;
	}
	
	public Vector2 GetMouseStick() {
		// Worked example: a deadzone option of 1 gives 0.2, so a raw magnitude of 0.6 maps to (0.6
		// - 0.2) / 0.8 = 0.5, and anything at or below 0.2 returns zero.
		float deadzone = defaultDeadZone * (float)GameSettings.options.deadzone;
		float maxStickMag = 1f - deadzone; // farthest off-center mouse can get before gimbal maxes out	
		Vector2 stick = GetMouseStickRaw();
		float mag = Mathf.Clamp((stick.magnitude - deadzone) / maxStickMag, 0f, 1f);
		// Holding Look also returns a centered stick.
		if (mag <= 0f || input.GetButton("Look")) {
			return Vector2.zero;
		}
		if (circularizeInput) {
			stick = stick.normalized * mag;
		}
		else {
			// Without circularizing, the raw vector is scaled by mag, so its length is the raw
			// length times mag (0.6 * 0.5 = 0.3 above) rather than mag.
			stick *= mag;
		}
		return stick;
	}

	/// <summary>
	/// The direction times the length rebuilds the same vector, so any input comes back with the
	/// same length and direction.
	/// </summary>
	public static Vector2 GetNormalizedStick(Vector2 stick) {
		float curMag = stick.magnitude;
		return stick.normalized * curMag;
	}

	void Update() {
		// A destroyed or cleared aircraft disables this component through SetPuppet, so Update
		// stops until a new aircraft is set.
		if (puppet == null) {
			SetPuppet(null);
			return;
		}
		// While time is stopped or paused nothing is read, so the button hold timers do not
		// advance.
		if (0 == Time.timeScale || GameTime.isPaused) {
			return;
		}
		// Mouse controls are re-read from settings every frame, so a change to the option takes
		// effect at once.
		if (disableMouseControls || GameSettings.playerCount > 1) {
			mouseControls = false;
		}
		else {
			mouseControls = GameSettings.Instance.mouseControls;
		}
		
		// Flight assist is refreshed before input is applied, so the Airfoil's banking matches the
		// current option in this frame.
		UpdateFlightAssist();
		ApplyInput();
		UpdateTargetReticle();
		UpdateAutoTarget();
	}

	public void ApplyInput() {
		stick = GetCurrentStick();
		float throttle = 0;

		// Holding both buttons of an axis is its own command: for Yaw it zeroes yaw, and for
		// Throttle it zeroes throttle and triggers a dodge below.
		bool yawWithRight = GameSettings.twoButtonZoom && InputHelper.GetAxisBothButtons(rewiredInput, "Yaw");
		bool reverseWithAltFire = GameSettings.options.twoButtonDodge && InputHelper.GetAxisBothButtons(rewiredInput, "Throttle");

		// In this mode the look axes steer yaw and pitch (the stick rolls instead while
		// TrackTarget is held), and the stick pushes the body sideways; with a positive Yaw axis,
		// stick Y lifts instead of thrusting.
		if (doomyControls) {
			// doomy needs all kinds of fiddly work to make it behave on slopes
			float yaw = rewiredInput.GetAxis("Yaw");
			float thrust = rewiredInput.GetAxis("Throttle");
			Vector2 look = rewiredInput.GetAxis2D("Look Horizontal", "Look Vertical");
			Vector2 horOrient = look;
			if (rewiredInput.GetButton("TrackTarget")) {
				airfoil.Roll(stick.x);
			} else {
				airfoil.Yaw(horOrient.x * 6);
			}
			airfoil.Pitch(horOrient.y);
			Rigidbody rigid = airfoil.GetComponent<Rigidbody>();
			float addedUp = 0;
			float addedRight = 0;
			if (yaw > 0) {
				// Side and vertical pushes use 80% of maxThrust, scaled by the fixed time step.
				addedUp = stick.y * Time.fixedDeltaTime * (airfoil.maxThrust * 0.8f);
				rigid.AddForce(airfoil.transform.up * addedUp);
			} else {
				airfoil.Thrust(stick.y); // try to build up if going down hill, but it'll slow down on a hill
			}
			addedRight = stick.x * Time.fixedDeltaTime * (airfoil.maxThrust * 0.8f);
			rigid.AddForce(airfoil.transform.right * addedRight);
			Vector2 strafe = new Vector2(addedRight, addedUp);
			if (rewiredInput.GetButton("Special")) {
				throttle = 1;
			}
		} else {
			float roll = stick.x;
			float pitch = stick.y;
			float yaw = rewiredInput.GetAxis("Yaw");
			
			throttle = GetCurrentThrottle();
			
			if (reverseWithAltFire) {
				throttle = 0f;
			}
			if (yawWithRight) {
				yaw = 0f;
			}
			
			
			// Swapping lets stick X drive yaw while the Yaw axis drives roll.
			if (GameSettings.options.swapRollYaw) {
				float swapValue = roll;
				roll = yaw;
				yaw = swapValue;
			}
			
			airfoil.Roll(roll);
			airfoil.Pitch(pitch);
			airfoil.Yaw(yaw);
		}

		// A zero throttle leaves the Airfoil's last target throttle as it was, so releasing the
		// axis holds the current power setting.
		if (throttle != 0) {
			airfoil.SetTargetThrottle(throttle);
		}

		if (rewiredInput.GetButtonDown("ChangeCamera")) {
			flightCamera.NextCameraMode();
			// Only cockpit and chase modes are saved as the player's preferred camera.
			if (flightCamera.IsInCockpit || flightCamera.mode == EFlightCameraMode.Chase) {
				var options = GameSettings.GetSettings(this.playerNumber);
				options.preferredCameraMode = flightCamera.mode;
			}
		}
		else if (rewiredInput.GetButtonDown("TrackTarget")) {
			// This is reached only on frames without a ChangeCamera press.
			flightCamera.trackTarget = !flightCamera.trackTarget;
		}
		
		bool didRoll = rewiredInput.GetButtonDown("Dodge");
		if (didRoll || reverseWithAltFire) {
			// The dodge component is triggered by message, either from the Dodge button or from
			// the both-Throttle-buttons gesture.
			fighter.aeroDodge.SendMessage("Fire");
		}

		// Target button handling is skipped while the InteractController has an active
		// interaction.
		if (interactController == null || interactController.currentInteraction == null) {
			if (rewiredInput.GetButton("Target")) {
				targetButtonDownTime += Time.deltaTime;
				// Holding Target past buttonHoldDelay turns on tracking once; holding it past
				// interactHoldDelay inside a docking area interacts once.
				if (targetButtonDownTime >= GameSettings.buttonHoldDelay && !toggledSinceButtonDown) {
					flightCamera.trackTarget = true;
					toggledSinceButtonDown = true;
				}
				if (null != currentInteraction && targetButtonDownTime >= GameSettings.interactHoldDelay && !interactedSinceButtonDown) {
					currentInteraction.Interact(puppet.gameObject);
					interactedSinceButtonDown = true;
				}
			} else if (rewiredInput.GetButtonUp("Target")) {
				// Releasing before buttonHoldDelay cycles to the next target, while a long press
				// ends tracking on release; the flags then reset for the next press.
				if (targetButtonDownTime < GameSettings.buttonHoldDelay) {
					OnCycleTargets();
				} else if (flightCamera.trackTarget) {
					flightCamera.trackTarget = false;
				}
				targetButtonDownTime = 0f;
				toggledSinceButtonDown = false;
				interactedSinceButtonDown = false;
			}
		}
	}

	public void UpdateAutoTarget() {
		// This runs every frame, so the wrap-around clearing in GetNextTarget can also happen
		// here.
		Transform nextTarget = GetNextTarget();
		if (nextTarget != null) {
			// The next-target reticle is spawned once and then re-pointed, so the air or ground
			// prefab is chosen only at that first spawn.
			if (nextReticle == null) {
				GameObject prefab = nextReticlePrefab;
				if (!Destroyable.IsAirTarget(nextTarget.gameObject)) {
					prefab = nextGroundReticlePrefab;
				}
				GameObject newReticle = SpawnReticle(prefab, nextTarget);
				if (newReticle != null) {
					nextReticle = newReticle.GetComponent<WorldToScreen>();
					if (nextReticle == null) {
						Debug.LogError("FlightController: nextReticlePrefab doesn't have a WorldToScreen component!");
					}
				}
			}
			else {
				nextReticle.gameObject.SetActive(true);
				nextReticle.worldParent = nextTarget;
			}

			Destroyable destroyable = nextTarget.GetComponent<Destroyable>();
			// Auto-switching considers only a locked target: not tracking, a target present, and
			// one the current weapon can engage.
			bool lockedOn = !flightCamera.trackTarget && fighter.HasTarget && !GuidedMissile.IsInvalidTarget(destroyable, fighter.currentWeaponInfo);
			if (lockedOn && GameSettings.options.autoTarget) {
				Vector3 targetToMe = fighter.guidedTarget.position - puppet.position;
				float sqrDist = targetToMe.sqrMagnitude;
				float displayRange = 0f;
				if (fighter.currentWeaponInfo != null) {
					displayRange = fighter.currentWeaponInfo.range * 1.5f;
				}
				// It switches only when the current target is beyond autoTargetRange and more than
				// autoTargetAngleCurrent off the camera's forward, and the next target has stayed
				// within autoTargetAngleNext for autoTargetFocusDelay seconds.
				if (sqrDist > GameSettings.autoTargetRange * GameSettings.autoTargetRange) {
					// check if next target is becoming the target
					float oldAng = Vector3.Angle(flightCamera.WorldCamera.transform.forward, targetToMe);
					float nextAng =Vector3.Angle(flightCamera.WorldCamera.transform.forward, nextTarget.position - puppet.position);
					
					if (oldAng > GameSettings.autoTargetAngleCurrent && nextAng < GameSettings.autoTargetAngleNext && autoTargetFocusTime >= GameSettings.autoTargetFocusDelay) {
						OnCycleTargets();
					}
					// Focus time grows while the next target stays near center and resets as soon
					// as it leaves that cone.
					if (nextAng < GameSettings.autoTargetAngleNext) {
						autoTargetFocusTime += Time.deltaTime;
					}
					else {
						autoTargetFocusTime = 0f;
					}
				}
			}
		}
		else if (nextReticle != null) {
			nextReticle.gameObject.SetActive(false);
		}
	}

	public void UpdateTargetReticle() {
		if (fighter != null) {
			if (!fighter.isLanding && canTarget) {
				// update target reticle if there is a target right now that we can attack...
				if (targetReticle != null) {
					// The label shows the whole-unit distance, wrapped as "> 850 <" when within
					// the current weapon's range (zero without weapon info); losing the target
					// removes the reticle.
					if (fighter.HasTarget) {
						Vector3 targetToMe = fighter.guidedTarget.position - airfoil.transform.position;
						float dist = targetToMe.magnitude;
						string distText = ((int)dist).ToString();
						float displayRange = 0f;
						if (fighter.currentWeaponInfo != null) {
							displayRange = fighter.currentWeaponInfo.range;
						}
						if (dist <= displayRange) {
							distText = "> " + distText + " <";
						}
						targetReticleTemplate.OnUpdateGUI("label_target", distText);
					}
					else {
						OnLostTarget();
					}
					
				} else if (fighter.guidedTargetDestroyable == null && !flightCamera.trackTarget) {
					// With no reticle, no guided target and tracking off, a target is picked
					// automatically.
					OnCycleTargets();
				}
			}
		}
	}

	public Transform GetNextTarget() {
		List<Destroyable> detectedEnemies = fighter.GetDetected(GuidanceAspect.Both, fighter.radarRange);
		// Clearing once the list holds all but one detected enemy lets cycling wrap: with 3
		// detected, it is cleared when it holds 2, so earlier targets become pickable again.
		if (detectedEnemies != null && previousTargets != null && previousTargets.Count >= detectedEnemies.Count - 1) {
			previousTargets.Clear();
		}
		Transform newTarget = fighter.GetLookTarget(flightCamera.WorldCamera.transform.forward, detectedEnemies, previousTargets);
		return newTarget;
	}

	private void OnCycleTargets() {
		if (!canTarget) {
			return;
		}
		lockon.Reset();
		gameObject.SendMessage("OnLockOnTargetEnded", transform);
		
		Transform newTarget = GetNextTarget();
		
		if (newTarget != null) {
			autoTargetFocusTime = 0f;

			// Recorded so that GetNextTarget skips it until the list wraps.
			previousTargets.Add(newTarget.GetComponent<Destroyable>());

			fighter.guidedTarget = newTarget;

			if (targetReticle != null) {
				// The old reticle is destroyed before a new one is spawned, so only one target
				// reticle is kept.
				Destroy(targetReticle.gameObject);
			}
			GameObject prefab = targetReticlePrefab;
			if (!fighter.guidedTargetDestroyable.isAirTarget) {
				prefab = targetGroundReticlePrefab;
			}
			GameObject newReticle = SpawnReticle(prefab, fighter.guidedTarget);
			if (newReticle != null) {
				targetReticle = newReticle.transform;
				targetReticleTemplate = newReticle.GetComponent<GUITemplate>();
				// Cached for UpdateTargetAspect, which shows this child when the target is invalid
				// for the weapon's aspect.
				invalidReticle = newReticle.transform.Find("reticle_invalid");
				targetReticleTemplate.OnUpdateGUI("label_name", fighter.guidedTarget.GetComponent<Description>().shortName);
				GameObject image = targetReticle.Find("image").gameObject;
				// From() makes the image start at twice its size and shrink back to its current
				// scale over half a second.
				image.transform.DOScale(Vector3.one * 2, 0.5f).From();
			}

			GuidanceAspect newAspect = GuidanceAspect.Both; // missiles/weapons do not NEED to be set
			if (fighter.currentWeaponInfo != null) {
				newAspect = fighter.currentWeaponInfo.guidanceAspect;
			}
			UpdateTargetAspect(newAspect);
			
			GetComponent<AudioSource>().PlayOneShot(targetSound);
			newTarget.SendMessage("OnTargetted", fighter, SendMessageOptions.DontRequireReceiver);
		}
	}

	public void UpdateTargetAspect(GuidanceAspect newAspect) {
		bool cannotTarget = GuidedMissile.IsInvalidTarget(fighter.guidedTargetDestroyable, newAspect);

		if (invalidReticle != null) {
			invalidReticle.gameObject.SetActive(cannotTarget);
		} else {
			Debug.LogError("reticle_invalid is null for some reason!");
		}

	}

	void OnKill() {
		enabled = false;
		Destroy(gameObject);
	}

	void OnLostTarget() {
		// Unparented and hidden first, because Destroy takes effect only at the end of the frame.
		targetReticle.SetParent(null);
		targetReticle.gameObject.SetActive(false);
		Destroy(targetReticle.gameObject);
	}

	void OnPuppetDamaged(DamageEvent d) {
		flightCamera.OnDamage(d);
	}

	public void SetPuppet(Transform newPuppet) {
		puppet = newPuppet;
		if (puppet == null) {
			// Disabling stops Update; a later call with a real aircraft enables it again.
			enabled = false;
			return;
		}
		
		enabled = true;
		
		// The controller sits at the aircraft's origin, so its transform, which the skysphere
		// follows, moves with the aircraft.
		transform.parent = puppet;
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		airfoil = puppet.GetComponent<Airfoil>();
		fighter = puppet.GetComponent<Fighter>();
		lockon = fighter.GetComponent<LockOn>();
		Destroyable destroyable = puppet.GetComponent<Destroyable>();
		// Damage on the aircraft is passed on to the camera through OnPuppetDamaged.
		destroyable.OnDamagedEvent += OnPuppetDamaged;

		Telemetry telemetry = GetComponent<Telemetry>();
		telemetry.SetPuppet(newPuppet);

		

		UpdateFlightAssist();
		
		GameObject skysphere = GameObject.Find("Skysphere");
		if (skysphere != null) {
			var follower = skysphere.GetComponent<FollowTransform>();
			if (follower != null) {
				follower.follow = transform;
			}
		}
		var cockpitAnimator = newPuppet.GetComponentInChildren<CockpitAnimator>();
		if (cockpitAnimator != null) {
			cockpitAnimator.SetController(this);
		}
	}

	private void UpdateFlightAssist() {
		airfoil.bankingRoll = GameSettings.options.flightAssist;
	}

	/// <summary>
	/// Returns null when telemetry has no reticle canvas, and both callers check for this.
	/// </summary>
	private GameObject SpawnReticle(GameObject prefab, Transform target) {
		Telemetry telemetry = GetComponent<Telemetry>();
		Canvas reticleCanvas = telemetry.reticleCanvas;
		if (reticleCanvas == null) {
			return null;
		}
		GameObject newReticle = Instantiate(prefab, target.position, Quaternion.identity);
		newReticle.transform.SetParent(reticleCanvas.transform);
		newReticle.transform.localScale = Vector3.one;
		newReticle.transform.localRotation = Quaternion.identity;
		WorldToScreen ws = newReticle.GetComponent<WorldToScreen>();
		ws.activeCanvas = reticleCanvas.GetComponent<RectTransform>();
		ws.AttachTo(target, Vector3.zero);
		ws.activeCamera = flightCamera.WorldCamera;
		// The layer is copied to the reticle and its direct children only; deeper descendants keep
		// their own.
		newReticle.layer = reticleCanvas.gameObject.layer;
		foreach (Transform child in newReticle.transform) {
			child.gameObject.layer = reticleCanvas.gameObject.layer;
		}
		HealthBar healthBar = newReticle.GetComponentInChildren<HealthBar>();
		if (healthBar != null) {
			healthBar.destroyable = target.GetComponent<Destroyable>();
		}
		// A white HUD color leaves the prefab colors as they are, while any other color tints
		// every text and image.
		if (telemetry.hudColor != Color.white) {
			var labels = newReticle.GetComponentsInChildren<UnityEngine.UI.Text>();
			foreach (var lbl in labels) {
				lbl.color = telemetry.hudColor;
			}
			var images = newReticle.GetComponentsInChildren<UnityEngine.UI.Image>();
			foreach (var img in images) {
				img.color = telemetry.hudColor;
			}
		}
		return newReticle;
	}

	void OnDockingAreaEnter(DockingArea area) {
		currentInteraction = area;
	}

	/// <summary>
	/// Leaving any area clears the interaction, whichever area is passed.
	/// </summary>
	void OnDockingAreaExit(DockingArea area) {
		currentInteraction = null;
	}
}
