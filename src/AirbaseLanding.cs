/*
 * Lets an aircraft of the airbase's team land here. A trigger checks the aircraft's team and
 * flight attitude, records one lander and sends it OnBeginLanding. For the player, the docking
 * cost is charged first; five seconds later OnEnterAirbase hands the player to the Director at
 * spawnPoint and destroys the landed aircraft. A launch coroutine plays the platform tilt
 * animation and refuses landings until the clip ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AirbaseLanding : MonoBehaviour
{
    public Transform airbaseParent;
    public Transform spawnPoint;
    public DockingArea dockingArea;
    /// <summary>
    /// The aircraft currently landing; while it is set, any other aircraft entering the trigger is
    /// ignored, so only one lands at a time.
    /// </summary>
    public Airfoil lander;

    public int team;
    public AnimationCurve platformAnimation;

    private bool isLaunching;

    private void Awake()
    {
        // When the parent has a Destroyable, its team replaces the Inspector value.
        Destroyable destroyable = airbaseParent.GetComponent<Destroyable>();
        if (destroyable != null)
        {
            this.team = destroyable.team;
        }

        if (airbaseParent.GetComponent<Animation>() != null)
        {
            string animName = "airbase_platform_tilt";

            bool animationFound = (airbaseParent.GetComponent<Animation>().GetClip(animName) != null);
            if (animationFound)
            {
                // The tilt clip is stopped at load and is only played by name later in
                // OnBeginLaunch.
                airbaseParent.GetComponent<Animation>().Stop();
            }
            else
            {
                Debug.LogError("-- Animation not found! --");
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // Unity still sends trigger callbacks to disabled components, so the enabled flag has to
        // be checked by hand.
        if (!enabled)
        {
            return;
        }

        if (isLaunching)
        {
            Debug.LogWarning("Tried to land while launching!");
            return;
        }

        Airfoil air = other.GetComponent<Airfoil>();
        Destroyable destroyable = other.GetComponent<Destroyable>();

        if (lander == null && air != null && destroyable != null && destroyable.team == this.team && CanLand(air))
        {
            bool playerLanding = Director.Instance.IsPlayer(other.gameObject);
            if (playerLanding)
            {
                int cost = 0;
                if (dockingArea != null)
                {
                    cost = dockingArea.cost;
                }

                PlayerProgress profile = GameSettings.GetProgress((int)SaveSlot.Profile);
                // Landing goes ahead only when the purchase succeeds; a failed purchase leaves
                // lander unset, so the player can try again by entering the trigger again.
                bool success = profile.Buy(cost, false);
                if (success)
                {
                    Debug.Log("Engaging landing sequence");
                    lander = air;
                    lander.gameObject.SendMessage("OnBeginLanding");
                    Invoke("OnEnterAirbase", 5.0f);
                }
            }
            else
            {
                Debug.Log("Engaging landing sequence");
                lander = air;
                lander.gameObject.SendMessage("OnBeginLanding");
            }
        }
    }

    private IEnumerator OnBeginLaunch()
    {
        if (airbaseParent.GetComponent<Animation>() != null)
        {
            string animName = "airbase_platform_tilt";
            airbaseParent.GetComponent<Animation>().Play(animName);
            airbaseParent.GetComponent<AudioSource>().Play();

            isLaunching = true;
            // isLaunching stays true for exactly the clip length, and OnTriggerEnter rejects
            // landings during that time.
            yield return new WaitForSeconds(airbaseParent.GetComponent<Animation>()[animName].length);
            isLaunching = false;
        }
    }

    private void OnEnterAirbase()
    {
        // lander is never set back to null; after DestroyLander it compares equal to null once
        // Unity has destroyed the object, which frees the airbase for the next lander.
        if (lander == null)
        {
            return;
        }

        Debug.Log("Landing at airbase '" + gameObject.name + "'... " + lander.gameObject.name);
        if (lander.gameObject.CompareTag("Player"))
        {
            Fighter player = lander.GetComponent<Fighter>();
            Director.Instance.OnPlayerLanded(player, spawnPoint, false);
        }
        DestroyLander();
    }

    private void DestroyLander()
    {
        if (lander == null)
        {
            return;
        }

        Debug.Log("Destroying lander: " + lander.name);
        FlightController flightController = lander.transform.GetComponentInChildren<FlightController>();
        if (flightController != null)
        {
            // allow missiles to continue chasing target
            flightController.transform.parent = null;
        }

        Destroy(lander.gameObject);
    }

    private bool CanLand(Airfoil air)
    {
        // Example: an enabled aircraft at throttle 1.0, climbing at 10 degrees and banking at 50
        // degrees is refused because the bank exceeds 45.
        return (air.enabled
            && air.throttle <= 1.1f
            && Mathf.Abs(air.climbAngle) < 30.0f
            && Mathf.Abs(air.bankAngle) < 45.0f);
    }
}
