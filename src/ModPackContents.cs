/*
 * Holds what was collected from one mod pack, grouped by kind into lists that all start empty;
 * IsEmpty reports whether every list is still empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class ModPackContents {
    public bool loaded = false;
    public List<GameObject> aeros = new List<GameObject>();
    public List<GameObject> skins = new List<GameObject>();
    public List<GameObject> weapons = new List<GameObject>();
    public List<MissionData> missions = new List<MissionData>();
    public List<string> localizationPaths = new List<string>();
    public List<System.Type> scriptTypes = new List<System.Type>();

    /// <summary>
    /// The loaded flag is not consulted, so a pack marked loaded that yielded nothing still counts
    /// as empty.
    /// </summary>
    public bool IsEmpty {
        get {
            return aeros.Count == 0
            && skins.Count == 0
            && weapons.Count == 0
            && missions.Count == 0
            && localizationPaths.Count == 0
            && scriptTypes.Count == 0;
        }
    }
}
