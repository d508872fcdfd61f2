/*
 * When its Bullet is killed, spawns a trigger sphere with its own penetrating area-of-effect
 * Bullet, copying damage, owner and team from the host, and removes it after time seconds.
 */
using UnityEngine;

public class BulletAOE : MonoBehaviour {

    private Bullet hostBullet = null;

    public float radius = 10.0f;
    public float time = 0.5f;

    //Bomb bullets scheme
    void OnKill()
    {
        OnBulletBoom();
    }

    public void OnBulletBoom()
    {
        GameObject test = CreateAOE();
    }

    GameObject CreateAOE()
    {
        hostBullet = GetComponent<Bullet>();

        GameObject aoe = new GameObject();
        aoe.name = "AOE";

        SphereCollider collider = aoe.AddComponent<SphereCollider>();
        collider.isTrigger = true;
        collider.radius = radius;

        //Adding needed components
        Rigidbody rig = aoe.AddComponent<Rigidbody>();
        // Trigger events need a Rigidbody on one side; kinematic keeps the sphere still.
        rig.isKinematic = true;

        // Start, which builds the damage event from these fields, runs after this method sets
        // them.
        Bullet bullet = aoe.AddComponent<Bullet>();
        bullet.damage = hostBullet.damage;
        bullet.aoe = true;
        bullet.isBombAoe = hostBullet.isBomb;
        bullet.penetrates = true;
        bullet.owner = hostBullet.owner;
        bullet.team = hostBullet.team;
        bullet.enabled = true;

        aoe.transform.position = transform.position;
        aoe.transform.rotation = transform.rotation;

        Destroy(aoe, time);
        return aoe;
    }
}
