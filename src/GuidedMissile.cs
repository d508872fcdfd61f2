/*
 * Steers a missile each physics step, either at a point under the owner's camera or at a
 * lead-predicted position of a tracked transform. Start resolves the owner and an optional
 * auto-locked target, then warns the target. FixedUpdate measures the target's velocity from its
 * displacement and refreshes a cached position only every few tenths of a second, moving that
 * estimate forward by its velocity in between. It then slerps toward the predicted point.
 * OnLostTarget, OnKill and OnSwitchTarget broadcast alert messages to the target and owner. Static
 * CanGuide and IsInvalidTarget let other code test a weapon against a Destroyable.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class GuidedMissile : MonoBehaviour {
    public GuidanceMethod guidance = GuidanceMethod.FireAndForget;
    public GuidanceAspect aspect = GuidanceAspect.Any;
    public float maxTurnSpeed = 1;
    public Transform guidedTarget;
    public float targettingCone = 1;
    public float lockOnSpeed = 30; //meters per second. How fast will this thing gain a lock?
    float idleKillDelay = 1.5f;
    public float turnWarmupTime;
    public float wander;
    public bool autoLock;
    public bool dontKillWhenLostTarget;
    public bool isGuidedBomb;

    /// <summary>
    /// Lead scale passed to Weapon.GetPredictedPosition; Start replaces it with playerLeadAmount
    /// for player missiles.
    /// </summary>
    float leadAmount = 0.7f;
    float guidanceDelay = 0.2f; //if you fire, at least delay guidance a little bit so you can see bullets bend
    /// <summary>
    /// Seconds between snapshots of the target's position and velocity: Start sets 1 for most
    /// owners and 0.5 for the player.
    /// </summary>
    float currentGuidanceLag = 1;
    const float playerLeadAmount = 0.7f;
    const float playerGuidanceLag = 0.5f;
    bool isPlayerMissile;
    const bool playerMissileSlowdown = true;
    bool shouldSlowdown;
    float slowdownDistance = 50;
    float slowdownSpeed = 0.2f;
    /// <summary>
    /// Holds a squared speed, compared against velocity.sqrMagnitude.
    /// </summary>
    float minVelocity2 = 100;   //low-ish speed for the slowdown, so it doesn't start with zero (which causes a little jerk)

    Bullet bullet;
    new Rigidbody rigidbody;
    float turnSpeed;		// How fast do we approach the desired rotation?
    /// <summary>
    /// Point the missile steers at; in CameraMark mode Vector3.zero means no point has been marked
    /// yet.
    /// </summary>
    Vector3 predictedPosition;

    GameObject guidedOwner;
    FlightController guidedController;
    float launchTime;
    float lastGuidanceUpdate;
    const float guidanceLag = 1; //similar to turn warmup time

    Vector3 guidedPosition;
    Vector3 guidedVelocity;
    float guidedVelocityDelta;
    Vector3 realVelocity;
    Vector3 lastRealPosition;

    float confidence;


    // Use this for initialization
    void Start() {
        bullet = GetComponent<Bullet>();
        rigidbody = GetComponent<Rigidbody>();
        guidedOwner = bullet.owner;

        if (autoLock) {
            guidedTarget = GetBestTarget();
        }

        // Camera modes need no tracked target; other modes with no target go straight to
        // OnLostTarget, which schedules the kill.
        if (guidance != GuidanceMethod.Camera && guidance != GuidanceMethod.CameraMark) {
            if (guidedTarget == null) {
                OnLostTarget();
            }
            else {
                guidedTarget.BroadcastMessage("OnMissileAlert", this, SendMessageOptions.DontRequireReceiver);
            }
        }

        launchTime = Time.fixedTime;
        currentGuidanceLag = guidanceLag;

        // Only player-owned missiles get a FlightController, so camera-guided missiles from other
        // owners find no camera and never steer.
        if (guidedOwner.CompareTag("Player")) {
            isPlayerMissile = true;
            leadAmount = playerLeadAmount;
            currentGuidanceLag = 0.5f; //shorten the time the missiles are out of date.
            guidedController = guidedOwner.GetComponentInChildren<FlightController>();
        }

        // Slowdown applies only to player missiles that are not bombs and keep a continuous force.
        shouldSlowdown = isPlayerMissile && !bullet.isBomb && bullet.continuousForce;

        StartCoroutine(GuidanceStartup());
    }

    /// <summary>
    /// Start takes the first snapshot; the first FixedUpdate only seeds lastRealPosition and
    /// measures zero velocity. The snapshot after the second physics step is the first that can
    /// copy a real velocity, and each call also resets the lag timer.
    /// </summary>
    IEnumerator GuidanceStartup() {
        UpdateGuidance();
        yield return new WaitForFixedUpdate();
        UpdateGuidance();
        yield return new WaitForFixedUpdate();
        UpdateGuidance();
    }

    /// <summary>
    /// Picks the nearest enemy whose direction lies within targettingCone degrees of the missile's
    /// forward, comparing squared distances. It falls back to a scene search when there is no
    /// Director, and returns null when nothing is inside the cone.
    /// </summary>
    Transform GetBestTarget() {
        Destroyable ownerDestroyable = guidedOwner.GetComponent<Destroyable>();
        List<Destroyable> enemies;

        if (Director.Instance != null) {
            enemies = Director.Instance.targets.Where(d => d.team != ownerDestroyable.team).ToList();
        }
        else {
            Destroyable[] destroyables = FindObjectsOfType<Destroyable>();
            enemies = destroyables.Where(d => d.team != ownerDestroyable.team).ToList();
        }

        Transform bestTarget = null;
        float bestDistance = Mathf.Infinity;
        const float range = 100;

        //select the best possible target
        foreach (Destroyable enemy in enemies) {
            float angle = Vector3.Angle(transform.forward, enemy.transform.position - transform.position);
            if (angle < targettingCone) {
                float distance2 = (enemy.transform.position - transform.position).sqrMagnitude;
                if (distance2 < bestDistance) {
                    bestDistance = distance2;
                    bestTarget = enemy.transform;
                }
            }
        }

        return bestTarget;
    }

    /// <summary>
    /// Needs Director.Instance. Range is measured from the owner, not the bullet, and must be at
    /// most the bullet's range.
    /// </summary>
    public static List<Destroyable> GetPossibleTargets(Destroyable ownerDestroyable, Bullet hostBullet, GuidedMissile hostGuided) {
        List<Destroyable> possible = new List<Destroyable>();
        float range = hostBullet.range;

        List<Destroyable> enemies = Director.Instance.targets.Where(d => d.team != ownerDestroyable.team).ToList();
        
        foreach (Destroyable enemy in enemies) {
            if (CanGuide(hostGuided.aspect, hostGuided.guidance, hostGuided.targettingCone, enemy, ownerDestroyable.transform, hostBullet.transform)) {
                float distance = (enemy.transform.position - ownerDestroyable.transform.position).magnitude;
                if (distance <= range) {
                    possible.Add(enemy);
                }
            }
        }

        return possible;
    }

    void FixedUpdate() {
        turnSpeed = maxTurnSpeed;

        // Camera re-aims every step. CameraMark aims once, while predictedPosition is still zero,
        // and then keeps steering at that stored point.
        if (guidance == GuidanceMethod.Camera || guidance == GuidanceMethod.CameraMark) {
            //we don't need to predict an enemy's position if we are just lining up for a shot.
            FlightCamera flightCamera = guidedController != null ? guidedController.flightCamera : null;
            if (flightCamera == null && (guidance == GuidanceMethod.Camera || predictedPosition == Vector3.zero)) {
                return;
            }

            if (guidance == GuidanceMethod.Camera || predictedPosition == Vector3.zero) {
                Ray ray = new Ray(flightCamera.transform.position, flightCamera.transform.forward);
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit)) {
                    predictedPosition = hit.point;
                }
                else {
                    // On a miss, aim 10000 units along the camera's view.
                    predictedPosition = flightCamera.transform.position + flightCamera.transform.forward * 10000;
                }
            }

            TurnTowards(predictedPosition);
        }
        else if (guidedTarget != null) {
            //we need to know velocity. having a target implies we know where they are (and can track them)
            if (lastRealPosition == Vector3.zero) {
                lastRealPosition = guidedTarget.position;
            }

            Vector3 lastRealVelocity = realVelocity;
            Vector3 pd = guidedTarget.position - lastRealPosition;     //displacement
            // For example, a 0.5 m move in a 0.02 s step gives 25 m/s.
            realVelocity = pd / Time.fixedDeltaTime;    //velocity
            lastRealPosition = guidedTarget.position;

            //with these, we can get an estimated position
            if (guidedPosition == Vector3.zero || Time.fixedTime - lastGuidanceUpdate > currentGuidanceLag) {
                UpdateGuidance();
            }
            else {
                guidedPosition += guidedVelocity * Time.fixedDeltaTime;
            }

            //take the prediction calculated above and refine it using our position and bullet speed.
            Vector3 displacement = guidedPosition - transform.position;
            float d = displacement.magnitude;

            // Distance is to the estimated position, not the live transform.
            if (d > bullet.range) {
                //too far away, give up!
                OnLostTarget();
                return;
            }

            bool guidanceTimePassed = Time.fixedTime - launchTime > guidanceDelay;
            // Semi-active guidance holds only while the owner's nose stays within the cone of the
            // missile-to-target direction, checked after guidanceDelay (0.2 s).
            if (guidanceTimePassed && guidance == GuidanceMethod.SemiActive) {
                if (guidedOwner == null) {
                    OnLostTarget();
                    return;
                }
                //we need to have kept the target in our gun sights.
                Vector3 directionToGuide = guidedPosition - transform.position;
                float deviation = Vector3.Angle(guidedOwner.transform.forward, directionToGuide);
                if (deviation > targettingCone) {
                    OnLostTarget();
                    return;
                }
            }

            float effectiveLeadAmount = leadAmount;
            // Guided bombs pass a fixed 10000 in place of bullet.speed.
            if (isGuidedBomb) {
                predictedPosition = Weapon.GetPredictedPosition(guidedPosition, guidedVelocity, d, 10000, effectiveLeadAmount, Vector3.zero);
            }
            else {
                predictedPosition = Weapon.GetPredictedPosition(guidedPosition, guidedVelocity, d, bullet.speed, effectiveLeadAmount, Vector3.zero);
            }

            if (aspect == GuidanceAspect.Ground) {
                // Ground-aspect missiles aim 7 units above the prediction.
                predictedPosition += new Vector3(0, 7, 0);
            }
            TurnTowards(predictedPosition);

            //if this is turning too fast, we lost the aircraft and killing it is a good idea.
            if (guidanceTimePassed && !CanLockOn(predictedPosition) && !isGuidedBomb) {
                OnLostTarget();
            }
            //if the missile is close and moving fast, the player may have a hard time avoiding it.
            //it may help to slow down the missiles near the player's final predicted position.
            
            if (shouldSlowdown && rigidbody != null) {
                if (d < slowdownDistance) {
                    if (rigidbody.velocity.sqrMagnitude > minVelocity2) {
                        // Each step removes slowdownSpeed × dt of the velocity: 0.2 × 0.02 = 0.4%
                        // at a 0.02 s step.
                        rigidbody.velocity -= rigidbody.velocity * slowdownSpeed * Time.fixedDeltaTime;
                    }
                }
                else {
                    //if we aren't slowing down, keep track of the maximum speed for the slowdown.
                    minVelocity2 = rigidbody.velocity.sqrMagnitude;
                }
            }
        }
        else {
            //idle
            predictedPosition = transform.position;
        }
    }

    /// <summary>
    /// The timestamp is updated even without a target, which delays the next refresh.
    /// </summary>
    void UpdateGuidance() {
        lastGuidanceUpdate = Time.fixedTime;

        if (guidedTarget == null) {
            return;
        }


        guidedPosition = guidedTarget.position;
        guidedVelocity = realVelocity;
    }

    void OnDrawGizmos() {
        Gizmos.DrawWireSphere(predictedPosition, 1);
    }

    /// <summary>
    /// Ends the target's alert and clears it, tells the owner, then has the bullet run OnKill after
    /// idleKillDelay unless dontKillWhenLostTarget is set.
    /// </summary>
    void OnLostTarget() {
        if (guidedTarget != null) {
            guidedTarget.BroadcastMessage("OnMissileAlertEnded", this, SendMessageOptions.DontRequireReceiver);
            guidedTarget = null;
        }

        if (guidedOwner != null) {
            guidedOwner.BroadcastMessage("OnLostMissile", this, SendMessageOptions.DontRequireReceiver);
        }

        if (!dontKillWhenLostTarget && bullet != null) {
            bullet.Invoke("OnKill", idleKillDelay);
        }
    }

    /// <summary>
    /// The fraction is capped at 1. With maxTurnSpeed 1 and a 0.02 s step, each step closes 2% of
    /// the remaining angle.
    /// </summary>
    void TurnTowards(Vector3 pos) {
        Vector3 dir = pos - transform.position;
        Quaternion desiredRotation = Quaternion.LookRotation(dir);
        float t = Mathf.Min(turnSpeed * Time.fixedDeltaTime, 1);
        transform.rotation = Quaternion.Slerp(transform.rotation, desiredRotation, t);
    }

    void OnDestroy() {
        OnKill();
    }

    void OnKill() {
        //send ending message
        if (guidedTarget != null) {
            guidedTarget.BroadcastMessage("OnMissileAlertEnded", this, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Message receiver; newTarget is messaged right away, so it must be non-null.
    /// </summary>
    void OnSwitchTarget(Transform newTarget) {
        if (guidedTarget != null) {
            guidedTarget.BroadcastMessage("OnMissileAlertEnded", this, SendMessageOptions.DontRequireReceiver);
        }

        guidedTarget = newTarget;
        guidedTarget.BroadcastMessage("OnMissileAlert", this, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Strictly less than targettingCone, in degrees.
    /// </summary>
    public bool CanLockOn(Vector3 targetPos) {
        float validAngle = Vector3.Angle(transform.forward, targetPos - transform.position);
        return validAngle < targettingCone;
    }

    /// <summary>
    /// A null weapon can never guide.
    /// </summary>
    public static bool CanGuide(WeaponDescription weapon, Destroyable guidedTargetDestroyable, Transform owner, Transform missile) {
        if (weapon == null) {
            return false;
        }

        return CanGuide(weapon.guidanceAspect, weapon.guidanceMethod, weapon.targetCone, guidedTargetDestroyable, owner, missile);
    }

    /// <summary>
    /// The aspect check rejects air targets for Ground and ground targets for Air. FireAndForget
    /// always fails. SemiActive needs the owner aimed within the cone. Infrared needs the missile
    /// facing within 90° of the target's own facing, that is, roughly along its heading. Other
    /// methods pass.
    /// </summary>
    public static bool CanGuide(GuidanceAspect guidanceAspect, GuidanceMethod guidanceMethod, float targetCone, Destroyable guidedTargetDestroyable, Transform owner, Transform missile) {
        Transform guidedTarget = guidedTargetDestroyable.transform;

        if (guidanceAspect == GuidanceAspect.Air || guidanceAspect == GuidanceAspect.Ground) {
            bool targetIsFlying = guidedTargetDestroyable.isAirTarget;
            if ((targetIsFlying && guidanceAspect == GuidanceAspect.Ground) || (!targetIsFlying && guidanceAspect == GuidanceAspect.Air)) {
                //we wouldn't direct an air-to-ground missile to a non-flying unit
                return false;
            }
        }

        if (guidanceMethod == GuidanceMethod.FireAndForget) {
            return false;	//these aren't really guided
        } else if (guidanceMethod == GuidanceMethod.SemiActive) {
            //if the player missed the target, what good is semi-active guidance?
            float deviation = Vector3.Angle(owner.transform.forward, guidedTarget.position - missile.position);
            if (deviation > targetCone) {
                return false;
            }
        } else if (guidanceMethod == GuidanceMethod.Infrared) {
            float angle = Vector3.Angle(missile.forward, guidedTargetDestroyable.Forward);
            if (angle > 90) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// A null description means aspect None, which never makes a target invalid.
    /// </summary>
    public static bool IsInvalidTarget(Destroyable target, WeaponDescription weaponDesc) {
        GuidanceAspect aspect = GuidanceAspect.None;

        if (weaponDesc != null) {
            aspect = weaponDesc.guidanceAspect;
        }

        return IsInvalidTarget(target, aspect);
    }

    /// <summary>
    /// A null target counts as valid.
    /// </summary>
    public static bool IsInvalidTarget(Destroyable target, GuidanceAspect aspect) {
        if (target == null) {
            return false;
        }

        bool isInvalid = aspect == GuidanceAspect.Ground;
        bool isInvalid2 = aspect == GuidanceAspect.Air;

        bool isAir = target.isAirTarget;
        if ((isInvalid && isAir) || (isInvalid2 && !isAir)) {
            return true;
        }

        return false;
    }
}
