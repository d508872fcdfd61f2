using UnityEngine;

// manages the behavior of countermeasures (launched pods which draw incoming missiles away from fighter)
public class Countermeasure : MonoBehaviour {

	public Fighter owner;
	public float effectTime = 1.0f;
	public int missilesDistracted = 1;

	private float launchTime;

	void Start() {
		var bullet = GetComponent<Bullet>();
		// Owner comes from the firing Bullet, so the countermeasure must be spawned as a bullet
		// with a Fighter owner.
		owner = bullet.owner.GetComponent<Fighter>();
		launchTime = Time.time;
	}

	void FixedUpdate () {
		if (Time.fixedTime - launchTime < effectTime) {
			for (int i = 0; i < missilesDistracted; i++) {
				// Each loop redirects the first incoming missile; it never reaches later entries
				// in the list.
				if (owner.incomingMissiles.Count > 0) {
					owner.incomingMissiles[0].SendMessage("OnSwitchTarget", transform);
				}
			}
		}
	}
}
