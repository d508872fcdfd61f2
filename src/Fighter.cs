using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Per-aircraft behaviour for catapult launch, landing, ramming, death, target search and cycling,
/// incoming-missile tracking and stat upgrades. GetDetected fills the detected list and GetBestTarget
/// cycles through its own targets list.
/// </summary>
public class Fighter : MonoBehaviour
{
    public DeathFXSettings deathFX;						// Provides debris to spawn on death

    public float damageShake = 0.5f;					// How much to shake on damage
    public bool launching;                              // Play a launch sequence on start?
    public bool isLanding;								// Is the fighter currently landing?

    public float radarRange = 2000;						// How far the Fighter can detect
    public bool hideGraphicsWhenInCockpit;
    public WeaponDescription currentWeaponInfo; 		// The description of the currently equipped weapon.
    public WeaponDescription specialInfo;               // The description of the special weapon

    public WeaponDescription[] weaponInfos;          // Array of all weapons.

    public AeroDodge aeroDodge;                         // Reference to current AeroDodge system

    public GameObject killerOverride;


    private Airfoil airfoil;                            // Reference to the airfoil controller
    private Destroyable destroyable;					// Reference to the destroyable component	
    private LockOn lockOn;								// Reference to the lock system
    private Fighter targeter;							// Reference to the current targeting fighter

    private Rigidbody body;								// Reference to the rigidbody
    private float minLockOnAngle = 0.5f;				// The angle required to lock onto an enemy fighter

    private List<Destroyable> detected = new List<Destroyable>();	// Tracks the Destroyables this fighter can detect

    private List<Destroyable> targets;                  // Current target list
    private int targetIndex;                            // Index of the current target in the target list
    private bool dead;                                  // Has this fighter already been killed?

    private float launchForce = 30000.0f;               // Force to apply on launch
    private float launchThrustTime = 1.0f;              // How long thrust is applied when launching
    private float launchThrustTimeRemaining = 0.0f;     // How much time remains applying thrust
    private bool throttleUp = false;                    // Is engine currently ramping up?

    public List<GameObject> incomingMissiles;

    Transform _guidedTarget;					// Our target
    Destroyable _guidedTargetDestroyable;       // Cache transform/Destroyable
    public Transform guidedTarget {
        get { return _guidedTarget; }
        set {
            Transform oldTarget = _guidedTarget;
            _guidedTarget = value;
            
            // Only a non-null target refreshes the cached Destroyable. Clearing the target keeps
            // the old cache, so HasTarget checks both. Swapping one target for another broadcasts
            // nothing.
            if (_guidedTarget != null)
                _guidedTargetDestroyable = _guidedTarget.GetComponent<Destroyable>();
            else if (oldTarget != null)
                gameObject.BroadcastMessage("OnLostTarget", oldTarget);
        }
    }
    
    // Leaves the Destroyable cached, yet still exposes it.
    public Destroyable guidedTargetDestroyable
    {
        get { return _guidedTargetDestroyable; }
    }

    /// <summary>
    /// The Destroyable is looked up when the target is assigned, so a target without one never
    /// counts.
    /// </summary>
    public bool HasTarget {
        get { return guidedTarget != null && guidedTargetDestroyable != null; }
    }

	// Initialization
	void Awake() {
		airfoil = GetComponent<Airfoil>();		
		destroyable = GetComponent<Destroyable>();
		lockOn = GetComponent<LockOn>();

		body = GetComponent<Rigidbody>();
        // Created in Awake rather than Start because other components may touch these lists in
        // their own Start, before this one has run.
        targets = new List<Destroyable>();
        incomingMissiles = new List<GameObject>();
    }

    void Start()
    {
        Transform[] mountPoints = { transform.Find("primary"), transform.Find("secondary"), transform.Find("weapongroup_3"), transform.Find("weapongroup_4") };
        weaponInfos = Weapon.DiscoverAllWeapons(mountPoints);
        specialInfo = Weapon.DiscoverWeapon(transform.Find("special"));

        // Remove any aerododge already on the prefab, a fresh one is created below.
        Transform prefabWeapons = transform.Find("aerododge");
        // Destroy is deferred to the end of the frame, so the old child still exists while the new
        // one below gets the same name.
        if (prefabWeapons != null)
            Destroy(prefabWeapons.gameObject);

        if (GameSettings.Instance.aeroDodgePrefab != null)
        {
            GameObject defenseSystemPrefab = Instantiate<GameObject>(GameSettings.Instance.aeroDodgePrefab, transform.position, transform.rotation);
            defenseSystemPrefab.name = "aerododge";
            defenseSystemPrefab.transform.SetParent(transform);

            // Disable all the graphics on this prefab
            Transform graphicsRoot = PrefabUtils.GetGraphicsRoot(defenseSystemPrefab, null);
            // Only the graphics are hidden; the AeroDodge component itself stays active.
            graphicsRoot.gameObject.SetActive(false);

            aeroDodge = defenseSystemPrefab.GetComponent<AeroDodge>();
            aeroDodge.owner = this.transform;
        }

        // Takes the first non-null entry. If every entry is null, currentWeaponInfo keeps its
        // inspector value and OnSwitchedWeapon may skip the lock-on update.
        if (weaponInfos.Length > 0)
        {
            for (int index = 0; index < weaponInfos.Length; index++)
            {
                if (weaponInfos[index] != null)
                {
                    currentWeaponInfo = weaponInfos[index];
                    break;
                }
            }
        }
        else
        {
            // In case there are no weapons on this aero
            currentWeaponInfo = new WeaponDescription();
        }
        
        // This is basically the same as a switched weapon event (but it's on start rather than switching)
        OnSwitchedWeapon(currentWeaponInfo);

		// If fighter is launching, do the launch sequence!
		if (launching) {
			StartCoroutine(OnLaunchSequence());
		}
	}

    void FixedUpdate()
    {
        if (launchThrustTimeRemaining > 0.0f)
            OnUpdateLaunch();

        // Full thrust every physics step while the fighter is held on the catapult. The flag is
        // cleared in OnEndLaunch.
        if (throttleUp)
            airfoil.Thrust(1.0f);
    }

    // Handle collision
    void OnCollisionEnter(Collision collision) {
        // Skip bullets
        if (collision.gameObject.CompareTag("Bullet"))
            return;

        // If our airfoil thinks it's on, handle it
        if (airfoil.enabled) {
			// Sometimes the destroyable we want is on the proxy's owner!
            Destroyable collisionDestroyable = collision.gameObject.GetComponent<Destroyable>();
            // Ramming another vehicle's collider part hits its Destroyable through the proxy's
            // owner.
            if (collisionDestroyable == null)
            {
                DestroyableProxy destroyableProxy = collision.gameObject.GetComponent<DestroyableProxy>();
                if (destroyableProxy != null)
                {
                    collisionDestroyable = destroyableProxy.owner.GetComponent<Destroyable>();
                }
            }

            // Ignore collisions with crashed aircraft
            AirfoilCorpse crashedAircraft = collision.gameObject.GetComponent<AirfoilCorpse>();
            if (crashedAircraft != null)
                return;
			
			// Only positive damage acts. Both sides receive the same DamageEvent.
			DamageEvent dmg = Destroyable.GetRammingDamage(transform, collision.transform);
			if (dmg.damage > 0)
            {
                // Such vehicles are pushed instead of hurt: the force along our forward equals the
                // damage, e.g. 40 damage gives a push of 40 at the first contact point.
                if (collisionDestroyable != null && collisionDestroyable.dontHurtCollidingVehicles)
                {
					Rigidbody collidingBody = collisionDestroyable.GetComponent<Rigidbody>();
					if (collidingBody!=null) {
						collidingBody.AddForceAtPosition(transform.forward*dmg.damage, collision.contacts[0].point);
					}
				} else {
					collision.gameObject.SendMessage("OnDamage", dmg, SendMessageOptions.DontRequireReceiver);
					// This object always has a receiver (Fighter.OnDamage), so no
					// DontRequireReceiver here.
					gameObject.SendMessage("OnDamage", dmg);
				}
            }
       }
    }

	void OnDamage(DamageEvent d) 
	{
        // Random roll of up to plus or minus half of damageShake; 0.5 gives at most 0.25 degrees.
        transform.Rotate(0.0f, 0.0f, (Random.value - 0.5f) * damageShake, Space.Self);        // Shake instead of damage flash
    }

	void OnKill() 
	{
        // Destroy(this) only takes effect at the end of the frame, so a second OnKill in the same
        // frame would otherwise spawn debris twice.
        if (dead)
            return;

        dead = true;

        Debug.Log("Bandit down! : " + gameObject.name);

        foreach (FlightController control in Director.Instance.playerControls)
        {
            // Shake the camera of every active player
            if (control != null && control.isActiveAndEnabled)
            {
                control.flightCamera.Shake(.5f, .5f);
            }
        }

        // Create debris pieces 
        AirfoilCorpse.AddCorpse(gameObject, deathFX);

		// Stop targetting us
		if (targeter!=null) {
			targeter.gameObject.SendMessage("OnLostTarget", transform);
        }

		// Make aero non-lockable: destroy LockOn and ready for deletion
		LockOn lockMe = GetComponent<LockOn>();
		if (lockMe!=null) Destroy(lockMe);
		// Only this component and LockOn are removed; the GameObject stays.
		Destroy(this);
	}

    // This fighter has been targeted, so remember who targeted it.
    void OnTargetted(Fighter newTargeter)
    {
        targeter = newTargeter;
    }

    // This fighter has lost a target
    void OnLostTarget(Transform lostTarget)
    {
        // Players keep their target. Clearing it re-broadcasts OnLostTarget to this object, which
        // returns at once because guidedTarget is then null.
        if (guidedTarget == lostTarget && !Director.Instance.IsPlayer(gameObject))
        {
            guidedTarget = null;
        }
    }

    // This fighter has switched weapons, need to update stats?
    void OnSwitchedWeapon(WeaponDescription newWeaponInfo)
    {
        // Only update lock-on when there is a weapon description
        if (newWeaponInfo != null)
            lockOn.Activate(newWeaponInfo.guidanceMethod != GuidanceMethod.None);
    }

	// Fighter landing!
	void OnBeginLanding() 
	{
		airfoil.enabled = false;
		isLanding = true;

        // Track whether we are landing so we can decrement after respawn 
        if (gameObject.CompareTag("Player"))
        {
            FlightController controls = GetComponent<FlightController>();
            if (controls != null)
            {
                controls.SendMessage("OnPlayerIsLanding");
                controls.enabled = false;
            }

            WeaponsController guns = GetComponent<WeaponsController>();
            if (guns != null)
                guns.enabled = false;

            destroyable.enabled = false;
            // GetComponentInChildren also searches this object, so this can return the controller
            // just disabled above. The camera switch still applies to it.
            controls = GetComponentInChildren<FlightController>();
            
            if (controls != null)
            {
                Debug.Log("Switching camera mode for landing");
                controls.flightCamera.SwitchCameraMode(EFlightCameraMode.FlyBy);
            }

            Director.Instance.SendMessage("OnPlayerIsLanding");
        }
    }

	// Launch Sequence!
	IEnumerator OnLaunchSequence() {
        // Held on the catapult for 4 seconds, released, then handling is restored 2 seconds later.
        // WaitForSeconds follows scaled time.
        OnBeginLaunch();

        yield return new WaitForSeconds(4.0f);

        OnDoLaunch();

        yield return new WaitForSeconds(2.0f);

        OnEndLaunch();
    }

    // Prepare for launch!
    void OnBeginLaunch() {
        airfoil.enabled = false;
        body.useGravity = false;
        // Kinematic with no gravity so the fighter stays fixed to the catapult while the engine
        // runs up.
        body.isKinematic = true;

        AIFlyer flyer = GetComponentInChildren<AIFlyer>();
        if (flyer != null)
            flyer.enabled = false;

        FlightController controller = GetComponentInChildren<FlightController>();
        if (controller != null) {
            FlightCamera camera = controller.flightCamera;
            controller.enabled = false;
            camera.SwitchCameraMode(EFlightCameraMode.FlyBy);
            camera.SetLaunchPosition(transform);
        }

        WeaponsController guns = GetComponentInChildren<WeaponsController>();
        if (guns != null)
            guns.enabled = false;

        throttleUp = true;
    }

    // Launch fighter!
    void OnDoLaunch() {
        // Detach from the catapult before physics resumes, or the body would still follow its
        // parent.
        transform.parent = null;
        airfoil.enabled = true;
        airfoil.throttle = 1.5f;
        body.useGravity = true;
        body.isKinematic = false;
        // Called once with the default force mode, so it acts over a single physics step and
        // scales with the body's mass.
        body.AddForce(transform.forward * 25000.0f);

        GameObject steamEffect = GameResources.Load("ModPrefabs/SteamCatapultEffect", ".prefab") as GameObject;
        GameObject steamInstance = GameObject.Instantiate(steamEffect, transform);
        // The steam effect sits half a unit below the fighter's origin and moves with it.
        steamInstance.transform.localPosition = Vector3.up * -0.5f;
        
        if (Director.Instance.IsPlayer(gameObject) && Jukebox.Instance.isPlayingGameMusic == false)
        {
            Jukebox.Instance.OnBeginMusic();
        }
    }

    // Launching
    void OnUpdateLaunch() {
        if (launchThrustTimeRemaining > 0.0f) {
            // The weight rises from 0 to 1 as the remaining time runs out. With 0.25 of 1.0
            // seconds left, the weight is 0.75 and the force is 30000 * 0.75 * 0.02 = 450 at a
            // 0.02 step.
            float weight = Mathf.Lerp(1.0f, 0.0f, launchThrustTimeRemaining / launchThrustTime);
            body.AddForce(transform.forward * launchForce * weight * Time.fixedDeltaTime);
            launchThrustTimeRemaining -= Time.fixedDeltaTime;
        }
    }

    // Did launching -- restore handling to normal.
    void OnEndLaunch() {
        AIFlyer flyer = GetComponentInChildren<AIFlyer>();
        if (flyer != null)
            flyer.enabled = true;

        FlightController controller = GetComponentInChildren<FlightController>();
        if (controller != null) {
            controller.enabled = true;

            // There isn't necessarily a PlayerOptions profile for this flight controller, so default to the chase camera mode.
            EFlightCameraMode previousCameraMode = EFlightCameraMode.Chase;
            PlayerOptions playerSettings = GameSettings.GetSettings(controller.playerNumber);
            if (playerSettings != null)
                previousCameraMode = playerSettings.preferredCameraMode;

            controller.flightCamera.SwitchCameraMode(previousCameraMode);
        }

        WeaponsController guns = GetComponentInChildren<WeaponsController>();
        if (guns != null)
            guns.enabled = true;

        throttleUp = false;
        launching = false;
    }

    public string GetStats(bool withLabels=false)
    {
        AeroData data = GetUpgradedData();

        string format = "{0}\n{1}\n{2}\n{3}";

        if (withLabels)
        {
            // The localized text needs at least four lines, and the labels must not contain
            // braces. The first Format only inserts the labels, leaving "\t{0}" and the other
            // placeholders for the second pass.
            string[] labels = Localization.Get("aero_stats").Split('\n');
            format = string.Format( format, labels[0] + "\t{0}", labels[1] + "\t{1}", labels[2] + "\t{2}", labels[3] + "\t{3}");
        }

        // Only the x component of yprSpeed is shown as the manoeuvre stat.
        return string.Format( format, data.hitPoints, data.maxThrust, data.yprSpeed.x, data.throttleChangeSpeed);
    }

    public string GetWorkshopStats()
    {
        AeroData data = GetUpgradedData();

        return GetStats( true);
    }

    public string GetChassisStats()
    {
        LoadoutChassis chassisInfo = GetComponent<LoadoutChassis>();
        return chassisInfo.GetStats();
    }

    public AeroData GetUpgradedData()
    {
        AeroData upgradedData = new AeroData(this);

        AeroUpgrader systemUpgrader = GetComponent<AeroUpgrader>();
        if (systemUpgrader != null)
        {
            int upgradeIndex = systemUpgrader.GetUpgradeLevel();

            // Level 1 is the base data. Higher levels add the upgrade data from level 1 up to the
            // current level.
            if (upgradeIndex > 1)
                upgradedData += systemUpgrader.GetUpgradeData(1, upgradeIndex) as AeroData;
        }

        return upgradedData;
    }

    static public string GetUpgradeSuffix( GameObject aero)
    {
        string upgradeSuffix = string.Empty;
        Upgrader upgrader = aero.GetComponent<Upgrader>();
        
        if (upgrader != null)
        {
            int upgradeLevel = upgrader.GetUpgradeLevel();
            // No suffix at level 1 or without an Upgrader; level 3 gives " Mk 3".
            if ( upgradeLevel > 1)
                upgradeSuffix = " Mk " + upgradeLevel;
        }

        return upgradeSuffix;
    }

    public bool CanDetect(Transform bogey)
    {
        // Squared distances avoid a square root: a range of 2000 compares against 4,000,000. A
        // bogey exactly at the range still counts.
        float maxSqrDistance = Mathf.Pow(radarRange, 2);                                        // Calc range
        float sqrDistanceToBogey = (bogey.transform.position - this.transform.position).sqrMagnitude;                       // Get distance from target

        // If distance is too long, then no 
        if (sqrDistanceToBogey > maxSqrDistance)
            return false;

        return true;
    }

    public Transform GetBestTarget(bool groundOnly, float searchRange = -1)
    {
        // Zero or a negative value means use radarRange.
        if (searchRange <= 0)
            searchRange = radarRange;

        float maxSqrDistance = Mathf.Pow(searchRange, 2);           // Calc radar range
        float closestSqrDistance = Mathf.Infinity;                  // Track closest target
        Transform bestTarget = null;

        GuidanceAspect guidanceAspect = GuidanceAspect.Air;
        if (groundOnly)
            guidanceAspect = GuidanceAspect.Ground;

        // GetDetected returns this fighter's detected field itself, not a copy.
        List<Destroyable> detected = GetDetected(guidanceAspect, searchRange);
       
        // Set up target list if the detected count changed
        if (targets != null && detected != null && detected.Count != targets.Count)
        {
            targets.Clear();
            targetIndex = 0;

            for (int index = 0; index < detected.Count; index++)
            {
                Destroyable t = detected[index];
                if (guidedTarget != t.transform && t.currentHitPoints > 0 && destroyable.team != t.team)                        // NOTE: Skip if no HP/not enemy
                {
                    if ((!groundOnly && t.isAirTarget) || (groundOnly && !t.isAirTarget))
                    {
                        float sqrDistanceToBogey = (t.transform.position - this.transform.position).sqrMagnitude;
                        if (sqrDistanceToBogey > maxSqrDistance)                                        // NOTE LT: I think this condition should already be guaranteed from the detection list we got via GetDetected.
                            continue;

                        if (sqrDistanceToBogey < closestSqrDistance)
                        {
                            closestSqrDistance = sqrDistanceToBogey;
                            bestTarget = t.transform;
                        }
                        targets.Add(t);
                    }
                }
            }
        }
        // Iterate through detected list of enemies
        else
        {
            // Each call steps to the next cached target and wraps to 0. A null entry makes this
            // call return null.
            targetIndex++;
            if (targets == null || targetIndex >= targets.Count)
            {
                targetIndex = 0;
            }

            if (targets != null && targets.Count > 0)
            {
                Destroyable maybe_target = targets[targetIndex];
                // the destroyable can be null, just skip it then
                if (maybe_target != null)
                {
                    bestTarget = targets[targetIndex].transform;
                }
            }
        }

        return bestTarget;
   }

    // Prefer the target closest to the look direction within maxAngle,
    // otherwise default to the nearest target.
    public Transform GetLookTarget(Vector3 lookVec, List<Destroyable> targets, List<Destroyable> previousTargets)
    {
        float maxSqrDistance = Mathf.Pow(radarRange, 2);            // Calc radar range
        float maxSqrDistance2 = Mathf.Pow(200, 2);                    // Calc radar range
        float maxAngle = 60;
        float closestAngle = Mathf.Infinity;                // Track closest angle target
        float closestSqrDistance = Mathf.Infinity;                // Track closest target
        Transform angleTarget = null;
        Transform bestTarget = null;
        int n = 0;

        foreach (Destroyable t in targets)
        {
            // This targets parameter hides the field of the same name. The current target, dead
            // entries and teammates are skipped.
            if (guidedTarget != t.transform && t.currentHitPoints > 0 && destroyable.team != t.team) // NOTE: Skip if no HP/not enemy
            {
                Vector3 vecToTarget = t.transform.position - this.transform.position;
                float angleToTarget = Vector3.Angle(lookVec, vecToTarget);
                float sqrDistanceToBogey = (vecToTarget).sqrMagnitude;
                
                if ( sqrDistanceToBogey < closestSqrDistance)
                {
                        closestSqrDistance = sqrDistanceToBogey;
                        bestTarget = t.transform;
                }
                // Within a 60 degree cone, the smallest angle wins regardless of distance. A
                // target at 10 degrees and 900 units beats one at 90 degrees and 100 units.
                if (angleToTarget < maxAngle && angleToTarget < closestAngle)
                {
                    closestAngle = angleToTarget;
                    angleTarget = t.transform;
                }
            }
        }

        // With nothing in the cone, fall back to the nearest candidate at any range.
        if (bestTarget != null && angleTarget == null)
            angleTarget = bestTarget;

        return angleTarget;
    }

    public List<Destroyable> GetFriendlies()
    {
        List<Destroyable> friendlies = new List<Destroyable>();

        List<Destroyable> detected = Director.Instance.targets;
        for (int index = 0; index < detected.Count; ++index)
        {
            Destroyable t = detected[index];
            // Self is excluded by reference. Hidden and dead teammates are still included.
            if (t != destroyable && destroyable.team == t.team)    // NOTE: Skip self and enemies
            {
                friendlies.Add(t);
            }
        }

        return friendlies;
    }

    public List<Destroyable> GetDetected(GuidanceAspect aspect, float maxRange)
    {
        // None means target anything.
        if (aspect == GuidanceAspect.None)
            aspect = GuidanceAspect.Both;

        // From here on maxRange holds the squared range.
        maxRange = Mathf.Pow(maxRange, 2);                                     // Square the range
        float closestSqrDistance = Mathf.Infinity;                  // Track closest target
        Transform bestTarget = null;

        List<Destroyable> detected = Director.Instance.targets;
        // The list is rebuilt only when the count differs from the cached one. Otherwise the
        // previous list is returned as is, whatever aspect and range are passed.
        if (detected != null && this.detected != null && detected.Count != this.detected.Count)
        {
            this.detected.Clear();
            for (int index = 0; index < detected.Count; index++)
            {
                Destroyable t = detected[index];
                if (t.hidden) // Out of the game!
                    continue;

                if (t.currentHitPoints > 0 && destroyable.team != t.team)     // NOTE: Skip if no HP/not enemy
                {
                    bool isAir = t.isAirTarget;
                    if ((isAir && (aspect == GuidanceAspect.Both || aspect == GuidanceAspect.Air)) ||
                        (!isAir && (aspect == GuidanceAspect.Both || aspect == GuidanceAspect.Ground)))
                    {
                        float sqrDistanceToBogey = (t.transform.position - this.transform.position).sqrMagnitude;
                        if (sqrDistanceToBogey > maxRange)
                            continue;

                        if (sqrDistanceToBogey < closestSqrDistance)
                        {
                            closestSqrDistance = sqrDistanceToBogey;
                            bestTarget = t.transform;
                        }
                        this.detected.Add(t);
                    }
                }
            }
        }
        // Callers get the shared list; GetBestTarget keeps its own cycling list in targets.
        return this.detected;
    }

    public void ApplyUpgrade(AeroData upgrade)
    {
        Airfoil airfoil = GetComponent<Airfoil>();
        // Upgrades are added to current values, so applying the same upgrade twice stacks it.
        airfoil.maxThrust += upgrade.maxThrust;
        airfoil.throttleChangeSpeed += upgrade.throttleChangeSpeed;
        airfoil.yprSpeed += upgrade.yprSpeed;

        Destroyable destroyable = GetComponent<Destroyable>();
        destroyable.hitPoints += upgrade.hitPoints;
        // Refill after raising the hit points so the fighter starts the round at full health.
        destroyable.HealFull();
    }

    public void SetTeam(int newTeam)
    {
        Destroyable destroyable = GetComponent<Destroyable>();
        destroyable.SetTeam(newTeam);
    }

    public void SetGodMode(bool enabled)
    {
        destroyable.enabled = !enabled;
    }

    void OnMissileAlert(GuidedMissile incoming)
    {
        if (!incomingMissiles.Contains(incoming.gameObject))
        {
            // Keeps each missile once. Removing one that was never added does nothing.
            incomingMissiles.Add(incoming.gameObject);
        }
    }

    void OnMissileAlertEnded(GuidedMissile incoming)
    {
        incomingMissiles.Remove(incoming.gameObject);
    }
}
