using UnityEngine;

public class DebugInputCircle : MonoBehaviour {

	public Vector2 inputVector;

	public float extents = 0.5f;

	private Transform dot;
	
	// Use this for initialization
	void Start () {
		dot = transform.GetChild(0);
	}
	
	// Update is called once per frame
	void Update () {
		// A unit-length input puts the dot at extents from the centre, 0.5 units by default.
		dot.localPosition = inputVector * extents;
	}
}
