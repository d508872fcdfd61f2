/*
 * Empty subclass of SerializedData.BaseData with no members of its own.
 */
using UnityEngine;

public class AirfoilCustomData : SerializedData.BaseData
{

}
