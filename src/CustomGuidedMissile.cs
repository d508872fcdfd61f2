/*
 * Guided-missile tuning values: guidance method and aspect, turn warm-up and maximum turn speed,
 * targeting cone, lock-on speed, wander, and flags for auto-lock, target loss and bomb mode.
 */
using UnityEngine;

public class CustomGuidedMissile : MonoBehaviour
{
    public float turnWarmupTime = 0;
    public GuidanceMethod guidance = GuidanceMethod.FireAndForget;
    public GuidanceAspect aspect = GuidanceAspect.Both;
    public float maxTurnSpeed = 1;
    public float targettingCone = 30;
    public float lockOnSpeed = 30;
    public float wander;
    public bool autoLock;
    public bool dontKillWhenLostTarget;
    public bool isGuidedBomb;
}
