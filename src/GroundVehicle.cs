using UnityEngine;

public class GroundVehicle : MonoBehaviour
{
    public Transform turretRoot;
    public Transform animationRoot;
    public AudioSource engineAudio;

    //thrust and drag
    public float maxThrust = 10000.0f;
    public float throttleChangeSpeed = 0.5f;
    public float baseDrag = 2.0f;

    //pitch/yaw/roll
    public Vector3 yprSpeed = Vector3.one;  //speed in degreespersec
    public float maxPitch = 45;    //max degrees to pitch up or down
    public float maxTwist = 90;    //max degrees left or right
    private float yprBonus = 1.0f; //for things like barrel roll

    private float reverseThrottleMax = -0.5f;               //reverse thrust can't be as strong as real thrust!
    /// <summary>
    /// 1/3500, so a thrust of 115 gives 115/3500 ≈ 0.033.
    /// </summary>
    private float thrustToAnimationSpeedRatio = 0.00028571428f; //make it so that a given thrust (115/s) corresponds to a 0.033f animation speed

    //state
    private bool thrusting;
    private float throttleDiff;
    private float _throttle;

    public float throttle
    {
        get { return _throttle; }
        set
        {
            // Throttle stays within [-0.5, 1], so engine pitch runs from 0.75 to 1.5.
            _throttle = Mathf.Clamp(value, reverseThrottleMax, 1.0f);
            if (engineAudio != null)
            {
                engineAudio.pitch = 1.0f + _throttle * 0.5f;
            }
        }
    }

    // Use this for initialization
    void Start()
    {

    }

    void FixedUpdate()
    {
        // throttleDiff is nonzero only if Thrust ran since the last physics step. With a 0.02 s
        // step and speed 0.5, each step removes 2% of the throttle.
        if (throttleDiff == 0)
        {
            //tapper the throttle off as if it were being pushed by an imaginary slower
            throttle = Mathf.Lerp(throttle, 0, Time.fixedDeltaTime * throttleChangeSpeed * 2);
            if (Mathf.Abs(throttle) < 0.01f)
                throttle = 0; //forcibly turn off thrusters and don't let "residual thrust" set in
        }
        
        //move   
        float thrust = maxThrust * throttle;

        // Force also scales with the fixed step: full throttle at 0.02 s gives 10000*0.02 = 200.
        GetComponent<Rigidbody>().AddForce(transform.forward * thrust * Time.fixedDeltaTime);

        //animate
        if (animationRoot != null)
        {
            if (!animationRoot.GetComponent<Animation>().isPlaying
                && throttle != 0)
            {
                animationRoot.GetComponent<Animation>().Play();
            } 

            if (animationRoot.GetComponent<Animation>().isPlaying)
            {
                if (throttle == 0)
                {
                    animationRoot.GetComponent<Animation>().Stop();
                    animationRoot.GetComponent<Animation>().Blend("mech_idle");
                }
                else
                {
                    // With throttle 1, maxThrust 10000 and drag 2: 10000/2/3500 ≈ 1.43.
                    float spd = thrustToAnimationSpeedRatio * throttle * (maxThrust / GetComponent<Rigidbody>().drag);
                    animationRoot.GetComponent<Animation>()["mech_lobo_walk"].speed = spd;
                }
            }

        }

        // Cleared every step, so the throttle eases off unless Thrust is called again before the
        // next step.
        throttleDiff = 0;
        thrusting = false;
    }

    public void Yaw(float amount)
    {   //only turn the root, so that we turn along with the turret
        // Only yaw uses yprBonus; pitch and roll ignore it.
        transform.Rotate(0, amount * Time.deltaTime * yprSpeed.y * yprBonus, 0);
    }

    public void Pitch(float amount)
    {  //don't go too far down or up
        float sway = amount * Time.deltaTime * yprSpeed.x;
        float pitch = turretRoot.localRotation.eulerAngles.x;
        // eulerAngles wraps to 0..360, so values above 200 are taken as negative, e.g. 350 becomes
        // -10.
        if (pitch > 200)
            pitch -= 360;
        pitch += sway;

        // A step that would pass the limit is skipped, not clamped, so the turret can stop short
        // of maxPitch.
        if (Mathf.Abs(pitch) <= maxPitch)
            turretRoot.Rotate(sway, 0, 0);
    }

    public void Roll(float amount)
    {   //don't go too far to the left or too far to the right
        float twist = amount * Time.deltaTime * yprSpeed.z;
        // Same wrap and skip rule as Pitch, applied to the turret's local y angle.
        float roll  = turretRoot.localRotation.eulerAngles.y;
        
        if (roll > 200)
            roll -= 360;
        roll += twist;

        if (Mathf.Abs(roll) <= maxTwist)
            turretRoot.Rotate(0, amount * Time.deltaTime * yprSpeed.z, 0, Space.World);
    }

    public void Thrust(float amount)
    {
        // At the default speed, each call changes throttle by amount*0.5*deltaTime before the
        // setter clamps it.
        this.throttleDiff = amount * throttleChangeSpeed * Time.deltaTime;
        this.throttle += throttleDiff;
        this.thrusting = true;
    }
}
