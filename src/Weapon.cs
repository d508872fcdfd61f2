/*
 * Weapon fires bullet prefabs from a muzzle, using a clip that refills over time. Each shot gets
 * the upgrade, team material, spread and guided target applied. Static helpers estimate bomb drop
 * points, target lead and whether a projectile is dangerous. WeaponDescription summarizes a weapon
 * group transform for display and aiming, taking its stats from the first Weapon or AeroDodge
 * below it. Its clip, ammo and cooldown values change only when UpdateData runs.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class Weapon : MonoBehaviour {
	public Transform owner;
	public GameObject bulletPrefab;
	public float accuracy;
	public bool fullClipReload;
	public Texture2D targetConeTexture;
	public Texture2D outerTargetConeTexture;
	public GameObject targetConePrefab;
	public GameObject outerTargetConePrefab;
	public GameObject fireEffectPrefab;
	/// <summary>
	/// Copied from the bullet prefab's range in Start.
	/// </summary>
	private float range;
	private Bullet prefabBulletComponent;

	private Destroyable ownerDestroyable;
	private ParticleSystem fireEffect;
	private WeaponData upgrade;
	
	// Clip Size
	public int maxClipSize = 5;

	// Ammo
	// >0 = means it'll run out one day, once clip runs dry
	public int maxAmmo = -1; // -1 = infinity ammo

	// Fire rate in bullets per second
	public float rate = 1f;
	// Reload Time in seconds
	public float reloadRate = 0.5f;

	public bool replaceMaterial = true;
	public Transform guidedTarget;
	public Vector3 addedRotation = Vector3.zero;
	public bool isGun;

	/// <summary>
	/// Rounds ready to fire. Starts at maxClipSize, goes down by one per shot, and FixedUpdate
	/// refills it.
	/// </summary>
	public int clipSize { get; private set; }
    public int ammo { get; private set; }

    public float reloadCooldown { get; private set; }

	public bool locked { get; set; }

    /// <summary>
    /// Doubles the player's maxClipSize under doubleAmmo before clipSize is copied from it. The
    /// muzzle falls back to the weapon's own transform when no child named muzzle exists.
    /// </summary>
    void Start() {
	    if (GameSettings.doubleAmmo && Director.Instance.IsPlayer(owner.gameObject)) {
		    maxClipSize *= 2;
	    }
	    prefabBulletComponent = bulletPrefab.GetComponent<Bullet>();

	    ObjectPoolExtensions.CreatePool(prefabBulletComponent);
		
		muzzle = transform.Find("muzzle");
		if (muzzle == null) {
			muzzle = transform;
		}
		range = prefabBulletComponent.range;
        clipSize = maxClipSize;
        ammo = maxAmmo;
        reloadCooldown = reloadRate;
        transform.Rotate(addedRotation, Space.Self);

        if (fireEffectPrefab != null) {
	        GameObject fireEffectInstance = Instantiate(fireEffectPrefab, transform, false);
	        fireEffect = fireEffectInstance.GetComponentInChildren<ParticleSystem>();
        }
    }

    /// <summary>
    /// Starts from this weapon's stats. A weapon with no parent adds its WeaponUpgrader's step from
    /// level 1 to the saved level, when that level is above 1. A child weapon adds the upgrade
    /// stored by SetUpgrade.
    /// </summary>
    public WeaponData GetWeaponData() {
	    var newData = new WeaponData(this);
	    var isRootWeapon = transform.parent == null;
	    if(isRootWeapon) {
	    	WeaponUpgrader upgrader = GetComponent<WeaponUpgrader>();
	    	if(upgrader != null) {
				int level = Upgrader.GetUpgradeLevel(gameObject.name);
				if (level > 1) {
					newData += upgrader.GetUpgradeData(1, level);
				}
			}
		} else if (upgrade != null) {
		    newData += upgrade;
	    }
	    return newData;
    }

    /// <summary>
    /// With no argument, takes the upgrade from the WeaponUpgrader at the saved level. Without an
    /// upgrader, the upgrade stays null.
    /// </summary>
    private void SetUpgrade(WeaponData upgradeData = null) {
	    if (upgradeData == null) {
		    var upgrader = GetComponent<WeaponUpgrader>();
		    if (upgrader != null) {
			    int level = Upgrader.GetUpgradeLevel(gameObject.name);
			    upgradeData = upgrader.GetUpgradeData(1, level);
		    }
	    }
	    upgrade = upgradeData;
    }

    /// <summary>
    /// While the clip is short and ammo is not zero, reloadCooldown counts down each fixed step. At
    /// zero or below, one round is added, or the whole clip with fullClipReload. A full clip resets
    /// the timer to reloadRate. Otherwise reloadRate is added to what is left, so any overshoot
    /// carries into the next round.
    /// </summary>
    void FixedUpdate() {
	    // Only need to take care of reloading logic when under clip max and there is some infinity ammo available.
	    if (clipSize < maxClipSize && ammo != 0) {
		    if (reloadCooldown <= 0f) {
			    if (fullClipReload) {
				    clipSize = maxClipSize;
			    } else {
				    clipSize++;
			    }

			    if (clipSize >= maxClipSize) {
				    reloadCooldown = reloadRate;
			    } else {
				    reloadCooldown += reloadRate;
			    }
		    } else {
			    reloadCooldown -= Time.fixedDeltaTime;
		    }
	    }
    }

	void AttachTo(Transform newOwner) {
		this.owner = newOwner;
		this.ownerDestroyable = owner.GetComponent<Destroyable>();
	}

    void OnSetTarget(Transform target) {
	    guidedTarget = target;
    }

    /// <summary>
    /// Aims one unit along the weapon's forward axis, so the shot keeps the weapon's heading.
    /// </summary>
    public Bullet Fire() {
	    return FireAt(transform.position + transform.forward);
    }

    float lastShotTime = 0;
    private Transform muzzle;

    Bullet FireAt(Vector3 aimPos) {
	    // rate is used here as the minimum gap in seconds between shots. With rate 0.2, at most
	    // one shot goes out every 0.2 s.
	    if (Time.time - lastShotTime < rate || clipSize <= 0 || owner == null || !enabled || locked) {
		    return null;
	    }
	    lastShotTime = Time.time;
	    if (ownerDestroyable == null) {
		    ownerDestroyable = owner.GetComponent<Destroyable>();
	    }

        if (ownerDestroyable == null) {
	        Debug.LogError("Can't fire weapon because owner destroyable not found");
	        return null;
        }

	    GameObject missile = Instantiate(bulletPrefab, muzzle.position, muzzle.rotation);
	    missile.gameObject.SetActive(true);
	    if (upgrade != null) {
		    missile.GetComponent<Bullet>().ApplyUpgrade(upgrade);
	    }

	    Collider ownerCollider = owner.GetComponent<Collider>();
	    Rigidbody ownerRigidbody = owner.GetComponent<Rigidbody>();

	    // The bullet must not hit the owner or any of the owner's child colliders.
	    if (ownerCollider != null && missile.GetComponent<Collider>().enabled) {
	    	Collider myCollider = missile.GetComponent<Collider>();
		    Physics.IgnoreCollision(ownerCollider, myCollider);

			foreach (Collider otherCollider in owner.GetComponentsInChildren<Collider>()) {
				Physics.IgnoreCollision(myCollider, otherCollider);
			}
	    }
		// Non-kinematic projectiles start with the owner's velocity, so they inherit its motion.
		if (ownerRigidbody != null && !missile.GetComponent<Rigidbody>().isKinematic) {
			missile.GetComponent<Rigidbody>().velocity = owner.GetComponent<Rigidbody>().velocity;
		}
		missile.transform.LookAt(aimPos);
		if (replaceMaterial) {
			TeamSettings.Instance.SetTeamMaterial(missile, ownerDestroyable.team);
		}

	    var missileComponent = missile.GetComponent<Bullet>();
	    missileComponent.team = ownerDestroyable.team;
        missileComponent.owner = owner.gameObject;

	    // Projectiles with an ignition delay are turned 0.5 degrees about their local x axis.
	    if (missileComponent.ignitionDelay > 0) {
		    missile.transform.Rotate(-.5f, 0, 0, Space.Self);
	    }

	    // Spread rotates the shot by accuracy degrees around a random axis in the local x/y plane.
	    // A value of zero fires straight.
	    if (accuracy > 0) {
		    Vector3 randomSphere = Random.insideUnitSphere;
		    randomSphere.z = 0;
		    missile.transform.Rotate(randomSphere, accuracy, Space.Self);
	    }
	    GuidedMissile guidedBullet = missile.GetComponent<GuidedMissile>();
	    if (guidedBullet != null) {
		    // A LockOn on the owner overrides any target set by messages, and its target is also
		    // kept in guidedTarget.
		    LockOn lockOn = owner.GetComponent<LockOn>();
		    if (lockOn != null) {
			    guidedTarget = lockOn.guidedTarget;
		    }
		    guidedBullet.guidedTarget = guidedTarget;
	    }

	    clipSize--;
	    if (maxAmmo > 0) { // only finite ammo Weapons (or none at all) will be using a fixed ammo count larger than zero
		    ammo--;
	    }

	    owner.BroadcastMessage("OnFiredBullet", missileComponent, SendMessageOptions.DontRequireReceiver);

	    if (fireEffect != null) {
		    fireEffect.Emit(1);
	    }

		return missileComponent;
    }

    /// <summary>
    /// After 0.1 s, sets the projectile's DestroyTimer to the distance to aimPos divided by its
    /// current speed, so it expires near the aim point. For example, 300 units at 150 units/s gives
    /// 2 s.
    /// </summary>
    IEnumerator SetTimer(Vector3 aimPos, GameObject missile) {
	    yield return new WaitForSeconds(.1f);
	    if (missile == null) {
		    yield return null;
		    yield break;
	    }
	    float distance = (aimPos - muzzle.position).magnitude;
	    DestroyTimer destroyTimer = missile.GetComponent<DestroyTimer>();
	    destroyTimer.time = distance / missile.GetComponent<Rigidbody>().velocity.magnitude;
    }

    void OnLockOnTarget(Transform target) {
	    guidedTarget = target;
    }

    static Vector3 calibration = new Vector3(0, 0, 5f);

    /// <summary>
    /// Solves the quadratic for fall time from the height above targetAltitude, using gravity and
    /// the aircraft's vertical speed, and takes the other root when the first is negative. It then
    /// projects along the aircraft's nose by speed plus calibration.z, times 2, that time and
    /// velocityReduction. The height is set to calibration.y above targetAltitude.
    /// </summary>
    public static Vector3 BombPrediction(Transform aircraft, Vector3 aircraftVelocity, float targetAltitude = 0f) {
	    float timeIntoFuture;

	    float myHeight = aircraft.position.y;
	    float mySpeed = aircraftVelocity.magnitude;
	    float gravity = Physics.gravity.y;
	    float gravConst = gravity * .5f;
	    float myVertSpeed = aircraftVelocity.y;

	    float heightDiff = myHeight - targetAltitude;

	    float discriminantRoot = Mathf.Sqrt((myVertSpeed) * (myVertSpeed) - 4 * gravConst * heightDiff);
	    timeIntoFuture = (-myVertSpeed + discriminantRoot) / 2 * gravConst;
	    if (timeIntoFuture < 0) {
		    timeIntoFuture = (-myVertSpeed - discriminantRoot) / 2 * gravConst;
	    }
	    float velocityReduction = .019f; // Ratio of bullet velocity that might have something to do with drag or air resistance

	    float distanceFuture = (mySpeed + calibration.z) * 2 * timeIntoFuture * velocityReduction;

	    var target = aircraft.position + aircraft.forward * distanceFuture;
	    target.y = calibration.y + targetAltitude;

	    return target;
    }

    public static Vector3 GetPredictedPosition(Transform guidedTarget, float distance, float bulletSpeed) {
	    return GetPredictedPosition(guidedTarget, distance, bulletSpeed, 1f, Vector3.zero);
    }
    public static Vector3 GetPredictedPosition(Transform guidedTarget, float distance, float bulletSpeed, float leadAmount) {
	    return GetPredictedPosition(guidedTarget, distance, bulletSpeed, leadAmount, Vector3.zero);
    }
    /// <summary>
    /// A target without a Rigidbody gets no lead and returns its current position.
    /// </summary>
    public static Vector3 GetPredictedPosition(Transform guidedTarget, float distance, float bulletSpeed, float leadAmount, Vector3 ownerVelocity) {
	    var targetVelocity = guidedTarget.GetComponent<Rigidbody>();
	    if (targetVelocity != null) {
		    return GetPredictedPosition(guidedTarget.position, targetVelocity.velocity, distance, bulletSpeed, leadAmount, ownerVelocity);
	    }
	    return guidedTarget.position;
    }
    public static Vector3 GetPredictedPosition(Vector3 pos, Vector3 vel, float distance, float bulletSpeed, float leadAmount, Vector3 ownerVelocity) {
	    if (vel == Vector3.zero && ownerVelocity == Vector3.zero) { // target stationary
		    return pos;
	    }

	    vel -= ownerVelocity; // relative velocity of the target
	    // distance is divided by bulletSpeed times the step time, which scales the lead; e.g. 200
	    // distance at 2 with 0.02s steps gives 5000.
	    float timeWhenBulletHits = distance / (bulletSpeed * Time.fixedDeltaTime);
	    Vector3 supposedPoint = pos + timeWhenBulletHits * vel * leadAmount;
	    return supposedPoint;
    }

    /// <summary>
    /// Projects the bullet and this craft forward by the same step count that GetPredictedPosition
    /// uses. Reports danger when they end within 50 units of each other, compared squared against
    /// 2500.
    /// </summary>
    public static bool IsProjectileDangerous(Vector3 myPos, Vector3 myVel, float distance, float bulletSpeed, Vector3 bulletPos, Vector3 bulletVel) {
	    float closeTolerance = 50f * 50f; // Sqr meters

	    float timeWhenBulletHits = distance / (bulletSpeed * Time.fixedDeltaTime);
	    Vector3 bulletPositionPredicted = bulletPos + timeWhenBulletHits * bulletVel;
	    Vector3 myPositionPredicted = myPos + timeWhenBulletHits * myVel;

	    float sqrDistance = (bulletPositionPredicted - myPositionPredicted).sqrMagnitude;

	    if (sqrDistance <= closeTolerance) {
		    return true;
	    }
		return false;
    }

    /// <summary>
    /// One entry per group; an entry is null where the group has neither a Weapon nor an AeroDodge.
    /// </summary>
    public static WeaponDescription[] DiscoverAllWeapons(Transform[] weaponGroups) {
	    WeaponDescription[] weaponDatas = new WeaponDescription[weaponGroups.Length];
	    for (int i = 0; i < weaponGroups.Length; i++) {
		    weaponDatas[i] = Weapon.DiscoverWeapon(weaponGroups[i]);
	    }
	    return weaponDatas;
    }

    public static WeaponDescription DiscoverWeapon(Transform weaponGroup) {
	    WeaponDescription startData = new WeaponDescription(weaponGroup);
	    return startData.isValid ? startData : null;
    }

    /// <summary>
    /// Shows max ammo for special weapons and clip size otherwise. When the bullet prefab itself
    /// carries a Weapon, damage shows mirvDamage, or a form such as "4x25" if that inner weapon's
    /// clip is above 1. The localized weapon_stats template is filled with ammo, damage, range,
    /// speed and reload rate, in that order.
    /// </summary>
    public string GetStats(int upgradeLevel = -1) {
	    WeaponData data = GetWeaponData();
        int ammo;
        if (data.isSpecial) {
            ammo = data.maxAmmo;
        } else {
            ammo = data.maxClipSize;
        }
        string rocketDamage = data.damage.ToString();
        Bullet bullet = bulletPrefab.GetComponent<Bullet>();
        Weapon weapon = bullet.GetComponent<Weapon>();
        if (weapon != null) {
            if (weapon.maxClipSize <= 1) {
                rocketDamage = data.mirvDamage.ToString();
            } else {
                rocketDamage = string.Format("{0}x{1}", data.mirvCount, data.mirvDamage);
            }
        }
        string statTemplate = Localization.Get("weapon_stats");
        string output = string.Format(statTemplate, ammo, rocketDamage, data.range, data.speed, data.reloadRate);
	    return output;
    }

    /// <summary>
    /// Line one is the localized guidance name, or "unguided". Line two is an air_to_ aspect key
    /// unless the aspect is Any; for an unguided bullet it is empty.
    /// </summary>
    public string GetGuidanceStats() {
	    Bullet bullet = bulletPrefab.GetComponent<Bullet>();
	    string homing = Localization.Get("unguided");
	    string aspect = string.Empty;
	    GuidedMissile guided = bullet.GetComponent<GuidedMissile>();
	    if (guided != null) {
		    homing = Localization.Get(guided.guidance.ToString().ToLower());
		    if (guided.aspect != GuidanceAspect.Any) {
			    aspect = Localization.Get("air_to_" + guided.aspect.ToString().ToLower());
			}
	    }

	    string output = "{0}\n{1}";
	    
	    return string.Format(output, homing, aspect);
    }

    /// <summary>
    /// Stores the upgrade for later shots and adds its values to the base stats. Each call adds
    /// again, so applying the same upgrade twice adds it twice.
    /// </summary>
    public void ApplyUpgrade(WeaponData upgrade) {
	    SetUpgrade(upgrade);
	    this.maxClipSize += upgrade.maxClipSize;
	    this.maxAmmo += upgrade.maxAmmo;
	    this.rate += upgrade.rate;
	    this.reloadRate += upgrade.reloadRate;
	    this.accuracy += upgrade.accuracy;
    }
}

public class WeaponDescription {
    public Transform weaponGroupRoot;
    public string shortName;
    public int clipSize;
    public int maxClipSize;
    public float reloadRate;
    public float reloadCooldown;
    public int ammo;
    public int range;
    public int sqrRange;
    public float speed;
    public float targetCone;

    // missile stats
    public float rate;
    public float lockOnSpeed = 30;
    public float accuracy;

    // fire effects

    public GameObject outerTargetConePrefab;
		public GameObject targetConePrefab;
    public GuidanceMethod guidanceMethod;
    public GuidanceAspect guidanceAspect;

    // target graphics
    public Texture2D outerTargetConeTexture;
	 public Texture2D targetConeTexture;

	 // upgrade stats
	 public int upgradeLevel = 1;

	 // Graphics
	 public Mesh weaponMesh;
	 public Mesh bulletMesh;

    /// <summary>
    /// False for descriptions made with the empty constructor, since they have no group root.
    /// </summary>
    public bool isRuntime {
	    get { return isValid && weaponGroupRoot != null; }
    }

    public bool isValid = true, isGun, isSpecial;
    /// <summary>
    /// A range of zero or less marks a bomb.
    /// </summary>
    public bool isBomb {
	    get { return range <= 0; }
    }
    private Weapon waffe;
    private Bullet kugel;
	 private AeroDodge special;

    /// <summary>
    /// Fraction of the reload already done: reloadRate 0.5 with 0.2 left gives 0.6.
    /// </summary>
    public float reloadPercent {
        get { return (reloadRate - reloadCooldown) / reloadRate; }
    }

    public float recentMotionDriftMultiplier = 1f;

    /// <summary>
    /// Targeting cone divided by lock speed: a cone of 15 at the default 30 gives 0.5.
    /// </summary>
    public float lockOnTime {
	    get {
		    return targetCone / lockOnSpeed;
	    }
	}

	private int weaponCount;

	public WeaponDescription() {}
    /// <summary>
    /// A null group, or one with neither component, is invalid. A Weapon takes precedence over an
    /// AeroDodge.
    /// </summary>
    public WeaponDescription(Transform weaponGroup) {
	    if (weaponGroup == null) {
		    isValid = false;
		    return;
	    }
	    weaponGroupRoot = weaponGroup;
	    weaponCount = weaponGroup.childCount;
	    waffe = weaponGroup.GetComponentInChildren<Weapon>();
	    special = weaponGroup.GetComponentInChildren<AeroDodge>();
	    if (waffe != null) {
		    SetWeapon(waffe);
		    UpdateData();
	    } else if (special != null) {
		    SetSpecial(special);
		    UpdateData();
	    } else {
		    isValid = false;
	    }
    }

    public void SetWeapon(Weapon waffe) {
	    WeaponData data = waffe.GetWeaponData();
        if (data == null) {
	        data = new WeaponData(waffe);
        }
	    kugel = waffe.bulletPrefab.GetComponent<Bullet>();
        recentMotionDriftMultiplier = kugel.recentMotionDriftMultiplier;
        speed = data.speed;
        range = data.range;
        sqrRange = range * range;
        targetCone = data.targetCone;
        accuracy = data.accuracy;
	    isGun = waffe.isGun;
	    // A cone of 0 falls back to twice the accuracy, so accuracy 3 gives 6.
	    if (targetCone == 0) {
		    targetCone = data.accuracy * 2;
	    }

	    // missile
	    GuidedMissile bulletGuidance = waffe.bulletPrefab.GetComponent<GuidedMissile>();
	    // Without a GuidedMissile, lockOnSpeed stays at 30 and the guidance fields keep their
	    // default values.
	    if (bulletGuidance != null) {
		    lockOnSpeed = bulletGuidance.lockOnSpeed;
		    guidanceMethod = bulletGuidance.guidance;
		    guidanceAspect = bulletGuidance.aspect;

	    }
	    reloadRate = data.reloadRate;
	    rate = data.rate;

	    // target graphics
	    targetConeTexture = waffe.targetConeTexture;
	    outerTargetConeTexture = waffe.outerTargetConeTexture;

	    // fire effects
	    targetConePrefab = waffe.targetConePrefab;
	    outerTargetConePrefab = waffe.outerTargetConePrefab;

	    Description componentDescription = waffe.GetComponent<Description>();
	    if (componentDescription != null) {
		    shortName = componentDescription.shortName;
	    }

	    Transform weaponGraphics = waffe.transform.Find("graphics");
	    if (weaponGraphics != null) {
		    weaponMesh = weaponGraphics.GetComponent<MeshFilter>().sharedMesh;
	    }

	    MeshFilter bulletFilter = waffe.bulletPrefab.transform.Find("graphics").GetComponent<MeshFilter>();
	    if (bulletFilter != null) {
		    bulletMesh = bulletFilter.sharedMesh;
	    }

	    // upgrade stats
	    var upgrader = waffe.GetComponent<WeaponUpgrader>();
	    if (upgrader != null) {
		    upgradeLevel = Upgrader.GetUpgradeLevel(waffe.gameObject.name);
	    }
    }

    public void SetSpecial(AeroDodge special) {
		isSpecial = true;
		reloadRate = special.rate;
		shortName = special.GetComponent<Description>().shortName;
		MeshFilter bulletFilter = special.transform.Find("graphics").GetComponent<MeshFilter>();
		if (bulletFilter != null) {
			bulletMesh = bulletFilter.sharedMesh;
		}
	}

	/// <summary>
	/// The first weapon's clip, max clip and ammo are multiplied by the group's child count, so 2
	/// launchers with clip 4 show 8. An AeroDodge's counts are used as they are.
	/// </summary>
	public void UpdateData() {
		if (waffe != null) {
			clipSize = waffe.clipSize * weaponCount;
			maxClipSize = waffe.maxClipSize * weaponCount;
			ammo = waffe.ammo * weaponCount;
			reloadCooldown = waffe.reloadCooldown;
		} else if (special != null){
			clipSize = special.ammo;
			maxClipSize = special.maxAmmo;
			ammo = special.ammo;
			reloadCooldown = special.reloadCooldown;
		}
	}
}
