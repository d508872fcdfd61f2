/*
 * Data-only component holding a projectile's settings: damage, speed, range, team, explosion
 * prefab, drift and several timing delays, plus flags for penetration, area effect, continuous
 * force and booming only on a hit.
 */
using UnityEngine;

public class CustomBullet : MonoBehaviour
{
    public int damage = 100;
    public float speed = 100f;
    public float range = 1000f;
    public GameObject boomPrefab;
    public int team;
    public bool penetrates;
    public bool aoe;
    public float drift;
    public float ignitionDelay;
    public bool multiplyDriftByRecentMotion;
    public float recentMotionDriftMultiplier = 1;
    public float accelerationDelay;
    public float triggerDelay;
    public bool continuousForce;
    public Vector3 manualVelocity;
    public AudioClip releaseSound;
    public bool onlyBoomOnHit;
}
