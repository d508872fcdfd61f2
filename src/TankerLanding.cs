using UnityEngine;

/// <summary>
/// Empty component with no behaviour yet; adding it to an object changes nothing.
/// </summary>
public class TankerLanding : MonoBehaviour {
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
