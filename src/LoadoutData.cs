/*
 * Serializable loadout form holding aircraft and slot prefab names, indexed by slot.
 */
using System.Collections.Generic;
using UnityEngine;

public class LoadoutData {

    public string loadoutName;
    public string aeroName;
    public List<string> slotPrefabNames;
}
