/*
 * Flies a Rigidbody aircraft. Yaw, Pitch and Roll store one frame of input, which Update smooths
 * into inertia and applies as rotations, then clears. FixedUpdate eases throttlePower toward
 * throttle, pushes thrust along the nose, derives climb and bank angles and runs a simplified
 * lift, drag and stall model. The throttle setter also drives engine sound and the afterburner and
 * airbrake visuals, and LateUpdate animates the control surfaces and clears the per-frame thrust
 * flags. Collisions trade ramming damage through SendMessage, and OnKill hands the object to
 * AirfoilCorpse.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class FoxRunAirfoil : MonoBehaviour {
	[Header("Primary Stats")]
	public float maxThrust = 1000;
	public float throttleChangeSpeed = 0.5f;
	public float maxSpeed = 100;
	public float stallAirspeed = 10f;
	[Header("Secondary Stats")]
	public float bankSpeed = 1;
	public AnimationCurve liftCoefficient;
	public float wingArea = 15f;
	public float baseDrag = 1;
	public float climbPerformance = 3;
	public float divePerformance = 1.5f;
	public float dragCoefficient = 0.05f;
	public float ceiling = 1000f;
	public Vector3 yprSpeed = Vector3.one;
	public float throttleYprScalar = 0.5f;

	[Header("Experimental Settings")]
	public bool disableAerodynamics = false;
	public bool bankingRoll = false;
	public bool disableEngines = false;
	public bool yawInWorldSpace = false;
	public float throttleOffset = 0f;

	[Header("Audiovisual Objects")]
	public Transform afterburnerTrail;
	public Transform airbrake;
	public Transform airbrakeHinge;
	public AudioSource engineAudio;
	public AudioSource engineAudioHigh;

	[Header("Animated flight surfaces")]
	public Transform[] rudders;
	public Transform[] leftElevons;
	public Transform[] rightElevons;

	public Bounds bounds;

    public FoxRunCamera flightCamera;

	float maxLevelAirspeed;
	const float yprInertiaDelay = 0.2f;
	/// <summary>
	/// Start computes maxLevelAirspeed from this ratio, e.g. maxThrust 1000 gives 14.222.
	/// </summary>
	readonly float airspeedRatio = 0.014222f;
	float effectiveDragCoefficient;

	bool thrusting = false;
	float throttleDiff = 0f;

	float airflow = 1f;

	float yprBonus = 1f;
	Vector3 yprInput = Vector3.zero;
	Vector3 yprInertia = Vector3.zero;

	// rotor animation components
	float aileronAngle = 0f;
	float elevatorAngle = 0f;
	float rudderAngle = 0f;

	float acceleration = 0.2f;

	public float airspeed {
		get {
			return rigidbody.velocity.magnitude;
		}
	}

	public float bankAngle {
		get;
		private set;
	}

	public float climbAngle {
		get;
		private set;
	}

	private float diveDangerRatio = -0.3f;

	public bool isStalling {
		get {
			// Airflow drains by 1 per second of physics time below stallAirspeed, so from 1 it
			// crosses 0.8 after about 0.2 s.
			return airflow <= 0.8f;
		}
	}

	public bool isDiveDanger {
		get {
			// Vertical speed over altitude: sinking at 40 while at height 100 gives -0.4, below
			// -0.3, so true.
			return (rigidbody.velocity.y / transform.position.y) < diveDangerRatio;
		}
	}

	public float airspeedScalar {
		get {
			return airspeed / maxLevelAirspeed;
		}
	}

	public float recentMotion {
		get;
		private set;
	}

	const float recentMotionScalar = 0.02f;
	const float recentMotionDecay = 0.2f;
	const float recentMotionMax = 1.0f;
	const float airDensity = 1.225f;

	float dragLerpSpeed = 0.5f;
	float flightAssistMaxClimbAngle = 20f;

	Transform graphics;
	Rigidbody rigidbody;

	float _throttle = 1.0f;
	public float throttle {
		get {
			return _throttle;
		}
		set {
			// 1 is neutral, values above it light the afterburner and values below it open the
			// airbrake.
			_throttle = Mathf.Clamp (value, 0.5f, 1.5f);

			if (engineAudio != null) {
				// Pitch runs from 0.75 at throttle 0.5 to 1.25 at 1.5.
				engineAudio.pitch = 1f + (_throttle - 1f) * 0.5f;
			}

			if (engineAudioHigh != null) {
				engineAudioHigh.pitch = _throttle;
				// Volume rises from 0 at throttle 1 to 0.5 at 1.5.
				engineAudioHigh.volume = _throttle - 1f;
			}

			if (_throttle >= 1f && afterburnerTrail != null) {
				afterburnerTrail.gameObject.SetActive (true);

				var minLength = 0.2f;
				// Throttle 1 gives 0.2 and 1.5 gives 1.2; the length is then multiplied by the
				// trail's x scale.
				float zScale = (_throttle + 0.1f - 1f) * 2f;
				var scale = afterburnerTrail.localScale;
				scale.z = Mathf.Max (minLength, zScale);
				scale.z *= scale.x;
				afterburnerTrail.localScale = scale;

				if (airbrake != null) {
					airbrake.gameObject.SetActive (false);
				}

			} else if (_throttle < 1f && _throttle > 0.49f && airbrake != null && airbrakeHinge != null) {
				airbrake.gameObject.SetActive (true);
				// Throttle 0.5 gives alpha 1 and a hinge angle of -40 degrees; 0.75 gives -20.
				var alpha = (1f - _throttle) * 2f;

				airbrakeHinge.localRotation = Quaternion.Euler (alpha * -40f, 0f, 0f);
				
				if (afterburnerTrail != null) {
					afterburnerTrail.gameObject.SetActive (false);
				}

			} else {
				if (afterburnerTrail != null) {
					afterburnerTrail.gameObject.SetActive (false);
				}
				if (airbrake != null) {
					airbrake.gameObject.SetActive (false);
				}				
			}
		}
	}

	public float throttlePower {
		get;
		private set;
	}

	void Awake () {
		rigidbody = GetComponent<Rigidbody> ();
	}

	void Start () {
		// The Rigidbody's drag replaces the inspector value and becomes the reference for the
		// climb and dive drag blend.
		baseDrag = rigidbody.drag;
		graphics = transform.Find ("graphics");
		maxLevelAirspeed = maxThrust * airspeedRatio;

		if (airbrake != null) {
			// The airbrake is briefly activated so it can take the team material, then hidden.
			// This needs a Destroyable on the same object.
			airbrake.gameObject.SetActive (true);
			var d = GetComponent<Destroyable> ();
			TeamSettings.Instance.SetTeamMaterial (airbrake.gameObject, d.team);
			airbrake.gameObject.SetActive (false);
		}

		// With this rate, Mathf.Lerp's clamped factor reaches 1 at any normal fixed step, so
		// throttlePower matches throttle within one physics step.
		acceleration = 999f;

		// turn on trails
		if (graphics != null) {
			var trails = graphics.GetComponentsInChildren<TrailRenderer> ();
			foreach (var t in trails) {
				t.gameObject.SetActive (true);
			}
		}
	}

	public void CutEngines () {
		// Writes the backing field directly, so it skips the 0.5 clamp and the visuals.
		// EaseBackThrottle leaves 0 alone, but the next Thrust goes through the setter and clamps
		// back to at least 0.5.
		_throttle = 0f;
	}

	public void Thrust (float amount) {
		// Input 1 with throttleChangeSpeed 0.5 at a 0.016 s frame adds 0.008.
		throttleDiff = amount * throttleChangeSpeed * Time.deltaTime;
		throttle += throttleDiff;

		// Stops EaseBackThrottle from pulling throttle back this frame; LateUpdate clears it.
		thrusting = true;
	}

	public float UpdateInertia (float inertia, float inertiaDelay, float amount) {
		float input = Mathf.Abs (amount);
		// Reversing input drops inertia to zero, so it builds from rest in the new direction.
		if (input > 0f && Mathf.Sign (amount) != Mathf.Sign(inertia)) {
			inertia = 0f;
		}

		if (input > 0f) {
			if (inertiaDelay > 0f) {
				// At 60 fps the factor is about 0.083, so inertia closes roughly 8% of the gap to
				// the input each frame.
				inertia = Mathf.Lerp (inertia, amount, Time.deltaTime / inertiaDelay);
				inertia = Mathf.Clamp (inertia, -1f, 1f);
			} else {
				inertia = Mathf.Sign (amount);
			}
		} else {
			inertia = Mathf.Lerp (inertia, 0f, Time.deltaTime / inertiaDelay);
			// Small leftovers snap to zero so a released control stops completely.
			if (Mathf.Abs (inertia) < recentMotionScalar) {
				inertia = 0f;
			}
		}

		return inertia;
	}

	public void ForceLevel () {
		Vector3 eulerAngles = transform.rotation.eulerAngles;
		eulerAngles.z = 0f;
		transform.rotation = Quaternion.Euler (eulerAngles);
	}

	public void Yaw (float amount) {
		yprInput.y = amount;
		yprInertia.y = UpdateInertia (yprInertia.y, yprInertiaDelay, amount);
	}

	public void Roll (float amount) {
		yprInput.z = amount;
		yprInertia.z = UpdateInertia (yprInertia.z, yprInertiaDelay, amount);
	}

	public void Pitch (float amount) {
		yprInput.x = amount;
		yprInertia.x = UpdateInertia (yprInertia.x, yprInertiaDelay, amount);
	}

	// dive downwards at a rate
	public void Dive (float amount) {
		const float diveAngleLimit = -175f; // max dive angle
		if (climbAngle > diveAngleLimit) {
			Vector3 axis = transform.right;
			// The axis is flattened to horizontal and flipped when inverted, so the nose always
			// turns toward the ground.
			axis.y = 0f;
			if (transform.up.y < 0f) {
				axis *= -1;
			}
			transform.RotateAround (axis, amount * Time.fixedDeltaTime);
		}
	}

	void DoYaw (float amount) {
		float angleDelta = amount * Time.deltaTime * yprSpeed.y * yprBonus;
		Space space = Space.Self;
		// World space yaws about the global vertical instead of the aircraft's own up axis.
		if (yawInWorldSpace) {
			space = Space.World;
		}
		transform.Rotate (0f, angleDelta, 0f, space);
		rudderAngle = amount * 30f;
		recentMotion += Mathf.Abs(angleDelta) * recentMotionScalar;
	}

	void DoPitch (float amount) {
		float angleDelta = amount * airflow * Time.deltaTime * yprSpeed.x * yprBonus;

		if (bankingRoll) {
			// In bankingRoll mode, pitch input moves the aircraft up or down within bounds.y
			// instead of rotating it.
			float climbAngleDelta = amount * airflow * Time.deltaTime * yprSpeed.y;
			Vector3 pos = transform.position;
			if ((climbAngleDelta > 0f && pos.y < bounds.max.y) ||
				(climbAngleDelta < 0f && pos.y > bounds.min.y)) {
				transform.Translate (0f, climbAngleDelta, 0f);
			}

			// Past 20 degrees of climb or dive, the return skips the elevator animation and the
			// recentMotion gain.
			if ((angleDelta > 0f && climbAngle >= flightAssistMaxClimbAngle) ||
				(angleDelta < 0f && climbAngle <= -flightAssistMaxClimbAngle)) {
				return;
			} 
		} else {
			transform.Rotate (angleDelta, 0f, 0f);
		}

		// animate the aileron pitch
		elevatorAngle = amount * -45;
		recentMotion += Mathf.Abs(angleDelta) * recentMotionScalar;
	}

	void DoRoll (float amount) {
		float angleDelta = Time.deltaTime * yprSpeed.z * yprBonus;
		float amountd = -amount * angleDelta;
		if (bankingRoll) {
			const float maxBankAngle = 60f;
			// Bank is limited in proportion to the input, so half input allows 30 degrees.
			float defaultBankAngle = maxBankAngle * Mathf.Abs (amount);

			// Roll input also slides the aircraft along world x, inside bounds.x.
			float height = amount * airflow * Time.deltaTime * yprSpeed.x;

			Vector3 pos = transform.position;
			if ((height > 0f && pos.x < bounds.max.x) ||
				(height < 0f && pos.x > bounds.min.x)) {
				transform.Translate (height, 0f, 0f, Space.World);
			}

			if (Mathf.Abs (yprInput.z) > 0f) {
				float amountDir = Mathf.Sign (yprInput.z);
				if ((amountDir >= 0f && bankAngle < defaultBankAngle) || (amountDir < 0 && bankAngle > -defaultBankAngle)) {					
					transform.Rotate(0f, 0f, amountd);
				}
			} else {				
				const float deadZone = 1f;
				float delta = Mathf.Abs(bankAngle) - deadZone;
				// The return-to-level rate ramps with the remaining bank: 3.5 degrees gives t =
				// 2.5 / 5 = 0.5, and 6 or more gives full speed.
				float t = Mathf.Min (delta / (deadZone * 5f), 1f);
				if (bankAngle > deadZone) {
					// roll left to centre
					transform.Rotate (0, 0, angleDelta * t);
				} else if (bankAngle < -deadZone) {
					// roll right to centre
					transform.Rotate (0, 0, -angleDelta * t);
				} else {
					ForceLevel ();
				}
			}
		} else {
			transform.Rotate (0, 0, amountd);
		}

		// animate the bank to match yaw
		aileronAngle = amount * 45f;
		// recentMotion gains 0.02 per degree turned and decays by 0.2 per second in FixedUpdate.
		recentMotion += Mathf.Abs(amountd) * recentMotionScalar;
	}

	void UpdateControls () {
		// Inertia is advanced from the stored input, then applied as yaw, pitch and roll. Input is
		// cleared afterwards, so callers must resend it every frame.
		yprInertia = new Vector3 (
			UpdateInertia(yprInertia.x, yprInertiaDelay, yprInput.x),
			UpdateInertia(yprInertia.y, yprInertiaDelay, yprInput.y),
			UpdateInertia(yprInertia.z, yprInertiaDelay, yprInput.z));
			

		DoYaw (yprInertia.y);
		DoPitch (yprInertia.x);
		DoRoll (yprInertia.z);

		yprInput = Vector3.zero;
	}

	void EaseBackThrottle (float deltaTime) {
		// Only runs in frames with no Thrust call, and never at 0 (after CutEngines). It settles
		// to exactly 1 once within 0.01.
		if (!thrusting && throttleDiff == 0f && _throttle > 0f) {
			throttle = Mathf.Lerp (throttle, 1f, deltaTime * throttleChangeSpeed * 2f);
			if (!thrusting && Mathf.Abs (throttle - 1f) < 0.01f) {
				throttle = 1f;
			}
		}
	}

	public bool LevelOff (float threshold = 0f) {
		const float deadZone = 0.5f;
		// A threshold of 0 selects the default dead zone, so a true zero threshold can't be
		// requested.
		if (threshold == 0f) {
			threshold = deadZone;
		}

		if (Mathf.Abs(bankAngle) > threshold) {
			var max = 1f;
			float amount = max * Mathf.Sign(-bankAngle);
			// Any bank beyond 1 degree gives full roll input, and smaller banks scale down, e.g.
			// 0.8 gives 0.8. Call it each frame until it returns true.
			amount *= Mathf.Min(Mathf.Abs(bankAngle / max), 1f);
			Roll (amount);
			return false;
		} else {
			ForceLevel ();
			return true;
		}
	}

	public bool LevelPitch (float threshold = 0f) {
		const float deadZone = 2f;
		if (threshold == 0f) {
			threshold = deadZone;
		}

		if (Mathf.Abs(climbAngle) > threshold) {
			var max = 1f;
			float amount = max * Mathf.Sign(climbAngle);
			// When inverted, pitch works the other way relative to the horizon.
			if (transform.up.y < 0) {
				amount *= -1f;
			}
			Pitch (amount);
			return false;
		}
		return true;
	}

	void Update () {
		if (engineAudio != null) {
			// Waits for the clip to finish loading, and does not start after CutEngines leaves
			// throttle at 0.
			if (throttle > 0f && !engineAudio.isPlaying && engineAudio.clip.loadState == AudioDataLoadState.Loaded) {
				engineAudio.Play ();
			}
		}

		UpdateControls ();
		EaseBackThrottle (Time.deltaTime);
	}

	void LateUpdate () {
		UpdateFlaps ();

		throttleDiff = 0f;
		thrusting = false;
	}

	void FixedUpdate () {
		// gradually translate to new throttle 
		// used mostly for boost
		if (throttlePower != throttle) {
			throttlePower = Mathf.Lerp (throttlePower, throttle, Time.fixedDeltaTime * acceleration);
			if (Mathf.Abs (throttle - throttlePower) < 0.01f) {
				throttlePower = throttle;
			}
		}

		recentMotion = Mathf.Clamp (recentMotion, 0f, 1f);

		if (recentMotion > 0f) {
			recentMotion -= Time.fixedDeltaTime * recentMotionDecay;
		}

		// With throttleYprScalar 0.5, throttle 0.5 gives 1.5 times the turn rate, 1 gives 1 and
		// 1.5 gives 0.5, so slower flight turns faster.
		yprBonus = Mathf.Lerp (1f + throttleYprScalar, 1f - throttleYprScalar, throttle - 0.5f);

		float appliedThrust = maxThrust * (throttlePower + throttleOffset);

		UpdateAngles ();

		Vector3 thrustVelocity = transform.TransformDirection(Vector3.forward * appliedThrust);
		if (!disableEngines) {
			// The force is multiplied by fixedDeltaTime, e.g. 1000 * 1 * 0.02 = 20 per step.
			rigidbody.AddForce (thrustVelocity * Time.fixedDeltaTime);
			Debug.DrawLine (transform.position, transform.position + thrustVelocity, Color.white);
		}
		Debug.DrawLine (transform.position, transform.position + rigidbody.velocity, Color.magenta);

		if (!disableAerodynamics) {
			ApplyAerodynamics ();
		}

	}

	void UpdateAngles () {
		Vector3 forwards = transform.forward;
		forwards.y = 0f;
		// The nose's angle from its horizontal projection, made negative when pointing down, so it
		// stays within -90 to 90.
		climbAngle = Vector3.Angle (forwards, transform.forward);
		if (transform.forward.y < 0) {
			climbAngle *= -1;
		}

		bankAngle = transform.rotation.eulerAngles.z;
		if (bankAngle > 180f) {
			// Euler z is mapped to -180..180 and negated: z 30 gives -30, and z 330 gives 30.
			bankAngle = -(360f - bankAngle);
		}
		bankAngle *= -1f;
	}

	void ApplyAerodynamics () {  
		float currentAirspeed = airspeed;

		// lift calculations

		float planformArea = airflow * -Physics.gravity.y * wingArea;
		float drag = 1f;
		// dampening
		if (planformArea > 0f) {
			float baseClimbAngleRange = 90f;
			if (climbAngle > 0f) {
				// Climbing at 45 degrees with baseDrag 1 and climbPerformance 3 targets lerp(1,
				// 0.333, 0.5) = 0.667. The Rigidbody drag then eases toward this target.
				drag = Mathf.Lerp (baseDrag, baseDrag / climbPerformance, climbAngle / baseClimbAngleRange);
			} else {
				drag = Mathf.Lerp (baseDrag, baseDrag / divePerformance, -climbAngle / baseClimbAngleRange);
			}

			rigidbody.drag = Mathf.Lerp (rigidbody.drag, drag, Time.fixedDeltaTime * dragLerpSpeed);
		}

		// turning
		if (Mathf.Abs(bankAngle) <= 90f) {
			float turnAmount = bankAngle / 90f;
			// A 45-degree bank in level flight yaws at half of bankSpeed, and a 67.5-degree climb
			// halves that again.
			turnAmount *= 1f - Mathf.Abs (climbAngle / 135f);
			transform.Rotate (0, turnAmount * bankSpeed * Time.fixedDeltaTime, 0,  Space.Self);
		} else {
			const float autoDive = 0.2f;
			// Beyond 90 degrees of bank, the aircraft gently noses down instead of turning.
			Dive (autoDive);
		}

		Vector3 lift = transform.TransformDirection (Vector3.up * planformArea);
		rigidbody.AddForce (lift * Time.fixedDeltaTime);

		// apply altitude ceiling
		if (transform.position.y >= ceiling) {
			// Reaching the ceiling cuts airflow at once, while stalling drains it and normal speed
			// restores it, both at 1 per second.
			airflow = 0f;
		} else if (currentAirspeed < stallAirspeed) {
			airflow -= Time.fixedDeltaTime;
			airflow = Mathf.Clamp01 (airflow);
		} else if (airflow < 1f) {
			airflow += Time.fixedDeltaTime;
			airflow = Mathf.Clamp01 (airflow);
		}

		if (airflow < 1.0f) {
			// nosedive from lack of lift as airflow fails
			Dive (1f - airflow);
		}
		// debug lines
		Debug.DrawLine (transform.position, transform.position + lift, Color.green);
		Debug.DrawLine (transform.position, transform.position + Vector3.up * rigidbody.velocity.y, Color.magenta);
	}

	public static float GetLiftForce (float airspeed, float planformArea, float liftCoefficient) {
		// Standard lift equation; speed 10, area 15 and coefficient 0.05 give 0.5 * 1.225 * 100 *
		// 15 * 0.05 = 45.94.
		return 0.5f * airDensity * Mathf.Pow (airspeed, 2) * planformArea * liftCoefficient;
	}

	public static float GetDragForce (float airspeed, float planformArea, float dragCoefficient) {
		return 0.5f * airDensity * Mathf.Pow (airspeed, 2) * planformArea * dragCoefficient;
	}

	void UpdateFlaps () {
		// rudders
		foreach(var t in rudders) {
			var euler = t.localRotation.eulerAngles;
			euler.y = rudderAngle;
			t.localRotation = Quaternion.Euler (euler);
		}

		// Elevons mix roll and pitch: full roll gives right 45 and left -45, and full pitch gives
		// -45 on both. Combined inputs are clamped to ±45.
		var yAilr = aileronAngle + elevatorAngle;
		var yAill = -aileronAngle + elevatorAngle;

		foreach (var t in leftElevons) {
			var euler = t.localRotation.eulerAngles;
			euler.x = Mathf.Clamp (yAill, -45f, 45f);
			t.localRotation = Quaternion.Euler (euler);
		}

		foreach(var t in rightElevons) {
			var euler = t.localRotation.eulerAngles;
			euler.x = Mathf.Clamp (yAilr, -45f, 45f);
			t.localRotation = Quaternion.Euler (euler);
		}
	}

	void OnCollisionEnter (Collision collision) {
		if (collision.gameObject.CompareTag ("Bullet")) {
			return;
		}

		var dam = collision.gameObject.GetComponent<Destroyable> ();
		if (dam == null) {
			// try proxy
			var damp = collision.gameObject.GetComponent<DestroyableProxy> ();
			if (damp != null) {
				// A DestroyableProxy redirects the lookup to its owner's Destroyable.
				dam = damp.owner.GetComponent<Destroyable> ();
			}
		}
		if (dam != null && dam.dontHurtCollidingVehicles) {
			return;
		}

		// destroyable crashes
		var corpse = collision.gameObject.GetComponent<AirfoilCorpse> ();
		if (corpse != null) {
			// ignore corpses for now
			return;
		}

		var damage = Destroyable.GetRammingDamage (transform, collision.transform);
		// The amount from GetRammingDamage is replaced by 10, so the branch below runs for every
		// collision that reaches it.
		damage.damage = 10;
		if (damage.damage > 0) {
			// inflict damage if object is destroyable
			collision.gameObject.SendMessage ("OnDamage", damage, SendMessageOptions.DontRequireReceiver);
			gameObject.SendMessage("OnDamage", damage);
		}
	}

	public float damageShake = 0.5f;

	void OnDamage (DamageEvent d) {
		// Random roll jitter of up to ±0.25 degrees with the default damageShake.
		transform.Rotate (0f, 0f, (UnityEngine.Random.value - 0.5f) * damageShake, Space.Self);
	}

	public DeathFXSettings deathFX;
	public bool launching = false;
	public bool isLanding = false;

	public GameObject damageTrail;
	public GameObject boomPrefab;
	bool dead = false;

	void OnKill () {
		// Guards against a second OnKill before Destroy removes the component at the end of the
		// frame, which would create a duplicate corpse. flightCamera must be assigned.
		if (dead) {
			return;
		}
		dead = true;
		Debug.Log ("Bandit down! : " + this.gameObject.name);
		flightCamera.Shake (0.5f);
		AirfoilCorpse.AddCorpse (gameObject, deathFX);
		Destroy (this);
	}

	// combat stuff


	public float radarRange = 2000f;
	float minLockOnAngle = 0.5f;
	List<Destroyable> detected = new List<Destroyable> ();

	public WeaponDescription currentWeaponInfo;
	public WeaponDescription specialInfo;
	public WeaponDescription[] weaponInfos;
	List<Destroyable> targets = new List<Destroyable> ();
	int targetIndex = 0;

}
