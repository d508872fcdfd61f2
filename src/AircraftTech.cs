using System.Collections.Generic;
using UnityEngine;

// Tech is used to unlock in-game progression in the Profile, while
// AircraftItem is used for equipment selection in the loadout preview
public class AircraftTech : MonoBehaviour
{
    /// <summary>
    /// Each tech lists the other techs that must come before it.
    /// </summary>
    public Dictionary<ResourceType, int> requiredResources;
    public List<AircraftTech> prereqs;
    /// <summary>
    /// resources and resourceCost are matched by index.
    /// </summary>
    public List<ResourceType> resources;
    public List<int> resourceCost;
}
