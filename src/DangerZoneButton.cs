/*
 * Each frame, the attached Button and Toggle are made interactable only while a six-axis
 * controller is detected, on player one alone when requirePlayerOneOnly is set, otherwise on any
 * player. The toggle then mirrors GameSettings.options: sixAxis when optionName is empty,
 * otherwise the property with that name.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DangerZoneButton : MonoBehaviour
{

	public bool requirePlayerOneOnly;
	public string optionName = string.Empty;

	Button button;
	Toggle toggle;

	void Awake()
	{
		button = GetComponent<Button>();
		toggle = GetComponent<Toggle>();
	}

	// Update is called once per frame
	void Update()
	{
		bool controllerDetected = false;
		if (requirePlayerOneOnly)
		{
			controllerDetected = InputHelper.IsSixAxisControllerPresent(Rewired.ReInput.players.GetPlayer(0));
		}
		else
		{
			controllerDetected = InputHelper.IsSixAxisControllerPresent();
		}

		if (button != null)
		{
			button.interactable = controllerDetected;
		}

		if (toggle != null)
		{
			toggle.interactable = controllerDetected;
			if (!controllerDetected)
			{
				// Without a controller the toggle is forced off on every frame.
				toggle.isOn = false;
			}
			else
			{
				if (string.IsNullOrEmpty(optionName))
				{
					toggle.isOn = GameSettings.options.sixAxis;
				}
				else
				{
					// The named property is read by reflection and must be a bool; any failure
					// logs an error on every frame and leaves the toggle as it was.
					try
					{
						toggle.isOn = (bool)Utils.GetPropertyValue(GameSettings.options, optionName);
					}
					catch (Exception e)
					{
						Debug.LogErrorFormat("Invalid option name {0}, error: {1}", optionName, e.Message);
					}

				}
			}
		}
	}
}
