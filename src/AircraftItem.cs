using System.Collections.Generic;
using UnityEngine;

// Defines the in-game item prefab for equipment loadout selection:
public class AircraftItem : MonoBehaviour
{
    public MeshFilter graphics;

    public AircraftSlot slot;
    public AircraftClass classRestriction;
    /// <summary>
    /// Shown as payload in the stats text.
    /// </summary>
    public int payload; // missile carry count
    public int avionics;
    public int cost = 100;

    public string GetStats()
    {
        string payloadStr = Localization.Get("payload");
        string avionicsStr = Localization.Get("avionics");
        // Placeholders 0 and 1 are the localized labels, 2 and 3 the values, so labels and numbers
        // keep separate colors.
        return string.Format("{0}: <color=#fec737>{2}</color>\n{1}: <color=#54b8ff>{3}</color>", payloadStr, avionicsStr, payload, avionics);
    }

    // Find aircraft prefab by name. Searches in "Resources/Weapons/" local directory 
    // or, if in mod pack, searches for specific item name in collection of selected mods. 
    public static GameObject GetItemPrefab(string itemName)
    {
        if (string.IsNullOrEmpty(itemName))
        {
            return null;
        }

        // Attempt to find in local Resources:
        GameObject prefab = GameResources.Load("Weapons/" + itemName, ".prefab") as GameObject;
        // Lookup order is local Resources, then mod skins, then mod weapons; the first match wins.
        if (prefab == null)
        {
            // If not found in local Resources, check selected mods:
            prefab = GameSettings.Instance.modSkins.Find(x => x != null && x.name == itemName);
            if (prefab == null)
            {
                prefab = GameSettings.Instance.modWeapons.Find(x => x != null && x.name == itemName);
                if (prefab == null)
                {
                    Debug.LogError("Couldn't find AircraftItem prefab in Weapons/ or Mods: " + itemName);
                }
            }
        }
        return prefab;
    }

    public static List<GameObject> GetItemPrefabs(List<string> itemNameList)
    {
        List<GameObject> items = new List<GameObject>();
        foreach (string itemName in itemNameList)
        {
            // Names that are not found stay as null entries, so the result lines up with the input
            // list.
            items.Add(GetItemPrefab(itemName));
        }

        return items;
    }

    public int GetUpgradeLevel()
    {
        // Keyed by the object name; an item with no saved entry is level 1.
        Dictionary<string, int> upgrades = GameSettings.GetProgress((int)SaveSlot.Profile).upgrades;
        if (upgrades.ContainsKey(gameObject.name))
        {
            return upgrades[gameObject.name];
        }

        return 1;
    }
}
