/*
 * A base platform layer; Create always returns a SteamPlatformInterface. Most virtual members are
 * empty or return defaults that a subclass can override. The concrete parts build save and mod
 * paths, fall back to copying saves from the legacy folder beside the game data, guess the
 * controller family from the first joystick's name, fill the profile display, show a network-lost
 * prompt once per outage, and pause on controller loss. firstButtonPressed and
 * connectionErrorShown are per-instance state shared by these calls.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using Rewired;
using SerializedData;
using UnityEngine;

public class PlatformInterface {
    /// <summary>
    /// Read once into static fields when the type is first initialized.
    /// </summary>
    static readonly string dataPath = Application.dataPath;
    static readonly string persistentDataPath = Application.persistentDataPath;

    protected bool firstButtonPressed = false;
    protected bool connectionErrorShown = false;

    public static PlatformInterface Create() {
        return new SteamPlatformInterface();
    }

    /// <summary>
    /// The legacy folders sit one level above the data path, as in dataPath/../Save/.
    /// </summary>
    public static string GetLegacySavePath() {
        return dataPath + "/../Save/";
    }

    public static string GetLegacyModPath() {
        return dataPath + "/../Mod/";
    }

    public virtual string GetSavePath() {
        return persistentDataPath + "/Save/";
    }

    public virtual string GetModPath() {
        return persistentDataPath + "/Mod/";
    }

    public virtual bool InitGameSettingsOnFirstButtonPress() { return false; }

    public virtual void InitOnFrameOne() { }

    public virtual void InitBeforeSettings() { }

    public virtual void Init() { }

    public virtual void SetAchievement(string name) { }

    public virtual void OnNoControllers() { }

    public virtual void OnFirstControllerConnected() { }

    public virtual void SetupSplitscreenControllers() { }

    public virtual void OpenAccountChooser() { }

    public virtual void SetPresence(string levelName) { }

    public virtual void OnSixAxisSet(bool enable, bool alreadyEnabled) { }

    public virtual void ShowSixAxisSafetyGuide() { }

    public virtual bool TryAutoSelectLanguage() { return false; }

    public virtual bool UseThreadedSaving() { return true; }

    public virtual float GetBackendCallRate() { return 0.1f; }

    public virtual string GetUsername() { return null; }

    public virtual bool HasInternet() { return true; }

    protected void ResetFirstButton() {
        firstButtonPressed = false;
    }

    /// <summary>
    /// The flag is set before the overridable handler runs; the base handler reports a successful
    /// sign-in at once by passing true.
    /// </summary>
    public void OnFirstButtonPress(Action<bool> onSignIn) {
        firstButtonPressed = true;
        Debug.Log("First button pressed!");
        OnFirstButtonPressFunction(onSignIn);
    }

    protected virtual void OnFirstButtonPressFunction(Action<bool> onSignIn) {
        onSignIn(true);
    }

    public virtual void OnActiveControllerDisconnected() {
        TryPause();
    }

    public virtual InputPlatform GetInputPlatform() {
        // With no controller, keyboard input is assumed. Otherwise only joystick 0's lower-cased
        // name is matched, so a name containing PS4 maps to Playstation4 and an unmatched name
        // maps to Standalone.
        if (InputHelper.ControllerCount < 1) {
            return InputPlatform.StandaloneKeyboard;
        }

        Joystick joystick = ReInput.controllers.GetController<Joystick>(0);
        string joystickName = joystick.name.ToLower();
        if (joystickName.Contains("dualshock") || joystickName.Contains("ps3") || joystickName.Contains("ps4")) {
            return InputPlatform.Playstation4;
        } else if (joystickName.Contains("xbox one")) {
            return InputPlatform.XboxOne;
        } else if (joystickName.Contains("nintendo")) {
            return InputPlatform.Switch;
        }
        return InputPlatform.Standalone;
    }

    public virtual bool CanPlaySplitscreen() {
        return InputHelper.ControllerCount >= 1;
    }

    public virtual bool DebugMenuEnabled() {
        return true;
    }

    public virtual Quaternion GetSixAxisRotation(Player input, int sensorId = -1) {
        return Quaternion.identity;
    }

    public virtual void SaveGameFunction(string filename, string jsonString) {
        filename = GetSavePath() + filename;
        BaseData.SaveTextToFile(filename, jsonString);
    }

    public virtual string LoadGameFunction(string filename) {
        string archivePath = GetSavePath() + filename;
        string result = BaseData.LoadTextFile(archivePath);
        // On a miss, the whole legacy save folder is copied into the current one, but only if the
        // requested file exists there; the file is then read again from the new path.
        if (result == null) {
            string lastChanceFilename = GetLegacySavePath() + filename;
            Debug.Log("Can't find save file, trying legacy path: " + lastChanceFilename);
            if (File.Exists(lastChanceFilename)) {
                Debug.Log("Copying save directory from legacy path...");
                try {
                    Utils.DirectoryCopy(GetLegacySavePath(), GetSavePath(), true);
                    return BaseData.LoadTextFile(archivePath);
                } catch {
                    Debug.LogErrorFormat("Couldn't copy save files to {0}! Using legacy path {1}", archivePath, lastChanceFilename);
                    return BaseData.LoadTextFile(lastChanceFilename);
                }
            }
        }
        return result;
    }

    public virtual void DeleteGameFunction(string filename) {
        filename = GetSavePath() + filename;
        BaseData.DeleteFile(filename);
    }

    /// <summary>
    /// Unlike save, load and delete, this passes the filename through without the save path prefix.
    /// </summary>
    public virtual bool FileExists(string filename) {
        return BaseData.FileExists(filename);
    }

    public virtual bool ShowSimplifiedControlMapper() {
        return false;
    }

    public virtual string GetSystemLocale() {
        CultureInfo ci = CultureInfo.InstalledUICulture;
        if (ci != null) {
            return ci.TwoLetterISOLanguageName;
        }

        return "en";
    }

    public virtual IEnumerator CleanupBeforeSceneLoad() {
        Utils.Cleanup();
        yield return null;
    }

    public virtual bool IsUnsafe(string filename) {
        // A prefix check against GetSavePath: a path outside it is logged as an error and gives
        // false, and a path inside it gives true.
        if (!filename.StartsWith(GetSavePath())) {
            Debug.LogError("Attempted to modify a file outside the save directory!!! " + filename);
            return false;
        }

        return true;
    }

    public virtual void SetupProfile(GUITemplate profile) {
        string username = null;
        username = GetUsername();
        // The profile panel is hidden when GetUsername returns null, which the base version always
        // does.
        if (username != null) {
            profile.gameObject.SetActive(true);
            profile.OnUpdateGUI("ProfileName", username);
        } else {
            profile.gameObject.SetActive(false);
        }
    }

    protected void ReturnToTitle() {
        // On confirmation, the first-button flag is cleared before the title level loads, so the
        // first-button state starts over.
        Prompt.Print(Localization.Get("on_user_sign_out"), "! ! !", delegate {
            ResetFirstButton();
            GameLevel.LoadLevel("title");
        }, true);
    }

    protected bool TryPause() {
        // Finds any SkyRoguePlayer in the scene and pauses it; false means none was found.
        SkyRoguePlayer skyPlayer = UnityEngine.Object.FindObjectOfType<SkyRoguePlayer>();
        if (skyPlayer != null) {
            skyPlayer.OnPauseGame(true);
            return true;
        }

        return false;
    }

    public void CheckInternet() {
        bool hasInternet = HasInternet();
        // The lost-connection prompt appears once per outage: the flag blocks repeats and is
        // cleared when HasInternet returns true again.
        if (!hasInternet && !connectionErrorShown) {
            connectionErrorShown = true;
            Prompt.Print(Localization.Get("error_network_connection_lost"), string.Empty, null, false);
        } else if (hasInternet && connectionErrorShown) {
            connectionErrorShown = false;
        }
    }

    protected static void NonFatalError(Exception e) {
        Debug.LogError(e.Message);
    }
}
