using UnityEngine;
using System.Collections.Generic;

public class Bullet : MonoBehaviour
{  
    public GameObject owner;

	/// <summary>
	/// the damage of the bullet
	/// </summary>
	public int damage = 100;

	/// <summary>
	/// the velocity of a bullet when it is first created
	/// </summary>
	public float speed = 100.0f;

	/// <summary>
	/// the distance the bullet will maximally travel before being destroyed
	/// </summary>
	public float range = 1000.0f;

    /// <summary>
    /// if non-null, spawn this object when the bullet dies
    /// </summary>
    public GameObject boomPrefab;

	/// <summary>
	/// the team whos aero owns this bullet
	/// </summary>
	public int team;

    /// <summary>
    /// Give each new bullet some gaussian variation, around its actual aim
    /// </summary>
    public float drift;

    /// <summary>
    /// used so that small shots can be penalized for a several seconds before catching up with a fast moving target
    /// </summary>
    public float ignitionDelay;

    /// <summary>
    /// used so that bullets like missiles can accelerate over a period of time
    /// </summary>
    public float accelerationDelay;

    public float triggerDelay = 0.0f;

    public Collider delayedTrigger;

    /// <summary>
    /// Does this object have a constant engine force that gives it forward thrust (used for small weapons that need to be able to change direction quite rapidly)
    /// </summary>
    public bool continuousForce;

    /// <summary>
    /// some weapons (like the mining laser) can penetrate multiple targets, without being destroyed
    /// </summary>
    public bool penetrates;

    /// <summary>
    /// An Area of Effect weapon will hurt victims mid-flight, even if it dies before hitting the victim
    /// </summary>
    public bool isBombAoe = false;
    public bool aoe;

    public bool multiplyDriftByRecentMotion;
    public float recentMotionDriftMultiplier = 1.0f;

    public Vector3 manualVelocity;
    /// <summary>
    /// play this once, just after the shot is released
    /// </summary>
    public AudioClip releaseSound;

    DestroyTimer    destroyer;
    float           travelled = 0.0f;

    private Vector3 oldPosition = Vector3.zero;
    /// <summary>
    /// Scales speed into the lifetime formula in Start: speed 100, range 1000 gives 1000 / (100 *
    /// 0.017) ≈ 588 s before OnKill.
    /// </summary>
    float        speedRangeRatio = 0.017f;
    bool            hasSplit = false;

    bool            hasHit = false;
    public bool     onlyBoomOnHit = false;

    float           sphereCastRadius = 1.0f;

    Rigidbody       rigidbody;
    Collider        collider;

    public bool isBomb
    {
        get
        {
            // A bomb is a gravity-driven shot with zero speed, launched only by the sideways drift
            // force below.
            return actualSpeed == 0.0f && rigidbody != null && rigidbody.useGravity;
        }
    }

    // for bullets that accelerate over time
    float actualSpeed = 0.0f;
    bool  engineActive;
    float accelerationTime;
    float maxVelocity;

    void Awake()
    {
        rigidbody = GetComponent<Rigidbody>();
        collider = GetComponent<Collider>();
        actualSpeed = speed;
    }

    // Use this for initialization
    void Start()
    {
        ObjectPoolExtensions.CreatePool(boomPrefab);


        if (multiplyDriftByRecentMotion)
        {
            // Requires owner to have an Airfoil; drift grows with the owner's recent motion.
            drift *= owner.GetComponent<Airfoil>().recentMotion * recentMotionDriftMultiplier;
        }

        TrailRenderer trail = GetComponentInChildren<TrailRenderer>();
        if (trail != null)
        {
            trailRoot = trail.transform;
        }

        if (rigidbody != null)
        {
            if (isBomb)
            {
                // create a floaty effect with mortars
                Vector3 randomDir = UnityEngine.Random.insideUnitSphere * drift;
                if (owner != null)
                {
                    randomDir = owner.transform.TransformDirection(randomDir);
                }
                // Vertical part is dropped so drift spreads mortars horizontally only.
                randomDir.y = 0.0f;
                rigidbody.AddForce(randomDir);

            }
            else
            {
                if (ignitionDelay <= 0)
                {
                    Ignition();
                }
                else
                {

                    // starts to fly down, then rocket motor starts up
                    float clusterMultiplier = 250.0f;
                    // Forces scale with 1 / ignitionDelay, so a shorter delay gives a harder drop
                    // and sideways kick before the motor starts.
                    rigidbody.AddForce(transform.up * -clusterMultiplier * (1.0f / ignitionDelay) );
                    rigidbody.AddForce(transform.right * clusterMultiplier * (1.0f / ignitionDelay) * (UnityEngine.Random.value - 0.5f));
                    if( releaseSound != null )
                        GetComponent<AudioSource>().PlayOneShot(releaseSound);
                    // A TrailRenderer child, if any, is hidden until Ignition turns it on.
                    if (trailRoot != null)
                        trailRoot.gameObject.SetActive(false);
                    Invoke("Ignition", ignitionDelay);
                }
            }
        }

		destroyer = GetComponent<DestroyTimer>();
        oldPosition = transform.position;


        GuidedMissile gm = GetComponent<GuidedMissile>();

		// Bullet Range: cut off the life of the bullet based on speed and range of shooter
		if (range > 0.0f)
		{
            // Get travel speed, and multiply with speedRangeRatio
            float travelSpeed = Mathf.Abs(speed) * speedRangeRatio;

            // divide by range
            float delay = range / travelSpeed;

            // Delayed-ignition shots get their coast time added so they still fly the full range.
            delay += ignitionDelay;

            if (gm != null)
            {
                // Guided missiles live 25% longer since steering makes their path longer than a
                // straight line.
                delay *= 1.25f;
            }

            // Forward to Cleanup
            Invoke("OnKill", delay);
        }

        damageEvent = new DamageEvent();
        damageEvent.damage = damage;
        damageEvent.owner = owner;
        damageEvent.team = team;
        damageEvent.bullet = gameObject;

        // Only AoE or penetrating shots can hit more than once, so only they track already-hit
        // objects.
        if( aoe || penetrates )
        {
            alreadyHit = new List<GameObject>();
        }

        if( aoe )
        {
            if( boomPrefab != null )
            {
                GameObject spawnedBoom = boomPrefab.Spawn(transform.position, transform.rotation);
                Invoke("Recycle", spawnedBoom.GetComponent<ParticleSystem>().duration);
            }
        }

        // When the explosion is itself a Bullet, or a BulletAOE is attached, damage comes from
        // that area effect, and OnHit skips direct damage so targets are not hit twice.
        if ((boomPrefab != null && boomPrefab.GetComponent<Bullet>() != null) || GetComponent<BulletAOE>() != null)
        {
            hasAoEBoom = true;
        }

        if (triggerDelay > 0.0f)
        {
            if (delayedTrigger != null)
            {
                delayedTrigger.enabled = false;
            }
            else
            {
                // Turns the collider off so the shot cannot hit its launcher before triggerDelay
                // has passed.
                GetComponent<Collider>().enabled = false;
            }
            Invoke("EnableTrigger", triggerDelay);
        }
    }

    private bool hasAoEBoom = false;
    Transform       trailRoot;

    void EnableTrigger()
    {
        if (delayedTrigger != null)
        {
            delayedTrigger.enabled = true;
        }
        else
        {
            GetComponent<Collider>().enabled = true;
        }
    }

    void Ignition()
    {
        if( trailRoot != null )
            trailRoot.gameObject.SetActive( true );

        accelerationTime = accelerationDelay;

        // With an acceleration delay the forward force is added gradually in FixedUpdate instead
        // of all at once.
        if (accelerationDelay <= 0.0f)
        {
            rigidbody.AddForce(transform.forward * actualSpeed);
        }

        rigidbody.AddForce(UnityEngine.Random.insideUnitSphere * drift);
        engineActive = true;

        AudioSource source = GetComponent<AudioSource>();
        if( source != null && !source.isPlaying )
        {
            source.Play();
        }
    }

    public void ApplyDamage(GameObject other)
    {
        // Has the object that we hit a Destroyable?
        other.SendMessage("OnDamage", damageEvent, SendMessageOptions.DontRequireReceiver);
    }

    void OnTriggerEnter(Collider other)
    {
        if( !other.isTrigger)
            OnHit( other.gameObject );
    }

    /// <summary>
    /// Without friendlyFireCheck anything hit is damaged; with it only a Destroyable on another
    /// team is.
    /// </summary>
    void OnHit(GameObject other, bool friendlyFireCheck = false)
    {
        bool canDamage = true;

        if (friendlyFireCheck)
        {
            Destroyable dest = other.GetComponent<Destroyable>();
            canDamage = dest != null && dest.team != team;
        }

        hasHit = true;
        if (!hasAoEBoom)
        {
            if (canDamage)
            {
                // Put all damaging things here for everything to behave as previous, like singular explosions not doing 2 things
                ApplyDamage(other.gameObject);
            }
        }

        if( !penetrates )
        {
            // Goes through SendMessage so OnKill also reaches other components on the object, such
            // as BulletAOE.
            gameObject.SendMessage("OnKill");
        }
        if( aoe )
        {
            alreadyHit.Add( other.gameObject );
        }
    }

    private void OnTriggerStay( Collider other )
    {
        if( aoe )
        {
            // An area trigger keeps damaging objects that enter later, but each object only once.
            if ( !other.isTrigger && !alreadyHit.Contains( other.gameObject ) )
            {
                Debug.Log( "AoE Bullet hit " + other.gameObject.name );
                OnTriggerEnter( other );
            }
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        if (!collision.collider.isTrigger)
            OnHit(collision.gameObject);
    }

    void Boom()
    {

        if (boomPrefab != null)
        {
            // The spawned explosion inherits owner, team and damage so its area damage is credited
            // to the shooter.
            GameObject notABomb = ObjectPoolExtensions.Spawn(boomPrefab, transform.position, transform.rotation);
            Bullet b = notABomb.GetComponent<Bullet>();
            if (b != null)
            {
                b.owner = owner;
                b.team = team;
                b.damage = damage;
            }
        }
    }

    // Kill out of range shots
	void OnKill()
	{
        SendMessage("OnLostTarget", SendMessageOptions.DontRequireReceiver);

        // With onlyBoomOnHit, a shot that times out without hitting anything vanishes with no
        // explosion.
        if (!onlyBoomOnHit || hasHit)
        {
            Boom();
        }

        foreach (TrailRenderer t in transform.GetComponentsInChildren<TrailRenderer>())
        {
            // Trails are detached and live three more seconds so they fade out rather than vanish
            // with the shot.
            t.transform.parent = null;
            Destroy(t.gameObject, 3.0f);
        }
        Recycle();
	}

    void Recycle()
    {
        Destroy(gameObject);
    }

    void FixedUpdate()
    {
        if (continuousForce && engineActive)
        {
            // constrain our velocity to look like a ballistic missile
            float velocity = rigidbody.velocity.magnitude;

            if (accelerationDelay > 0.0f && accelerationTime > 0.0f)
            {
                accelerationTime -= Time.fixedDeltaTime;

                float acceleration = actualSpeed / accelerationDelay;

                rigidbody.AddForce(transform.forward * acceleration * Time.fixedDeltaTime);
            }

            // Velocity is rebuilt along the facing each physics step, keeping speed while steering
            // from rotation changes; gravity shots keep their own vertical speed.
            Vector3 velocityVector = transform.forward * velocity + UnityEngine.Random.insideUnitSphere * drift;
            if (rigidbody.useGravity)
            {
                velocityVector.y = rigidbody.velocity.y;
            }

            rigidbody.velocity = velocityVector;
        }
    }

    // upgrades increase properties of the bullet
	public void ApplyUpgrade(WeaponData upgrade)
	{
		// Upgrades add to the base values, so applying the same upgrade twice counts twice.
		damage += upgrade.damage;
        speed += upgrade.speed;
        range += upgrade.range;
        Weapon weapon = GetComponent<Weapon>();
        if (weapon != null)
        {
            weapon.maxClipSize += upgrade.mirvCount;
        }
        GuidedMissile guidedMissilePortion = GetComponent<GuidedMissile>();
        if (guidedMissilePortion != null)
        {
            guidedMissilePortion.targettingCone += upgrade.targetCone;
        }
    }
    DamageEvent damageEvent;

    List<GameObject>    alreadyHit;

    public void SetImpactPoint( Vector3 pos )
    {
        damageEvent.impactPoint = pos;
    }
}
