/*
 * Weapon upgrader that requires a CustomWeapon and keeps one CustomWeaponData stat entry per
 * upgrade level, with each element labeled in the inspector by its UpgradeLevels name through
 * EnumList.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SkyRogueModTool
{
    [RequireComponent(typeof(CustomWeapon))]
    public class CustomWeaponUpgrader : CustomUpgrader
    {
        [EnumList(typeof(UpgradeLevels))]
        public List<CustomWeaponData> upgradeStats;
    }

    [System.Serializable]
    public class CustomWeaponData
    {
        public int maxClipSize;
        public int maxAmmo;
        public float rate;
        public float reloadRate;
        public float accuracy;
        public int damage;
        public int range;
        public float speed;
        public int mirvCount;
        /// <summary>
        /// Hidden from the inspector, but still serialized because the field is public.
        /// </summary>
        [HideInInspector]
        public int mirvDamage;
        public float targetCone;
        public bool isSpecial;
    }
}
