/*
 * Aims a turret at a target object found by the name "Foxrunner", leading it by the weapon's
 * projectile speed. It fires through broadcast messages only while the target has hit points, is
 * within weapon range and inside the aiming cone, and the forward raycast is not blocked. Start
 * must build the WeaponDescription from the child "primary" before FixedUpdate uses it.
 */
using UnityEngine;

public class FoxRunAITower : MonoBehaviour {

	public float rotateSpeed = 1f;
	public Transform combatTarget;
	float angle;
	float cone;
	Destroyable destroyable;
	Destroyable targetDestroyable;
	WeaponDescription currentWeaponDescription;
	float lastTargetCheck = 0f;
	float targetCheckRate = 5f;

	Vector3 up;

	[Range(0f, 1f)]
	public float leadAmount = 1f;

	// Use this for initialization
	void Start () {
		destroyable = GetComponent<Destroyable> ();
		if (destroyable == null) {
			// Fallback for a turret mounted under a vehicle whose Destroyable sits elsewhere in
			// the root's hierarchy.
			destroyable = transform.root.GetComponentInChildren<Destroyable> ();
		}

		// Up is captured once, so LookRotation keeps using the mount's starting up axis as the
		// turret turns.
		up = transform.up;

		currentWeaponDescription = new WeaponDescription(transform.Find ("primary"));
	}
	
	void FixedUpdate () {
		if (combatTarget == null) {
			var p = GameObject.Find ("Foxrunner");
			if (p != null) {
				combatTarget = p.transform;
			}
		}
		if (combatTarget != null && targetDestroyable == null) {
			targetDestroyable = combatTarget.GetComponent<Destroyable> ();
		}

		// targetDestroyable is looked up from whichever combatTarget is set. A target without a
		// Destroyable component is skipped.
		if (combatTarget != null && targetDestroyable != null && targetDestroyable.currentHitPoints > 0) {
			var weapon = currentWeaponDescription.weaponGroupRoot;

			// f-f-fire!
			var distance = (combatTarget.position - weapon.position).magnitude;

			Vector3 targetPosition = combatTarget.position;

			if (leadAmount > 0f) {
				targetPosition = Weapon.GetPredictedPosition (combatTarget, distance, currentWeaponDescription.speed, leadAmount);
			}
			
			Vector3 direction = targetPosition - weapon.position;
			// The clamp is in world units, not on a normalized vector: a target 50 below and 10
			// across gives (10, -50), which becomes (10, -1), nearly level.
			if (direction.y < -1f) {
				direction.y = -1f;
			}

			if (distance <= currentWeaponDescription.range) {				
				float dt = rotateSpeed * Time.fixedDeltaTime;
				var rdt = Quaternion.LookRotation(direction, up);					
				transform.rotation = Quaternion.Slerp(transform.rotation, rdt, dt);

				angle = Vector3.Angle (weapon.forward, direction.normalized);
				// Snaps the last half degree, which Slerp would otherwise only approach.
				if (angle <= 0.5f) {
					transform.rotation = rdt;
				}
				Debug.DrawLine (weapon.position, weapon.position + direction.normalized * currentWeaponDescription.range, Color.red);

				// The floor of 2 keeps a zero targetCone from blocking fire entirely.
				cone = Mathf.Clamp (currentWeaponDescription.targetCone, 2f, 180f);
				if (angle <= cone) {
					bool canshoot = true;
					var ray = new Ray(currentWeaponDescription.weaponGroupRoot.position, currentWeaponDescription.weaponGroupRoot.forward);
					RaycastHit hit;
					if (Physics.Raycast (ray, out hit, currentWeaponDescription.range)) {
					    // Any hit on a different GameObject blocks firing, including a child
					    // collider of the target; a miss within range still allows it.
					    if (hit.collider.gameObject != combatTarget.gameObject) {
						    canshoot = false;
						}
					}

					if (canshoot) {
						BroadcastMessage ("OnSetTarget", combatTarget);
						BroadcastMessage ("Fire");
					}
				}
			}
		}
	}

	void OnKill () {
		Destroy (this);
	}
}
