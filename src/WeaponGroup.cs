/*
 * Sends Fire to each direct child, unless chainFire is set, in which case Fire does nothing.
 */
using UnityEngine;

public class WeaponGroup : MonoBehaviour
{
	public bool chainFire;

	public float chainFireDelay = 0.1f;

	public void Fire()
	{
		if(chainFire)
		{
			return;
		}

		for(int i = 0; i < transform.childCount; i++)
		{
			transform.GetChild(i).SendMessage("Fire");
		}
	}
}
