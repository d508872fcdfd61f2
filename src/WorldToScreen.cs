using UnityEngine;

/// <summary>
/// Keeps a UI element on a canvas over a point in the world: worldParent's position plus the
/// offset when it has one, else worldPosition as last set.
/// </summary>
public class WorldToScreen : MonoBehaviour
{
    public RectTransform activeCanvas;
    public Camera activeCamera;
    public Transform worldParent;
    public Vector3 worldPosition;

    Vector3 offset;

    /// <summary>
    /// Follows the target without reparenting, so the element stays on its canvas.
    /// </summary>
    public void AttachTo(Transform target, Vector3 newOffset)
    {
        worldParent = target;
        offset = newOffset;
    }

    void LateUpdate()
    {
        if (worldParent != null)
        {
            worldPosition = worldParent.position + offset;
        }

        // Viewport coordinates run from 0 to 1 across the camera's view; z is negative behind it.
        Vector3 viewport = activeCamera.WorldToViewportPoint(worldPosition);
        if (viewport.z <= 0)
        {
            // A point behind the camera would show mirrored, so the element is moved off the canvas.
            viewport.x = -1;
            viewport.y = -1;
        }

        Rect rect = activeCanvas.rect;
        Vector3 local = new Vector3(rect.x + viewport.x * rect.width, rect.y + viewport.y * rect.height, 0);
        transform.position = activeCanvas.TransformPoint(local);
    }
}
