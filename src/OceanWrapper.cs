/*
 * Each frame, moves every child that trails the puppet by more than boundsZ on the Z axis to a
 * point ahead of it; nothing happens while there is no puppet.
 */
using UnityEngine;

#pragma warning disable
public class OceanWrapper : MonoBehaviour {
    public Transform puppet;
    public float boundsZ;
    public Bounds bounds;

    void Update() {

        if (puppet == null) {
            return;
        }

        for(int i = 0; i < transform.childCount; ++i) {
            var child = transform.GetChild(i);

            var diff = puppet.position - child.position;
            if (diff.z > boundsZ) {
                var newPos = child.position;
                // The child lands 2×boundsZ ahead of the puppet: with the puppet at 500, boundsZ
                // 100 and a child at 350, the child moves to 700.
                newPos.z += diff.z + boundsZ * 2;
                child.position = newPos;
            }
        }
    }

}
