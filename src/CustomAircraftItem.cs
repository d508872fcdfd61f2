/*
 * Data component storing an item's slot, class restriction, payload, avionics and cost.
 */
using UnityEngine;

public class CustomAircraftItem : MonoBehaviour
{
    public AircraftSlot slot;
    public AircraftClass classRestriction;
    public int payload;
    public int avionics;
    public int cost = 100;
}
