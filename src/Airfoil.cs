/*
 * Simulates arcade flight on a Rigidbody. Other scripts call Yaw, Pitch, Roll, Thrust or
 * SetTargetThrottle each frame to store input. Update smooths that input through per-axis inertia,
 * rotates the transform, then eases the throttle back toward 1. FixedUpdate turns throttle into
 * throttlePower and applies thrust, recomputes the climb and bank angles, then runs the
 * aerodynamics: drag tuning, bank-induced yaw, lift, airflow loss and forced diving. LateUpdate
 * poses the control surfaces and clears the per-frame thrust flags, so throttle only stays away
 * from 1 while Thrust keeps being called.
 */
using UnityEngine;
using UnityEngine.Events;

public class Airfoil : MonoBehaviour
{
    [Header("Primary Stats")]
    public float maxThrust = 1000f;
    /// <summary>
    /// Base rate of throttle change per second, used both by Thrust and by the ease back to
    /// neutral.
    /// </summary>
    public float throttleChangeSpeed = 0.5f;
    public float maxSpeed = 100f;
    /// <summary>
    /// Below this speed, ApplyAerodynamics drains airflow by 1 per second.
    /// </summary>
    public float stallAirspeed = 10f;

    [Header("Secondary Stats")]
    public float bankSpeed = 1f;
    public float wingArea = 15f;                 //15 = spitfire (m2) . 35 = zero.
    public float baseDrag = 1f;                  //0.014f = spitfire
    /// <summary>
    /// At a vertical climb the target drag becomes baseDrag divided by this; for example baseDrag 1
    /// and the default 3 give 0.333.
    /// </summary>
    public float climbPerformance = 3f;
    public float divePerformance = 1.5f;         //speed loss from steep descent.
    public float dragCoefficient = 0.05f;        //0.031f = spitfire, 0.5f = f86f
    /// <summary>
    /// Only read in Start; with the default maxThrust of 1000 it gives a maxLevelAirspeed of
    /// 14.222, the denominator of airspeedScalar.
    /// </summary>
    private readonly float airspeedRatio = 0.014222f;           //converts thrust into airspeed. (1.4222 f/s = 1 kt). this value was found empirically to match the level airspeed with the thrust.
    /// <summary>
    /// At or above this height, airflow is forced to 0, which cuts lift and pitch authority and
    /// makes the nose drop.
    /// </summary>
    public float ceiling = 1000f;                //effective ceiling where airspeed is hindered.
    /// <summary>
    /// Per-axis rotation rates in degrees per second: x is pitch and banking turn, y is yaw, z is
    /// roll.
    /// </summary>
    public Vector3 yprSpeed = Vector3.one;       //how fast bank/climb/dive
    /// <summary>
    /// Sets the spread of yprBonus. With 0.5, yprBonus runs from 1.5 down to 0.5 across the
    /// throttle range.
    /// </summary>
    public float throttleYprScalar = 0.5f;       //scales ypr speed with throttle

    [Header("Animated flight surfaces")]
    public float rudderMaxAngle = 30f;
    public float elevonMaxAngle = 45f;

    /// <summary>
    /// Kept between 0 and 1 by ApplyAerodynamics. It scales lift and pitch force, and isStalling
    /// turns true at 0.8 or below.
    /// </summary>
    private float airflow = 1f;                  //control effectiveness. at low speeds it diminishes.
    /// <summary>
    /// Recomputed every physics step from throttle, and multiplies every rotation force.
    /// </summary>
    private float yprBonus = 1f;                 //varies with throttle

    /// <summary>
    /// Raw input per axis (x pitch, y yaw, z roll); UpdateControls zeroes it every frame, so
    /// callers must resend input each frame.
    /// </summary>
    private Vector3 yprInput = Vector3.zero;
    /// <summary>
    /// Smoothed input per axis, kept in -1..1 by UpdateInertia; this, not yprInput, drives the
    /// rotations.
    /// </summary>
    private Vector3 yprInertia = Vector3.zero;
    public const float defaultCeiling = 2000f;
    public const float defaultMaxSpeedDisplay = 200f;
    /// <summary>
    /// Rate at which throttlePower follows throttle; Start replaces this default with 999.
    /// </summary>
    private float acceleration = 0.2f;          //how fast throttle catches up
    /// <summary>
    /// Compared by isDiveDanger against vertical speed divided by altitude.
    /// </summary>
    private float diveDangerRatio = -0.3f;         //descend ratio which indicates its dangerous
    /// <summary>
    /// In banking mode, pitch input stops at this climb angle, and bonusScalar is measured against
    /// it.
    /// </summary>
    private float flightAssistMaxClimbAngle = 70f;               //90 is absolute vertical.
    private float flightAssistClimbAngleBankBonus = 1.5f;        //yaw bonus when climbing. 
    [Header("Experimental Settings")]
    public Vector3 thrustDirection = Vector3.forward;
    private float dragLerpSpeed = 0.5f;
    private float maxLevelAirspeed;

    /// <summary>
    /// Time constant of the input smoothing; it is also reused as the afterburner's minimum length
    /// and as the dive rate when bank passes 90°.
    /// </summary>
    private const float yprInertiaDelay = 0.2f;

    private const float worldYawMinAngle = 1f;
    /// <summary>
    /// Past this bank angle, bank no longer turns the aircraft and ApplyAerodynamics forces a dive.
    /// </summary>
    private const float worldYawMaxAngle = 90f;

    public float airspeed { get { return rigidbody.velocity.magnitude; }}
    public float bankAngle { get; private set; }
    public float climbAngle { get; private set; }
    /// <summary>
    /// Stalling depends only on lost airflow, not directly on speed, and a global setting can
    /// switch it off.
    /// </summary>
    public bool isStalling { get { return airflow <= 0.8f && !GameSettings.disableStalling; } }
    /// <summary>
    /// For example, at height 100 and falling at 40 m/s the ratio is -0.4, below -0.3, so this is
    /// true.
    /// </summary>
    public bool isDiveDanger { get { return rigidbody.velocity.y / transform.position.y < diveDangerRatio; } }
    /// <summary>
    /// Not capped; flying faster than maxLevelAirspeed gives values above 1.
    /// </summary>
    public float airspeedScalar { get { return airspeed/maxLevelAirspeed; } }
    /// <summary>
    /// Grows with the size of every yaw, pitch and roll step. FixedUpdate clamps it to 0..1 and
    /// drains it by 0.3 per second; AutoHeal reads it.
    /// </summary>
    public float recentMotion { get; private set; }

    private float effectiveDragCoefficient = 0f;

    public bool yawInWorldSpace = false;

    /// <summary>
    /// Set by Thrust and cleared in LateUpdate; EaseBackThrottle only acts while it is false.
    /// </summary>
    private bool thrusting = false;

    private float throttleDiff;

    float _throttle = 1f; //local representation of throttle, which is frozen until the airplane restarts engines.
    public float throttle 
    { 
        get { return _throttle;}
        set
        {
            // Throttle 1 is neutral: below it the airbrake opens, and from 1 upward the
            // afterburner shows. CutEngines writes the field directly and is the only way it can
            // drop below 0.5.
            _throttle = Mathf.Clamp(value, 0.5f, 1.5f);
            if (engineAudio != null)
            {
                // Pitch moves by half the throttle offset, for example 1.25 at 1.5 and 0.75 at
                // 0.5.
                engineAudio.pitch = 1f + (_throttle - 1f) * 0.5f;
            }
            if (engineAudioHigh != null)
            {
                engineAudioHigh.pitch = _throttle;
                // The high engine layer is 0 at neutral and reaches 0.5 at full throttle.
                engineAudioHigh.volume = _throttle - 1f;
            }

            // Every throttle change immediately refreshes the afterburner and airbrake visuals.
            UpdateAfterburnerTrail(afterburnerTrail);
            for(int i = 0; i < afterburnerTrails.Length; ++i)
            {
                UpdateAfterburnerTrail(afterburnerTrails[i]);
            }

            UpdateAirbrake(airbrake);
        }
    }
    public float throttlePower { get; private set; }

    [Header("Audiovisual Objects")]
    public Transform afterburnerTrail;  //renderer and effects
    public Transform[] afterburnerTrails;  //renderer and effects

    public Transform airbrake;
    public Transform airbrakeHinge;

    public bool disableAerodynamics = false;
    public bool bankingRoll = false;
    public bool disableEngines = false;
    /// <summary>
    /// Added to throttlePower before it is scaled by maxThrust.
    /// </summary>
    public float throttleOffset = 0f;

    float aileronAngle = 0f;
    float elevatorAngle = 0f;
    float rudderAngle = 0f;

    public AudioSource engineAudio;
    public AudioSource engineAudioHigh;

    public Transform[] rudders;
    public Transform[] leftElevons;    
    public Transform[] rightElevons;

    Transform graphics;

    Rigidbody rigidbody;

    const float recentMotionScalar = 0.015f;
    const float recentMotionDecay = 0.3f;
    const float recentMotionMax = 1f;

    //extra throttle gain the player has for activation physics.
    const float changeMaxMultiplier = 2.5f;
    /// <summary>
    /// Throttle gains speed only when within 0.25 of neutral.
    /// </summary>
    const float changeThreshhold = 0.25f;

    private float changeMultiplier = 1f;

    /// <summary>
    /// Climb-based scale for the banking-mode turn, refreshed in DoRoll.
    /// </summary>
    float bonusScalar = 0f; //for climbing

    /// <summary>
    /// Sea-level air density in kg/m³, used by the two static force formulas.
    /// </summary>
    const float airDensity = 1.225f;

    void Awake()
    {
        rigidbody = GetComponent<Rigidbody>();
    }

    void Start()
    {
        // The Inspector value of baseDrag is replaced by the Rigidbody's own drag.
        baseDrag = rigidbody.drag;

        graphics = transform.Find("graphics");

        // Must be set before airspeedScalar is read.
        maxLevelAirspeed = maxThrust * airspeedRatio;

        // The airbrake is shown only long enough for its team material to be applied, then hidden
        // again. This needs a Destroyable on the same object.
        if (airbrake != null)
        {
            airbrake.gameObject.SetActive(true);
            //we need to set the material's team
            Destroyable destroyable = GetComponent<Destroyable>();
            TeamSettings.Instance.SetTeamMaterial(airbrake.gameObject, destroyable.team);
            airbrake.gameObject.SetActive(false);
        }

        // With a step of 0.02 s, the Lerp factor in FixedUpdate is about 20 and gets clamped to 1,
        // so throttlePower matches throttle at once.
        acceleration = 999f;
        if (graphics != null)
        {
            TrailRenderer[] renderers = graphics.GetComponentsInChildren<TrailRenderer>();
            foreach (TrailRenderer renderer in renderers)
            {
                renderer.gameObject.SetActive(true);
            }
        }
    }

    public void CutEngines()
    {
        // The value stays at 0 until Thrust or the setter runs again. EaseBackThrottle skips
        // values below 0.5, and the setter clamps back to at least 0.5.
        _throttle = 0f;
    }

    public void SetTargetThrottle(float amount)
    {
        // The target throttle is amount + 1. Gaps larger than 0.1 thrust at full rate; smaller
        // gaps are proportional. For example, amount 0.05 at throttle 1 gives Thrust(0.5).
        float diff = amount + 1f - throttle;
        if (diff < -0.1f)
        {
            Thrust(-1f);
        }
        else if (diff > 0.1f)
        {
            Thrust(1f);
        }
        else
        {
            Thrust(diff / 0.1f);
        }
    }

    public void Thrust(float amount)
    {
        changeMultiplier = 1f;
        // Inside the threshold, the multiplier is largest at neutral and falls to 1 at the edge.
        // At throttle 1 it is 2.5; at 1.125, diff is 0.5 and the multiplier is 1.75; at 0.25 or
        // more away it stays 1.
        if (Mathf.Abs(throttle - 1f) < changeThreshhold)
        {
            //change multiplier starts out at 1, which is 'neutral'.
            //then lerps to changeMaxMultiplier at the End of the change threshhold.
            float diff = 1f - Mathf.Clamp01(Mathf.Abs(throttle - 1f) / changeThreshhold);
            changeMultiplier = 1f + ((changeMaxMultiplier - 1f) * diff);
        }
        // Example: amount 1, speed 0.5, multiplier 2.5 and a frame of 0.02 s give a change of
        // 0.025.
        throttleDiff = amount * throttleChangeSpeed * changeMultiplier * Time.deltaTime;
        throttle += throttleDiff;
        thrusting = true;
    }

    /// <summary>
    /// Input of the opposite sign wipes the built-up inertia first. While input is held, inertia
    /// moves toward it by deltaTime/delay each call, so a 0.02 s frame with delay 0.2 moves it 10%
    /// of the way. On release it decays toward 0 and snaps to 0 below 0.02. A delay of 0 jumps to
    /// the input's sign while held and to 0 on release.
    /// </summary>
    public float UpdateInertia(float inertia, float inertiaDelay, float amount)
    {
        float amountSign = Mathf.Abs(amount);
        if (amountSign > 0 && Mathf.Sign(amount) != Mathf.Sign(inertia))
        {
            inertia = 0f;    //reset inertia on deltaturn
        }
        if (amountSign > 0)
        {
            if (inertiaDelay > 0f)
            {
                //accelerate over time
                inertia = Mathf.Lerp(inertia, amount, Time.deltaTime / inertiaDelay);
                inertia = Mathf.Clamp(inertia, -1f, 1f);
            }
            else
            {
                inertia = Mathf.Sign(amount);
            }
        }
        else
        {
            inertia = Mathf.Lerp(inertia, 0f, Time.deltaTime / inertiaDelay);
            if (Mathf.Abs(inertia) < 0.02f)
            {
                inertia = 0f;
            }
        }

        return inertia;
    }

    /// <summary>
    /// Zeroes only the roll part of the Euler rotation, keeping heading and pitch.
    /// </summary>
    public void ForceLevel()
    {
        var euler = transform.rotation.eulerAngles;
        euler.z = 0f;
        transform.rotation = Quaternion.Euler(euler);
    }

    public void Yaw(float amount)
    {
        yprInput.y = amount;
        yprInertia.y = UpdateInertia(yprInertia.y, yprInertiaDelay, amount);
    }

    public void Roll(float amount)
    {
        yprInput.z = amount;
        yprInertia.z = UpdateInertia(yprInertia.z, yprInertiaDelay, amount);
    }

    public void Pitch(float amount)
    {
        yprInput.x = amount;
        yprInertia.x = UpdateInertia(yprInertia.x, yprInertiaDelay, amount);
    }

    /// <summary>
    /// Pitches the nose around the wing axis flattened to the horizontal.
    /// </summary>
    public void Dive(float amount)
    {
        if (climbAngle > -175f)
        {
            //right axis with no lateral component
            Vector3 right = transform.right;
            right.y = 0;

            // When the aircraft is upside down the axis is flipped, so the rotation keeps the same
            // sense in world space.
            if (transform.up.y < 0)
            {
                right *= -1f;
            }
            transform.RotateAround(right, amount * Time.fixedDeltaTime);
        }
    }

    void DoYaw(float amount)
    {
        // Unlike pitch, yaw does not scale with airflow, so it keeps working in a stall.
        float yawForce = amount * Time.deltaTime * yprSpeed.y * yprBonus;

        //this value lets you fly upside-down on land. deflecting yaw in worldspace has not real effect while upside down, so we use local space.
        Space space = Space.Self;
        if (yawInWorldSpace)
        {
            space = Space.World;
        }
        transform.Rotate(0f, yawForce, 0f, space);
        // Stored for UpdateFlaps to apply in LateUpdate.
        rudderAngle = amount * rudderMaxAngle;

        recentMotion += Mathf.Abs(yawForce) * recentMotionScalar;
    }

    void DoPitch(float amount)
    {
        float pitchForce = amount * airflow * Time.deltaTime * yprSpeed.x * yprBonus;

        // In banking mode, pitch rotates around a world-horizontal axis across the nose, with the
        // sign flipped, and stops at ±flightAssistMaxClimbAngle.
        if (bankingRoll)
        {
            //the pitchforce is calculated as if the vehicle was level, but the climbangle is actually with respect to a perpendicular axis compared to the aircraft.
            pitchForce = -pitchForce;

            if ((pitchForce > 0 && climbAngle >= flightAssistMaxClimbAngle) || (pitchForce < 0 && climbAngle <= -flightAssistMaxClimbAngle))
            {
                return;
            }

            Vector3 pitchAxis = transform.forward;
            // This axis would only collapse with the nose straight up or down, which the 70° cap
            // keeps pitch input from reaching.
            Vector3 pitchDirection = Vector3.Cross(pitchAxis, Vector3.up);
            transform.Rotate(pitchDirection, pitchForce, Space.World);
        }
        else
        {
            transform.Rotate(pitchForce, 0f, 0f);
        }

        // The elevator deflection is stored with the opposite sign to the input.
        elevatorAngle = amount * -elevonMaxAngle;

        recentMotion += Mathf.Abs(pitchForce) * recentMotionScalar;
    }

    void DoRoll(float amount)
    {
        float force = Time.deltaTime * yprSpeed.z * yprBonus;
        float rollForce = -amount * force;

        if (bankingRoll)
        {
            // In banking mode, roll input yaws the aircraft around world up and rolls it toward a
            // target bank of 60° times the input.
            float bankMaxAngle = 60f * amount;
            float rollMaxSpeed = 40f;
            float turnForce = amount * airflow * Time.deltaTime * yprSpeed.x * yprBonus;

            //we increase yaw to climb when entering climb
            bonusScalar = Mathf.Abs(climbAngle) / flightAssistMaxClimbAngle;
            turnForce = Mathf.Lerp(turnForce, turnForce * flightAssistClimbAngleBankBonus, bonusScalar);

            transform.Rotate(0f, turnForce, 0f, Space.World);

            float desiredAngle = bankMaxAngle;
            float angleDiff = desiredAngle - bankAngle;
            // Roll speed grows with the remaining gap, capped at 40°. Example: a 40° gap in a 0.02
            // s frame gives 0.8 × force.
            float levelSpeed = Mathf.Lerp(0, force, Mathf.Min(Mathf.Abs(angleDiff), rollMaxSpeed) * Time.deltaTime);
            
            // bankAngle is the negated z Euler angle, so a positive local z rotation lowers it.
            // This direction choice always moves the bank toward desiredAngle.
            float bankTargetDir = -1f;
            if (desiredAngle < bankAngle)
            {
                bankTargetDir = 1f;
            }
            transform.Rotate(0, 0, levelSpeed * bankTargetDir);
        }
        else
        {
            transform.Rotate(0, 0, rollForce);
        }

        aileronAngle = amount * 45f;
        // In banking mode this still counts rollForce, not the rotation actually applied.
        recentMotion += Mathf.Abs(rollForce) * recentMotionScalar;
    }

    void UpdateControls()
    {
        yprInertia = new Vector3(
        UpdateInertia(yprInertia.x, yprInertiaDelay, yprInput.x),
        UpdateInertia(yprInertia.y, yprInertiaDelay, yprInput.y),
        UpdateInertia(yprInertia.z, yprInertiaDelay, yprInput.z)
        );

        // Rotations are applied in the order yaw, then pitch, then roll, from the smoothed values;
        // clearing yprInput afterwards makes the inertia decay unless input comes again next
        // frame.
        DoYaw(yprInertia.y);
        DoPitch(yprInertia.x);
        DoRoll(yprInertia.z);

        yprInput = Vector3.zero;
    }

    /// <summary>
    /// Runs only in frames without a Thrust call. With speed 0.5 and a 0.02 s frame, throttle
    /// closes 2% of the gap to 1 per frame and snaps to 1 within 0.01.
    /// </summary>
    void EaseBackThrottle(float deltaTime)
    {
        //easebacktothrottle
        if (throttleDiff == 0 && !thrusting && _throttle >= 0.5f)
        {
            throttle = Mathf.Lerp(throttle, 1f, deltaTime * throttleChangeSpeed * 2f);
            if (!thrusting && Mathf.Abs(throttle - 1f) < 0.01f)
            {
                throttle = 1f;
            }
        }
    }

    /// <summary>
    /// Call it every frame until it returns true. A threshold of 0 means 0.5°. The roll input is
    /// full strength until within 1° and proportional below that; for example, a bank of 0.8 gives
    /// Roll(-0.8).
    /// </summary>
    public bool LevelOff(float threshold = 0f)
    {
        float defaultThreshhold = 0.5f;
        if (threshold == 0)
        {
            threshold = defaultThreshhold;
        }

        if (Mathf.Abs(bankAngle) > threshold)
        {
            float rollTarget = 1f * Mathf.Sign(-bankAngle);
            rollTarget *= Mathf.Min(Mathf.Abs(bankAngle/1f), 1f);

            Roll(rollTarget);
            return false;
        }
        else
        {
            ForceLevel();
            return true;
        }
    }

    // Update is called once per frame
    void Update()
    {
        //play engine sound when engines gain power, if looping from deceleration pitch skipping.

        if (engineAudio != null && throttle > 0f && !engineAudio.isPlaying && engineAudio.clip != null && engineAudio.clip.loadState == AudioDataLoadState.Loaded)
        {
            // Restarts the engine loop whenever it has stopped, but only once its clip has loaded.
            engineAudio.Play();
        }

        // Rotation is handled per frame here, while forces and angles are updated in FixedUpdate.
        UpdateControls();
        EaseBackThrottle(Time.deltaTime);
    }

    void LateUpdate()
    {
        UpdateFlaps();        
        // These are cleared after all Update calls, so the next frame's EaseBackThrottle only
        // holds off if Thrust is called again.
        throttleDiff = 0f;
        thrusting = false;
    }

    //afterburner trail
    void UpdateAfterburnerTrail(Transform trail)
    {
        if (trail == null)
        {
            return;
        }

        if (_throttle >= 1f)
        {
            trail.gameObject.SetActive(true);
            
            float reachMin = yprInertiaDelay;
            // Example: throttle 1.5 gives 1.2; at throttle 1 this is 0.2, the same as the minimum.
            // The z length is then scaled by the trail's x scale.
            float reachMax = (_throttle + 0.1f - 1f) * 2f;
            
            Vector3 localscale = trail.localScale;
            localscale.z = Mathf.Max(reachMin, reachMax);
            localscale.z *= localscale.x;
            
            trail.localScale = localscale;
        }
        else
        {
            trail.gameObject.SetActive(false);
        }
    }
    void UpdateAirbrake(Transform airbrake)
    {
        if (airbrake == null)
        {
            return;
        }
        //airbrake
        if (_throttle < 1f && _throttle > 0.49f && airbrake != null && airbrakeHinge != null)
        {
            airbrake.gameObject.SetActive(true);
            float airbrakeRange = (1f - _throttle) * 2f;
            airbrakeHinge.localRotation = Quaternion.Euler(airbrakeRange * -40f, 0, 0);
        }
        else
        {
            airbrake.gameObject.SetActive(false);
        }
    }

    void FixedUpdate()
    {

        //smooth out engine spool time from cutting engine to restart.
        if (throttlePower != throttle)
        {
            // The throttle power spools toward the throttle and snaps to it once within 0.01.
            throttlePower = Mathf.Lerp(throttlePower, throttle, Time.fixedDeltaTime * acceleration);
            if (Mathf.Abs(throttle - throttlePower) < 0.01f)
            {
                throttlePower = throttle;
            }
        }

        // Decays by 0.3 per second, the same value as recentMotionDecay.
        recentMotion = Mathf.Clamp(recentMotion, 0f, recentMotionMax);
        if (recentMotion > 0)
        {
            recentMotion -= Time.fixedDeltaTime * 0.3f;
        }


        //yprbonus is calculated on throttleChange. we do it at the end to make the data usable
        float maxBonus = 1f + throttleYprScalar;
        float minBonus = 1f - throttleYprScalar;
        // Throttle 0.5–1.5 maps to a Lerp factor of 0–1. With a scalar of 0.5, low throttle gives
        // 1.5 (more agile), neutral gives 1, and full throttle gives 0.5; the global setting
        // reverses this.
        yprBonus = Mathf.Lerp(maxBonus, minBonus, throttle - 0.5f);
        if (GameSettings.reverseYprBonus)
        {
            yprBonus = Mathf.Lerp(minBonus, maxBonus, throttle - 0.5f);
        }

        // For example, maxThrust 1000 at throttlePower 1 with no offset gives 1000, which is then
        // multiplied by fixedDeltaTime in AddForce.
        float thrust = maxThrust * (throttlePower + throttleOffset);

        // Must run before ApplyAerodynamics, which reads climbAngle and bankAngle.
        UpdateAngles();

        Vector3 vec = transform.TransformDirection(thrustDirection * thrust);

        if (!disableEngines)
        {
            rigidbody.AddForce(vec * Time.fixedDeltaTime);
            Debug.DrawLine(transform.position, transform.position + vec, Color.white);
        }

        Debug.DrawLine(transform.position, transform.position + rigidbody.velocity, Color.magenta);

        if (!disableAerodynamics)
        {
            ApplyAerodynamics();
        }
    }

    /// <summary>
    /// climbAngle lies in -90..90: the angle between the nose and its horizontal projection,
    /// negative when the nose is down. bankAngle maps the z Euler angle to -180..180 and negates
    /// it; for example, z 30 gives -30 and z 330 gives 30.
    /// </summary>
    void UpdateAngles()
    {
        Vector3 level = transform.forward;
        level.y = 0;
        climbAngle = Vector3.Angle(level, transform.forward);
        if (transform.forward.y < 0)
        {
            climbAngle *= -1f;
        }
        bankAngle = transform.rotation.eulerAngles.z;
        if (bankAngle > 180)
        {
            bankAngle = -(360f - bankAngle);
        }
        bankAngle *= -1f;
    }

    void ApplyAerodynamics()
    {
        float airSpeed = airspeed;

        // Lift does not depend on airspeed, only on airflow. For example, with g = 9.81 and
        // wingArea 15 it is 147.15 at airflow 1.
        float liftForceMagnitude = airflow * -Physics.gravity.y * wingArea;

        float dragCoefficient = 1f;
        // With airflow at 0, Rigidbody drag is left unchanged.
        if (liftForceMagnitude > 0)
        {
            if (climbAngle > 0)
            {
                // Example: baseDrag 1, climbPerformance 3 and a 45° climb give a target of 0.667;
                // Rigidbody drag eases toward it at dragLerpSpeed.
                dragCoefficient = Mathf.Lerp(baseDrag, baseDrag / climbPerformance, climbAngle / 90f); //climb to maintain altitude
            }
            else
            {
                dragCoefficient = Mathf.Lerp(baseDrag, baseDrag / divePerformance, -climbAngle / 90f);
            }

            rigidbody.drag = Mathf.Lerp(rigidbody.drag, dragCoefficient, Time.fixedDeltaTime * dragLerpSpeed);
        }

        // Bank turns into yaw, weaker when steeply climbing or diving. Example: a 45° bank in
        // level flight gives a factor of 0.5; the same bank at a 67.5° climb gives 0.25.
        if (Mathf.Abs(bankAngle) <= worldYawMaxAngle)
        {
            //to get x we lerp from -90 -> 90 to negative 1 to positive 1
            float x = bankAngle/90f;

            //we only want angles less than vertical bank
            float y = 1f - Mathf.Abs(climbAngle / 135f);

            //yaw vector
            float z = x*y;

            transform.Rotate(0, z * bankSpeed * Time.fixedDeltaTime, 0f, Space.Self);
        }
        else
        {
            //system is lost! diving
            float diveScalar = yprInertiaDelay;
            // Beyond 90° of bank, each physics step pitches the nose down by 0.2 instead of
            // turning.
            Dive(diveScalar);
        }

        // Lift pushes along the aircraft's local up, so banking tilts it out of the vertical.
        Vector3 liftVector = transform.TransformDirection(Vector3.up * liftForceMagnitude);
        rigidbody.AddForce(liftVector * Time.fixedDeltaTime);

        if (transform.position.y >= ceiling)
        {
            airflow = 0f;
        }
        else
        {
            // Airflow drains or recovers at 1 per second. About 0.2 s below stall speed brings it
            // to 0.8, which makes isStalling true.
            if (airSpeed < stallAirspeed)
            {
                airflow -= Time.fixedDeltaTime;
                airflow = Mathf.Clamp(airflow, 0f, 1f);
            }
            else if (airflow < 1f)
            {
                airflow += Time.fixedDeltaTime;
                airflow = Mathf.Clamp(airflow, 0f, 1f);
            }
        }

        if (airflow < 1f)
        {
            // The nose drops harder the more airflow has been lost.
            Dive(1f - airflow);
        }
    
        Debug.DrawLine(transform.position, transform.position + liftVector, Color.green);
        Debug.DrawLine(transform.position, transform.position + Vector3.up * rigidbody.velocity.y, Color.magenta);
    }

    /// <summary>
    /// Standard lift equation using sea-level air density (airDensity).
    /// </summary>
    public static float GetLiftForce(float airspeed, float planformArea, float liftCoefficient)
    {
        return 0.5f * airDensity * Mathf.Pow(airspeed, 2) * planformArea * liftCoefficient;
    }

    /// <summary>
    /// The same formula as lift, 0.5·ρ·v²·A·C. For example, speed 100, area 15 and coefficient 0.05
    /// give about 4594.
    /// </summary>
    public static float GetDragForce(float airspeed, float planformArea, float dragCoefficient)
    {
        return 0.5f * airDensity * Mathf.Pow(airspeed, 2) * planformArea * dragCoefficient;
    }

    void UpdateFlaps()
    {
        // Only each rudder's y angle is replaced; its other axes are kept.
        foreach(Transform rudder in rudders)
        {
            var euler = rudder.localRotation.eulerAngles;
            euler.y = rudderAngle;
            rudder.localRotation = Quaternion.Euler(euler);
        }

        // Roll deflects the two sides in opposite directions on top of the shared elevator
        // deflection. Each result is clamped, so aileron 45 and elevator -45 give 0 and -45.
        float leftAngle = aileronAngle + elevatorAngle;
        float rightAngle = -aileronAngle + elevatorAngle;
        
        foreach (Transform elevon in leftElevons)
        {
            var euler = elevon.localRotation.eulerAngles;
            euler.x = Mathf.Clamp(rightAngle, -elevonMaxAngle, elevonMaxAngle);
            elevon.localRotation = Quaternion.Euler(euler);
        }
        foreach (Transform elevon in rightElevons)
        {
            var euler = elevon.localRotation.eulerAngles;
            euler.x = Mathf.Clamp(leftAngle, -elevonMaxAngle, elevonMaxAngle);
            elevon.localRotation = Quaternion.Euler(euler);
        }
    }
}
