/*
 * A trigger zone at an airbase where a player on the same team can pay to dock. Entering and
 * leaving the trigger broadcasts messages that show or clear the docking prompt. Interact charges
 * the player and starts the landing sequence. The landing sequence snaps the craft to the landing
 * point and, for the player, calls OnEnterAirbase after 5 seconds. OnEnterAirbase hands the player
 * to the Director and destroys the landed craft. The lander and isLaunching fields stop a second
 * landing, or a landing during a launch.
 */
using UnityEngine;
using System.Collections;

public class DockingArea : MonoBehaviour {
	public BayDoors doors;
	public Transform airbaseParent;
	public Transform spawnPoint;
	public Transform landingPoint;
	public Airfoil lander;
	public string promptText = "rearm";

	public int team;
	public int cost;
	public bool disableLoadout;
	
	bool isLaunching;
	
	void Start() {
		// The team set in the inspector is replaced by the team of the airbase's Destroyable, when
		// it has one.
		DifficultySettings.Instance.ApplyDifficulty(this);

		Destroyable bd = airbaseParent.GetComponent<Destroyable>();
		if (bd != null) {
			team = bd.team;
		}
	}
	
	void OnTriggerEnter(Collider c) {
		if (!enabled)
			return;
		// Only player objects on this area's team get the prompt messages, so enemy craft pass
		// through without reacting.
		if (Director.Instance.IsPlayer(c.gameObject) && c.GetComponent<Destroyable>().team == team) {
			c.BroadcastMessage("OnDockingAreaEnter",this);
		}
	}
	
	void OnTriggerExit(Collider c) {
		if (!enabled)
			return;
		if (Director.Instance.IsPlayer(c.gameObject) && c.GetComponent<Destroyable>().team == team) {
			c.BroadcastMessage("OnDockingAreaExit",this);
		}
	}
	
	bool CanLand(Airfoil air) {
		return air.enabled;
	}
	
	public void Interact(GameObject playerObject) {
		if (!enabled)
			return;
			
		PlayerProgress pp = GameSettings.GetProgress(1);
		// When a craft is already landing or the platform is tilting, OnBeginDocking refuses the
		// landing but still broadcasts OnDockingAreaExit. The player is not charged in that case.
		if (isLaunching || lander != null) {
			// Landing would be refused; go through docking to clear the prompt without charging.
			OnBeginDocking(playerObject);
		} else if (pp.Buy(cost, false)) {
			OnBeginDocking(playerObject);
		} else {			
			playerObject.BroadcastMessage("OnCantAffordDocking",this);
		}
	}
	
	void OnBeginDocking(GameObject other) {
		if (doors != null) {
			doors.open = true;
		}

		// Broadcasting the exit message here clears the docking prompt before the landing starts.
		other.BroadcastMessage("OnDockingAreaExit",this);

		if (isLaunching) {
			Debug.LogWarning("Tried to land while launching!");
			return;
		}
			
		Airfoil craft = other.GetComponent<Airfoil> ();
		Destroyable destroyable = other.GetComponent<Destroyable> ();
		
		// The craft needs an enabled Airfoil and a Destroyable on this area's team. Because lander
		// must be null, only one craft lands at a time.
		if (lander == null && craft != null && destroyable != null && destroyable.team == team && CanLand(craft)) {
			Debug.Log("Engaging landing sequence");
			this.lander = craft;
			
			if (landingPoint != null) {
				lander.transform.position = landingPoint.position;
				lander.transform.rotation = landingPoint.rotation;
			}
			
			lander.gameObject.SendMessage("OnBeginLanding");

			// Only players get OnEnterAirbase; a non-player lander is snapped into place but this
			// method never destroys it.
			if (Director.Instance.IsPlayer(other.gameObject))
				Invoke("OnEnterAirbase", 5f);
		}
	}
	
	IEnumerator OnBeginLaunch() {
		if (doors != null) { 
			doors.open = true;
		}
		// isLaunching stays true only for the length of the tilt animation. Without an Animation
		// component the flag is never set, and only the doors open.
		if (airbaseParent.GetComponent<Animation>() != null) {
			string animName = "airbase_platform_tilt";
			airbaseParent.GetComponent<Animation>().Play(animName);
			airbaseParent.GetComponent<AudioSource>().Play();
			isLaunching = true;
			yield return new WaitForSeconds(airbaseParent.GetComponent<Animation>()[animName].length);
			isLaunching = false;
		}
			
	}
	
	void OnEnterAirbase()
	{
		if (doors != null) { 
			doors.open = false;
		}
		
		if (lander == null)
			return;
			
		Debug.Log("Landing at airbase '" + gameObject.name + "'... " + lander.gameObject.name);
		// Only a craft tagged Player is reported to the Director, together with the spawn point
		// and the disableLoadout flag.
		if (lander.gameObject.CompareTag("Player")) {
			Fighter f = lander.GetComponent<Fighter>();
			Director.Instance.OnPlayerLanded(f, spawnPoint, disableLoadout);
		}
		
		DestroyLander();
	}
	
	/// <summary>
	/// After Destroy, Unity's overloaded null check makes lander compare equal to null, which frees
	/// the area for the next landing.
	/// </summary>
	void DestroyLander() {
	
		if (lander == null)
			return;
			
		Debug.Log("Destroying lander: " + lander.name);
		FlightController fc = lander.transform.GetComponentInChildren<FlightController>();
		// The FlightController is detached from the craft first, so it is not destroyed along with
		// it.
		if (fc != null)
			fc.transform.parent = null;
		
		Destroy(lander.gameObject);
	}
}
