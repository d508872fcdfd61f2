/*
 * Heals the object in whole points. Each physics step adds healPerSecond × dt while the Airfoil's
 * recentMotion is at most motionThreshhold and no positive damage arrived within
 * lastDamageThreshhold seconds. Whole points are sent as OnHeal messages, and the fraction carries
 * over.
 */
using UnityEngine;

public class AutoHeal : MonoBehaviour
{
	public bool heal;
    public float motionThreshhold = 0.2f;
    public float lastDamageThreshhold = 10f;
    public int healPerSecond = 1;

    Airfoil airfoil;
    Destroyable destroyable;

    /// <summary>
    /// Holds the Time.fixedTime of the last positive damage.
    /// </summary>
    private float timeSinceLastDamage;

    public float healCharge { get; private set; }

    private float healPoints = 0f;

    void Awake()
    {
        airfoil = GetComponent<Airfoil>();
        destroyable = GetComponent<Destroyable>();
    }

    void FixedUpdate()
    {
        heal = true;
        if (airfoil.recentMotion > motionThreshhold)
        {
            heal = false;
        }
        else if (Time.fixedTime - timeSinceLastDamage < lastDamageThreshhold)
        {
            heal = false;
        }
        if (heal)
        {
            // Example: healPerSecond 1 and a 0.02 s step give one point every 50 steps.
            healPoints += Time.fixedDeltaTime * healPerSecond;
            int healAmount = Mathf.FloorToInt(healPoints);
            if (healAmount > 0)
            {
                gameObject.SendMessage("OnHeal", healAmount);
                healPoints -= healAmount;
            }
        }
    }

    void OnDamaged(DamageEvent d)
    {
        if (d.damage > 0)
        {
            timeSinceLastDamage = Time.fixedTime;
        }
    }
}
