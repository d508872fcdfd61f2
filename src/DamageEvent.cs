using UnityEngine;

// Built by the attacker; Destroyable.OnDamage fills in the victim fields on the same object and
// may change damage (critical hits triple it). Negative damage heals.
public class DamageEvent
{
    public int damage;
    public GameObject owner;
    public int team;
    public GameObject bullet;
    // Null means the bullet's own position.
    public Vector3? impactPoint;
    public bool isCritical;

    public GameObject victim;
    public Destroyable victimDestroyable;

    // Destroyable lowers its hit points before raising OnDamagedEvent, so listeners see the
    // killing hit as a kill. False before the event reaches a Destroyable.
    public bool isKill
    {
        get
        {
            return victimDestroyable != null && victimDestroyable.currentHitPoints <= 0;
        }
    }
}
