using UnityEngine;

public class FollowTransform : MonoBehaviour {
	public Transform follow;
	public Vector3 offset;
	public bool localSpace;
	public bool ignoreY;
	
	void LateUpdate() {
		if (follow == null) {
			return;
		}
		Vector3 offs = offset;
		if (localSpace) {
			// In local space the offset goes through TransformVector, which rotates and scales it
			// without adding the follow position; that position is added below.
			offs = follow.TransformVector(offset);
		}
		Vector3 pos = follow.position;
		if (ignoreY) {
			// Keeps this object's own height and follows only in X and Z.
			pos.y = transform.position.y;
		}
		transform.position = pos + offs;
	}
}
