/*
 * Lets one player pick an aircraft from the available prefabs and shows its stats and bars. It
 * then stores the choice and either hands back to a parent menu or starts the launch. Awake
 * resolves the player number and sets the starting index from the saved loadout name. SelectChoice
 * refreshes labels, bars and team skins each time the selection moves. Finish saves the chosen
 * prefab name, and the submitted flag blocks repeat calls until it is reset.
 */
using UnityEngine;

public class FighterChooser : Chooser
{
    public FlightController controls;
    public TextMesh label_stats;
    public TextMesh label_chassisStats;

    public Transform bar_durability;
    public Transform bar_speed;
    public Transform bar_maneuver;
    public Transform bar_acceleration;
    
    public GUISlotAssigner slotAssigner;                    // LT: This should be on a callback event
    public Transform instructions;
    public Transform parentMenu;                                    // NOTE LT: Will be null unless editor sticks it in

    private bool submitted;

    void Awake()
    {
        base.Awake();

        // Without a FlightController the number comes from the menu player; zero or negative
        // results fall back to player 1.
        if (controls != null)
            playerNumber = controls.playerNumber;
        else
        {
            playerNumber = HackMenuPlayer.GetPlayerNumber(transform);

            if (playerNumber <= 0)
            {
                Debug.LogError("No controls or hackmenuplayer on chooser! Defaulting to player 1 : " + gameObject.name);
                playerNumber = 1;
            }
        }

        choicePrefabs = GameSettings.Instance.GetAvailableAeros();

        // Get currently loaded fighter
        PlayerOptions playerSettings = GameSettings.GetSettings(playerNumber);
        // FindIndex gives -1 when the saved name matches no prefab; the clamp below turns that
        // into 0, the first aircraft.
        currentIndex = choicePrefabs.FindIndex(x => x.name == playerSettings.CurrentLoadoutName);
        Debug.LogFormat("FighterChooser: player {0} chooding loadout {1} index {2}", playerNumber, playerSettings.CurrentLoadoutName, currentIndex);
        
        currentIndex = Mathf.Clamp(currentIndex, 0, choicePrefabs.Count - 1);
    }

    void OnEnable()
    {
        if (instructions != null)
            instructions.gameObject.SetActive(true);

        // Pausing stays off while the chooser is shown; Finish turns it back on.
        GameSettings.Instance.hackCanPause = false;
	}

    void OnDisable()
    {
        if (instructions != null)
            instructions.gameObject.SetActive(false);
    }

    public void Finish()
    {
        // The submitted flag turns a second Finish call into a no-op until it is cleared below or
        // in doLaunch.
        if (submitted)
            return;

        submitted = true;
        GameSettings.Instance.hackCanPause = true;

        // Set the load fighter here.. then call back to the parent?
        string currentFighterName = choicePrefabs[currentIndex].name;

        PlayerOptions playerSettings = GameSettings.GetSettings(playerNumber);
        playerSettings.CurrentLoadoutName = currentFighterName;
        playerSettings.Save(playerNumber);

        // With a parent menu the choice is only saved and handed back, so the flag is cleared at
        // once to allow later edits; otherwise the launch runs.
        if (parentMenu!=null)
        {
            submitted = false;                  // allow submitting again in Code Menu mode
            parentMenu.gameObject.SendMessage("OnLoadoutEnd");
        }
        else
        {
            BeginLaunchAnimation();
        }
    }


    /// <summary>
    /// Submit only advances the menu to the next chooser; saving happens in Finish, which Cancel
    /// calls.
    /// </summary>
    public override void Submit()
    {
        menuList.NextChooser(1);
    }

    public override void Cancel()
    {
        Finish();
    }

    public override void SelectChoice(int index)
    {
        // After Finish the selection is locked so the shown aircraft cannot drift from the saved
        // one.
        if (submitted)
            return;

        base.SelectChoice(index);

        GameObject prefab = choicePrefabs[index];

        // Update data
        if (prefab != null)
        {
            Fighter fighterData = prefab.GetComponent<Fighter>();
            LoadoutChassis chassisData = prefab.GetComponent<LoadoutChassis>();

            // Both stat texts come from components on the prefab asset itself, not from a spawned
            // aircraft.
            label_stats.text = fighterData.GetStats();
            label_chassisStats.text = chassisData.GetStats();

            AeroData upgradedAero = fighterData.GetUpgradedData();

            // Update stat bars
            float hitpointsBest = 50.0f;
            float hitpointsWorst = 350.0f;
            float maxThrustBest = 5000.0f;
            float maxThrustWorst = 13000.0f;
            float maneuverBest = 20.0f;
            float maneuverWorst = 70.0f;
            float throttleBest = 0.05f;
            float throttleWorst = 0.6f;

            // InverseLerp maps each stat into 0 to 1 and clamps: with 50 and 350, 200 hit points
            // gives (200 - 50) / 300 = 0.5, and anything at or below 50 gives 0.
            Telemetry.UpdateBar(bar_durability, Mathf.InverseLerp(hitpointsBest, hitpointsWorst, upgradedAero.hitPoints));
            Telemetry.UpdateBar(bar_speed, Mathf.InverseLerp(maxThrustBest, maxThrustWorst, upgradedAero.maxThrust));
            Telemetry.UpdateBar(bar_maneuver, Mathf.InverseLerp(maneuverBest, maneuverWorst, upgradedAero.yprSpeed.x));
            Telemetry.UpdateBar(bar_acceleration, Mathf.InverseLerp(throttleBest, throttleWorst, upgradedAero.throttleChangeSpeed));

            // Every component under the parent, this one included, receives OnFighterChanged with
            // the selected prefab.
            transform.parent.BroadcastMessage("OnFighterChanged", prefab);

            // Update the team materials in the GUI to match the current team.
            TeamSettings.UpdateAllTeamSkinsInGUI();
        }
        else
        {
            Debug.LogError("Tried to select a null prefab on chooser " + gameObject.name);
        }
    }

    private void BeginLaunchAnimation()
    {
        transform.parent.BroadcastMessage("OnLaunch");

        if (Jukebox.Instance.isPlayingGameMusic == false)
            Jukebox.Instance.FadeOutMusic();

        doLaunch();
    }

    private void doLaunch()
    {
        // The preview is looked up by the current index as a child name, so pivot children must be
        // named 0, 1, 2 and so on.
        Transform fighterVisual = pivot.Find(currentIndex.ToString());
        iTween.Stop(fighterVisual.gameObject);
        fighterVisual.Translate(fighterVisual.transform.up * -1.5f, Space.World); // This animation should be part of the launch sequence

        // Uses the chooser's playerNumber, which Awake sets from controls or the menu player.
        PlayerOptions playerSettings = GameSettings.GetSettings(playerNumber);
        // Finish saved CurrentLoadoutName to these settings before this runs.
        Loadout loadout = playerSettings.GetCurrentLoadout();

        // Handles all spawning and stuff
        Director.Instance.OnLaunchPlayer(controls != null ? controls : Director.Instance.playerControls[playerNumber - 1], loadout, null);

        // Deactivating the parent hides the whole menu, this chooser included, which also triggers
        // OnDisable.
        transform.parent.gameObject.SetActive(false);
		
		// Reset so we can press it again after a lose/win
		submitted = false;
    }

    public void UpdateCurrentFighterSkin(Material skinMaterial, Material decalMaterial)
    {
        if (currentVisual != null)
        {
            TeamSettings.Instance.SetSkin(currentVisual.gameObject, skinMaterial, decalMaterial);
        }
    }

    /// <summary>
    /// Returns the new graphics object, or null when either argument is missing.
    /// </summary>
    public static GameObject CreateAeroPrefabVisual(GameObject fighterPrefab, Transform fighterGraphics, GameObject skinPrefab = null)
    {
        if (fighterGraphics == null)
        {
            Debug.LogError("Tried to create aero prefab visual with null fighterGraphics: " + (fighterPrefab != null ? fighterPrefab.name : "null"));
            return null;
        }

        // Old children are removed before the prefab null check, so a null prefab still leaves the
        // holder empty; Unity destroys them at frame end, which keeps this loop valid.
        foreach (Transform oldGraphics in fighterGraphics)
        {
            Destroy(oldGraphics.gameObject);
        }

        if (fighterPrefab == null)
        {
            Debug.LogError("Tried to create a prefab for a null fighter visual!");
            return null;
        }

        Transform newGraphics = PrefabUtils.GetGraphicsRoot(fighterPrefab, "graphics");
        GameObject visual = GameObject.Instantiate(newGraphics.gameObject, fighterGraphics.position, fighterGraphics.rotation);
        visual.name = "graphics";
        PrefabUtils.PrepareVisualPrefab(visual);
        visual.transform.parent = fighterGraphics;
        visual.transform.localScale = Vector3.one;

        // A given skin prefab wins; otherwise the team 1 material is applied to the whole holder.
        if (skinPrefab!=null) {
            TeamSettings.Instance.SetSkin(fighterGraphics.gameObject, skinPrefab);
        } else {
            TeamSettings.Instance.SetTeamMaterial(fighterGraphics.gameObject, 1);
        }

        Renderer renderer = fighterGraphics.GetComponent<Renderer>();

        if (renderer != null)
        {
            float constantRotationSpeed = 1.5f;
        }

        return visual;
    }
}
