/*
 * Progress for the current run, saved per player and, where per-mode progress applies, per game
 * mode. It holds the island number and generated names, kill counts for the run and the mission,
 * cash with a banked copy, casualties and war score. File names always come from
 * GetFilenameForPlayer, using either an explicit mode or the current GameSettings.gameMode.
 * OnEndIsland banks cash and clears mission state, while OnResetMission rolls cash back to the
 * bank. WeaponStats is a plain serializable record of per-weapon shot and damage totals.
 */
using System;
using System.Collections.Generic;
using FullSerializer;
using SerializedData;
using TinyJSON;
using UnityEngine;

[Serializable]
public class WeaponStats
{
    public string weaponName;
    public int shotsFired;
    public int shotsHit;
    public int damageDealt;
}

public class PlayerProgress : BaseData
{
    private const string defaultFilename = "PlayerProgress.sav";

    public int islandNum = 1; // not actual 'level'. i.e. island number 1 is the first gameplay island.
    public string islandName;
    public string operationName;
    public int airKills;
    public int missionAirKills;
    public int groundKills;
    public int missionGroundKills;
    /// <summary>
    /// Kill counts by key for the whole run; missionKillList holds the same counts for the current
    /// mission only.
    /// </summary>
    public Dictionary<string,int> killList = new Dictionary<string, int>();
    public Dictionary<string, int> missionKillList = new Dictionary<string, int>();
    public double inGameTime;
    public double gameStartTime;
    public int playerWarScore;
    public List<GameObject> unlockedWeapons;
    public List<string> unlockedWeaponNames;
    public MissionDescription currentMission;
    public Dictionary<string, int> upgrades = new Dictionary<string, int>();

    /// <summary>
    /// Cash as of the last banking; OnResetMission restores cash to this value.
    /// </summary>
    public int bankCash;
    public int cash;
    public int alltimeCash;
    public int casualties;
    public bool hasWarped;

    public GameMode currentGameMode;

    public readonly int version = 133;

    public PlayerProgress()
    {
        bankCash = 0;
        alltimeCash = 0;
        casualties = 0;
        inGameTime = 0;
        killList = new Dictionary<string, int>();
        unlockedWeapons = new List<GameObject>();
        unlockedWeaponNames = new List<string>();
        upgrades = new Dictionary<string, int>();
        // Field initializers run before this body, so the name is generated for island 1 using the
        // global game mode, not currentGameMode.
        islandName = GenerateIslandName();
        operationName = GenerateOperationName();
        hasWarped = false;
        currentGameMode = GameMode.Default;
    }

    public string GetDefaultFilename()
    {
        return GetFilenameForPlayer(GameMode.Default, 1);
    }

    private static string GetFilenameForPlayer(GameMode mode, int playerNumber)
    {
        string modeSuffix = string.Empty;
        // Default mode and modes without unique progress share one file, as every mode does when
        // uniqueProgressPerGameMode is off; for example player 1 in Default saves to
        // PlayerProgress_1.sav.
        if (mode != GameMode.Default && GameSettings.uniqueProgressGameModes.Contains(mode) && GameSettings.Instance.features.uniqueProgressPerGameMode)
        {
            // With per-mode progress on and Endless in the list, player 2 in Endless saves to
            // PlayerProgress_Endless_2.sav.
            modeSuffix = mode.ToString() + "_";
        }
        return string.Format("PlayerProgress_{0}{1}.sav", modeSuffix, playerNumber);
    }

    public bool Save(GameMode mode, int playerNumber = 1)
    {
        return SaveToFile(GetFilenameForPlayer(mode, playerNumber));
    }

    public static T Load<T>(GameMode mode, int playerNumber = 1)
    {
        return LoadFromFile<T>(GetFilenameForPlayer(mode, playerNumber));
    }

    public static void DestroySave(GameMode mode, int playerNumber = 1)
    {
        Delete(GetFilenameForPlayer(mode, playerNumber));
    }

    public bool Save(int playerNumber = 1)
    {
        // Uses the current global mode, so with per-mode progress on, saving after a mode change
        // writes a different file.
        GameMode mode = GameSettings.gameMode;
        return SaveToFile(GetFilenameForPlayer(mode, playerNumber));
    }

    public static T Load<T>(int playerNumber = 1)
    {
        GameMode mode = GameSettings.gameMode;
        // Reads the file for whichever mode is current now, so it pairs with Save(int) only while
        // the mode is unchanged.
        return LoadFromFile<T>(GetFilenameForPlayer(mode, playerNumber));
    }

    public static void DestroySave(int playerNumber = 1)
    {
        GameMode mode = GameSettings.gameMode;
        Delete(GetFilenameForPlayer(mode, playerNumber));
    }

    public static void LazyLoad(System.Action<PlayerProgress> onLoaded, GameMode mode, int playerNumber = 1)
    {
        onLoaded(Load<PlayerProgress>(mode, playerNumber));
    }

    public int GetIslandNum()
    {
        return islandNum;
    }

    public bool CanWarp()
    {
        // Warping is allowed only on the first island, and only once per run.
        return islandNum <= 1 && !hasWarped;
    }

    public void ResetMission()
    {
        currentMission = null;
        missionAirKills = 0;
        missionGroundKills = 0;
        missionKillList = new Dictionary<string, int>();
    }

    public float GetCampaignProgress()
    {
        return islandNum/13.0f;
    }

    public string GenerateIslandName()
    {
        // Outside Endless, islands at or beyond maxIsland get a placeholder name instead of a
        // random one.
        if (GameSettings.gameMode != GameMode.Endless && islandNum >= GameSettings.maxIsland)
        {
            return string.Format(Localization.Get("x_island"), "???");
        }

        string lvl = GameSettings.GetLevelForIslandNum(islandNum);
        string[] islandNames = GameSettings.Instance.GetIslandNamesForLevel (lvl);
        // Random.Range with int arguments excludes the upper bound, so every index is valid. An
        // empty name array would throw here.
        string islandName = islandNames[UnityEngine.Random.Range(0,islandNames.Length)];
        return string.Format(Localization.Get("x_island"),islandName.Trim());
    }

    public string GenerateOperationName()
    {
        string[] averbs = GameSettings.Instance.operationAdjectives;
        string adverb = averbs[UnityEngine.Random.Range(0, averbs.Length)];
        string[] nouns = GameSettings.Instance.operationNouns;
        string noun = nouns[UnityEngine.Random.Range(0, nouns.Length)];
        // The adjective and noun are drawn separately and trimmed, then placed into the localized
        // operation_x format.
        return string.Format(Localization.Get("operation_x"), string.Format("{0} {1}", adverb.Trim(), noun.Trim()));
    }

    public void AddKill(Destroyable victim, string key)
    {
        // The first kill of a key starts its count at 1 and later kills add to it, in both the run
        // list and the mission list.
        if (!killList.ContainsKey(key))
            killList.Add(key, 1);
        else
            killList[key] += 1;

        if (!missionKillList.ContainsKey(key))
            missionKillList.Add(key, 1);
        else
            missionKillList[key] += 1;

        // Each kill counts as either air or ground, never both.
        if (victim.isAirTarget)
        {
            airKills += 1;
            missionAirKills += 1;
        }
        else
        {
            groundKills += 1;
            missionGroundKills += 1;
        }
        Debug.Log("kill count: " + killList[key] + " x " + key);
    }

    public bool Buy(int cost, bool updateBank = false)
    {
        if (cost <= cash)
        {
            cash -= cost;
            // Syncing the bank makes the purchase survive OnResetMission. Without it, a mission
            // reset would refund the cost.
            if (updateBank)
            {
                bankCash = cash;
            }
            return true;
        }
        return false;
    }

    public bool AddCash(int amount)
    {
        if (!GameSettings.CanMakeProgress)
            return false;

        cash += amount;
        // alltimeCash only grows here, so spending through Buy never lowers it.
        alltimeCash += amount;
        return true;
    }

    public bool AddBankCash(int c)
    {
        if (!GameSettings.CanMakeProgress)
            return false;

        bankCash += c;
        return true;
    }

    public bool AddCasualties(int casualties)
    {
        if (!GameSettings.CanMakeProgress)
            return false;

        this.casualties += casualties;
        return true;
    }

    public bool AddWarScore(int amount)
    {
        playerWarScore += amount;
        return true;
    }

    public void OnEndIsland()
    {
        bankCash = cash;
        // The name is regenerated after the increment, so it belongs to the new island.
        // operationName is kept.
        islandNum += 1;
        
        islandName = GenerateIslandName();
        currentMission = null;
        missionAirKills = 0;
        missionGroundKills = 0;
        missionKillList.Clear();

        Debug.Log ("Island ended, next island: " + islandNum);
    }

    public bool OnResetMission()
    {
        int lastCash = cash;
        // With bankCash 100 and cash 250, cash drops to 100 and the method returns true. If the
        // two already match, it returns false.
        cash = bankCash;

        return cash != lastCash;
    }
}
