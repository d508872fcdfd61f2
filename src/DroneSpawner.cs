/*
 * Spawns an escort drone from a projectile. The projectile needs a Bullet component. After delay
 * seconds of fixed time, a fighter is built from droneDescription at the projectile's position,
 * rotation and velocity. The fighter joins the bullet's team and is set to follow and protect the
 * bullet's owner.
 */
using UnityEngine;

public class DroneSpawner : MonoBehaviour {

	public EnemyDescription droneDescription;
	public GameObject effectPrefab;
	public float delay = 1f;
	
	float launchTime;
	Bullet bullet;
	Transform owner;
	
	void Start () {
		launchTime = Time.fixedTime;
		bullet = GetComponent<Bullet>();
		owner = bullet.owner.transform;
	}
	
	void FixedUpdate () {
		if (Time.fixedTime - launchTime >= delay) {
			OnActivate();
		}
	}
	
	void OnActivate() { 
		// Disabling the component stops FixedUpdate, so OnActivate runs once.
		enabled = false;
		if (owner == null) {
			// If the owner has been destroyed, the projectile is removed and no drone is spawned.
			Destroy(gameObject);
			return;
		}
		Fighter f = AirbaseSpawner.SpawnFighter(droneDescription, transform.position, transform.rotation, bullet.team);
		f.GetComponent<Rigidbody>().velocity = GetComponent<Rigidbody>().velocity;
		// Kills made by the drone are credited to the owner.
		f.killerOverride = owner.gameObject;
		
		AIFlyer aif = f.GetComponentInChildren<AIFlyer>();
		aif.mission = AIMission.Escort;
		aif.behaviour = AIBehaviour.Follow;
		aif.protectTarget = owner;
		
		GameObject effect = Instantiate(effectPrefab, transform.position, transform.rotation);
		Destroy(gameObject);
	}
}
