/*
 * Upgrader for aircraft that requires a CustomAirfoil and lists aero stats per upgrade: max
 * thrust, throttle change speed, a yprSpeed vector and hit points.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SkyRogueModTool
{
    [RequireComponent(typeof(CustomAirfoil))]
    public class CustomAeroUpgrader : CustomUpgrader
    {
        public List<CustomAeroData> aeroUpgradeStats;
    }
    [System.Serializable]
    public class CustomAeroData
    {
        public float maxThrust;
        public float throttleChangeSpeed;
        public Vector3 yprSpeed;
        public int hitPoints;
    }
}
