using UnityEngine;
using System;

/// <summary>
/// Moves the mecha boss: Launch lights the jump jets and lifts it by launchHeight at launchSpeed,
/// then raises OnLaunchComplete. Disabling it stops the lift.
/// </summary>
public class MechaMover : MonoBehaviour
{
	public float launchHeight = 100f;
	public float launchSpeed = 20f;
	public GameObject[] jumpJets;

	public event Action OnLaunchComplete;

	bool launching;
	float launchTargetY;

	public void Launch()
	{
		ToggleJumpJets(true);
		launchTargetY = transform.position.y + launchHeight;
		launching = true;
	}

	public void ToggleJumpJets(bool on)
	{
		foreach (var jet in jumpJets)
		{
			jet.SetActive(on);
		}
	}

	void Update()
	{
		if (!launching)
		{
			return;
		}

		Vector3 position = transform.position;
		position.y = Mathf.Min(position.y + launchSpeed * Time.deltaTime, launchTargetY);
		transform.position = position;

		if (position.y >= launchTargetY)
		{
			launching = false;
			if (OnLaunchComplete != null)
			{
				OnLaunchComplete();
			}
		}
	}
}
