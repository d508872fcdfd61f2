/*
 * Abstract base for upgraders: a prefab key, a list of costs labeled by UpgradeLevels names in the
 * inspector, and a level starting at 1.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SkyRogueModTool
{
    public abstract class CustomUpgrader : MonoBehaviour
    {
        public string upgradePrefabKey;
        [EnumList(typeof(UpgradeLevels))]
        public List<int> upgradeCosts;
        public int level = 1;
    }
}
