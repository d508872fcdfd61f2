/*
 * Lets the player bound to the sibling FlightController trigger the current docking area with the
 * submit button once per visit; leaving the area clears it and allows interaction again.
 */
using UnityEngine;
using Rewired;

public class InteractController : MonoBehaviour {

	public DockingArea currentInteraction;
	private FlightController flightController;
    bool interactedSinceButtonDown = false;
    Player player;

    public bool CanInteract {
        get {
            return currentInteraction != null &&
                !interactedSinceButtonDown &&
                flightController.puppet != null;
        }
    }

	// Use this for initialization
	void Start () {
		flightController = GetComponent<FlightController>();
	    // playerNumber is 1-based, so player 1 reads Rewired id 0.
	    player = ReInput.players.GetPlayer(flightController.playerNumber - 1);
	}
	
	void OnDockingAreaEnter(DockingArea area) {
		currentInteraction = area;
	}

	void OnDockingAreaExit(DockingArea area) {
        currentInteraction = null;
        interactedSinceButtonDown = false;
	}

	void Update() {
		if (CanInteract && player.GetButtonDown("UISubmit")) {
			currentInteraction.Interact(flightController.puppet.gameObject);
            interactedSinceButtonDown = true;
        }
	}
}
