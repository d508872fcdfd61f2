/*
 * Restores a prefab's saved upgrade level on Start and applies the matching upgrade data once. The
 * key goes through the mod loader's alias lookup before player 1's saved upgrades are read, and a
 * missing entry or unloaded progress gives level 1, the base level. Subclasses supply the data
 * through GetTotalUpgradeLevels, GetUpgradeAt and ApplyUpgrades. Upgrade data and costs both start
 * at level 2, so their index is the level minus 2.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Object = UnityEngine.Object;
using SkyRogueModTool;

public abstract class Upgrader : MonoBehaviour {
    public bool UpgradeComplete { get; private set; }

    public string upgradePrefabKey;
    /// <summary>
    /// One cost per level above the base: entry 0 is the price of reaching level 2.
    /// </summary>
    [EnumList(typeof(UpgradeLevels))]
    public List<int> upgradeCosts;
    public int level = 1;

    /// <summary>
    /// CanUpgrade lets a subclass opt out, which leaves level and UpgradeComplete untouched.
    /// </summary>
    private void Start() {
	    if (CanUpgrade()) {
		    var upgradedLevel = LoadUpgradeLevel();
		    UpgradeToLevel(upgradedLevel);
	    }
    }

    protected virtual bool CanUpgrade() {
	    return true;
    }

    protected int LoadUpgradeLevel() {
        string nameofKey = SkyRogueModLoader.GetAlias(upgradePrefabKey);
        var playerProgress = GameSettings.GetProgress(1);
        Dictionary<string, int> upgrades = playerProgress != null ? playerProgress.upgrades : null;
        // Keys missing from the saved progress, or progress not loaded yet, count as level 1, the base level.
        return upgrades != null && upgrades.ContainsKey(nameofKey) ? upgrades[nameofKey] : 1;
    }

    public int GetUpgradeLevel() => GetUpgradeLevel(upgradePrefabKey);
    public static int GetUpgradeLevel(string prefabName) {
        prefabName = SkyRogueModLoader.GetAlias(prefabName);

        var playerProgress = GameSettings.GetProgress(1);
        if (playerProgress != null) {
            Dictionary<string, int> upgrades = playerProgress.upgrades;
            if (upgrades.ContainsKey(prefabName)) {
                return upgrades[prefabName];
            }
        } else {
            Debug.LogWarning("Gamesettings not initialized yet, so upgrade level will always be 1");
        }
        return 1;
    }
 
    /// <summary>
    /// A level of -1 or below means the level after the saved one; for example, saved level 2 gives
    /// level 3 and index 1. Returns -1 when no cost exists, such as for level 1 or past the end of
    /// upgradeCosts.
    /// </summary>
    public int GetUpgradeCost(int level = -1) {
	    if (level <= -1) {
		    level = GetUpgradeLevel(upgradePrefabKey) + 1;
	    }
	    var index = level - 2;
	    if (index >= 0 && index < upgradeCosts.Count) {
		    return upgradeCosts[index];
	    } else {
		    return -1;
	    }
    }

    public virtual int GetTotalUpgradeLevels() {
        return 0;
    }
    protected virtual UpgradeData GetUpgradeAt(int index) {
        return null;
    }

   
    public List<UpgradeData> GetUpgrades(int oldLevel, int newLevel) {
        List<UpgradeData> upgradesOut = new List<UpgradeData>();

        // Both ends are inclusive, and indices below zero or past the subclass count are skipped;
        // from the default level 1 to level 3 this yields data at indices 0 and 1.
        for (int i = oldLevel; i <= newLevel; i++) {
            int upgradeDataIndex = i - 2;
            if (upgradeDataIndex < 0 || upgradeDataIndex >= GetTotalUpgradeLevels()) {
                continue;
            }
            var upgradeData = GetUpgradeAt(upgradeDataIndex);
            upgradesOut.Add(upgradeData);
        }

        return upgradesOut;
    }

    /// <summary>
    /// UpgradeComplete makes this run at most once per instance, so later calls neither reapply
    /// upgrades nor change level.
    /// </summary>
    public void UpgradeToLevel(int newLevel) {
	    if (UpgradeComplete) {
		    return;
	    }
        var upgradesOut = GetUpgrades(level, newLevel);

        ApplyUpgrades(upgradesOut);

        level = newLevel;
        UpgradeComplete = true;
    }

    public virtual UpgradeData GetUpgradeData(int oldLevel, int newLevel) {
	    return null;
    }

    protected virtual void ApplyUpgrades(List<UpgradeData> data) {
    }
}

[System.Serializable]
public class UpgradeData {
    public virtual string GetUpgradeStats(UpgradeData data, UpgradeData upgrade) {
        return string.Empty;
    }

    /// <summary>
    /// Writes one line per stat, with the new value after an arrow only when it differs, so each
    /// stat takes a line whether or not it changes.
    /// </summary>
    protected static void AddUpgradeStat(System.Text.StringBuilder builder, int stat, int upgradeStat) {
        string format = "-> {0}\n";
        if (upgradeStat != stat) {
            builder.AppendFormat(format, upgradeStat);
        } else {
            builder.Append("\n");
        }
    }

    protected static void AddUpgradeStat(System.Text.StringBuilder builder, float stat, float upgradeStat) {
        string format = "-> {0}\n";
        if (upgradeStat != stat) {
            builder.AppendFormat(format, upgradeStat);
        } else {
            builder.Append("\n");
        }
    }
}
