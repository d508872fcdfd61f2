using UnityEngine;

/// <summary>
/// Turret AI: turns towards the nearest living target of another team and fires the Weapons
/// beneath it once the target is in range and in the firing cone. The target is looked for again
/// every targetCheckRate seconds; the first look comes after that wait unless CheckForTarget is
/// called sooner (the mecha boss does, MechaBossStages).
/// </summary>
public class AITower : MonoBehaviour {

	public float rotateSpeed = 1f;
	public float targetCheckRate = 5f;

	[Range(0f, 1f)]
	public float leadAmount = 1f;

	Destroyable destroyable;
	Transform combatTarget;
	Destroyable targetDestroyable;
	WeaponDescription weaponDescription;
	Vector3 up;

	void Start () {
		destroyable = GetComponentInParent<Destroyable> ();
		// The up vector is captured once, so the turret keeps its initial up axis while aiming.
		up = transform.up;
		weaponDescription = new WeaponDescription (transform);
		InvokeRepeating ("CheckForTarget", targetCheckRate, targetCheckRate);
	}

	void CheckForTarget () {
		combatTarget = null;
		targetDestroyable = null;
		float closestSqrDistance = Mathf.Infinity;
		foreach (var d in Director.Instance.targets) {
			if (d.hidden || d.currentHitPoints <= 0 || d.team == destroyable.team) {
				continue;
			}
			float sqrDistance = (d.transform.position - transform.position).sqrMagnitude;
			if (sqrDistance < closestSqrDistance) {
				closestSqrDistance = sqrDistance;
				combatTarget = d.transform;
				targetDestroyable = d;
			}
		}
	}

	void FixedUpdate () {
		if (combatTarget == null || targetDestroyable.currentHitPoints <= 0) {
			return;
		}

		float distance = (combatTarget.position - transform.position).magnitude;
		// A tower without weapons has range 0 and only idles.
		if (distance > weaponDescription.range) {
			return;
		}

		Vector3 targetPosition = Weapon.GetPredictedPosition (combatTarget, distance, weaponDescription.speed, leadAmount);
		Vector3 direction = targetPosition - transform.position;

		var aim = Quaternion.LookRotation (direction, up);
		transform.rotation = Quaternion.Slerp (transform.rotation, aim, rotateSpeed * Time.fixedDeltaTime);

		// The firing cone is kept between 2 and 180 degrees, as for FoxRunAITower.
		float cone = Mathf.Clamp (weaponDescription.targetCone, 2f, 180f);
		if (Vector3.Angle (transform.forward, direction) <= cone) {
			BroadcastMessage ("OnSetTarget", combatTarget);
			BroadcastMessage ("Fire");
		}
	}
}
