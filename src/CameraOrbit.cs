/*
 * Orbits the camera around target unless reduceCameraMotion is set: the yaw advances at a rate
 * scaled by distance, the pitch drifts down until clamped, and the camera sits distance units back
 * along the resulting rotation. Start seeds both angles from the current orientation.
 */
using UnityEngine;

[AddComponentMenu("Camera-Control/Camera Orbit")]
public class CameraOrbit : MonoBehaviour
{


    public Transform target;
    public float distance = 5;
    public float xSpeed = 120;
    public float ySpeed = 120;

    public float yMinLimit = -20;
    public float yMaxLimit = 80;

    public float distanceMin = .5f;
    public float distanceMax = 15;

    private float x = 0;
    private float y = 0;

	// Use this for initialization
	public void Start () {
        Vector3 angles = transform.eulerAngles;
        x = angles.y;
        y = angles.x;

		if(GetComponent<Rigidbody>())
			GetComponent<Rigidbody>().freezeRotation = true;
	}

    void LateUpdate()
    {
        if (target && !GameSettings.options.reduceCameraMotion)
        {
            // With xSpeed 120, distance 5 and a 0.02 second frame, the yaw grows 0.24 degrees.
            x += xSpeed * Time.deltaTime * distance * 0.02f;
            y -= ySpeed * Time.deltaTime * 0.02f;

            y = ClampAngle(y, yMinLimit, yMaxLimit);

            Quaternion rotation = Quaternion.Euler(y, x, 0);

            Vector3 rayP = new Vector3(0.0f, 0.0f, -distance);
            Vector3 position = rotation * rayP + target.position;

            transform.rotation = rotation;
            transform.position = position;
        }
    }

    public static float ClampAngle(float angle, float min, float max)
    {
        // Wraps only once, then clamps: -370 becomes -10 and stays within -20 to 80.
        if (angle < -360)
            angle += 360;
        if (angle > 360)
            angle -= 360;
        return Mathf.Clamp(angle, min, max);
    }
}
