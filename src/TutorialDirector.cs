/*
 * Drives the tutorial opening: Awake registers the singleton and ends in SixAxisChosen, which
 * hides the six-axis choice and slides in the assisted-flight menu. Choosing an assist setting
 * saves it, slides the panel away and calls StartTutorial, which launches the first player and
 * begins the game and mission.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class TutorialDirector : MonoBehaviour
{
    public bool skipAssistedFlight;

    public RectTransform assistedFlightCanvas;

    public Transform spawnPoint;

    public Loadout loadout;

    public CommandCenter commandCenter;

    [Header("Six Axis Tutorial")]
    public RectTransform sixAxisCanvas;

    public Transform sixAxisSelection;

    public MenuController sixAxisMenu;

    public Transform dualGripRoot;

    public Transform sixAxisRoot;

    public Button sixAxisButton;

    public Collider landingTrigger;

    public DockingArea dockingArea;

    /// <summary>
    /// Static, so it outlives this instance; once an assist choice has been made, later loads of
    /// this scene skip the menu and start the tutorial after 0.1 seconds.
    /// </summary>
    private static bool startTutorialImmediately = false;

    private static TutorialDirector singleton;

    public static TutorialDirector Instance
    {
        get
        {
            return TutorialDirector.singleton;
        }
    }

    private void Awake()
    {
        TutorialDirector.singleton = this;
        AwakeContinued();
    }

    private void AwakeContinued()
    {
        sixAxisMenu.onControlSelected += OnSixAxisModeSelected;
        SixAxisChosen();
    }

    private void Start()
    {
        // skipAssistedFlight turns assist off, saves it, and goes straight to the tutorial.
        if (skipAssistedFlight)
        {
            GameSettings.options.flightAssist = false;
            GameSettings.options.Save();
            startTutorialImmediately = true;
        }
        if (startTutorialImmediately)
        {
            Invoke("StartTutorial", 0.1f);
        }
    }

    private void OnSixAxisModeSelected(Transform button)
    {
        // The button at sibling index 1 selects the six-axis layout; any other index shows the
        // dual-grip layout.
        bool useSixAxis = button.GetSiblingIndex() == 1;
        if (useSixAxis)
        {
            sixAxisRoot.gameObject.SetActive(true);
            dualGripRoot.gameObject.SetActive(false);
        }
        else
        {
            sixAxisRoot.gameObject.SetActive(false);
            dualGripRoot.gameObject.SetActive(true);
        }
    }

    public void SetSixAxis(bool enable)
    {
        OptionsMenu.SetSixAxis(enable);
        SixAxisChosen();
    }

    public void SixAxisChosen()
    {
        sixAxisMenu.onControlSelected -= OnSixAxisModeSelected;
        sixAxisCanvas.gameObject.SetActive(false);
        sixAxisSelection.gameObject.SetActive(false);
        StartAssistedFlightMenu();
    }

    /// <summary>
    /// The setting is saved before the panel slides out, and the flag makes later loads of this
    /// scene start immediately.
    /// </summary>
    public void SetAssistedFlight(bool enabled)
    {
        GameSettings.options.flightAssist = enabled;
        GameSettings.options.Save();
        startTutorialImmediately = true;
        StartCoroutine(DelayedStart());
    }

    public void AssistedFlightChosen()
    {
        Object.Destroy(assistedFlightCanvas.gameObject);
    }

    private IEnumerator DelayedStart()
    {
        // Slides the panel 1500 units right over one second, and the wait matches that duration
        // before the tutorial begins.
        assistedFlightCanvas.GetChild(0).DOLocalMoveX(1500f, 1f, false);
        yield return new WaitForSeconds(1f);
        StartTutorial();
    }

    public void StartAssistedFlightMenu()
    {
        assistedFlightCanvas.gameObject.SetActive(true);
        // From() slides the panel in from a local x of -1500 to where it rests.
        assistedFlightCanvas.GetChild(0).DOLocalMoveX(-1500f, 1f, false).From();
    }

    /// <summary>
    /// Both choice screens are cleared first, then the first player control is launched with this
    /// loadout at the spawn point and the game begins; the landing trigger and docking area are
    /// switched off, and if a MissionDirector exists its mission begins 5 seconds later.
    /// </summary>
    public void StartTutorial()
    {
        SixAxisChosen();
        AssistedFlightChosen();
        Director.Instance.OnLaunchPlayer(Director.Instance.playerControls[0], loadout, spawnPoint);
        Director.Instance.OnBeginGame();
        landingTrigger.enabled = false;
        dockingArea.gameObject.SetActive(false);
        if (MissionDirector.Instance != null)
        {
            MissionDirector.Instance.Invoke("OnBeginMission", 5f);
        }
    }

    private void HideCommandCenter()
    {
        commandCenter = UnityEngine.Object.FindObjectOfType<CommandCenter>();
        commandCenter.GetComponent<Destroyable>().team = 1;
        commandCenter.gameObject.SetActive(false);
    }
}
