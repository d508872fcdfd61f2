/*
 * Moves four reticle parts outward from the centre in proportion to expansion. The parts lie on
 * the axes, or on the diagonals when diagonals is set.
 */
using UnityEngine;

public class ExpandingReticle : MonoBehaviour {
	public Transform[] parts = new Transform[4];
	public float expansion;
	public float expansionMax = 0.1f;
	public bool diagonals;
	
	float ratio = 1f;
	
	void Awake() {
		ratio = 1f;
	}
	
	void Update () {
		// Clamping to the range 0 to 1 keeps the spread at or below expansionMax on each axis. For
		// example, expansionMax 0.1 and expansion 0.5 put part 0 at (0, 0.05, 0) in axis mode.
		expansion = Mathf.Clamp(expansion, 0f, 1f);
		// In diagonal mode the parts are, in order, top-left, top-right, bottom-right and
		// bottom-left. In axis mode they are top, right, bottom and left.
		if (diagonals) {
			parts[0].localPosition = new Vector3(-expansionMax*ratio, expansionMax, 0) * expansion;
			parts[1].localPosition = new Vector3(expansionMax*ratio, expansionMax, 0) * expansion;
			parts[2].localPosition = new Vector3(expansionMax*ratio, -expansionMax, 0) * expansion;
			parts[3].localPosition = new Vector3(-expansionMax*ratio, -expansionMax, 0) * expansion;
		} else {
			parts[0].localPosition = new Vector3(0, expansionMax, 0) * expansion;
			parts[1].localPosition = new Vector3(expansionMax*ratio, 0, 0) * expansion;
			parts[2].localPosition = new Vector3(0, -expansionMax, 0) * expansion;
			parts[3].localPosition = new Vector3(-expansionMax*ratio, 0, 0) * expansion;
		}
	}
}
