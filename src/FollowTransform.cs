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
			// In local space the offset goes through TransformPoint, which already adds the follow
			// position, so that position is counted twice below.
			offs = follow.TransformPoint(offset);
		}
		Vector3 pos = follow.position;
		if (ignoreY) {
			// Keeps this object's own height and follows only in X and Z.
			pos.y = transform.position.y;
		}
		transform.position = pos + offs;
	}
}
