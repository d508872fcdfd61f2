/*
 * Chooses the EnvironmentSettings for the attached EnvironmentSetup in Awake. Custom missions and
 * free flight use the mission's environment or the custom environment. Other modes match the
 * current island's level name against sceneNames.
 */
using UnityEngine;

[RequireComponent(typeof(EnvironmentSetup))]
public class EnvironmentSettingsOverride : MonoBehaviour {

    public string[] sceneNames;
    public EnvironmentSettings[] settings;

    void Awake() {
		Override();
    }

	public void Override() {
		EnvironmentSetup setup = GetComponent<EnvironmentSetup>();

        if (GameSettings.gameMode == GameMode.CustomMission || GameSettings.gameMode == GameMode.Freeflight) {
			// When a custom mission exists, its environment is used, and customEnvironment is not
			// checked even if the mission has none.
			if (GameSettings.Instance.customMission != null) {	
				var customEnvironment = GameSettings.Instance.customMission.GetEnvironment();
				if (customEnvironment != null) {
					setup.settings = customEnvironment;
				}
			} else if (GameSettings.Instance.customEnvironment != null) {
				setup.settings = GameSettings.Instance.customEnvironment;
			}
		} else {
	        EnvironmentSettings defaultEnv = GetDefaultModeEnvironment();
	        if (defaultEnv != null) {
				setup.settings = defaultEnv;
	        }
		}
	}
 
    /// <summary>
    /// sceneNames and settings are parallel arrays. The first name that appears anywhere in the
    /// level name wins. Null means no match, and the setup keeps its settings.
    /// </summary>
    public EnvironmentSettings GetDefaultModeEnvironment() {
        PlayerProgress pp = GameSettings.GetProgress(1);
        string levelName = GameSettings.GetLevelForIslandNum(pp.GetIslandNum());

        for (int i = 0; i < sceneNames.Length; i++) {
            if (levelName.Contains(sceneNames[i])) {
                return settings[i];
            }
        }
        return null;
    }
}
