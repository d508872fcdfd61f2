using UnityEngine;

/// <summary>
/// Marks a collider part whose Destroyable sits on another object, the owner; rammers look it up
/// there (Fighter, FoxRunAirfoil).
/// </summary>
public class DestroyableProxy : MonoBehaviour
{
    public GameObject owner;
}
