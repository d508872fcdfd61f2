using UnityEngine;

/// <summary>
/// Free-look camera: the mouse turns this object, sideways about the world's up axis and up or
/// down about its own right axis, scaled by the mouse sensitivity option. CinematicCamera turns it
/// on and off.
/// </summary>
public class MouseLook : MonoBehaviour
{
	void Update()
	{
		float sensitivity = (float)GameSettings.options.mouseSensitivity;
		transform.Rotate(0f, Input.GetAxis("mouse x") * sensitivity, 0f, Space.World);
		transform.Rotate(-Input.GetAxis("mouse y") * sensitivity, 0f, 0f, Space.Self);
	}
}
