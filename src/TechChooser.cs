/*
 * Tech-research screen built on Chooser. On focus it rebuilds parallel lists of researchable Tech
 * entries and their prefabs from the player's permanent data, then lets the base class build
 * visuals. SelectChoice fills the stats labels for the highlighted prefab. Submit records the
 * chosen tech and any AircraftItem, plays the unlock sound, saves, and notifies the Director.
 * Pausing is switched off while the component is enabled.
 */
using UnityEngine;
using System.Collections.Generic;

public class TechChooser : Chooser {
    public TextMesh label_techlevel;
    public TextMesh label_stats;
    public TextMesh label_research;
    public AudioClip unlockSound;
    public int levelsGained;
    List<Tech> choiceTechs;

    public TechChooser() {

    }

    public override void OnGUIFocus() {
        // Enabled here so OnEnable turns pausing off while the chooser has focus.
        enabled = true;
        UpdateLevelsGained();
        UpdateUnlockVisuals();
        base.OnGUIFocus();
    }

    private void OnEnable() {
        GameSettings.Instance.hackCanPause = false;
    }

    private void OnDisable() {
        GameSettings.Instance.hackCanPause = true;
    }

    public override void Submit() {
        PlayerPermanentProgress progress = GameSettings.Instance.PlayerPermanentData;
        PlayerProgress currentProgress = GameSettings.GetProgress(1);

        // choicePrefabs and choiceTechs are filled together in UpdateUnlockVisuals, so the same
        // index refers to the same tech.
        GameObject choice = choicePrefabs[currentIndex];
        Tech techChoice = choiceTechs[currentIndex];
        Debug.Log("submitting tech choice: " + techChoice.name);

        progress.AddTech(techChoice);
        progress.Init();

        //adding to it now.
        AircraftItem aircraftItem = choice.GetComponent<AircraftItem>();
        // Item prefabs are added to permanent progress, and their name is also recorded in the
        // unlocked weapons of progress slot 1.
        if (aircraftItem != null) {
            progress.AddItem(aircraftItem);
            currentProgress.unlockedWeaponNames.Add(choice.name);
        }

        GUIAudio.Play(GUIAudioKey.Unlock);
        // Saved after both the tech and the item have been added.
        progress.Save();

        //let the director know and update the tech levels on the screen.
        Director.Instance.OnTechChosen();
        // levelsGained is not changed here; this only redraws the label with its current value.
        UpdateLevelsGained();
    }

    public override void SelectChoice(int index) {
        base.SelectChoice(index);
        GameObject choice = choicePrefabs[index];
        if (choice == null) {
            Debug.LogError("Null prefab in the workshop.");
            return;
        }

        // For weapons, component checks run on the bullet prefab, but the AircraftItem is still
        // read from the weapon itself.
        Weapon weapon = choice.GetComponent<Weapon>();
        if (weapon != null) {
            choice = weapon.bulletPrefab;
        }

        Bullet bulletComponent = choice.GetComponent<Bullet>();
        GuidedMissile guidedComponent = choice.GetComponent<GuidedMissile>();
        Fighter fighterComponent = choice.GetComponent<Fighter>();

        AircraftItem item = null;
        if (weapon != null) {
            item = weapon.GetComponent<AircraftItem>();
        }
        else {
            item = choice.GetComponent<AircraftItem>();
        }

        string loadoutStats = string.Empty;
        // A missing AircraftItem is logged only for non-fighters; fighters show chassis stats
        // instead.
        if (item != null) {
            loadoutStats = item.GetStats();
        }
        else {
            if (fighterComponent == null)
            {
                Debug.LogError(choice.name + " is in the workshop, but has no AircraftItem component");
            }
        }

        label_loadoutStats.text = loadoutStats;

        //special case for player weapon choices
        if (weapon != null && bulletComponent != null) {
            label_stats.text = weapon.GetStats(-1);
            label_loadoutStats.text += "\n" + weapon.GetGuidanceStats();
        }
        else if (fighterComponent != null) {
            label_stats.text = fighterComponent.GetStats(true);
            label_loadoutStats.text = fighterComponent.GetComponent<LoadoutChassis>().GetStats();
        }
        else {
            label_stats.text = string.Empty;
        }

    }

    void UpdateUnlockVisuals() {
        List<Tech> techList = Tech.GetAllTechs();
        // Prefabs are rebuilt in the same order so indices line up with choiceTechs.
        this.choiceTechs = Tech.GetResearchableTechs(GameSettings.Instance.PlayerPermanentData);
        this.choicePrefabs = new List<GameObject>();
        foreach (Tech tech in choiceTechs) {
            choicePrefabs.Add(tech.prefab);
        }

        SetupVisuals();
    }

    void UpdateLevelsGained() {
        label_research.text = string.Format("{0} ({1})", Localization.Get("research"), levelsGained);
    }
}
