/*
 * Turns a destroyed aircraft into a falling wreck. AddCorpse attaches it, and Start frees or
 * freezes the body, strips the AI and combat components and spawns the death effects. Each frame
 * it forces the Airfoil to roll, dive and stay engine-off. The wreck explodes and is removed when
 * it goes below height 0 or hits anything except bullets and vehicles flagged
 * dontHurtCollidingVehicles.
 */
using UnityEngine;

public class AirfoilCorpse : MonoBehaviour
{
    public DeathFXSettings deathFX;

    Airfoil airfoil;
    private new Rigidbody rigidbody;

    const float roll = 1f;
    const float dive = 0.1f;

    /// <summary>
    /// deathFX is assigned right after AddComponent, before this component's Start runs and uses
    /// it.
    /// </summary>
    public static void AddCorpse(GameObject host, DeathFXSettings deathFX)
    {
        AirfoilCorpse fx = host.AddComponent<AirfoilCorpse>();
        fx.deathFX = deathFX;
    }

    void Start()
    {
        airfoil = GetComponent<Airfoil>();
        rigidbody = GetComponent<Rigidbody>();

        if (GetComponent<MeshCollider>() != null)
        {
            // Bodies with a MeshCollider stay kinematic and are moved down by FixedUpdate instead
            // of by physics.
            rigidbody.isKinematic = true;
        }
        else
        {
            rigidbody.useGravity = true;
            rigidbody.isKinematic = false;
            rigidbody.constraints = RigidbodyConstraints.None;
        }

        AIFlyer aiFlyer = GetComponent<AIFlyer>();
        if (aiFlyer != null) {
            GameObject.Destroy(aiFlyer);
        }

        AeroUpgrader aeroUpgrade = GetComponent<AeroUpgrader>();
        if (aeroUpgrade != null) {
            GameObject.DestroyImmediate(aeroUpgrade);
        }

        Fighter fighter = GetComponent<Fighter>();
        if (fighter != null) {
            GameObject.Destroy(fighter);
        }

        deathFX.AddFX(transform);
    }

    void Update()
    {
        // Repeated every frame, so the wreck keeps spinning and sinking and its throttle stays at
        // 0.
        airfoil.Roll(roll);
        airfoil.Dive(dive);
        airfoil.CutEngines();
        if (transform.position.y < 0)
        {
            KillCorpse();
        }

    }

    void FixedUpdate()
    {
        if (rigidbody.isKinematic)
        {
            //apply gravity
            transform.Translate(Physics.gravity * 5f * Time.fixedDeltaTime, Space.World);
        }
        else
        {
            rigidbody.drag = dive;
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.CompareTag("Bullet"))
        {
            return;
        }

        Destroyable destroyable = collision.gameObject.GetComponent<Destroyable>();
        if (destroyable != null && destroyable.dontHurtCollidingVehicles)
        {
            return;
        }

        KillCorpse();
    }

    void KillCorpse()
    {
        deathFX.boomPrefab.Spawn(transform.position, Quaternion.identity);
        // Destroy takes effect at the end of the frame, so the child particle systems can still be
        // found on the next line.
        Destroy(gameObject);
        ParticleAutodestruct[] deaths = GetComponentsInChildren<ParticleAutodestruct>();
        foreach (ParticleAutodestruct death in deaths) {
            death.DestroyGracefully();
        }
    }
}
