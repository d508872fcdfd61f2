/*
 * Keeps this object over a point offset from its parent, projected into the camera's viewport each
 * frame after other updates. Start takes the starting local position as the offset, falls back to
 * the main camera and saves each child's local position. AttachTo reparents the object and
 * replaces the offset. LateUpdate writes the viewport coordinates straight into the world position
 * and places the children at their saved offsets from it.
 */
using UnityEngine;

public class GUIWorldToScreen : MonoBehaviour
{
    public Camera cam;
    public bool clampToEdge;

    Vector3 worldPosition;
    Vector3 offset;
    Vector3[] childOffsets;

    void Start()
    {
        worldPosition = transform.position;
        offset = transform.localPosition;
        if (cam == null)
        {
            cam = Camera.main;
        }

        if (transform.childCount > 0)
        {
            childOffsets = new Vector3[transform.childCount];
            for (int i = 0; i < transform.childCount; i++)
            {
                childOffsets[i] = transform.GetChild(i).localPosition;
            }
        }
    }

    public void AttachTo(Transform newParent, Vector3 newOffset)
    {
        transform.parent = newParent;
        offset = newOffset;
    }

    void LateUpdate()
    {

        if (transform.parent != null)
        {
            Vector3 screenPos;

            // A negative dot product between this vector and the camera's forward means the parent
            // is behind the camera.
            Vector3 delta = transform.parent.position - cam.transform.position;
            screenPos = cam.WorldToViewportPoint(transform.parent.position + offset);
            if (clampToEdge)
            {
                // Behind the camera, the point is pushed to the right edge if x exceeds y,
                // otherwise to the top edge, and then clamped.
                if (Vector3.Dot(cam.transform.forward, delta) < 0)
                {
                    if (screenPos.x > screenPos.y)
                    {
                        screenPos.x = 1;
                    }
                    else
                    {
                        screenPos.y = 1;
                    }
                }
                screenPos.x = Mathf.Clamp(screenPos.x, 0, 1);
                screenPos.y = Mathf.Clamp(screenPos.y, 0, 1);
            }
            else if (screenPos.z <= 0)
            {
                // Without clamping, a point behind the camera is moved far outside the 0..1
                // viewport range so it is off screen.
                screenPos.x = 9999.9f;
                screenPos.y = 9999.9f;
            }

            transform.position = screenPos;

            if (transform.childCount > 0)
            {
                for (int i = 0; i < childOffsets.Length; i++)
                {
                    transform.GetChild(i).position = screenPos + childOffsets[i];
                }
            }
        }
    }
}
