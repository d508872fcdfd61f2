/*
 * Progress that lasts across runs, kept in one save file. It holds cash, tech points, deaths,
 * unlocked tech, owned items, tutorial state and the furthest island reached. Tech is saved only
 * as names in techNames. Init must run after loading to clean those names and rebuild the techs
 * list, which GetTechs, GetTechLevel and the unlocked-name properties read. Gains of cash, tech
 * points and casualties are ignored when GameSettings.CanMakeProgress is false, but spending and
 * setting values are not gated. Death, tutorial and game-beaten events save immediately.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using FullSerializer;
using SerializedData;
using TinyJSON;
using UnityEngine;

[Serializable]
public class PlayerPermanentProgress : BaseData
{
    private const string defaultFilename = "PlayerPermanentProgress.sav";
    public int version = 133;

    public bool tutorialComplete;
    public int tutorialCurrentTaskIndex;
    public Aeropedia aeropedia;

    public int cash;
    public int techPoints;
    public int deaths;
    public int casualties;
    public int lastLifeTechPoints;

    /// <summary>
    /// The saved list of tech names can hold stale or repeated names until ClearInactiveTechs runs.
    /// </summary>
    public List<string> techNames;
    public List<string> schemas;
    /// <summary>
    /// Maps item name to owned count. AddItem sets a count to 1, and RemoveItemName deletes the key
    /// once the count reaches 0.
    /// </summary>
    public Dictionary<string,int> itemNames;
    public List<string> aeropediaNames;
    public int maxIslandNumReached;
    public int maxIslandNumReachedEndless;
    public bool gameBeaten; // has beaten the campaign
    public int totalGameTime;

    [fsIgnore][Skip]
    private List<Tech> techs;

    
    
    public PlayerPermanentProgress()
    {
        techNames = new List<string>();
        techs = new List<Tech>();
        schemas = new List<string>();
        itemNames = new Dictionary<string, int>();
        aeropedia = new Aeropedia();
    }

    public static string GetDefaultFilename()
    {
        return defaultFilename;
    }

    public bool Save()
    {
        return SaveToFile(defaultFilename);
    }

    public static T Load<T>()
    {
        return LoadFromFile<T>(defaultFilename);
    }

    public void DestroySave()
    {
        Delete(defaultFilename);
    }

    public static void LazyLoad(System.Action<PlayerPermanentProgress> onLoaded)
    {
        onLoaded(Load<PlayerPermanentProgress>());
    }

    public List<Tech> GetTechs()
    {
        return techs;
    }

    public int GetTechLevel()
    {
        // The level equals the number of resolved, enabled techs, so it changes only when Init
        // runs.
        return techs.Count;
    }

    [fsIgnore] [Skip]
    public List<string> unlockedAeroNames
    {
        get
        {
            List<string> result = new List<string>();
            foreach (Tech techNode in techs)
            {
                // Only techs whose prefab carries an Airfoil count as aircraft; unlockedItemNames
                // uses the same test with AircraftItem.
                Airfoil techAero = techNode.prefab.GetComponent<Airfoil>();
                if (techAero != null)
                {
                    result.Add(techNode.prefab.name);
                }
            }
            return result;
        }
    }

    [fsIgnore] [Skip]
    public List<string> unlockedItemNames
    {
        get
        {
            List<string> result = new List<string>();
            foreach (Tech techNode in techs)
            {
                AircraftItem techItem = techNode.prefab.GetComponent<AircraftItem>();
                if (techItem != null)
                {
                    result.Add(techNode.prefab.name);
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Populates structures that are skipped when saved: techs.
    /// </summary>
    public void Init()
    {
        // Cleaning the names first keeps removed or duplicated techs out of the techs list.
        ClearInactiveTechs();

        techs = new List<Tech>();
        for (int i = 0; i < techNames.Count; i++)
        {
            string t = techNames[i];
            Tech techObj = Tech.GetTech(t);
            // Names that resolve to no tech, or to a disabled one, stay in techNames but are left
            // out of techs.
            if (techObj != null && techObj.enabled)
            {
                techs.Add(techObj);
            }
        }
        // The order follows Tech.TechSortComparer, not the order in which names were saved.
        techs.Sort(Tech.TechSortComparer);
    }

    public void ClearInactiveTechs()
    {
        List<Tech> all = Tech.GetAllTechs();
        List<string> allTechNames = new List<string>();
        for (int i = 0; i < all.Count; i++)
        {
            allTechNames.Add(all[i].name);
        }

        // Drops any saved name that no longer matches a tech returned by Tech.GetAllTechs.
        int cleared = techNames.RemoveAll((string x) => { return ! allTechNames.Contains(x); });
        if (cleared > 0)
        {
            Debug.Log("Inactive techs found in save file, removed " + cleared);
        }

        // Keeps the first occurrence of each name. For A, B, A, A the inner loop removes both
        // later As, stepping j back after each removal so that none is skipped.
        for (int i = 0; i < techNames.Count; i++)
        {
            string techName = techNames[i];
            for (int j = i + 1; j < techNames.Count; j++)
            {
                if (techNames[j] == techName)
                {
                    Debug.Log("Duplicate tech found: " + techName);
                    techNames.RemoveAt(j);
                    j--;
                }
            }
        }
    }

    public void AddTech(Tech t)
    {
        // Records only the name; techs and GetTechLevel stay unchanged until Init runs again.
        if (! techNames.Contains(t.name))
            techNames.Add(t.name);
    }

    public void AddTechPoints(int points)
    {
        if (!GameSettings.CanMakeProgress)
            return;

        techPoints += points;
    }

    public void SetTechPoints(int points)
    {
        techPoints = points;
    }

    public bool AddCash(int amount)
    {
        if (!GameSettings.CanMakeProgress)
            return false;

        cash += amount;
        return true;
    }

    public bool Buy(int cost)
    {
        if (cost <= cash)
        {
            // Spending is not gated by CanMakeProgress. A cost equal to cash succeeds and leaves
            // 0.
            cash -= cost;
            return true;
        }
        return false;
    }

    public bool AddCasualties(int casualties)
    {
        if (!GameSettings.CanMakeProgress)
            return false;

        this.casualties += casualties;
        return true;
    }

    public List<string> GetItemNames()
    {
        List<string> itemNames = new List<string>();
        foreach (string itemName in this.itemNames.Keys)
        {
            itemNames.Add(itemName);
        }
        return itemNames;
    }

    public bool AddItem(AircraftItem item)
    {
        if (!itemNames.ContainsKey(item.name))
        {
            itemNames[item.name] = 0;
        }
        // The count ends at 1 whether or not the item was already owned. Adding an item twice and
        // removing it once therefore leaves none.
        itemNames[item.name] = 1;
        return true;
    }

    public bool RemoveItemName(string itemName)
    {
        if (itemNames.ContainsKey(itemName))
        {
            itemNames[itemName]--;
            if (itemNames[itemName] <= 0)
            {
                itemNames.Remove(itemName);
            }
            return true;
        }
        return false;
    }

    public void DestroyAeroItems(Loadout loadout)
    {
        foreach (var prefab in loadout.slotPrefabs)
        {
            if (prefab == null)
            {
                continue;
            }
            // Each non-null slot prefab removes one owned count of the item with the same name.
            RemoveItemName(prefab.name);
        }
    }

    public bool ShouldLevelUp()
    {
        // With 3 techs, this compares techPoints against the points required for level 4.
        int nextLevelPts = Tech.GetTechPointsForLevel(GetTechLevel() + 1);
        if (techPoints >= nextLevelPts)
            return true;
        return false;
    }

    public void OnPlayerDeath()
    {
        // Keeps the tech points held at death separately from the running total.
        lastLifeTechPoints = techPoints;
        deaths++;
        // The game timer is floored to whole units, so 125.9 adds 125.
        totalGameTime += Mathf.FloorToInt((float)GameSettings.Instance.GetGameTimer());

        Save();
    }

    public void SetTutorialComplete()
    {
        tutorialComplete = true;
        Save();
    }

    public void ResetTutorial()
    {
        tutorialComplete = false;
        tutorialCurrentTaskIndex = 0;
        Save();
    }

    public void OnGameBeaten()
    {
        gameBeaten = true;
        totalGameTime += Mathf.FloorToInt((float)GameSettings.Instance.GetGameTimer());
        Save();
    }

    public void OnIslandReached(int islandNum, GameMode mode)
    {
        if (mode == GameMode.Endless)
        {
            if (islandNum > maxIslandNumReachedEndless)
            {
                maxIslandNumReachedEndless = islandNum;
            }
        }
        else
        {
            if (islandNum > maxIslandNumReached)
            {
                maxIslandNumReached = islandNum;
            }
        }
    }

    public static void MigrateFromAlpha28()
    {
        string filepath = GameSettings.Platform.GetSavePath() + GetDefaultFilename();
        // File.Copy without overwrite fails if the target exists, so any old backup is deleted
        // first.
        if (File.Exists(filepath+".backup"))
        {
            File.Delete(filepath + ".backup");
        }
        File.Copy(filepath, filepath + ".backup");
        string text = LoadTextFile(filepath);
        // The lazy pattern removes text from the "aeropedia" key up to the first }}, sequence.
        // This cuts that entry out of the raw save text before it is written back.
        text = Regex.Replace(text, @"""aeropedia"".+?\}\},", string.Empty);
        SaveTextToFile(filepath, text);
        Debug.LogError("Fixed 28->28.1 save data. Trying to reload.");
    }
}
