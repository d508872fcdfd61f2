/*
 * Tutorial steps, each a TutorialMissionScript. OnTaskBegin sets up the scene or caches player
 * objects, and Update then polls each frame until a condition holds and calls OnTaskCompleted. The
 * conditions cover button presses, stick or mouse travel, attitude or throttle passing set limits,
 * spawned drones being destroyed, a chosen weapon being selected, and the player landing. The
 * landing step also records the tutorial as finished and resets progress for the current game
 * mode.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class TutorialMission_command : TutorialMissionScript
{
    public CommandCenter cc;
    private Destroyable ccDestroyable;

    /// <summary>
    /// Shows the command center's parent object and puts its Destroyable on team 2. With no command
    /// center assigned, the step completes at once.
    /// </summary>
    protected override void OnTaskBegin()
    {
        base.OnTaskBegin();
        if (cc != null)
        {
            cc.transform.parent.gameObject.SetActive(true);
            ccDestroyable = cc.GetComponent<Destroyable>();
            ccDestroyable.team = 2;
        }
        else
        {
            OnTaskCompleted();
        }
    }

    void Update()
    {
        // Also true when no Destroyable was cached, so a step without a command center completes
        // here as well.
        if (ccDestroyable == null || ccDestroyable.currentHitPoints <= 0)
        {
            OnTaskCompleted();
        }
    }
}
public class TutorialMission_dodge : TutorialMissionScript
{
    FlightController controller;

    protected override void OnTaskBegin()
    {
        base.OnTaskBegin();
        controller = Director.Instance.ActivePlayer.GetComponentInChildren<FlightController>();
    }

    void Update()
    {
        Vector2 stick = controller.GetCurrentStick();
        // The Dodge press counts only if, at that moment, the stick has sideways input or the Yaw
        // axis is not zero.
        if (rewiredPlayer.GetButtonDown("Dodge"))
        {
            if (stick.x != 0 || rewiredPlayer.GetAxis("Yaw") != 0)
            {
                OnTaskCompleted();
            }
        }
    }
}
public class TutorialMission_drones : TutorialMissionScript
{
    int playerTeam = 1;

    protected override void OnTaskBegin()
    {
        base.OnTaskBegin();
        Fighter player = Director.Instance.ActivePlayer;
        playerTeam = player.GetComponent<Destroyable>().team;
    }

    /// <summary>
    /// Completes once Director's targets hold nothing that has hit points left, is on another team
    /// and has an Airfoil. Ground units and friendly units do not keep the step open.
    /// </summary>
    void Update()
    {
        var anyEnemies = false;
        foreach (var d in Director.Instance.targets)
        {
            if (d.currentHitPoints > 0 && d.team != playerTeam && d.GetComponent<Airfoil>() != null)
            {
                anyEnemies = true;
                break;
            }
        }

        if (!anyEnemies)
        {
            OnTaskCompleted();
        }
    }
}
public class TutorialMission_end : TutorialMissionScript
{
    public Collider landingTrigger;
    public DockingArea dockingArea;

    Fighter player;
    WeaponDescription firstWeapon;

    protected override void OnTaskBegin()
    {
        base.OnTaskBegin();
        player = Director.Instance.ActivePlayer;
        landingTrigger.enabled = true;
        dockingArea.gameObject.SetActive(true);
        // The mission is flagged complete as soon as this step begins, before the player lands.
        MissionDirector.Instance.missionComplete = true;
    }

    void Update()
    {
        // The tutorial is recorded as complete in the permanent data before the progress reset
        // that follows.
        if (player.isLanding)
        {
            PlayerPermanentProgress data = GameSettings.Instance.PlayerPermanentData;
            data.SetTutorialComplete();
            GameSettings.ResetAllPlayerProgressInCurrentGameMode();
            OnTaskCompleted();
        }
    }
}
public class TutorialMission_focus : TutorialMissionScript
{
    int trackPressed = 0;

    protected override void OnTaskBegin()
    {
        base.OnTaskBegin();
    }

    void Update()
    {
        if (rewiredPlayer.GetButtonDown("TrackTarget"))
        {
            trackPressed++;
        }
        // Needs two TrackTarget presses in total, counted across any number of frames.
        if (trackPressed >= 2)
        {
            OnTaskCompleted();
        }
    }
}

public class TutorialMission_look : TutorialMissionScript
{
    Vector2 oldMousePos = Vector2.zero;
    Vector2 oldRightStick = Vector2.zero;
    float delta = 0;

    /// <summary>
    /// Sums stick travel times 20, plus mouse travel times 0.5 while Look is held. The step
    /// completes once the sum passes 1: for example, a stick change of 0.06 gives 1.2, and 3 pixels
    /// of mouse travel gives 1.5.
    /// </summary>
    void Update()
    {
        Vector2 currentRightStick = rewiredPlayer.GetAxis2D("LookHorizontal", "LookVertical");
        // Stick travel adds up only while the stick is off center, and oldRightStick keeps the
        // last off-center value.
        if (currentRightStick != Vector2.zero)
        {
            var d = oldRightStick - currentRightStick;
            delta += d.magnitude * 20;
            oldRightStick = currentRightStick;
        }

        if (rewiredPlayer.GetButton("Look"))
        {
            Vector2 currentMousePos = Input.mousePosition;
            Vector2 d = oldMousePos - currentMousePos;
            delta += d.magnitude * 0.5f;
            oldMousePos = currentMousePos;
        }

        if (delta > 1)
        {
            OnTaskCompleted();
        }
    }
}

public class TutorialMission_move : TutorialMissionScript
{
    public Transform sixAxisCamera;
    public RectTransform standardImage;

    bool upComplete = false;
    bool downComplete = false;
    bool leftComplete = false;
    bool rightComplete = false;

    Airfoil playerAirfoil;

    protected override void OnTaskBegin()
    {
        base.OnTaskBegin();
        playerAirfoil = Director.Instance.ActivePlayer.GetComponent<Airfoil>();

        if (GameSettings.options.sixAxis)
        {
            sixAxisCamera.gameObject.SetActive(true);
            standardImage.gameObject.SetActive(false);
        }
    }

    void Update()
    {
        // A climb angle past 3 either way sets both up and down, and a bank past 10 either way
        // sets both left and right. So one pitch and one bank, in any direction, finish the step.
        if (playerAirfoil.climbAngle > 3 || playerAirfoil.climbAngle < -3)
        {
            upComplete = true;
            downComplete = true;
        }

        if (playerAirfoil.bankAngle < -10 || playerAirfoil.bankAngle > 10)
        {
            leftComplete = true;
            rightComplete = true;
        }

        if (upComplete && downComplete && leftComplete && rightComplete)
        {
            sixAxisCamera.gameObject.SetActive(false);
            OnTaskCompleted();
        }
    }
}

public class TutorialMission_shoot : TutorialMissionScript
{
    public GameObject targetDronePrefab;

    Airfoil playerAirfoil;
    Fighter targetDrone;

    protected override void OnTaskBegin()
    {
        base.OnTaskBegin();

        var player = Director.Instance.ActivePlayer;
        // Places the drone 100 up and 400 along world z from the player, whatever way the player
        // faces.
        var spawnedDrone = Instantiate(targetDronePrefab, player.transform.position + new Vector3(0, 100, 400), Quaternion.identity);
        targetDrone = spawnedDrone.GetComponent<Fighter>();
    }

    void Update()
    {
        // Unity's null check is true for destroyed objects, so this completes once the drone is
        // destroyed.
        if (targetDrone == null)
        {
            OnTaskCompleted();
        }
    }
}
public class TutorialMission_special : TutorialMissionScript
{
    int pressed = 0;

    protected override void OnTaskBegin()
    {
        base.OnTaskBegin();
    }

    void Update()
    {
        if (rewiredPlayer.GetButtonDown("Special"))
        {
            pressed++;
        }
        // A single Special press completes the step.
        if (pressed >= 1)
        {
            OnTaskCompleted();
        }
    }
}

public class TutorialMission_target : TutorialMissionScript
{
    public GameObject targetDronePrefab;

    bool targetPressed = false;

    Airfoil playerAirfoil;
    List<Fighter> drones;

    protected override void OnTaskBegin()
    {
        base.OnTaskBegin();

        var player = Director.Instance.ActivePlayer;

        drones = new List<Fighter>();
        // Two drones spawn 500 toward world -x and 100 up, 100 apart in z. Any press of Target
        // completes the step, whatever it selects.
        Vector3[] dronePositions = { new Vector3(-500, 100, 0), new Vector3(-500, 100, 100) };
        for(int i = 0; i < dronePositions.Length; i++)
        {
            var spawnedDrone = Instantiate(targetDronePrefab, player.transform.position + dronePositions[i], Quaternion.identity);
            var fighter = spawnedDrone.GetComponent<Fighter>();
            drones.Add(fighter);
        }
    }

    void Update()
    {
        if (rewiredPlayer.GetButtonDown("Target"))
        {
            OnTaskCompleted();
        }
    }
}

public class TutorialMission_throttle : TutorialMissionScript
{
    public Transform sixAxisCamera;
    public RectTransform standardImage;
    public float maxThrottle = 0.9f;
    public float minThrottle = 0.6f;

    bool upComplete = false;
    bool downComplete = false;

    Airfoil playerAirfoil;

    protected override void OnTaskBegin()
    {
        base.OnTaskBegin();
        playerAirfoil = Director.Instance.ActivePlayer.GetComponent<Airfoil>();

        if (GameSettings.options.sixAxis)
        {
            sixAxisCamera.gameObject.SetActive(true);
            standardImage.gameObject.SetActive(false);
        }
    }

    void Update()
    {
        // Throttle must reach at least maxThrottle and at most minThrottle, in either order. Each
        // flag stays set once reached.
        if (playerAirfoil.throttle >= maxThrottle)
        {
            upComplete = true;
        }

        if (playerAirfoil.throttle <= minThrottle)
        {
            downComplete = true;
        }

        if (upComplete && downComplete)
        {
            sixAxisCamera.gameObject.SetActive(false);
            OnTaskCompleted();
        }
    }
}

public class TutorialMission_weapon : TutorialMissionScript
{
    Fighter player;
    WeaponDescription firstWeapon;
    public string chosenWeaponName = "RKT";

    protected override void OnTaskBegin()
    {
        base.OnTaskBegin();
        player = Director.Instance.ActivePlayer;
        firstWeapon = player.currentWeaponInfo;
    }

    void Update()
    {
        // Completes when the current weapon's short name equals chosenWeaponName, "RKT" by
        // default.
        if (player.currentWeaponInfo.shortName == chosenWeaponName)
        {
            OnTaskCompleted();
        }
    }
}
