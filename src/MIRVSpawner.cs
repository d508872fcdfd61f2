using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// On a bullet that carries its own Weapon: once delay seconds have passed, and the bullet's
/// guided target (if it has one) is within proximity (if that is set), the Weapon fires its whole
/// clip as sub-munitions and the bullet is killed. The clip size is the sub-munition count, as in
/// WeaponData. Sub-munitions chase the bullet's target, or with roundRobinTargets take turns over
/// the targets their guidance can reach.
/// </summary>
public class MIRVSpawner : MonoBehaviour
{
    public float proximity;
    public float delay = 1;
    public GameObject effectPrefab;
    public bool roundRobinTargets;

    Bullet bullet;
    Weapon weapon;
    GuidedMissile guided;
    float launchTime;
    bool released;
    int fired;
    List<Destroyable> targets;

    void Start()
    {
        bullet = GetComponent<Bullet>();
        weapon = GetComponent<Weapon>();
        guided = GetComponent<GuidedMissile>();
        launchTime = Time.time;
        // Mod weapons can carry one too (SkyRogueModLoader); only a bullet splits.
        enabled = bullet != null;
    }

    void Update()
    {
        Transform target = guided != null ? guided.guidedTarget : null;

        if (!released)
        {
            if (Time.time - launchTime < delay)
            {
                return;
            }
            if (proximity > 0 && target != null && (target.position - transform.position).magnitude > proximity)
            {
                return;
            }
            // A bullet whose firer is gone is killed without splitting.
            if (bullet.owner == null)
            {
                enabled = false;
                SendMessage("OnKill");
                return;
            }
            Release();
        }

        // The weapon's fire rate can hold shots back, so the clip may take more than one frame.
        while (fired < weapon.maxClipSize)
        {
            Bullet sub = weapon.Fire();
            if (sub == null)
            {
                break;
            }
            Aim(sub, target);
            fired++;
        }

        if (fired >= weapon.maxClipSize)
        {
            enabled = false;
            SendMessage("OnKill");
        }
    }

    void Release()
    {
        released = true;
        // Sub-munitions belong to whoever fired this bullet, for their team and kills.
        weapon.owner = bullet.owner.transform;

        if (effectPrefab != null)
        {
            Instantiate(effectPrefab, transform.position, transform.rotation);
        }

        GuidedMissile subGuidance = weapon.bulletPrefab.GetComponent<GuidedMissile>();
        if (roundRobinTargets && subGuidance != null)
        {
            targets = GuidedMissile.GetPossibleTargets(bullet.owner.GetComponent<Destroyable>(), bullet, subGuidance);
        }
    }

    void Aim(Bullet sub, Transform target)
    {
        GuidedMissile subGuided = sub.GetComponent<GuidedMissile>();
        if (subGuided == null)
        {
            return;
        }

        if (targets != null && targets.Count > 0)
        {
            target = targets[fired % targets.Count].transform;
        }
        // Without a target of its own the sub-munition keeps what its Weapon gave it.
        if (target != null)
        {
            subGuided.guidedTarget = target;
        }
    }
}
