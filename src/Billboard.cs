/*
 * Turns the object to match the main camera's rotation while it is visible. If it has no Renderer
 * of its own, its child renderers are collected once in Start and any one of them being visible
 * counts.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
    private Renderer[] childRenderers;

    private void Start()
    {
        if(GetComponent<Renderer>() == null)
        { 
            childRenderers = GetComponentsInChildren<Renderer>();
        }
    }

    public bool IsVisible
    {
        get {
            if (GetComponent<Renderer>() != null)
            {
                return GetComponent<Renderer>().isVisible;
            }
            else
            {
                foreach (Renderer r in childRenderers)
                {
                    if (r.isVisible)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }

    private void LateUpdate()
    {
		if (IsVisible) {
			// Copying the camera's rotation keeps the object parallel to the view plane rather
			// than aimed at the camera.
			transform.rotation = Camera.main.transform.rotation;
		}
    }
}
