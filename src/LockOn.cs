/*
 * Runs one fighter's lock-on each physics step. LazyUpdate caches whether the fighter's guided
 * target is inside the weapon cone and can be guided. TryLockOn moves from locking to locked and
 * broadcasts alert messages to the target and to its own object. Both read the Fighter's current
 * weapon and target, and Reset clears all lock state whenever there is no target, no weapon, or
 * the target is lost.
 */
using UnityEngine;
using System.Collections.Generic;

public class LockOn : MonoBehaviour
{
	public bool multiLock = false;
    [Tooltip("Lock will happen after a certain amount of time while the target is in the cone.")]
    public bool timedLock = false;
    [Tooltip("Enable on AI LockOn components")]
	public bool aiOptimization = false;
	public Transform guidedTarget;
	public List<Transform> lockedTargets;
	public List<Vector3> lockOnVectors = new List<Vector3>();
	public Vector3 lockonVector { get; private set; }
	public bool isLockingOn { get; private set; }
	public bool isLockedOn { get; private set; }

	private Fighter fighter;
	const float minLockOnAngle = 0.5f; // the lock on will briefly turn red even if the target is *this* close to the middle of the cone, but doesn't count as locked.

	bool insideCone;
	bool canGuide;
	float lockOnTime;
	Transform lockingTarget;

	float lastLazyUpdate;
	float lazyUpdateRate = 0.5f;

	void Awake()
	{
		fighter = GetComponent<Fighter>();
	}

	void Start()
    {
        // AI lock-ons always use the timer mode instead of the reticle mode.
        if (aiOptimization == true)
        {
            timedLock = true;
        }

		// A random offset of up to 0.5 s spreads AI checks over frames. With Random.value 0.4, the
		// first check runs once fixedTime passes start + 0.2 + 0.5.
		lastLazyUpdate = Time.fixedTime + Random.value * lazyUpdateRate;
    }

	void OnDestroy()
	{
		if (fighter.guidedTarget != null)
		{
			fighter.guidedTarget.gameObject.BroadcastMessage("OnLockOnAlertEnded", fighter, SendMessageOptions.DontRequireReceiver);
		}
	}

	void FixedUpdate()
	{
		// Players refresh every step. AI refreshes only every 0.5 s, so the cone and guide flags
		// can be up to half a second stale.
		if (aiOptimization == false || Time.fixedTime - lastLazyUpdate > lazyUpdateRate)
		{
			LazyUpdate();

			lastLazyUpdate = Time.fixedTime;
		}
		
		TryLockOn(fighter.currentWeaponInfo, fighter.guidedTargetDestroyable);
	}

	public void Activate (bool active)
	{
		if (!active) Reset();
		
		// Unity's overloaded null check skips a component that is already destroyed.
		if (this != null) this.enabled = active;
	}

	public void Reset()
	{
		isLockedOn = false;
		isLockingOn = false;
		guidedTarget = null;
		lockingTarget = null;
		lockOnTime = 0f;
		
		insideCone = false;
		canGuide = false;
		
		if (this != null)
		if (transform != null)
			lockonVector = transform.forward;
	}

	void LazyUpdate()
	{
		Destroyable guidedTargetDestroyable = fighter.guidedTargetDestroyable;
		WeaponDescription currentWeaponInfo = fighter.currentWeaponInfo;
		
		if (guidedTargetDestroyable == null || currentWeaponInfo == null)
		{
			insideCone = false;
			canGuide   = false;
		}
		else
		{
			Transform target = fighter.guidedTargetDestroyable.transform;
			Vector3 toTarget = target.position - transform.position;

			insideCone = Vector3.Angle(transform.forward, toTarget) <= currentWeaponInfo.targetCone;
			canGuide = GuidedMissile.CanGuide(currentWeaponInfo, guidedTargetDestroyable, transform, transform);
		}
	}

	void TryLockOn(WeaponDescription weaponInfo, Destroyable targetDestroyable)
	{
		if (targetDestroyable == null || weaponInfo == null || lockonVector == Vector3.zero)
		{
			Reset();
			return;
		}

		Transform target = targetDestroyable.transform;

		// When the target changes mid-lock, the old target gets its alert-ended message before the
		// new one is evaluated.
		if (isLockingOn && lockingTarget != target)
			LockOnEnd(lockingTarget);
		
		Vector3 toTarget = target.position - transform.position;
		float distance = toTarget.sqrMagnitude;
		
		// Squared distance is compared with sqrRange.
		if (distance <= weaponInfo.sqrRange && canGuide)
		{
			if (insideCone)
			{
				// The alert messages go out only on the transition into locking, not on every
				// step.
				if (!isLockingOn)
				{
					target.gameObject.BroadcastMessage("OnLockOnAlert", fighter, SendMessageOptions.DontRequireReceiver);
					gameObject.BroadcastMessage("OnLockOnTargetBegin", target, SendMessageOptions.DontRequireReceiver);
				}

				isLockingOn = true;
				lockingTarget = target;

				bool nowLockedOn;


				if (timedLock)
				{
					// For example, with lockOnTime 1 s and a 0.02 s physics step, the lock lands
					// after about 50 steps in the cone.
					nowLockedOn = lockOnTime >= weaponInfo.lockOnTime;
					
					if (!nowLockedOn)
						lockOnTime += Time.fixedDeltaTime;
				}
				else
				{
					float angleFromCenterReticle = Vector3.Angle(lockonVector, toTarget);
					float lockOnRange = weaponInfo.targetCone;

					// A target farther than targetCone from the reticle snaps the reticle back to
					// straight ahead.
					if (angleFromCenterReticle > lockOnRange)
					{
						lockonVector = transform.forward;
					}
					else
					{
						// RotateTowards takes radians, so lockOnSpeed in degrees per second
						// becomes the radians allowed for this step.
						float degreesPerSecond = Time.fixedDeltaTime * (weaponInfo.lockOnSpeed * Mathf.Deg2Rad);

						lockonVector = Vector3.RotateTowards(lockonVector, toTarget, degreesPerSecond, float.PositiveInfinity);
					}
					
					// The angle is measured before this step's rotation, and locking needs the
					// reticle within 0.5 degrees of the target.
					nowLockedOn = angleFromCenterReticle <= minLockOnAngle;
				}
				
				if (!isLockedOn)
				{
					if (nowLockedOn || GameSettings.instantLockOn)
					{
						isLockedOn = true;
						// On lock, the reticle snaps onto the target and guidedTarget is set for
						// the weapon.
						lockonVector = toTarget;
						guidedTarget = target;

						gameObject.BroadcastMessage("OnLockOnTarget", target);
						Director.Instance.OnDanger (this.transform, target);
					}
				}
			}
			else // outside cone
			{
				LockOnEnd(target);
			}
		}
		else // outside range
		{
			LockOnEnd(target);
		}
	}

	void LockOnEnd(Transform target)
	{
		// The target hears that its alert ended only if locking had begun.
		if (target != null && isLockingOn)
        {
            target.gameObject.BroadcastMessage("OnLockOnAlertEnded", fighter, SendMessageOptions.DontRequireReceiver);
        }

        // Sent on every call, so it repeats each step while the target stays out of range or out
        // of the cone.
        gameObject.BroadcastMessage("OnLockOnTargetEnded", target, SendMessageOptions.DontRequireReceiver);

		Reset();
	}
}
