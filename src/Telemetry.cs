/*
 * Drives one player's flight HUD. Each frame it reads the current aircraft's Airfoil, Fighter,
 * Destroyable and LockOn components, writes display strings into a Hashtable that a GUITemplate
 * receives, and moves indicator transforms for speed, throttle, altitude, attitude, horizon and
 * the data bars. Awake subscribes to the flight camera's canvas event. Start applies the HUD
 * color, resolves named child elements, then caches the aircraft's components through SetPuppet,
 * and Update relies on all of these having run. Handlers for lock-on, missile, docking, landing
 * and kill events switch warning elements on or off and play sounds, with counters for overlapping
 * alerts. Compass blip markers are kept in a dictionary keyed by the tracked object, and are
 * spawned and destroyed as that set changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Rewired;

public class Telemetry : MonoBehaviour  
{	
	/// <summary>
	/// Aircraft whose components feed every readout; a null value makes SetPuppet disable this
	/// component and hide the whole HUD root.
	/// </summary>
	public Transform puppet;
	public Camera cam;
	/// <summary>
	/// Multiplies airspeed and altitude before they are truncated to whole numbers for the text
	/// readouts.
	/// </summary>
	public float unitScale = 1;
    public Canvas hudCanvas;
    public Canvas reticleCanvas;

    public GUITemplate template;

    // Locked On
    public AudioSource lockOnAudio;
    public AudioClip missileAlertSound;
    public AudioClip diveAlertSound;
    public AudioClip lockedOnSound;
    public AudioClip lockingOnLoop;
    public AudioClip errorSound;

    public GameObject detectedPrefab;
    public GameObject detectedArrowPrefab;
    public GameObject incomingArrowPrefab;
    public GameObject compassBlipPrefab;
    public GameObject compassBlipTargetPrefab;

    /// <summary>
    /// World-space marker placed at the predicted bomb impact point; it is not under the HUD root,
    /// so OnDestroy destroys it explicitly.
    /// </summary>
    public Transform newBombsight;

    [Header("HUD Coloring")]
    public Color hudColor = Color.white;
    /// <summary>
    /// SetupHUDColor writes these three materials' colors, so every renderer that shares them
    /// changes color with them.
    /// </summary>
    public Material hudMaterial;
    public Material hudMaterialDark;
    public Material hudMaterialDim;

    private AudioSource audio;
	private Airfoil airfoil;
	private Fighter fighter;
	private Destroyable destroyable;
    private LockOn lockOn;
    private PlayerControls player;
	private FlightController controller;
    private Description desc;
	    
	private Transform incoming;
	/// <summary>
	/// Number of missile alerts still active; the incoming warning hides once it falls to zero or
	/// below.
	/// </summary>
	private int incomingMissileCount;

    private Transform lockonwarning;
    /// <summary>
    /// Number of active enemy lock alerts; currentEnemyLock holds only the most recent attacker.
    /// </summary>
    private int lockOnCount;
    private Transform currentEnemyLock;
	
	private Transform diveWarning;

    private Transform speed;
    private Transform attitude;
    private Transform horizon;
    private Transform throttle;
    private Transform ceiling;
    private Transform stall;

    private Transform targetDirection;

    private Transform cone;
	private Transform hitpoints;
	
	private Transform fuel;
    private Transform reload;
    private Transform special;

    private Transform trackCameraIndicator;

	private MeshFilter weaponIcon;
	private MeshFilter specialIcon;

    private WorldToScreen lockonReticle;

	private TextMesh scrap_up;
    private TextMesh tech_up;

    private GUITemplate targetArrowTemplate;

    private EFlightCameraMode lastFrameMode;
    /// <summary>
    /// Track-camera state from the previous frame, used to detect the frames where tracking turns
    /// on or off.
    /// </summary>
    private bool lastFrameTrackTarget;

    /// <summary>
    /// Last weapon the targeting cone was built for, so the cone is rebuilt only when the weapon
    /// changes.
    /// </summary>
    private WeaponDescription previousWeaponInfo;
    private WeaponDescription currentWeapon;

    private Transform flightAssistReticle;
    private Transform flightAssistActiveIndicator;

    private GUITemplate interactionPrompt;
    private Transform interactionImage;

    private Transform compass;
    private Material compassMaterial;

    /// <summary>
    /// Replaced in SetupTransforms by a table with every key preset to an empty string, so the
    /// template always gets the full key set.
    /// </summary>
    private Hashtable telemetryData = new Hashtable();

    private string aeroName;

    /// <summary>
    /// Ground height passed to the bomb impact prediction; bombsightCorrection allows a ground
    /// target's height to be used instead of zero.
    /// </summary>
    private float bombsightAltitude;
    private bool bombsightCorrection = true;

    private Dictionary<GameObject, GameObject> wingmen = new Dictionary<GameObject, GameObject>();
    /// <summary>
    /// Reused scratch list for DestroyBadKeys, since a Dictionary cannot have entries removed while
    /// it is being enumerated.
    /// </summary>
    private List<GameObject> badKeys = new List<GameObject>();

	/// <summary>
	/// Subscribes SetCanvas here, before Start, so a canvas the camera raises early still reaches
	/// this HUD; the incoming-marker dictionaries are also created here.
	/// </summary>
	void Awake()
	{	
		audio = GetComponent<AudioSource>();
        player = GetComponent<PlayerControls>();
        controller = GetComponent<FlightController>();
        controller.flightCamera.onNewCanvas += SetCanvas;
        incomingArrows = new Dictionary<GuidedMissile, GameObject>();
        incomingDetected = new Dictionary<GameObject, GameObject>();        
	}

    /// <summary>
    /// Order matters: the color must be resolved before SetupHUDColor tints labels, and
    /// SetupTransforms must run before Update uses any cached element. An empty color option keeps
    /// the inspector value.
    /// </summary>
    void Start()
    {
        if (!string.IsNullOrEmpty(GameSettings.options.hudColorHTML))
            hudColor = Utils.HexToColor(GameSettings.options.hudColorHTML);
        SetupHUDColor(template.transform.parent);
        SetupTransforms();
        SetPuppet(puppet);
        Director.Instance.OnPlayerKillEvent += OnPlayerKill;
    }

	/// <summary>
	/// Caches the new aircraft's components and builds its display name. Passing null turns the HUD
	/// off, and Update calls this with null once the aircraft is destroyed.
	/// </summary>
	public void SetPuppet(Transform newPuppet)
	{	
		puppet = newPuppet;
		if (puppet == null)
		{
			enabled = false;
            template.transform.parent.gameObject.SetActive(false);
            return;
		} else {
			enabled = true;
            template.transform.parent.gameObject.SetActive(true);
            airfoil = puppet.GetComponent<Airfoil>();
			fighter = puppet.GetComponent<Fighter>();
			destroyable = puppet.GetComponent<Destroyable>();
			lockOn = puppet.GetComponent<LockOn>();
            desc = puppet.GetComponent<Description>();

            aeroName = desc.shortName + Fighter.GetUpgradeSuffix(puppet.gameObject);

            // The missile count belongs to the previous aircraft, so it is cleared together with
            // its warning.
            incomingMissileCount = 0;
			if (incoming != null)
				incoming.gameObject.SetActive(false);
        }
    }

    void OnDestroy()
    {
        if (template != null)
        {
            template.transform.parent.gameObject.SetActive(false);
        }
        if (newBombsight != null)
        {
            Destroy(newBombsight.gameObject);
        }
    }

    /// <summary>
    /// The dim material keeps its own alpha. The dark material is the color times 0.5, which halves
    /// alpha as well: white (1,1,1,1) becomes (0.5,0.5,0.5,0.5). Only labels that are still exactly
    /// white are recolored, so labels given another color keep it. After the first call they are no
    /// longer white, so a later call does not recolor them.
    /// </summary>
    public void SetupHUDColor(Transform hudRoot)
    {
        Color newVal = this.hudColor;
        hudMaterial.color = newVal;

        float alpha = hudMaterialDim.color.a;
        hudMaterialDim.color = new Color(newVal.r, newVal.g, newVal.b, alpha);

        Color newColor = newVal * 0.5f;
        hudMaterialDark.color = newColor;

        foreach(var label in hudRoot.GetComponentsInChildren<TextMesh>())
        {
            if (label.color == Color.white)
                label.color = hudColor;
        }

        newBombsight.GetComponentInChildren<Renderer>().material.color = hudColor;
    }

	void SetupTransforms()
	{
        // Every key is preset so that the first OnUpdateGUI call already receives entries for
        // values set only under some conditions, such as weapon or special data.
        telemetryData = new Hashtable()
        {
            {"airspeed", string.Empty},
            {"altitude", string.Empty},
            {"scrap", string.Empty},
            {"tech", string.Empty},
            {"weapon_shortName", string.Empty},
            {"weapon_clipSize", string.Empty},
            {"weapon_ammo", string.Empty},
            {"weapon_range", string.Empty},
            {"weapon_upgrade", string.Empty},
            {"special_clipSize", string.Empty},
            {"special_name", string.Empty},
            {"aero_name", string.Empty}
        };

		// Elements are found either through template bindings or by child path; each must exist,
		// because members are read from the results straight away.
		speed = template.GetBinding("indicator_speed").transform;
        attitude = template.GetBinding("indicator_attitude").transform;
        horizon = template.transform.Find("indicator_horizon");
        throttle = template.GetBinding("indicator_throttle").transform;
        ceiling = template.GetBinding("indicator_ceiling").transform;
        stall = template.transform.Find("indicator_stall");
        incoming = template.transform.Find("indicator_incoming");

        lockonwarning = template.transform.Find("indicator_lockonwarning");

        diveWarning = template.transform.Find("indicator_divewarning");

        targetDirection = template.transform.Find("indicator_targetDirection");

        hitpoints = template.GetBinding("bar_hitpoints").transform;
        fuel = template.GetBinding("bar_fuel").transform;

        cone = transform.Find("reticle_targettingcone");

        reload = template.transform.parent.Find("RightAnchor/WeaponInfo/bar_reload");
        special = template.transform.parent.Find("RightAnchor/special_icon/bar_special");

        weaponIcon = template.transform.parent.Find("RightAnchor/WeaponInfo/weapon_graphics/mesh").GetComponent<MeshFilter>();
        specialIcon = template.transform.parent.Find("RightAnchor/special_icon/graphics").GetComponent<MeshFilter>();

        flightAssistReticle = template.transform.Find("reticle_flightassist");

        flightAssistActiveIndicator = template.transform.Find("flightassist_active");

        interactionPrompt = template.transform.Find("interaction_prompt").GetComponent<GUITemplate>();
        interactionImage = interactionPrompt.transform.Find("text/icon");

        // The cast yields null if the binding target is not a TextMesh, and the next lines then
        // throw.
        scrap_up = template.GetBindingTarget("scrap_up") as TextMesh;
        tech_up = template.GetBindingTarget("tech_up") as TextMesh;
        scrap_up.gameObject.SetActive(false);
        tech_up.gameObject.SetActive(false);

        trackCameraIndicator = template.transform.Find("TrackCamera");

        targetArrowTemplate = targetDirection.GetComponent<GUITemplate>();

        compass = template.transform.Find("compass");
        compassMaterial = compass.GetComponent<Renderer>().material;

        // Warnings and prompts start hidden; Update and the event handlers show them when needed.
        stall.gameObject.SetActive(false);
        incoming.gameObject.SetActive(false);
        lockonwarning.gameObject.SetActive(false);
        diveWarning.gameObject.SetActive(false);
        flightAssistReticle.gameObject.SetActive(false);
        flightAssistActiveIndicator.gameObject.SetActive(false);
        interactionPrompt.gameObject.SetActive(false);
        trackCameraIndicator.gameObject.SetActive(false);

        playerData = GameSettings.GetProgress(controller.playerNumber);
        reinforcements = Director.Instance.GetComponent<ReinforcementSpawner>();
    }

    PlayerProgress playerData;
    ReinforcementSpawner reinforcements;

    /// <summary>
    /// Runs when the flight camera raises onNewCanvas. It rebinds the reticles to the new canvas,
    /// tints images that are still pure white, hides the bombsight and lock-on reticle until they
    /// are needed, and points both the reticle and the canvas at the camera's world camera.
    /// </summary>
    public void SetCanvas(Canvas newCanvas)
    {
        reticleCanvas = newCanvas;

        Transform bombSight = reticleCanvas.transform.Find("reticle_bombsight");
        lockonReticle = reticleCanvas.transform.Find("reticle_lockon").GetComponent<WorldToScreen>();
        foreach (var image in lockonReticle.GetComponentsInChildren<UnityEngine.UI.Image>())
        {
            if (image.color == Color.white)
                image.color = hudColor;
        }
        bombSight.gameObject.SetActive(false);
        lockonReticle.gameObject.SetActive(false);
        Camera uiCam = controller.flightCamera.WorldCamera;
        lockonReticle.activeCamera = uiCam;
        reticleCanvas.worldCamera = uiCam;
    }

    /// <summary>
    /// The path is relative to the template root; if it does not resolve, the call does nothing.
    /// </summary>
    public void FlickerElement(string path)
    {
        Transform target = template.transform.Find(path);
        if (target != null)
        {
            Flicker.DoEffect(target.gameObject, 0.5f, 3f);
        }
    }

    /// <summary>
    /// Each frame: handles a lost aircraft, refreshes the text data, the bars, the weapon and
    /// special readouts and the analog indicators, then the stall and dive warnings, the lock-on
    /// reticle, the target arrow and the track-camera badge.
    /// </summary>
    void Update()
	{	
		// A destroyed aircraft compares equal to null here, so the HUD turns itself off instead of
		// reading destroyed components.
		if (puppet == null)
		{
            SetPuppet(null);
			return;
        }

        if (!template.gameObject.activeInHierarchy)
            return;

        // If the locking attacker has been destroyed, the count drops by one per frame. For
        // example, a count of 2 reaches 0 on the second frame, and the warning then hides.
        if (currentEnemyLock == null && lockOnCount > 0)
        {
            OnLockOnAlertEnded(null);
        }

        flightAssistReticle.gameObject.SetActive(false);
        flightAssistActiveIndicator.gameObject.SetActive(false);

        // Get data from various places
        var persistentPlayerData = GameSettings.Instance.PlayerPermanentData;
        // The scrap readout takes its cash from the progress of player 1, while tech comes from
        // the permanent data.
        var progress = GameSettings.GetProgress(1);
        int scrap = persistentPlayerData.cash;
        scrap = progress.cash;

        telemetryData["aero_name"] = aeroName;

        // The int cast truncates toward zero: an airspeed of 123.9 shows "123", and an altitude of
        // -0.5 shows "0".
        telemetryData["airspeed"] = ((int)(airfoil.airspeed * unitScale)).ToString();
        telemetryData["altitude"] = ((int)(airfoil.transform.position.y * unitScale)).ToString();
        telemetryData["scrap"] = scrap.ToString();
        telemetryData["tech"] = persistentPlayerData.techPoints.ToString();

        // Update our data bars.
        float currentHitpoints = (float)destroyable.currentHitPoints / (float)destroyable.hitPoints;
        UpdateBar(hitpoints, currentHitpoints);

        if (fighter.currentWeaponInfo != null && fighter.currentWeaponInfo.isValid)
        {
            fighter.currentWeaponInfo.UpdateData();
            float reload = fighter.currentWeaponInfo.reloadPercent;
            // A reload value of zero or less draws the reload bar full.
            if (reload > 0)
            {
                UpdateBar(this.reload, reload, Vector3.right);
            }
            else
            {
                UpdateBar(this.reload, 1, Vector3.right);
            }

            // Reference comparison, so the name and range strings are rebuilt only when a
            // different weapon object is equipped.
            if (fighter.currentWeaponInfo != currentWeapon)
            {
                currentWeapon = fighter.currentWeaponInfo;
                telemetryData["weapon_shortName"] = fighter.currentWeaponInfo.shortName;
                telemetryData["weapon_range"] = fighter.currentWeaponInfo.range.ToString();
            }

            telemetryData["weapon_clipSize"] = fighter.currentWeaponInfo.clipSize.ToString();
            // Only values of zero or more are shown; anything lower leaves the ammo text blank.
            if (fighter.currentWeaponInfo.ammo > -1)
                telemetryData["weapon_ammo"] = fighter.currentWeaponInfo.ammo.ToString();
            else
                telemetryData["weapon_ammo"] = string.Empty;

            if (fighter.currentWeaponInfo.bulletMesh != null && weaponIcon != null)
            {
                weaponIcon.sharedMesh = fighter.currentWeaponInfo.bulletMesh;
                Renderer meshRenderer = weaponIcon.GetComponent<Renderer>();
                meshRenderer.sharedMaterial = TeamSettings.Instance.teamMaterials[(int)destroyable.team];
            }

            // The Mk label appears from level 2 up: level 3 gives "Mk 3", and level 1 shows
            // nothing.
            if (fighter.currentWeaponInfo.upgradeLevel > 1)
            {
                telemetryData["weapon_upgrade"] = "Mk " + fighter.currentWeaponInfo.upgradeLevel.ToString();
            }
            else
            {
                telemetryData["weapon_upgrade"] = string.Empty;
            }

            // Bomb weapons swap the targeting cone for the ground bombsight at the predicted
            // impact point.
            if (fighter.currentWeaponInfo.isBomb)
            {
                cone.gameObject.SetActive(false);
                newBombsight.gameObject.SetActive(true);

                Rigidbody puppetBody = airfoil.GetComponent<Rigidbody>();
                // The target's height is used only for ground targets while correction is on;
                // otherwise the prediction assumes impact at height 0.
                if (bombsightCorrection && fighter.guidedTargetDestroyable != null && !fighter.guidedTargetDestroyable.isAirTarget)
                {
                    bombsightAltitude = fighter.guidedTarget.position.y;
                } else
                {
                    bombsightAltitude = 0;
                }
                Vector3 impactPosition = Weapon.BombPrediction(airfoil.transform, puppetBody.velocity, bombsightAltitude);
                Debug.DrawLine(impactPosition - Vector3.right, impactPosition + Vector3.right, Color.yellow);
                Debug.DrawLine(impactPosition - Vector3.forward, impactPosition + Vector3.forward, Color.yellow);
                // The sight grows with recent motion: with recentMotion 0.5 and a drift multiplier
                // of 1, the scale is 100 + 400 × 0.5 = 300.
                float maxScale = 100f + 400 * airfoil.recentMotion * fighter.currentWeaponInfo.recentMotionDriftMultiplier; 
                newBombsight.position = impactPosition;
                newBombsight.localScale = Vector3.one * maxScale;
                // Lies flat on the ground and turns with the camera's yaw, so it keeps the same
                // facing on screen.
                newBombsight.rotation = Quaternion.Euler(90, cam.transform.rotation.eulerAngles.y, 0);
                Debug.DrawLine(airfoil.transform.position, impactPosition, Color.yellow);
            }
            else {
                cone.gameObject.SetActive(true);
                newBombsight.gameObject.SetActive(false);

                // Rebuilding the cone can destroy and instantiate objects, so it runs only when
                // the weapon changes.
                if (fighter.currentWeaponInfo != previousWeaponInfo)
                {
                    UpdateTargetingCone(fighter.currentWeaponInfo);
                }
            }
            previousWeaponInfo = fighter.currentWeaponInfo;
        }
        else {
            // With no valid weapon, both sights are hidden and the reload bar shrinks to zero
            // width.
            cone.gameObject.SetActive(false);
            newBombsight.gameObject.SetActive(false);
            UpdateBar(this.reload, 0, Vector3.right);
        }

        string specialName = string.Empty;
        string specialText = string.Empty;

        if (fighter.specialInfo != null)
        {
            specialName = fighter.specialInfo.shortName;
            if (fighter.specialInfo.upgradeLevel > 1)
                specialName += "\nMk " + fighter.specialInfo.upgradeLevel.ToString();
            
            // HACK, the icon's parent returns the current scale, not the actual.
            specialIcon.transform.parent.gameObject.SetActive(true);

            fighter.specialInfo.UpdateData();
            float special = fighter.specialInfo.reloadPercent;
            // The bar shows the remaining part: a clamped reload of 0.25 draws a 0.75 bar, and 0
            // hides the bar.
            special = Mathf.Clamp01(special);
            if (special > 0)
            {
                this.special.gameObject.SetActive(true);
                UpdateBar(this.special, 1 - special);
            }
            else {
                this.special.gameObject.SetActive(false);
            }

            // Update the clip size icon.
            int specialClipSize = fighter.specialInfo.ammo;
            // Zero or more shows as "x3" for 3; a negative value leaves the text blank.
            if (specialClipSize >= 0)
            {
                specialText = 'x' + specialClipSize.ToString();
            }
            else {
                specialText = string.Empty;
            }
            
            // Update the secondary ammo icon.
            if (fighter.specialInfo.bulletMesh != null && specialIcon != null)
            {
                specialIcon.sharedMesh = fighter.specialInfo.bulletMesh;
                Renderer meshRenderer = specialIcon.GetComponent<Renderer>();
                meshRenderer.sharedMaterial = TeamSettings.Instance.teamMaterials[(int)destroyable.team];
            }            
        }
        else {
            this.special.gameObject.SetActive(false);
            specialIcon.transform.parent.gameObject.SetActive(false);
        }

        telemetryData["special_clipSize"] = specialText;
        telemetryData["special_name"] = specialName;

        // activeInHierarchy was already checked above; this also requires the template object
        // itself to be active.
        if (template.gameObject.activeSelf)
            template.OnUpdateGUI(telemetryData);

        // Update the horizon indicator.
        if (horizon.gameObject.active)
        {
            Camera worldCam = controller.flightCamera.WorldCamera;
            Vector3 worldAngles = worldCam.transform.rotation.eulerAngles;
            // Roll is shown by counter-rotating the horizon by the camera's z angle.
            horizon.rotation = Quaternion.Euler(0, 0, -worldAngles.z);
            // Maps camera pitch onto the horizon's vertical offset in units of half the field of
            // view, so a pitch equal to half the FOV moves it one unit. Euler angles come back in
            // 0..360, so they are wrapped to -180..180 first, making 350 degrees read as -10.
            horizon.localPosition = new Vector3(0, Mathf.DeltaAngle(0, worldAngles.x) / (worldCam.fieldOfView / 2), 1);
        }

        // Update throttle indicator.
        throttle.localPosition = new Vector3(throttle.localPosition.x, (airfoil.throttle - 1) * 0.5f, 1);
        // Update the ceiling / altitude indicator.
        ceiling.localPosition = new Vector3(ceiling.localPosition.x, ((airfoil.transform.position.y / airfoil.ceiling) - 0.5f) * 0.5f, 1);

        // InverseLerp clamps to 0..1, so the marker runs from -0.25 at stall speed to 0.25 at the
        // maximum display speed and stays there beyond it.
        float normalizedAirspeed = Mathf.InverseLerp(airfoil.stallAirspeed, Airfoil.defaultMaxSpeedDisplay, airfoil.airspeed);
        speed.localPosition = new Vector3(speed.localPosition.x, ((normalizedAirspeed) - 0.5f) * 0.5f, 1);

        // A climb angle of 90 places the marker at 0.25, and -90 places it at -0.25.
        attitude.localPosition = new Vector3(attitude.localPosition.x, airfoil.climbAngle / 180 * 0.5f, 1);

        // The sound plays only on the frame the warning turns on, because it checks activeSelf
        // before enabling. The stall warning uses the dive alert clip too.
        if (airfoil.isStalling)
        {
			if (!stall.gameObject.activeSelf) 
			{
				audio.PlayOneShot(diveAlertSound);
			}
            stall.gameObject.SetActive(true);
        } 
		else if (stall.gameObject.activeSelf)
		{
			stall.gameObject.SetActive(false);
		}

		if (airfoil.isDiveDanger)
        {
			if (!diveWarning.gameObject.activeSelf)
			{
				audio.PlayOneShot(diveAlertSound);
			}
			diveWarning.gameObject.SetActive(true);
		}
        else if (diveWarning.gameObject.activeSelf)
		{
			diveWarning.gameObject.SetActive(false);
		}

        // lockonReticle stays null until SetCanvas has run, so this block is skipped until then;
        // while locking, the reticle follows the lock-on vector from the fighter.
        if (lockonReticle != null)
        {
			if (fighter != null && fighter.HasTarget)
			{
				if (lockOn.isLockingOn)
				{
					lockonReticle.gameObject.SetActive(true);
					lockonReticle.worldPosition = fighter.transform.position + lockOn.lockonVector;
				}
				else
				{
					lockonReticle.gameObject.SetActive(false);
					lockOnAudio.Stop();
				}
			}
			else {
				lockonReticle.gameObject.SetActive(false);
				lockOnAudio.Stop();
			}
        }

		if (fighter.HasTarget)
		{
			targetDirection.gameObject.SetActive(true);
			UpdateDirectionalArrow(targetDirection, fighter.guidedTarget, true);

            // Update the target arrow / info
            float distance = Vector3.Distance(fighter.guidedTarget.position, puppet.position);
            string strDistance = ((int)distance).ToString();
            string strName = fighter.guidedTarget.GetComponent<Description>().shortName;

            targetArrowTemplate.OnUpdateGUI("Range", strDistance);
            targetArrowTemplate.OnUpdateGUI("RangeShadow", strDistance);
            targetArrowTemplate.OnUpdateGUI("Name", strName);
            targetArrowTemplate.OnUpdateGUI("NameShadow", strName);
        }
        else {
            targetDirection.gameObject.SetActive(false);
        }

        // Track Camera
        if (controller.flightCamera.trackTarget && !lastFrameTrackTarget)
        {
            trackCameraIndicator.gameObject.SetActive(true);
            trackCameraIndicator.DOComplete();
            trackCameraIndicator.DOScale(Vector3.one * 1.5f, 0.2f).From();
        }
        if (!controller.flightCamera.trackTarget && lastFrameTrackTarget)
        {
            trackCameraIndicator.DOComplete();
            trackCameraIndicator.gameObject.SetActive(false);
        }

        lastFrameMode = controller.flightCamera.mode;
        lastFrameTrackTarget = controller.flightCamera.trackTarget;
	}

    /// <summary>
    /// z &gt; 0 excludes points behind the camera; the viewport bounds 0..1 are inclusive, so a
    /// point on the screen edge counts as visible.
    /// </summary>
    public static bool PointInViewport(Camera cam, Vector3 worldPoint)
    {
        var p = cam.WorldToViewportPoint(worldPoint);
        if (p.z > 0 && p.x >= 0 && p.x <= 1 && p.y >= 0 && p.y <= 1)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Shows the arrow only for targets that are off screen, which hides it even after Update has
    /// just enabled it. The z angle turns the arrow toward the target. When scaleArrow is set, the
    /// first child's length follows InverseLerp(30, 180) of the x angle: 105 gives 0.5, and 30 or
    /// less gives 0.
    /// </summary>
    private void UpdateDirectionalArrow(Transform targetDirection, Transform target, bool scaleArrow = false)
    {
        if (target != null && !PointInViewport(cam, target.position))
        {
            targetDirection.gameObject.SetActive(true);
            Vector3 localAngles = Utils.GetLocalAnglesTowards(cam.transform, target.position);
            targetDirection.localRotation = Quaternion.Euler(0, 0, localAngles.z);

            if (scaleArrow)
            {
                float arrowScaleY = Mathf.InverseLerp(30, 180, localAngles.x);
                targetDirection.GetChild(0).localScale = new Vector3(1, arrowScaleY, 1);
            }
        }
        else {
            targetDirection.gameObject.SetActive(false);
        }
    }

	/// <summary>
	/// Each alert adds one to the count, and the attacker replaces any previous currentEnemyLock.
	/// </summary>
	private void OnLockOnAlert(Fighter attacker)
	{
        currentEnemyLock = attacker.transform;
        lockOnCount++;
        lockonwarning.gameObject.SetActive(true);
		audio.PlayOneShot(missileAlertSound);
	}

    /// <summary>
    /// The attacker argument is not used. The count only decrements while it is positive, so it
    /// never goes negative here, and the warning clears only when the last lock ends.
    /// </summary>
    private void OnLockOnAlertEnded(Fighter attacker)
    {
        if (lockOnCount > 0)
        {
            lockOnCount--;
            if (lockOnCount <= 0)
            {
                currentEnemyLock = null;
                lockonwarning.gameObject.SetActive(false);
            }
        }
    }

	private void OnMissileAlert()
	{
		incomingMissileCount++;
		incoming.gameObject.SetActive(true);
		audio.PlayOneShot(missileAlertSound);
	}

	/// <summary>
	/// The warning hides once the count reaches zero or below.
	/// </summary>
	private void OnMissileAlertEnded()
	{
		incomingMissileCount--;
		if (incomingMissileCount <= 0) 
		{
			incoming.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Clears every missile alert at once, whatever the count was.
	/// </summary>
	private void OnMissileAlertReset()
	{
		incomingMissileCount = 0;
		incoming.gameObject.SetActive(false);
	}

    #region Reinforcements

    /// <summary>
    /// Does nothing while launching. A positive cost is appended on a new line, so a cost of 50
    /// gives the translated text followed by "\n50", and the cost icon is shown.
    /// </summary>
    private void OnDockingAreaEnter(DockingArea area)
    {
        if (fighter.launching)
            return;
        interactionPrompt.gameObject.SetActive(true);

        string prompt = area.promptText;
        // HACK for the intro, change this to land.
        if (prompt == "repair_rearm" && Director.Instance.EndIslandOnLanding)
        {
            prompt = "land";
        }
        string translatedPrompt = Localization.Get(prompt);
        if (area.cost > 0)
        {
            translatedPrompt += "\n" + area.cost;
            interactionImage.gameObject.SetActive(true);
        }
        else
        {
            interactionImage.gameObject.SetActive(false);
        }

        interactionPrompt.OnUpdateGUI("text", translatedPrompt);
    }

    private void OnDockingAreaExit(DockingArea area)
    {
        interactionPrompt.gameObject.SetActive(false);
    }
    
    void OnCantAffordDocking()
    {
        interactionPrompt.GetComponent<Shake>().DoEffect();
        audio.PlayOneShot(errorSound);
    }

    /// <summary>
    /// Landing clears all missile warnings through the reset handler.
    /// </summary>
    void OnPlayerIsLanding()
    {
        OnMissileAlertReset();
    }

    #endregion  

    #region Kill Rewards

    /// <summary>
    /// Subscribed in Start to the Director's kill event. Kills by other players are ignored, so
    /// each HUD shows only its own player's rewards.
    /// </summary>
    public void OnPlayerKill(Fighter player, DamageEvent deathEvent)
    {
        int playerNumber = player.GetComponentInChildren<FlightController>().playerNumber;
        if (playerNumber != controller.playerNumber)
            return;

        KillReward killReward = deathEvent.victim.GetComponent<KillReward>();
        if (killReward != null)
        {
            if (killReward.cash > 0)
            {
                // Prefixing a char to the string gives text such as "+25".
                scrap_up.text = '+' + killReward.cash.ToString();
                ShowTemp(scrap_up.transform, 3f);
            }
            if (killReward.techPoints > 0)
            {
                tech_up.text = '+' + killReward.techPoints.ToString();
               ShowTemp(tech_up.transform, 3f);
            }
        }
    }

    void ShowTemp(Transform host, float duration)
    {
        StartCoroutine(DoShowTemp(host, duration));
    }

    /// <summary>
    /// If the label is already visible, nothing happens. A second reward within the window updates
    /// the text but does not extend the 3-second display.
    /// </summary>
    IEnumerator DoShowTemp(Transform host, float duration)
    {
        if (!host.gameObject.activeInHierarchy)
        {
            host.gameObject.SetActive(true);
            yield return new WaitForSeconds(duration);
            host.gameObject.SetActive(false);
        }
    }

    #endregion

    /// <summary>
    /// Clamps to 0..1 and then scales along x.
    /// </summary>
    public static void UpdateBar(Transform bar, float percent)
    {
        percent = Mathf.Clamp01(percent);
        UpdateBar(bar, percent, Vector3.right);  
    }

    /// <summary>
    /// Does not clamp. Only axes with a non-zero direction are changed, and a negative direction
    /// mirrors the bar: a percent of 0.4 with direction (-1,0,0) sets x to -0.4.
    /// </summary>
    public static void UpdateBar(Transform bar, float percent, Vector3 direction)
    {
        Vector3 scale = bar.localScale;

        if (direction.x != 0)
        {
            scale.x = percent * Mathf.Sign(direction.x);
        }
        if (direction.y != 0)
        {
            scale.y = percent * Mathf.Sign(direction.y);
        }
        if (direction.z != 0)
        {
            scale.z = percent * Mathf.Sign(direction.z);
        }

        bar.localScale = scale;
    }

    void OnDrawGizmos()
    {
        if (puppet == null)
        {
            return;
        }

    }


    void UpdateWarnings()
    {
    }

    #region 3-space UI & Orientation

    /// <summary>
    /// The arrow is created at the parent's pose and then parented, so its world pose is kept.
    /// </summary>
    GameObject SpawnArrow(GameObject arrowPrefab, Transform newParent)
    {
        GameObject newArrow = Instantiate(arrowPrefab, newParent.position, newParent.rotation);
        newArrow.transform.parent = newParent;
        return newArrow;
    }

    /// <summary>
    /// Removes entries whose marker has been destroyed or whose key is no longer in newDetected.
    /// The keys are collected first because the dictionary cannot change during its own
    /// enumeration.
    /// </summary>
    void DestroyBadKeys(List<GameObject> newDetected, Dictionary<GameObject, GameObject> reticleMap)
    {
        badKeys.Clear();
        foreach (var arrowTarget in reticleMap)
        {
            if (arrowTarget.Value == null || !newDetected.Contains(arrowTarget.Key))
            {
                badKeys.Add(arrowTarget.Key);
            }
        }
        for (int j = 0; j < badKeys.Count; j++)
        {
            var key = badKeys[j];
            if (reticleMap[key] != null)
                Destroy(reticleMap[key]);
            reticleMap.Remove(key);
        }
    }

    private Dictionary<GuidedMissile, GameObject> incomingArrows;
    private Dictionary<GameObject, GameObject> incomingDetected;

    /// <summary>
    /// Scrolls the compass texture by yaw: 90 degrees gives an offset of 0, and 0 degrees gives
    /// -0.25.
    /// </summary>
    void UpdateCompass()
    {
        var yaw = cam.transform.rotation.eulerAngles.y;
        var percent = yaw / 360.0f;
        compassMaterial.mainTextureOffset = new Vector2(percent - 0.25f, 0);

        UpdateCompassBlips(player.blipObjects, compassBlipMap);
    }

    private Dictionary<GameObject, GameObject> compassBlipMap = new Dictionary<GameObject, GameObject>();

    /// <summary>
    /// Spawns a blip for each new non-null object, using the target prefab for objects with a
    /// CommandCenter. It then prunes stale entries and repositions the remaining blips.
    /// </summary>
    void UpdateCompassBlips(List<GameObject> newDetected, Dictionary<GameObject, GameObject> reticleMap)
    {
        // Add any new ones.
        for (int i = 0; i < newDetected.Count; i++)
        {
            var go = newDetected[i];
            if (go != null && !reticleMap.ContainsKey(go))
            {
                var prefab = compassBlipPrefab;
                var cc = go.GetComponent<CommandCenter>();
                if (cc != null)
                {
                    prefab = compassBlipTargetPrefab;
                }
                reticleMap.Add(go, SpawnArrow(prefab, compass));
            }
        }

        DestroyBadKeys(newDetected, reticleMap);

        foreach (var reticleTarget in reticleMap)
        {
            if (reticleTarget.Key != null && reticleTarget.Key.transform != null)
            {
                UpdateBlip(reticleTarget.Key.transform, reticleTarget.Value.transform);
            }
        }
    }

    /// <summary>
    /// Works in the horizontal plane. The cross product's sign picks the side, and the angle
    /// divided by 90 and clamped to -1..1 sets the offset. A target 45 degrees to the right gives x
    /// = 0.25; one at 90 degrees or further, including behind, sits at the 0.5 edge.
    /// </summary>
    void UpdateBlip(Transform target, Transform blip)
    {
        // Create a 2d axis for our FACING
        var forward = new Vector2(cam.transform.forward.x, cam.transform.forward.z);

        // Create a 2d axis for our direction TO the target.
        var v2Target = new Vector2(target.position.x, target.position.z);
        var v2Player = new Vector2(fighter.transform.position.x, fighter.transform.position.z);

        var toTarget = (v2Target - v2Player).normalized;

        var cross = toTarget.x * forward.y - toTarget.y * forward.x;
        var sign = Mathf.Sign(cross);

        var dir = forward - toTarget;

        var angle = Vector2.Angle(forward, toTarget);
        var ratio = Mathf.Clamp(sign * (angle / 90), -1, 1);
        var pos = Vector3.zero;
        pos.x = ratio * 0.5f;
        blip.localPosition = pos;
    }

    #endregion

    #region Missile Lock On

    /// <summary>
    /// Marks the lock, stops the locking loop, and animates the reticle's first child in from ten
    /// times its scale over one second.
    /// </summary>
    private void OnLockOnTarget(Transform enemy)
    {
        lockedOn = true;
        audio.PlayOneShot(lockedOnSound);
        lockOnAudio.Stop();
        if (lockonReticle != null)
        {
            Transform graphics = lockonReticle.transform.GetChild(0);
            graphics.gameObject.SetActive(true);
            graphics.DOScale(Vector3.one * 10, 1f).From();
        }
    }

    private void OnLockOnTargetBegin(Transform enemy)
    {
        lockOnAudio.clip = lockingOnLoop;
        lockOnAudio.Play();
    }
    
    /// <summary>
    /// Completes any running tween before resetting the scale, so the next lock starts from scale
    /// one.
    /// </summary>
    private void OnLockOnTargetEnded(Transform enemy)
    {
        lockedOn = false;
        if (lockonReticle != null)
        {
            Transform graphics = lockonReticle.transform.GetChild(0);
            graphics.DOComplete();
            graphics.localScale = Vector3.one;
            graphics.gameObject.SetActive(false);
        }
    }

    #endregion

    #region Targetting Cone
    private bool lockedOn = false;

    /// <summary>
    /// A weapon with its own cone prefab replaces the cone object, pushed maxDistance forward along
    /// its local z. Otherwise the existing cone is recolored and given the weapon's texture.
    /// Renderer.material gives per-renderer instances, so the shared materials are left unchanged.
    /// </summary>
    private void UpdateTargetingCone(WeaponDescription newWeaponInfo)
    {
        // Always set the geo

        float maxDistance = 5000;
        float minDistance = 100;
        float minCone = 150;

        if (newWeaponInfo.targetConePrefab != null)
        {
            Destroy(cone.gameObject);
            GameObject newCone = Instantiate<GameObject>(newWeaponInfo.targetConePrefab, cone.parent.position, cone.parent.rotation);
            newCone.transform.parent = cone.parent;
            cone = newCone.transform;
            cone.Translate(0, 0, maxDistance);
        }
        else
        {
            cone.gameObject.SetActive(true);
            Renderer coneRenderer = cone.GetComponent<Renderer>();
            coneRenderer.material.color = hudColor;
            
            if (newWeaponInfo.targetConeTexture != null && coneRenderer.material.mainTexture != newWeaponInfo.targetConeTexture)
            {
                coneRenderer.material.mainTexture = newWeaponInfo.targetConeTexture;
            }
        }

        Transform outerCone = cone.GetChild(0);
        if (outerCone != null && newWeaponInfo.outerTargetConeTexture != null)
        {
            outerCone.gameObject.SetActive(true);
            // Calculate the outer cone geo
            float range = maxDistance - minDistance;
            outerCone.transform.localScale = Vector3.one * 2 * (1 - range / maxDistance);
            outerCone.transform.localPosition = new Vector3(0, 0, -range);
            Material outerConeMaterial = outerCone.GetComponent<Renderer>().material;
            outerConeMaterial.mainTexture = newWeaponInfo.outerTargetConeTexture;
            outerConeMaterial.color = hudColor;
        }
        else {
            outerCone.gameObject.SetActive(false);
        }

        // The cone's width at maxDistance: 5 degrees gives tan(5°) × 5000 ≈ 437, so a scale of
        // about 875. For 1 degree, 87 is raised to the 150 minimum, giving 300.
        float size = Mathf.Tan(Mathf.Deg2Rad * newWeaponInfo.targetCone) * maxDistance;
        size = Mathf.Max(size, minCone);
        Vector3 coneScale = Vector3.one * 2 * size;
        coneScale.z = 1;
        cone.localScale = coneScale;
    }

    #endregion
}
