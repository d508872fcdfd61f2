using UnityEngine;

/// <summary>
/// Marks a collider part whose Destroyable sits on another object, the owner; rammers look it up
/// there (Fighter, FoxRunAirfoil), and damage sent to the part goes on to the owner.
/// </summary>
public class DestroyableProxy : MonoBehaviour
{
    public GameObject owner;

    void OnDamage(DamageEvent d)
    {
        owner.SendMessage("OnDamage", d, SendMessageOptions.DontRequireReceiver);
    }
}
