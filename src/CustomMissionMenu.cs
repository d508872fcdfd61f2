/*
 * Awake lists the names of the mod missions as text rows in missionList. Each frame, template
 * shows the name and description of the mission at the controller's highlight. Controller index 0
 * matches no mission, and indexes from 1 up map to modMissions shifted down by one. Starting a
 * mission stores it in GameSettings.customMission and begins CustomMission mode through titleMenu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CustomMissionMenu : MonoBehaviour
{
	public GUITemplate template;
	public MenuController controller;
	public GUITemplateList missionList;
	public TitleMenu titleMenu;

	public void UpdateWidgets()
	{
	}

	void Awake()
	{
		UpdateWidgets();
		var missions = GameSettings.Instance.modMissions;
		var list = new List<Hashtable>();
		for (int i = 0; i < missions.Count; i++)
		{
			var hash = new Hashtable { { "Text", missions[i].name } };
			list.Add(hash);
		}
		missionList.OnUpdateGUI(list);
	}

	void Update()
	{
		UpdateCurrentMission();
	}

	void UpdateCurrentMission()
	{
		var currentMission = GetCurrentMission();
		Hashtable missionData;
		if (currentMission == null)
		{
			// Index 0 has no mission, so both fields are blanked.
			missionData = new Hashtable { { "Name", string.Empty }, { "Description", string.Empty } };
		}
		else
		{
			missionData = new Hashtable { { "Name", currentMission.name }, { "Description", currentMission.description } };
		}

		template.OnUpdateGUI(missionData);
	}

	MissionData GetCurrentMission()
	{
		// CurrentIndex 3 gives modMissions[2]; CurrentIndex 0 gives null.
		int index = controller.CurrentIndex - 1;
		if (index >= 0)
		{
			return GameSettings.Instance.modMissions[index];
		}
		return null;
	}

	public void OnButtonClicked(MenuButtonEvent buttonEvent)
	{
		// buttonNumber is the controller's index, shifted by one as in GetCurrentMission.
		GameSettings.Instance.customMission = GameSettings.Instance.modMissions[buttonEvent.buttonNumber - 1];
		titleMenu.BeginGame(GameMode.CustomMission.ToString());
	}

	public void OnLoadCurrentMission()
	{
		// With the highlight at index 0, this stores null as the custom mission before starting.
		GameSettings.Instance.customMission = GetCurrentMission();
		titleMenu.BeginGame(GameMode.CustomMission.ToString());
	}
}
