using UnityEngine;

public class DebugInputRotator : MonoBehaviour {

	private Rewired.Player player;

	// Use this for initialization
	void Start () {
		player = Rewired.ReInput.players.GetPlayer(0);
	}
	
	// Update is called once per frame
	void Update () {
		// Mirrors the six-axis orientation of the first Rewired player.
		transform.rotation = InputHelper.GetSixAxisRotation(player, 1);
	}
}
