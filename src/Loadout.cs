/*
 * Describes an aircraft configuration: an aero prefab plus seven slot prefabs, where null marks an
 * empty slot. A loadout is built empty, from LoadoutData by resolving names to prefabs, or copied
 * from another, and each time it is padded with nulls to seven entries. It is stored per player
 * and aircraft name as JSON in the game settings, with ToJson writing prefab names and FromJson
 * rebuilding through the data constructor; payload and avionics totals are checked against limits.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Loadout  {

    public GameObject aeroPrefab;
    [EnumList(typeof(LoadoutSlots))]
    public List<GameObject> slotPrefabs;

    const int slotCount = 7;

    public Loadout() {
        slotPrefabs = new List<GameObject>(slotCount);

        for (int i = 0; i < slotCount; i++) {
            slotPrefabs.Add(null);
        }
    }

    public Loadout(LoadoutData data) {
        aeroPrefab = GetAeroPrefab(data.aeroName);
        slotPrefabs = AircraftItem.GetItemPrefabs(data.slotPrefabNames);
        // Padding only adds entries; a longer list is kept as is and then fails isValid().
        while (slotPrefabs.Count < slotCount) {
            slotPrefabs.Add(null);
        }
    }

    public Loadout(Loadout other) {
        aeroPrefab = other.aeroPrefab;
        slotPrefabs = Utils.CopyList(other.slotPrefabs);
        while (slotPrefabs.Count < slotCount) {
            slotPrefabs.Add(null);
        }
    }

    public bool isValid() {
        return slotPrefabs.Count == slotCount;
    }

	public static bool isValidForSlot(AircraftSlot itemSlot, AircraftSlot loadoutSlot) {
		// A loadout slot of Any accepts every item type.
		if (loadoutSlot == AircraftSlot.Any || loadoutSlot == itemSlot) {
			return true;
		}
		return false;
	}

    /// <summary>
    /// Totals equal to the limits pass: a payload of 10 against a limit of 10 is valid, 11 is not.
    /// </summary>
    public bool isValid(int targetPayload, int targetAvionics) {
        if (TotalPayload > targetPayload) {
            return false;
        }
        if (TotalAvionics > targetAvionics) {
            return false;
        }

        return true;        
    }

    public bool Contains(GameObject prefab) {

        if (prefab == null) {
            return false;
        }

        // Matching is by prefab name, not reference, and aeroPrefab must be set.
        if (prefab.name == aeroPrefab.name) {
            return true;
        }

        for (int i = 0; i < slotPrefabs.Count; i++) {
            var item = slotPrefabs[i];
            if (item != null && item.name == prefab.name) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Sums payload over filled slots; each filled slot's prefab needs an AircraftItem component.
    /// </summary>
    public int TotalPayload {
        get {
            var total = 0;
            AircraftItem item;
            foreach (GameObject gObj in slotPrefabs) {
                if (gObj != null) {
                    item = gObj.GetComponent<AircraftItem>();
                    total += item.payload;
                }
            }

            return total;
        }
    }

    public int TotalAvionics {
        get {
            var total = 0;
            AircraftItem item;
            foreach (GameObject gObj in slotPrefabs) {
                if (gObj != null) {
                    item = gObj.GetComponent<AircraftItem>();
                    total += item.avionics;
                }
            }

            return total;
        }
    }

    public static Loadout Load(int playerNumber, string aeroName) {
        var settings = GameSettings.GetSettings(playerNumber);
        if (settings.loadouts.ContainsKey(aeroName)) {
            return FromJson(settings.loadouts[aeroName]);
        }
        return null;
    }

    /// <summary>
    /// Checks if weapon is not null
    /// </summary>
    /// <returns></returns>
    public bool HasWeapon() {
        // Only the first four slots are checked as weapon slots.
        for (int i = 0; i < 4; i++) {
            if (slotPrefabs[i] != null) {
                return true;
            }
        }
        return false;
    }

    void ForceEquipWeapon() {
        if (!HasWeapon()) {
            slotPrefabs[0] = AircraftItem.GetItemPrefab("weapon_micromissile");
        }
    }

    public void SaveToSettings(int playerNumber, string aeroName) {
        // An invalid loadout is logged but still saved.
        if (!isValid()) {
            Debug.LogError("Saving a corrupted loadout!");
        }

        var json = ToJson();

        var settings = GameSettings.GetSettings(playerNumber);
        settings.loadouts[aeroName] = json;
        
    }

	public string ToJson() {
        var data = new LoadoutData();
        data.aeroName = aeroPrefab.name;
        data.slotPrefabNames = new List<string>();
        foreach (var itemObj in slotPrefabs) {
            if (itemObj != null) {
                data.slotPrefabNames.Add(itemObj.name);
            } else {
                // Empty slots are written as null so slot positions survive the JSON round trip.
                data.slotPrefabNames.Add(null);
            }
        }

        return TinyJSON.JSON.Dump(data);
	}

	public static Loadout FromJson(string json) {

		// Null or empty JSON gives null, as Load does when no entry exists for the aircraft.
		if (string.IsNullOrEmpty(json)) {
			return null;
		}

		var data = TinyJSON.JSON.Load(json).Make<LoadoutData>();
		var loadout = new Loadout(data);

		return loadout;
	}

    public static GameObject GetAeroPrefab(string aeroName) {
        if (string.IsNullOrEmpty(aeroName)) {
            return null;
        }

		// Built-in aircraft resources are tried first, then the mod aircraft list by exact name.
		GameObject prefab = GameResources.Load("Aeroplane/" + aeroName, ".prefab") as GameObject;
		if (prefab == null) {
			prefab = GameSettings.Instance.modAeros.Find(x => x != null && x.name == aeroName);
		}

        return prefab;
    }

}
