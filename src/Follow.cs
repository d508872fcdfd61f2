using UnityEngine;

public class Follow : MonoBehaviour {
	public Transform target;
	
	// Update is called once per frame
	void Update () {
		// Copies position only, with no null check on target.
		transform.position = target.position;
	}
}
