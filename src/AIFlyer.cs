/*
 * Flies one aircraft or helicopter (the puppet) each physics step by sending roll, pitch and
 * thrust inputs to its Airfoil, and by firing through its Fighter weapons. FixedUpdate has three
 * modes. FlightAssist only seeks the destination. An assigned aiTree is walked through the
 * aiFunctions leaf table. Otherwise a fixed chain runs: stall recovery, a timed target search,
 * island bounds, ground and no-fly avoidance, escort switching, then one behaviour branch. The
 * branches share destination, combatTarget and the timers levelTime, combatBankTime and
 * firedBullets, which AirCombat uses to alternate between Engage and Disengage. SetPuppet, called
 * from Start, caches the puppet components that every later step reads.
 */
using UnityEngine;
using System.Collections.Generic;

public class AIFlyer : MonoBehaviour {
	/// <summary>
	/// Transform whose components are driven; SetPuppet and FixedUpdate disable this component
	/// while it is null.
	/// </summary>
	public Transform puppet;

	public AITree aiTree;
	public AIBehaviour behaviour = AIBehaviour.AirCombat;
	public AIMission mission = AIMission.None;

	/// <summary>
	/// Engage or Disengage phase of AirCombat; damage evasion and missile evasion are skipped while
	/// it is Engage.
	/// </summary>
	public AISubState state;

	[Range(0f, 1f)]
	public float leadAmount = 0;

	public Vector3 destination;

	public Transform combatTarget;
	public Transform protectTarget;

	/// <summary>
	/// When true, each newly found target restarts the weapon pattern at slot 0 and takes that
	/// weapon's range as engageRange.
	/// </summary>
	public bool useAllWeapons = false;
	[Range(0f, 1f)]
	public float useThrottle = 0f;

	public bool evadeMissiles = false;
	public bool evadeWhenHit = false;
	public float minAltitude = 20f;
	/// <summary>
	/// Serves twice: as the level-flight time before re-engaging, and as the quiet time after the
	/// last shot that resets the shot count.
	/// </summary>
	public float engageTime = 10f;
	/// <summary>
	/// Seconds spent turning inside engageRange before AirCombat forces a disengage.
	/// </summary>
	public float dogfightTime = 10f;

	/// <summary>
	/// Maximum angle in degrees between the direction to the predicted bomb impact and the
	/// direction to the target for a drop.
	/// </summary>
	public float bombingRadius = 1f;

	/// <summary>
	/// Shots counted by OnFiredBullet before disengaging; gunSalvoSize replaces it when the current
	/// weapon is a gun.
	/// </summary>
	public int salvoSize = 2;
	public int gunSalvoSize = 20;

	Airfoil airfoil;
	Fighter fighter;
	LockOn lockOnComputer;
	Destroyable destroyable;
	Destroyable targetDestroyable;
	AIAttackerLimit targetAttackerLimit;
	Helicopter helicopter;
	/// <summary>
	/// Grows in the disengage routines and in LevelBombing; reaching engageTime makes AirCombat
	/// switch back to Engage.
	/// </summary>
	float levelTime = 0f;
	/// <summary>
	/// Grows in the engage routines while the target is within engageRange; reaching dogfightTime
	/// forces a disengage.
	/// </summary>
	float combatBankTime = 0f;
	float lastFireTime = 0f;
	float lastTargetTime = 0f;
	float lastAvoidTime = 0f;
	int firedBullets = 0;
	bool avoidObstacle = false;
	float combatTargetDistance = 0f;

	Vector3 avoidObstacleDestination = Vector3.zero;

	int currentRouteIndex = 0;
	/// <summary>
	/// Built once by Patrol from the patrol zones, then reused and cycled through by
	/// currentRouteIndex.
	/// </summary>
	List<Vector3> routeDestinations = new List<Vector3>(); 

	/// <summary>
	/// Filled by GetBounds whenever terrainBounds still has a zero centre.
	/// </summary>
	float terrainMaxElevation = 0;
	Bounds terrainBounds = new Bounds();

	const float maxClimbAngle = 45f;
	const float turnspeedWhenSlerpingRatio = 0.4f;
	/// <summary>
	/// Seconds between target searches; avoidRate is the seconds between the avoidance raycasts.
	/// </summary>
	const float lookForTargetsRate = 3f;
	const float avoidRate = 0.5f;

	/// <summary>
	/// Incremented by each follower in its Start, so each follower receives its own slot index for
	/// formation offsets.
	/// </summary>
	public int followerCount = 0;
	int myFollowerIndex = 0;

	[HideInInspector]
	public float combatTargetSize = 20f;
	float engageRange = 20f;

	/// <summary>
	/// Kept squared (750 units) so that ShouldEnterEscort can compare it with sqrMagnitude
	/// directly.
	/// </summary>
	const float escortLeashDistance = 750f * 750f;
	const float primaryWeaponUseChance = 0.5f;
	const float passiveRadarRange = 1000f;

	/// <summary>
	/// Chosen by Random.Range with an exclusive upper bound. Any index without a dedicated branch
	/// in AirCombat falls back to the default routine.
	/// </summary>
	int currentDisengageMethod = 0;
	public int possibleDisengageMethods = 1;
	int currentEngageMethod = 0;
	public int possibleEngageMethods = 1;

	int engagements = 0;

	/// <summary>
	/// Indices into fighter.weaponInfos, cycled by engagement count: with 5 engagements, 5 % 4 = 1
	/// picks slot 0.
	/// </summary>
	int[] defaultWeaponChoicePattern = new int[] {
	1, 0, 0, 2
};
	string debugStatus = string.Empty;

	/// <summary>
	/// Leaf types mapped to the parameterless AIStatus methods. EvaluateNode throws for any leaf
	/// type that has no entry.
	/// </summary>
	Dictionary<AINodeLeafType, AIFunction> aiFunctions;

	public bool skipGracePeriod = false;
	
	/// <summary>
	/// Result of the downward ray, refreshed only every avoidRate seconds by DontKillYourself.
	/// </summary>
	bool altitudeDanger = false;

	/// <summary>
	/// Cleanup runs first so the damage handler is removed from the previous puppet before
	/// subscribing to the new one. Fighter, Airfoil, Destroyable and LockOn are used at once and
	/// must be present; Helicopter is optional. The initial weapon is described from the child
	/// named "primary", and its range becomes engageRange.
	/// </summary>
	public void SetPuppet (Transform newPuppet) {
		Cleanup ();
		puppet = newPuppet;
		if (puppet == null) {
			enabled = false;
		} else {
			enabled = true;
			fighter = puppet.GetComponent<Fighter> ();
			airfoil = puppet.GetComponent<Airfoil> ();
			airfoil.throttle = 1f;
			destroyable = puppet.GetComponent<Destroyable> ();
			lockOnComputer = puppet.GetComponent<LockOn> ();
			helicopter = puppet.GetComponent<Helicopter> ();
			destroyable.OnDamagedEvent += OnDamaged;
			fighter.currentWeaponInfo = new WeaponDescription (fighter.transform.Find ("primary"));
			engageRange = fighter.currentWeaponInfo.range;
			airfoil.ceiling = Airfoil.defaultCeiling;
			lockOnComputer.aiOptimization = true;
		}
	}

	/// <summary>
	/// SetPuppet must run before InitAITree and the timers. The search time is pushed past the
	/// grace period plus a random offset below lookForTargetsRate, and the avoidance time gets a
	/// random phase, so that flyers spawned together do not search or raycast on the same step.
	/// </summary>
	void Start () {
		SetPuppet (puppet);
		InitAITree ();
		if (!skipGracePeriod) {
			lastTargetTime = Time.time + GameSettings.aiGracePeriod;
		}
		lastTargetTime += Random.value * lookForTargetsRate;
		lastAvoidTime = Random.value * avoidRate;

		// The follower slot comes from the protected target's AIFlyer counter; when there is no
		// such AIFlyer, the slot stays 0.
		if (behaviour == AIBehaviour.Follow || mission == AIMission.Escort) {
			myFollowerIndex = 0;
			if (protectTarget != null) {
				AIFlyer flyer = protectTarget.GetComponentInChildren<AIFlyer> ();
				if (flyer != null) {
					myFollowerIndex = flyer.followerCount;
					flyer.followerCount++;
				}
			}
		}

		if (combatTarget != null) {
			targetDestroyable = combatTarget.GetComponent<Destroyable> ();
		}
	}

	void OnDestroy () {
		Cleanup ();
	}

	void Cleanup () {
		if (destroyable != null) {
			destroyable.OnDamagedEvent -= OnDamaged;
		}
	}

	/// <summary>
	/// Editor-only label at the puppet's screen position; pos.z &gt; 0 skips points behind the
	/// camera.
	/// </summary>
	void OnGUI () {
		if (Application.isEditor && puppet != null && Camera.main != null) {
			var pos = Camera.main.WorldToScreenPoint (puppet.position);
			if (pos.z > 0) {
				GUI.Label (new Rect (pos.x, Screen.height - pos.y, 300, 50), debugStatus);
			}
		}
	}

	void OnDrawGizmos () {		
		// A zero destination means "no destination" here and throughout this class.
		if (destination != Vector3.zero) {
			Gizmos.color = Color.magenta;
			Gizmos.DrawLine (puppet.position, destination);
			Gizmos.DrawWireSphere (destination, 10f);
		}
	}

	/// <summary>
	/// Copies the elevation and bounds from the first Overworld found; StayOnIsland and
	/// DontKillYourself read them.
	/// </summary>
	void GetBounds () {
		var map = GameObject.FindObjectOfType<Overworld> ();
		terrainMaxElevation = map.maxElevation;
		terrainBounds = map.terrainBounds;
	}
	
	/// <summary>
	/// The aim point is the target raised to the given altitude. Inside engageRange, before
	/// levelTime reaches engageTime, the plane levels its wings at full thrust. Otherwise it banks
	/// toward the aim point and compares the direction to the predicted impact with the direction
	/// to the target, firing the "secondary" group when they are within bombingRadius degrees.
	/// </summary>
	void LevelBombing (Transform target, float altitude) {
		destination = target.position;
		destination.y = altitude;

		var diffd = destination - airfoil.transform.position;
		var distance = diffd.magnitude;
		if (distance > engageRange || levelTime >= engageTime) {
			BankTo (destination);
			var bombPredict = Weapon.BombPrediction (airfoil.transform, airfoil.GetComponent<Rigidbody> ().velocity, 0);
			Debug.DrawLine (airfoil.transform.position, bombPredict, Color.yellow);
			
			var diff = airfoil.transform.position - bombPredict;
			var diff2 = airfoil.transform.position - target.position;
			Debug.DrawLine (airfoil.transform.position, target.position, Color.gray);
			
			var angle = Vector3.Angle (diff, diff2);
			if (angle <= bombingRadius) {
				fighter.transform.Find ("secondary").BroadcastMessage ("Fire");
				Debug.Log (gameObject.name + " : Bombs Away!");
			}
		} else {
			LevelOff ();
			airfoil.Thrust (1f);
			levelTime += Time.deltaTime;
		}
	}

	void Evade () {
		airfoil.Roll (0.5f);
		airfoil.Pitch (-1);
		airfoil.Thrust (1f);
	}

	/// <summary>
	/// Runs once per step. It first clears the shot count after engageTime without firing. A full
	/// salvo forces Disengage and counts one engagement. Being beyond engageRange, or a levelTime
	/// that has reached engageTime, switches to Engage. Only on that switch are a new pattern
	/// weapon and a new engage method chosen. For example, with engageRange 20 and a target 25
	/// away, the branch at 226 runs.
	/// </summary>
	void AirCombat () {
		if (Time.time - lastFireTime >= engageTime) {
			firedBullets = 0;
		}
		var salvoT = salvoSize;
		if (fighter.currentWeaponInfo != null && fighter.currentWeaponInfo.isGun) {
			salvoT = gunSalvoSize;
		}
		if (firedBullets >= salvoT) {
			state = AISubState.Disengage;
			levelTime = 0;
			combatBankTime = 0;
			OnDisengageTarget ();
			currentDisengageMethod = Random.Range (0, possibleDisengageMethods);
			engagements++;
			firedBullets = 0;
		}
		var diff = combatTarget.position - airfoil.transform.position;
		combatTargetDistance = diff.magnitude;
		if (combatTargetDistance > engageRange || levelTime >= engageTime) {
			var oldState = state;
			state = AISubState.Engage;
			levelTime = 0;
			if (oldState != state) {
				fighter.currentWeaponInfo = GetWeaponInPattern (engagements);
				currentEngageMethod = Random.Range (0, possibleEngageMethods);
			}
		} else if (combatBankTime >= dogfightTime) {
			state = AISubState.Disengage;
			combatBankTime = 0;
			levelTime = 0;
			OnDisengageTarget ();
			currentDisengageMethod = Random.Range (0, possibleDisengageMethods);
		}

		if (state == AISubState.Engage) {
			if (currentEngageMethod == 0) {
				AirCombatEngage ();
			} else if (currentEngageMethod == 1) {
				AirCombatEngage_Above ();
			} else if (currentEngageMethod == 2) {
				AirCombatEngage_Behind ();
			} else {
				AirCombatEngage ();
			}
		} else {
			if (currentDisengageMethod == 0) {
				AirCombatDisengage ();
			} else if (currentDisengageMethod == 1) {
				AirCombatDisengage_Climb ();
			} else if (currentDisengageMethod == 2) {
				AirCombatDisengage_Weave ();
			} else if (currentDisengageMethod == 3) {
				AirCombatDisengage_BarrelRoll ();
			} else {
				AirCombatDisengage ();
			}
		}

		// Losing the target beyond radar range lets the next FindTarget search choose a new one.
		if (combatTargetDistance > fighter.radarRange) {
			combatTarget = null;
		}
	}

	/// <summary>
	/// Releases this attacker slot on the target's AIAttackerLimit, if there is one.
	/// </summary>
	void OnDisengageTarget () {
		if (targetAttackerLimit != null) {
			targetAttackerLimit.Remove (puppet);
		}
	}

	void LookForCombatTarget () {
		if (combatTarget == null) {
			if (behaviour == AIBehaviour.LevelBombing) {
				SetCombatTarget (fighter.GetBestTarget (true, -1f));
			} else {
				SetCombatTarget (fighter.GetBestTarget (false, passiveRadarRange));
			}
		}
	}

	/// <summary>
	/// Requires a Collider on the target, whose z size becomes combatTargetSize. Clearing
	/// destination stops later seek branches from pulling toward an old point.
	/// </summary>
	void SetCombatTarget (Transform target) {
		combatTarget = target;
		if (combatTarget != null) {
			targetDestroyable = combatTarget.GetComponent<Destroyable> ();
			targetAttackerLimit = combatTarget.GetComponentInChildren<AIAttackerLimit> ();
			combatTargetSize = combatTarget.GetComponent<Collider> ().bounds.size.z;
			destination = Vector3.zero;
		}
	}

	public bool CanFightAirCombat {
		get {
			return behaviour != AIBehaviour.LevelBombing;
		}
	}

	/// <summary>
	/// Reacts only to damage from another team and only outside the Engage phase; the attacker
	/// becomes the target only if it is an air target and this flyer is not a level bomber.
	/// </summary>
	void OnDamaged (DamageEvent d) {
		if (evadeWhenHit && d.team != destroyable.team) {
			if (state != AISubState.Engage) {
				Evade ();
				if (CanFightAirCombat && Destroyable.IsAirTarget (d.owner)) {
					SetCombatTarget (d.owner.transform);
				}
			}
		}
	}

	/// <summary>
	/// LevelOff with a 45 degree threshold returns true once the bank is within 45 degrees. Only
	/// then is pitch -1 applied, and only while the climb angle is under 45. Thrust reverses while
	/// descending and is halved otherwise.
	/// </summary>
	void InDiveDanger () {
		if (LevelOff (maxClimbAngle) && airfoil.climbAngle < maxClimbAngle) {
			airfoil.Pitch (-1f);
		}
		if (airfoil.climbAngle < 0) {
			airfoil.Thrust (-1f);
		} else {
			airfoil.Thrust (0.5f);
		}
	}

	void FixedUpdate () {
		if (puppet == null) {
			enabled = false;
			return;
		}

		// FlightAssist skips targeting, avoidance and tree evaluation entirely.
		if (behaviour == AIBehaviour.FlightAssist) {
			Seek (destination);
			return;
		}

		if (terrainBounds.center == Vector3.zero) {
			GetBounds ();
		}

		// With a tree assigned, the fixed flow below is skipped entirely; EvaluateTree reads
		// aiFunctions, which Start fills through InitAITree.
		if (aiTree != null) {
			EvaluateTree (aiTree);
			return;
		}

		var puppetPos = airfoil.transform.position;

		// While stalling, the step ends early until LevelPitch reports the pitch within 2 degrees.
		if (airfoil.isStalling) {
			airfoil.Thrust (1f);
			debugStatus = "stalling";
			var leveled = LevelPitch ();
			if (!leveled) {
				return;
			}
		} else {
			if (airfoil.climbAngle > 22.5f) {
				airfoil.Thrust (1f);
			} else if (airfoil.climbAngle < -22.5f) {
				airfoil.Thrust (-1f);
			}
		}

		// The search and the bounds check only adjust combatTarget and destination; the branch
		// chain below acts on them.
		FindTarget ();
		StayOnIsland ();

		// Running means ground or no-fly avoidance already issued this step's inputs.
		var escaping = DontKillYourself ();
		if (escaping == AIStatus.Running) {
			return;
		}

		if (mission == AIMission.Escort) {
			if (protectTarget == null) {
				// While player 1 is down there is no one to escort until the respawn.
				if (destroyable.team == 1 && Director.Instance.players[0] != null) {			
					protectTarget = Director.Instance.players[0].transform;
				}
			}

			// Straying beyond the leash drops the target, so the flyer switches back to Follow.
			if (combatTarget != null && ShouldEnterEscort ()) {
				combatTarget = null;
			}

			if (combatTarget == null) {
				behaviour = AIBehaviour.Follow;
			} else {
				behaviour = AIBehaviour.AirCombat;
			}
		}

		// Below minAltitude or in dive danger, no behaviour branch runs this step.
		if (airfoil.isDiveDanger || airfoil.transform.position.y < minAltitude) {
		} else if (evadeMissiles && fighter.incomingMissiles.Count > 0 && state != AISubState.Engage) {
			Evade ();
		} else if (behaviour == AIBehaviour.AirCombat && combatTarget != null && targetDestroyable != null && targetDestroyable.currentHitPoints > 0) {
			debugStatus = "fighting";
			if (fighter.currentWeaponInfo != null) {
				debugStatus += "\n" + fighter.currentWeaponInfo.shortName;
			}
			AirCombat ();
		} else if (behaviour == AIBehaviour.LevelBombing && combatTarget != null) {
			LevelBombing (combatTarget, minAltitude + 50f);
		} else if (behaviour == AIBehaviour.Patrol) {
			debugStatus = "patrolling";
			var status = Patrol ();
			if (status == AIStatus.Failure) {
				debugStatus = "patrolling: no waypoints!";
				destination = fighter.transform.position + new Vector3 (100f, 0f, 100f);
			}
			Seek (destination);
		} else if (behaviour == AIBehaviour.Follow) {
			debugStatus = "following";
			Follow ();
		} else if (destination != Vector3.zero) {
			debugStatus = string.Empty;
			Seek (destination);
		} else {
			debugStatus = "dunno what to do!";
			destination = fighter.transform.position + new Vector3 (100f, 0f, 100f);
			Debug.Log ("AI: dunno what to do, set destination to " + destination.ToString ());
		}
	}

	public void Escort (Transform target) {
		behaviour = AIBehaviour.AirCombat;
		mission = AIMission.Escort;
		protectTarget = target;
	}

	/// <summary>
	/// True whenever GetBestTarget returns any target.
	/// </summary>
	bool ShouldExitEscort () {
		var target = fighter.GetBestTarget (false, -1f);
		if (target != null) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// For example, at 800 units apart 640000 exceeds 562500, so it returns true.
	/// </summary>
	bool ShouldEnterEscort () {
		if (puppet == null || protectTarget == null) {
			return false;
		}
		var relVec = puppet.position - protectTarget.position;
		var diffSqr = relVec.sqrMagnitude;
		if (diffSqr > escortLeashDistance) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Helicopters yaw with YawTo and keep their pitch level. They snap to face the point once
	/// aligned and level, and slerp the local thrust direction toward it at a rate of
	/// fixedDeltaTime per step. Planes bank and pull with BankTo.
	/// </summary>
	void Seek (Vector3 dest) {
		if (helicopter != null) {
			LevelPitch ();
			if (YawTo (dest) && LevelOff ()) {
				puppet.LookAt (dest);
			}
			var posDiff = dest - puppet.position;
			var slerpSpeed = 1f;
			airfoil.thrustDirection = Vector3.Slerp (airfoil.thrustDirection, puppet.InverseTransformDirection (posDiff.normalized), slerpSpeed * Time.fixedDeltaTime);
		} else {
			if (BankTo (dest) && LevelOff ()) {
				puppet.LookAt (dest);
			}
		}
	}

	/// <summary>
	/// Within 20 units of the altitude it pitches the climb angle back toward zero, scaled by
	/// yprSpeed.x. Further away it pitches by the negated gap clamped to -1..1, so 30 units below
	/// gives -1. It returns true only when level near the altitude, or when no pitch input was
	/// applied.
	/// </summary>
	bool ClimbTo (float altitude) {
		float maxClimbAngle = 45;
		float descendFromTargetRange = 20f;
		var diff = altitude - airfoil.transform.position.y;
		var absDiff = Mathf.Abs (diff);
		if (absDiff < descendFromTargetRange) {
			if (!Mathf.Approximately (Mathf.Abs (airfoil.climbAngle), 0)) {
				float amount = Mathf.Clamp (airfoil.climbAngle / airfoil.yprSpeed.x, -1, 1);
				airfoil.Pitch (amount);
				return false;
			} else {
				return true;
			}
		} else {
			if (Mathf.Abs (airfoil.climbAngle) < maxClimbAngle) {
				airfoil.Pitch (Mathf.Clamp (-diff, -1, 1));
				return false;
			} else if (diff > 0 && airfoil.climbAngle < maxClimbAngle) {
				airfoil.Pitch (-1);
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Tests only the local x of the unnormalised offset, so the 0.01 tolerance shrinks in angle as
	/// the point gets farther away.
	/// </summary>
	public bool YawTo (Vector3 dest) {
		var localdiff = puppet.InverseTransformDirection (dest - puppet.position);
		var tolerance = 0.01f;
		if (Mathf.Abs (localdiff.x) < tolerance) {
			return true;
		}
		var sign = Mathf.Sign (localdiff.x);
		airfoil.bankingRoll = true;
		airfoil.Roll (sign * 1f);
		return false;
	}

	[Range(0f, 180f)]
	public float maxBankAngle;

	public bool BankTo (Vector3 pos) {
		return BankTo (pos, false);
	}

	/// <summary>
	/// Returns true only when the nose is within 1 degree of the point, after forcing the plane
	/// level. Otherwise it rolls the point into the pitch plane and then pulls. For a point at or
	/// below, with bank under 35 degrees, it also measures the angle against -up. When that angle
	/// is smaller it sets doRioRoll and pitches positively instead of rolling over. The inverse
	/// flag flips the roll direction.
	/// </summary>
	public bool BankTo (Vector3 pos, bool inverse) {

		float maximumAngle = 1f;
		float gracePeriod = 20;
		float maximumRecoveryAngle = 35;
		bool doRioRoll = false;

		// 3D version of BankTo

		var diff = pos - airfoil.transform.position;
		Vector3 realUp = airfoil.transform.up;
		Debug.DrawLine (airfoil.transform.position, airfoil.transform.position + realUp, Color.blue);

		var angle = -Utils.GetLocalAngleTowards (airfoil.transform, pos);
		if (angle < -180) {
			angle += 360;
		}
		float realAngle = angle;

		if (diff.y <= 0) {
			float maximumRollingAngle = maximumRecoveryAngle;
			if (Mathf.Abs (airfoil.bankAngle) < maximumRollingAngle) {
				var angle3 = -Utils.GetLocalAngleTowards (airfoil.transform, pos, -Vector3.up);
				if (angle3 < -180) {
					angle3 += 360;
				}
				if (Mathf.Abs (angle3) < Mathf.Abs (angle)) {
					realAngle = angle3;
					doRioRoll = true;
				}
			}
		}
		if (inverse) {
			realAngle *= -1f;
		}

		var diffY = airfoil.transform.position.y - pos.y;
		var yAngle = Vector3.Angle (airfoil.transform.forward, diff);
		// Past maxBankAngle the plane stops rolling and only pitches, with a strength of bank /
		// 80.
		bool bankFailsafe = maxBankAngle > 0 ? Mathf.Abs(airfoil.bankAngle) > maxBankAngle : false;
		
		if (bankFailsafe) {
			Debug.DrawLine (transform.position, transform.position + transform.up * 5, Color.red);
		}

		var allowance = airfoil.yprSpeed * Time.fixedDeltaTime;
		var angleThreshold = 0.5f;
		
		if (yAngle > maximumAngle) {
			if (doRioRoll) {
				airfoil.Pitch (1.0f);
				return false;
			} else if (Mathf.Abs (realAngle) > angleThreshold && !bankFailsafe) {
				var sign = Mathf.Sign (realAngle);
				// Roll eases off near alignment: 2 degrees left with allowance.z of 4 gives a roll
				// of 0.5.
				sign *= Mathf.Min (Mathf.Abs (realAngle / allowance.z), 1f);
				airfoil.Roll (sign);
				return false;
			} else {
				var speed = 1f;
				if (bankFailsafe) {
					speed = Mathf.Abs (airfoil.bankAngle) / 80f * 1f;
				}
				speed *= Mathf.Min (Mathf.Abs (yAngle / allowance.x), 1f);
				if (doRioRoll) {
					airfoil.Pitch (speed);
				} else {
					airfoil.Pitch (-speed);
				}
				return false;
			}
		} else {
			airfoil.ForceLevel ();
			return true;
		}
	}

	/// <summary>
	/// A threshold of 0 selects the 0.5 degree default. Roll opposes the bank and is capped at 1,
	/// so a bank of 0.8 gives a roll of -0.8.
	/// </summary>
	public bool LevelOff (float threshold = 0f) {
		float levelThreshold = 0.5f;
		if (threshold == 0f) {
			threshold = levelThreshold;
		}
		var allowance = 1f;
		if (Mathf.Abs (airfoil.bankAngle) > threshold) {
			var sign = allowance * Mathf.Sign(-airfoil.bankAngle);
			sign *= Mathf.Min (Mathf.Abs(airfoil.bankAngle / allowance), 1f);
			airfoil.Roll(sign);
			return false;
		} else {
			airfoil.ForceLevel ();
			return true;
		}
	}

	/// <summary>
	/// The pitch sign flips when upside down, so the correction still returns toward level.
	/// </summary>
	public bool LevelPitch () {
		float pitchThreshold = 2;
		var allowance = 1f;
		if (Mathf.Abs (airfoil.climbAngle) > pitchThreshold) {
			var sign = allowance * Mathf.Sign(airfoil.climbAngle);
			if (airfoil.transform.up.y < 0) {
				sign *= -1;
			}

			airfoil.Pitch(sign);
			return false;
		} else {
			return true;
		}
	}

	void OnFiredBullet (Bullet b) {
		firedBullets++;
	}

	/// <summary>
	/// Clearing the target lets the next timed FindTarget search pick a fresh one.
	/// </summary>
	void OnAICommandAttack () {
		behaviour = AIBehaviour.AirCombat;
		combatTarget = null;
		destination = Vector3.zero;
	}

	void OnAICommandFollow (Transform leader) {
		behaviour = AIBehaviour.Follow;
		protectTarget = leader;
		destination = Vector3.zero;
	}

	void OnAICommandGoTo (Vector3 destinationPos) {
		behaviour = AIBehaviour.Fly;
		combatTarget = null;
		destination = destinationPos;
	}

	/// <summary>
	/// Assumes weaponInfos has at least three slots; an empty pattern slot falls back to the
	/// primary at index 0.
	/// </summary>
	WeaponDescription GetWeaponInPattern (int engagements) {
		var index = engagements % defaultWeaponChoicePattern.Length;
		var x = fighter.weaponInfos[defaultWeaponChoicePattern[index]];
		if (x != null) {
			return x;
		}
		return fighter.weaponInfos[0];
	}

	/// <summary>
	/// Returns the primary half the time; otherwise the non-null slot from index 1 up that draws
	/// the highest random value.
	/// </summary>
	WeaponDescription GetRandomWeapon () {
		if (Random.value > primaryWeaponUseChance) {
			float bestRandomValue = 0;
			int bestRandomIndex = 1;
			for (int i = 1; i < fighter.weaponInfos.Length; i++) {
				if (fighter.weaponInfos[i] == null) {
					continue;
				}
				float randomValue = Random.value;
				if (randomValue > bestRandomValue) {
					bestRandomValue = randomValue;
					bestRandomIndex = i;
				}
			}
			return fighter.weaponInfos [bestRandomIndex];
		}
		return fighter.weaponInfos [0];
	}

	/// <summary>
	/// The last weapon that passes every check wins. The checks are a matching or neutral aspect, a
	/// non-zero clip and a range covering combatTargetDistance. With one slot or no target, the
	/// primary is returned.
	/// </summary>
	WeaponDescription GetBestWeapon (Destroyable target) {
		WeaponDescription bestWeapon = fighter.weaponInfos[0];
		if (fighter.weaponInfos.Length <= 1 || target == null) {
			return bestWeapon;
		}

		var aspect = GuidanceAspect.Ground;
		if (target.isAirTarget) {
			aspect = GuidanceAspect.Air;
		}
		var distance = combatTargetDistance;
		for (int i = 0; i < fighter.weaponInfos.Length; i++) {
			WeaponDescription thisWeapon = fighter.weaponInfos [i];
			if (thisWeapon != null) {
				thisWeapon.UpdateData ();
			}
			
			if (thisWeapon == null) {
				continue;
			} else if (thisWeapon.guidanceAspect != aspect && thisWeapon.guidanceAspect != GuidanceAspect.Both && thisWeapon.guidanceAspect != GuidanceAspect.None) {
				continue;
			} else if (thisWeapon.clipSize == 0) {
				continue;
			} else if (distance > thisWeapon.range) {
				continue;
			}

			bestWeapon = thisWeapon;
		}
		return bestWeapon;
	}

	void OnKill () {
		Destroy (gameObject);
	}

	#region TrueAI

	/// <summary>
	/// Each leaf type can be added only once; the bare method group Seek resolves to the
	/// parameterless overload that returns AIStatus.
	/// </summary>
	void InitAITree () {
		aiFunctions = new Dictionary<AINodeLeafType, AIFunction> ();
		aiFunctions.Add (AINodeLeafType.Seek, Seek);
		aiFunctions.Add (AINodeLeafType.DontKillYourself, DontKillYourself);
		aiFunctions.Add (AINodeLeafType.FindTarget, FindTarget);
		aiFunctions.Add (AINodeLeafType.AirCombatEngage, AirCombatEngage);
		aiFunctions.Add (AINodeLeafType.AirCombatDisengage, AirCombatDisengage);
	}

	// Evaluating
	void EvaluateTree (AITree tree) {
		// The root status is discarded; each step simply re-evaluates from the root.
		AIStatus result = EvaluateNode(tree.treeRoot.visualNode);
	}

	/// <summary>
	/// Node types other than Sequence, Selector or Leaf count as Success.
	/// </summary>
	AIStatus EvaluateNode (TreeNode node) {
		var nodeData = node.data as AINode;
		if (nodeData.nodeType == AINodeType.Sequence) {
			return AISequence(node);
		} else if (nodeData.nodeType == AINodeType.Selector) {
			return AISelector(node);
		} else if (nodeData.nodeType == AINodeType.Leaf) {
			var function = aiFunctions[nodeData.leafType];
			var result = function();
			return result;
		}
		return AIStatus.Success;
	}

	/// <summary>
	/// Only Running stops the walk; a failing child does not, so the sequence returns Success
	/// unless a child is still running.
	/// </summary>
	AIStatus AISequence (TreeNode node) {
		var children = node.children;
		for (int i = 0; i < children.Count; i++) {
			var status = EvaluateNode(children[i]);
			if (status == AIStatus.Running) {
				return AIStatus.Running;
			}
		}
		return AIStatus.Success;
	}

	/// <summary>
	/// Returns the first Success or Running child; Failure only if every child failed, including
	/// the case of no children.
	/// </summary>
	AIStatus AISelector (TreeNode node) {
		bool isSuccessful = false;
		var children = node.children;
		for (int i = 0; i < children.Count; i++) {
			var status = EvaluateNode(children[i]);
			if (status == AIStatus.Success) {
				return AIStatus.Success;
			} else if (status == AIStatus.Running) {
				return AIStatus.Running;
			}
		}
		return AIStatus.Failure;
	}

	/// <summary>
	/// Running passes through unchanged.
	/// </summary>
	AIStatus Inverter (TreeNode node) {
		var status = EvaluateNode(node);
		if (status == AIStatus.Success) {
			return AIStatus.Failure;
		} else if (status == AIStatus.Failure) {
			return AIStatus.Success;
		} else {
			return AIStatus.Running;
		}
	}
	

	/// <summary>
	/// Success only once BankTo has aligned the nose and LevelOff has levelled the wings.
	/// </summary>
	AIStatus Seek () {
		if (BankTo(destination)) {
			var level = LevelOff ();
			if (level) {
				return AIStatus.Success;
			}
		}
		return AIStatus.Running;
	}


	#region SimpleAI
	// AINodeType.Leaf, AINodeLeafType.DontKillYourself
	AIStatus DontKillYourself () {
		if (airfoil.transform.position.y < terrainMaxElevation + minAltitude) {
			if (airfoil.isDiveDanger || altitudeDanger) {
				debugStatus = "avoiding ground collision";
				InDiveDanger ();
				return AIStatus.Running;
			}
		}

		if ((Time.fixedTime - lastAvoidTime) > avoidRate) {
			lastAvoidTime = Time.fixedTime;

			var altitudeRay = new Ray(airfoil.transform.position, -Vector3.up);
			// True when terrain or any collider lies within minAltitude straight below.
			altitudeDanger = Physics.Raycast(altitudeRay, minAltitude);
			
			RaycastHit hit;
			var fowardRay = new Ray(airfoil.transform.position, airfoil.transform.forward);
			var avoidRange = 250f;
			if (Physics.SphereCast(fowardRay, 20f, out hit, avoidRange, LayerMask.GetMask("NoFlyZone"))) {
				// The escape point is fixed on first contact, so a later hit on the same zone does
				// not move it until the path is clear.
				if (!avoidObstacle) {
					debugStatus = "avoiding no-fly zone";
					avoidObstacleDestination = GetAvoidDestination (hit.collider);
					destination = avoidObstacleDestination;
					avoidObstacle = true;
				}
			} else {
				avoidObstacle = false;
			}
		}

		if (avoidObstacle) {
			BankTo (destination);
			return AIStatus.Running;
		}

		if (airfoil.isStalling) {
			airfoil.Thrust (1f);
			var leveled = LevelPitch ();
			if (!leveled) {
				return AIStatus.Running;
			}
		} else {
			if (airfoil.climbAngle > 22.5f) {
				airfoil.Thrust (1f);
			} else if (airfoil.climbAngle < -22.5f) {
				airfoil.Thrust (-1f);
			}
		}
		return AIStatus.Success;
	}

	/// <summary>
	/// Points 200 units away from the obstacle's centre, with the height set to 50 above the
	/// current position.
	/// </summary>
	Vector3 GetAvoidDestination (Collider obstacle) {
		var away = (fighter.transform.position - obstacle.transform.position).normalized * 200f;
		away.y = 50f;
		return fighter.transform.position + away;
	}

	AIStatus StayOnIsland () {
		// Acts only when both the plane and its destination are outside the terrain bounds,
		// heading to the nearest patrol zone, or else to the bounds' extents at the current
		// altitude.
		if (!terrainBounds.Contains (airfoil.transform.position) && !terrainBounds.Contains (destination)) {
			debugStatus = "returning to island";
			var pz = PatrolZone.FindClosestPatrolZone (fighter.transform.position);
			
			if (pz != null) {
				destination = pz.GetDestination();
			} else {
				var dest = terrainBounds.extents;
				dest.y = airfoil.transform.position.y;
				destination = dest;
			}
			return AIStatus.Running;
		} else {
			return AIStatus.Success;
		}
	}

	// AINodeType.Leaf, AINodeLeafType.FindTarget
	AIStatus FindTarget () {
		// On the Failure path lastTargetTime is not updated, so the search repeats on the next
		// step until a target appears.
		if (Time.time - lastTargetTime > lookForTargetsRate) {
			var lastTarget = combatTarget;
			LookForCombatTarget ();

			var isNewTarget = combatTarget != lastTarget;
			if (useAllWeapons && combatTarget != null && isNewTarget) {
				engagements = 0;
				fighter.currentWeaponInfo = GetWeaponInPattern (0);
				engageRange = fighter.currentWeaponInfo.range;
			}

			if (behaviour == AIBehaviour.AirCombat && combatTarget == null && destination == Vector3.zero) {
				destination = fighter.transform.position + new Vector3(100f, 0f, 100f);
				Debug.Log ("AI: no targets found, set destination to " + destination.ToString ());
				return AIStatus.Failure;
			}
			
			lastTargetTime = Time.time;

			
		}
		return AIStatus.Success;
	}

	// AINodeType.Leaf, AINodeLeafType.AirCombatEngage
	Vector3 GetLeadPosition () {
		Vector3 lead = combatTarget.position;
		if (leadAmount > 0) {
			float leadr = 1f;

			if (fighter.currentWeaponInfo != null && fighter.currentWeaponInfo.guidanceMethod != GuidanceMethod.None) {
				leadr = 0.25f;
			}

			lead = Weapon.GetPredictedPosition (combatTarget, combatTargetDistance, fighter.currentWeaponInfo.speed, leadAmount * leadr);
		}

		return lead;
	}
	/// <summary>
	/// Bank time accumulates only while still turning inside engageRange. Throttle eases off while
	/// turning and rises once aligned.
	/// </summary>
	AIStatus AirCombatEngage () {
		var target = GetLeadPosition ();
		if (!BankTo (target)) {
			if (combatTargetDistance <= engageRange) {
				combatBankTime += Time.deltaTime;
			}
			if (useThrottle > 0f) {
				airfoil.Thrust (-0.2f * useThrottle);
			}
		} else {
			if (useThrottle > 0f) {
				airfoil.Thrust (1f * useThrottle);
			}
		}
		TryFiringAtTarget ();
		return AIStatus.Running;
	}

	AIStatus AirCombatEngage_Above () {
		var target = GetLeadPosition ();
		// Needs at least 100 units of height over the aim point; until then it aims 200 above and
		// holds fire.
		var isAbove = transform.position.y - target.y >= 100;
		if (!isAbove) {
			target.y += 200;
		}
		if (!BankTo (target)) {
			if (combatTargetDistance <= engageRange) {
				combatBankTime += Time.deltaTime;
			}
			if (useThrottle > 0f) {
				airfoil.Thrust (-0.2f * useThrottle);
			}
		} else {
			if (useThrottle > 0f) {
				airfoil.Thrust (1f * useThrottle);
			}
		}
		if (isAbove) {
			TryFiringAtTarget ();
		}
		return AIStatus.Running;
	}

	AIStatus AirCombatEngage_Behind () {
		bool goBehind = true;
		// Over 90 degrees between headings, it first aims 200 units behind the target before
		// leading and firing.
		var angle = Vector3.Angle (airfoil.transform.forward, combatTarget.forward);
		if (angle > 90) {
			goBehind = false;
		}
		bool bankResult = false;
		if (!goBehind) {
			var target = combatTarget.position - combatTarget.forward * 200;
			bankResult = BankTo (target);
		} else {
			var target = GetLeadPosition ();
			bankResult = BankTo (target);
			TryFiringAtTarget ();
		}
		if (bankResult) {
			if (combatTargetDistance <= engageRange) {
				combatBankTime += Time.deltaTime;
			}
			if (useThrottle > 0f) {
				airfoil.Thrust (-0.2f * useThrottle);
			}
		} else {
			if (useThrottle > 0f) {
				airfoil.Thrust (1f * useThrottle);
			}
		}
		return AIStatus.Running;
	}

	/// <summary>
	/// Guided weapons fire only with a lock on this exact target, and only when the target's
	/// AIAttackerLimit, if any, grants a slot. Unguided weapons fire within range and within four
	/// times the weapon's targetCone: a cone of 5 allows 20 degrees.
	/// </summary>
	AIStatus TryFiringAtTarget () {
		var diff = combatTarget.position - airfoil.transform.position;
		fighter.guidedTarget = combatTarget;
		bool shouldFire = false;
		if (fighter.currentWeaponInfo != null) {
			if (fighter.currentWeaponInfo.guidanceMethod != GuidanceMethod.None) {
				if (lockOnComputer != null && lockOnComputer.enabled && lockOnComputer.isLockedOn && lockOnComputer.guidedTarget == combatTarget) {
					if (targetAttackerLimit != null) {
						shouldFire = targetAttackerLimit.RequestAttack (puppet);
					} else {
						shouldFire = true;
					}
				}
			} else {
				var aimConeAllowance = 4f;
				if (combatTargetDistance <= fighter.currentWeaponInfo.range && Vector3.Angle (transform.forward, diff) <= fighter.currentWeaponInfo.targetCone * aimConeAllowance) {
					shouldFire = true;
				}
			}

			if (shouldFire) {
				fighter.currentWeaponInfo.weaponGroupRoot.BroadcastMessage ("Fire");
				lastFireTime = Time.time;
				return AIStatus.Success;
			}
		}
		return AIStatus.Running;
	}

	// AINodeType.Leaf, AINodeLeafType.AirCombatDisengage
	AIStatus AirCombatDisengage () {
		levelTime += Time.deltaTime;

		LevelPitch ();
		LevelOff (5f);
		if (useThrottle > 0f) {
			airfoil.Thrust (1f * useThrottle);
		}

		return AIStatus.Running;
	}

	AIStatus AirCombatDisengage_Weave () {
		levelTime += Time.deltaTime;

		// The side flips every 3 seconds; the target sits 100 above and 300 to that side, relative
		// to the horizontal heading.
		if (Time.time - lastWeaveTime >= 3f) {
			lastWeaveTime = Time.time;
			weaveDirection *= -1;
		}

		var forward = airfoil.transform.forward;
		forward.y = 0;

		var target = airfoil.transform.position + Vector3.up * 100 + Vector3.Cross (forward, Vector3.up) * 300 * weaveDirection;

		destination = target;
		Seek (destination);

		if (useThrottle > 0f) {
			airfoil.Thrust (0.5f * useThrottle);
		}

		return AIStatus.Running;
	}


	float lastWeaveTime = 0f;
	float weaveDirection = 1f;
	/// <summary>
	/// Seeks a point 400 units ahead along the nose and 200 above the current height.
	/// </summary>
	AIStatus AirCombatDisengage_Climb () {
		levelTime += Time.deltaTime;
		var target = airfoil.transform.position + airfoil.transform.forward * 400;
		target.y = airfoil.transform.position.y + 200;
		destination = target;
		Seek (destination);
		return AIStatus.Running;
	}

	bool readyToBarrelRoll = false;
	AIStatus AirCombatDisengage_BarrelRoll () {
		// levelTime is 0 only on the first step after AirCombat resets it, which re-arms the
		// preparation phase.
		if (levelTime == 0) {
			readyToBarrelRoll = false;
		}
		levelTime += Time.deltaTime;

		// It levels the pitch and the wings (bank within 20) first, then holds a half pitch and
		// roll at full thrust. The roll direction flips every 5 seconds, through the same timer
		// the weave uses.
		if (!readyToBarrelRoll) {
			var leveledSide = LevelPitch ();
			var leveledPitch = LevelOff (20f);
			readyToBarrelRoll = leveledSide && leveledPitch;
		} else {
			if (Time.time - lastWeaveTime >= 5f) {
				lastWeaveTime = Time.time;
				weaveDirection *= -1;
			}

			airfoil.Pitch (-0.5f);
			airfoil.Roll (0.5f * weaveDirection);
			airfoil.Thrust (1f);
		}


		return AIStatus.Running;
	}

	// AINodeType.Leaf, AINodeLeafType.Follow
	AIStatus Follow () {
		if (protectTarget != null) {
			var additionalAI = protectTarget.GetComponentInChildren<AIFlyer>();
			var offset = Vector3.zero;
			// A leader with its own AIFlyer gets a formation slot offset 150 out; any other leader
			// is followed 500 below.
			if (additionalAI != null) {
				offset = WingmanSpawner.GetOffset (protectTarget, myFollowerIndex, 150f);
			} else {
				offset = -Vector3.up * 500f;
			}
			destination = protectTarget.position + offset;
			BankTo (destination);

			var lead = protectTarget.GetComponent<Rigidbody> ();
			var my = fighter.GetComponent<Rigidbody> ();
			float targetSpeed = 0f;
			if (lead != null) {
				targetSpeed = lead.velocity.sqrMagnitude;
			}
			var mySpeed = my.velocity.sqrMagnitude;
			// Compares squared speeds; full thrust is applied only while slower than the leader.
			if (mySpeed < targetSpeed) {
				airfoil.Thrust (1f);
			} else if (mySpeed > targetSpeed) {

			}
			return AIStatus.Success;
		} else {
			if (Application.isEditor) {
				Debug.LogError ("AIFlyer wants to follow / escort but has no target: " + puppet.name);
			}
			behaviour = AIBehaviour.None;
			return AIStatus.Failure;
		}
	}

	// AINodeType.Leaf, AINodeLeafType.Patrol
	AIStatus Patrol () {
		var zones = Director.Instance.patrolZones;
		if (zones.Count == 0) {
			return AIStatus.Failure;
		}
		// The route is built only once, raising any zone below minAltitude to minAltitude + 400.
		if (routeDestinations.Count == 0) {
			routeDestinations.Clear ();
			for (int i = 0; i < zones.Count; i++) {
				var pZone = zones [i];
				
				var pos = pZone.transform.position;
				if (pos.y < minAltitude) {
					pos.y = minAltitude + 400f;
				}
				routeDestinations.Add (pos);
			}
			currentRouteIndex = 0;
		}
		destination = routeDestinations [currentRouteIndex];
		var diff = destination - puppet.position;
		var sqrMag = diff.sqrMagnitude;
		// 10000 is 100 squared, so the route advances within 100 units and wraps to the first
		// point after the last.
		if (sqrMag < 10000f) {
			currentRouteIndex++;
			if (currentRouteIndex >= routeDestinations.Count) {
				currentRouteIndex = 0;
			}
		}

		return AIStatus.Success;
	}

	/// <summary>
	/// With no current target, the missile's owner is adopted if the fighter can detect it.
	/// </summary>
	void OnMissileAlert (GuidedMissile incoming) {
		if (combatTarget == null) {
			var b = incoming.GetComponent<Bullet> ();
			var target = b.owner.transform;
			if (fighter != null && fighter.CanDetect (target)) {
				combatTarget = target;
			}
		}
	}
	#endregion
	#endregion
}
