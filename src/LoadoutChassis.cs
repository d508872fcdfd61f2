/*
 * Chassis base payload, avionics, default skin and aero class; GetStats formats the two base
 * values for display.
 */
using UnityEngine;

public class LoadoutChassis : MonoBehaviour
{
    public int basePayload;
    public int baseAvionics;
    public string defaultSkinName;
    public AeroClass aeroClass;

    public string GetStats()
    {
        string payloadName = Localization.Get("payload");
        string avionicsName = Localization.Get("avionics");
        // Rich-text color tags tint each number, so payload 3 and avionics 2 produce two lines,
        // each pairing a localized label with a colored value.
        return string.Format("{0}: <color=#fec737>{1}</color>\n{2}: <color=#54b8ff>{3}</color>", new object[] { payloadName, basePayload, avionicsName, baseAvionics });
    }
}
