/*
 * Lists every environment as a menu button and records the one the player clicks as the custom
 * environment in game settings. Awake gathers built-in and mod environments, builds one button per
 * entry and focuses the first. A click's button number is then used as an index into that same
 * list.
 */
using Environments;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EnvironmentMenu : MonoBehaviour
{
    public MenuController controller;

    public GUITemplateList buttonList;

    List<EnvironmentSettings> environments;

    void Awake()
    {
        environments = GetAllEnvironments();

        var hashList = new List<System.Collections.Hashtable>();
        for (int i = 0; i < environments.Count; i++)
        {
            var item = new System.Collections.Hashtable
            {
                { "Text", environments[i].name }
            };
            hashList.Add(item);
        }

        buttonList.OnUpdateGUI(hashList);

        controller.currentControl = buttonList.GetButtonAt(0).transform;
    }

    public void OnButtonClicked(MenuButtonEvent buttonEvent)
    {
        // buttonNumber indexes the list built in Awake, so buttons and entries must stay in the
        // same order.
        var selectedEnvironment = environments[buttonEvent.buttonNumber];
        GameSettings.Instance.customEnvironment = selectedEnvironment;
    }

    public List<EnvironmentSettings> GetAllEnvironments()
    {
        List<string> environmentPaths = new List<string>();
        environmentPaths.AddRange(ModLoader.GetEnvironmentPaths(ModLoader.modRootDir));

        if (SteamManager.Initialized)
            environmentPaths.AddRange(ModLoader.GetEnvironmentPaths(ModLoader.SteamModRootDir));

        List<EnvironmentSettings> environmentList = new List<EnvironmentSettings>();
        // Built-ins from the "Environments" resource folder come first, then local mod folders,
        // then Steam mod folders; paths whose Load returns null are skipped.
        environmentList.AddRange(GameResources.LoadAll<EnvironmentSettings>("Environments"));

        foreach (var environmentPath in environmentPaths)
        {
            var environment = EnvironmentSettings.Load(null, environmentPath + "/");
            if (environment != null)
            {
                environmentList.Add(environment);
            }
        }

        return environmentList;
    }
}
