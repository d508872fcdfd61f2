/*
 * Connects the options screen widgets to the shared GameSettings.options values. Awake copies the
 * stored options into toggles and sliders. Each OnSet handler writes one value back when its
 * widget changes, and some also apply it at once to quality, screen or audio settings. Six-axis
 * state and its safety guide are handled by static methods, so other code can call them without an
 * instance.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class OptionsMenu : MonoBehaviour
{
    public AudioMixer mixer;
    public Toggle invertXButton, invertYButton, invertXLookButton, invertYLookButton, musicButton, flightAssistButton, sixAxisButton;
    public Toggle sixAxisLeftHandedButton, lockButton, vsyncButton, lowGraphicsButton, fullscreenButton, autoTargetButton, bombCameraButton, gunCameraButton;
    public Toggle modsButton;
    public Toggle swapRollYawButton;
    public Toggle requireLockOnButton;
    public Toggle verticalSplitButton;
    public Toggle verticalSplitButtonConsoles;
    public Slider mouseSensitivitySlider, lookSensitivitySlider, musicVolumeSlider, sfxVolumeSlider, deadzoneSlider;
    public Selector languageSelector;
    public Toggle reduceMotionButton;
    public Toggle cockpitDodgeButton;
    public bool restartSceneWhenClosed = false;

    public Prompt sixAxisSafetyPanel;
    /// <summary>
    /// Static, so every options menu shares it, and it stays set for the rest of the run once the
    /// guide has been shown.
    /// </summary>
    static bool seenSafetyGuide = false;

    /// <summary>
    /// Virtual so the pause menu can refresh a smaller set of widgets. Both vertical split toggles
    /// mirror the same verticalSplit option.
    /// </summary>
    public virtual void UpdateWidgets()
    {
        invertXButton.isOn = GameSettings.options.invertX;
        invertYButton.isOn = GameSettings.options.invertY;
        invertXLookButton.isOn = GameSettings.options.invertXLook;
        invertYLookButton.isOn = GameSettings.options.invertYLook;
        flightAssistButton.isOn = GameSettings.options.flightAssist;
        lockButton.isOn = GameSettings.options.lockMouse;
        vsyncButton.isOn = GameSettings.options.vSync;
        lowGraphicsButton.isOn = GameSettings.options.lowGraphics;
        fullscreenButton.isOn = GameSettings.options.fullscreen;
        autoTargetButton.isOn = GameSettings.options.autoTarget;
        modsButton.isOn = GameSettings.options.mods;
        swapRollYawButton.isOn = GameSettings.options.swapRollYaw;
        requireLockOnButton.isOn = GameSettings.options.requireLockOn;
        verticalSplitButton.isOn = GameSettings.options.verticalSplit;
        verticalSplitButtonConsoles.isOn = GameSettings.options.verticalSplit;
        // Options are cast to float because slider values are floats.
        mouseSensitivitySlider.value = (float)GameSettings.options.mouseSensitivity;
        lookSensitivitySlider.value = (float)GameSettings.options.lookSensitivity;
        musicVolumeSlider.value = (float)GameSettings.options.musicVolume;
        sfxVolumeSlider.value = (float)GameSettings.options.sfxVolume;
        deadzoneSlider.value = (float)GameSettings.options.deadzone;
        sixAxisButton.isOn = GameSettings.options.sixAxis;
        sixAxisLeftHandedButton.isOn = GameSettings.options.sixAxisLeftHanded;
        bombCameraButton.isOn = GameSettings.options.bombCamera;
        gunCameraButton.isOn = GameSettings.options.gunCamera;
        reduceMotionButton.isOn = GameSettings.options.reduceCameraMotion;
        cockpitDodgeButton.isOn = GameSettings.options.cockpitDodge;
    }

    void Awake()
    {
        UpdateWidgets();
    }

    void Start()
    {
        // Applies the stored music and sound volumes once at startup, after Awake has filled the
        // sliders.
        GameSettings.Instance.LoadVolumeOptions();
    }

    public void OnSetVSync(bool toggled)
    {
        GameSettings.options.vSync = toggled;
        if (toggled)
        {
            // A vSyncCount of 1 waits for every vertical blank; 0 turns vertical sync off.
            QualitySettings.vSyncCount = 1;
        }
        else
        {
            QualitySettings.vSyncCount = 0;
        }
    }

    public void OnSetResolution(int index)
    {
        // The index refers to the unfiltered Screen.resolutions array, not to the filtered list
        // that ResolutionSelector builds.
        var res = Screen.resolutions[index];

        GameSettings.options.resolutionWidth = res.width;
        GameSettings.options.resolutionHeight = res.height;
        GameSettings.RefreshGraphicsSettings();
    }

    public void OnSetFullscreen(bool toggled)
    {
        GameSettings.options.fullscreen = toggled;
        // The screen mode is switched directly before the stored graphics settings are refreshed.
        Screen.fullScreen = toggled;
        GameSettings.RefreshGraphicsSettings();
    }

    public void OnSetAutoTarget(bool toggled)
    {
        // Most handlers like this one only store the value in GameSettings.options; whatever reads
        // it later applies it.
        GameSettings.options.autoTarget = toggled;
    }

    public void OnSetBombCamera(bool toggled)
    {
        GameSettings.options.bombCamera = toggled;
    }

    public void OnSetGunCamera(bool toggled)
    {
        GameSettings.options.gunCamera = toggled;
    }

    public void OnSetReduceMotion(bool toggled)
    {
        GameSettings.options.reduceCameraMotion = toggled;
    }

    public void OnSetCockpitDodge(bool toggled)
    {
        GameSettings.options.cockpitDodge = toggled;
    }

    public void OnSetFlightAssist(bool toggled)
    {
        GameSettings.options.flightAssist = toggled;
    }

    public void OnSetLockedMouse(bool toggled)
    {
        GameSettings.options.lockMouse = toggled;
    }

    public void OnSetInvertX(bool toggled)
    {
        GameSettings.options.invertX = toggled;
    }

    public void OnSetInvertY(bool toggled)
    {
        GameSettings.options.invertY = toggled;
    }

    public void OnSetInvertXLook(bool toggled)
    {
        GameSettings.options.invertXLook = toggled;
    }

    public void OnSetInvertYLook(bool toggled)
    {
        GameSettings.options.invertYLook = toggled;
    }

    public void OnSetMusic(bool toggled)
    {
        // Changes no option and only logs an error.
        Debug.LogError("Tried to toggle music, but it's obsolete. musicVolume should be adjusted instead.");
    }

    public void OnSetMods(bool toggled)
    {
        GameSettings.options.mods = toggled;
    }

    public void OnSetXInput(bool toggled)
    {
        GameSettings.options.xInput = toggled;
    }

    public void OnSetSwapRollYaw(bool toggle)
    {
        GameSettings.options.swapRollYaw = toggle;
    }

    public void OnSetLowGraphics(bool toggled)
    {
        GameSettings.options.lowGraphics = toggled;
        if (GameSettings.options.lowGraphics)
        {
            // Quality level 1 is used when low graphics is on and level 0 otherwise; both are
            // indexes into the project's quality list.
            QualitySettings.SetQualityLevel(1);
        }
        else
        {
            QualitySettings.SetQualityLevel(0);
        }
    }

    public void OnSetMouseSensitivity(float val)
    {
        GameSettings.options.mouseSensitivity = val;
    }

    public void OnSetLookSensitivity(float val)
    {
        GameSettings.options.lookSensitivity = val;
    }

    public void OnSetRequireLockOn(bool toggle)
    {
        GameSettings.options.requireLockOn = toggle;
    }

    public void OnSetVerticalSplit(bool toggle)
    {
        GameSettings.options.verticalSplit = toggle;
    }

    public void OnSetMusicVolume(float val)
    {
        GameSettings.options.musicVolume = val;
        // LoadVolumeOptions applies the new value immediately.
        GameSettings.Instance.LoadVolumeOptions();

        if (val <= 0)
        {
            // Sends an event that the player chose to stop the game's music.
            Stats.Event("game_test", "title", "musicStopped");
        }
    }

    public void OnSetSoundVolume(float vol)
    {
        GameSettings.options.sfxVolume = vol;
        GameSettings.Instance.LoadVolumeOptions();
    }

    public void OnSetDeadzone(float val)
    {
        GameSettings.options.deadzone = val;
    }

    public void OnSetSixAxis(bool enable)
    {
        // Goes through the static SetSixAxis, so the controller check and the platform
        // notification also apply here.
        SetSixAxis(enable);
    }

    public void OnSetSixAxisLeftHanded(bool enable)
    {
        GameSettings.options.sixAxisLeftHanded = enable;
    }

    public static void SetSixAxis(bool enable)
    {
        bool previousSixAxis = GameSettings.options.sixAxis;
        // A request to enable is overridden when no six-axis controller is present: true with no
        // controller stores false.
        enable = enable && InputHelper.IsSixAxisControllerPresent();
        GameSettings.options.sixAxis = enable;

        // The platform layer receives both the new and the previous value, so it can compare them.
        GameSettings.Platform.OnSixAxisSet(enable, previousSixAxis);
    }

    public void TryClearSaveData()
    {
        // Delegates the request to the GameSettings instance.
        GameSettings.Instance.TryClearSaveData();
    }

    public static void ShowSixAxisSafetyGuide(bool showIfAlreadySeen = false)
    {
        // The first call always shows the guide; later calls show it only when showIfAlreadySeen
        // is true.
        if (showIfAlreadySeen || !seenSafetyGuide)
        {
            seenSafetyGuide = true;
            GameSettings.Platform.ShowSixAxisSafetyGuide();
        }
    }
}
