/*
 * Shakes the camera once, when the object starts, with strength that falls off linearly with the
 * camera's distance. A radius of zero or less shakes at full magnitude regardless of distance.
 */
using UnityEngine;

public class LocalScreenShake : MonoBehaviour 
{
	public float magnitude = 0.5f;
	public float radius = 10f;
	
	private Transform target;
	
	void Start()
	{
		if (target == null)
			target = FindObjectOfType<Camera>().transform;
		
		if (radius <=0)
			DoShake(magnitude);
		else
		{
			float distance = (target.position - transform.position).magnitude;
			
			if (distance <= radius)
			{
				// For example, with radius 10, distance 4 and magnitude 0.5, power is (10 - 4) /
				// 10 * 0.5 = 0.3.
				float power = (radius - distance) / radius * magnitude;
			
				DoShake(power);
			}
		}
	}

	void DoShake(float magnitude)
	{
		// The parameter shadows the magnitude field, and the main camera's FlightCamera gets the
		// shake, not target.
		Camera.main.GetComponentInParent<FlightCamera>().Shake(0.5f, magnitude);
	}
}
