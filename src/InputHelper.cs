/*
 * Static helpers over the Rewired input system. Init creates the mouse helper object if none
 * exists, applies the XInput opt-out, initialises the profile-backed user data store and
 * subscribes to controller pre-disconnect events, which tell the platform layer when a playing
 * player loses a controller. The other members check button state across players, turn UI actions
 * into MenuAction values, count and list controllers, assign joysticks and control maps, and set
 * the cursor's lock and visibility. Some methods take 1-based player numbers and subtract one,
 * while others pass Rewired player ids straight through.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Rewired;
using System.Linq;

public class InputHelper {
    static float lastMoveTime = 0;
    static bool[] enableMove = new bool[3];
    static Vector2[] menuSticks = new Vector2[3];
    static float[] lastMoveTimes = new float[3];
    static float threshhold = 0.1f;

    public static void Init() {
        if (MouseBehaviour.Instance == null) {
            GameObject mouseBehaviourObject = new GameObject();
            mouseBehaviourObject.name = "MouseBehaviour";
            mouseBehaviourObject.AddComponent<MouseBehaviour>();
        }

        if (GameSettings.options.disableXInput) {
            ReInput.configuration.useXInput = false;
        }

        InitUserDataStore();
        ReInput.ControllerPreDisconnectEvent += OnControllerPreDisconnect;
    }

    /// <summary>
    /// Finds the Rewired InputManager in the scene and initialises its UserDataStore_PlayerProfile
    /// component; if that component is missing, Init stops with an exception instead of going on
    /// without stored input settings.
    /// </summary>
    static void InitUserDataStore() {
        var imObj = UnityEngine.Object.FindObjectOfType<InputManager>();
        var userDataStore = imObj.GetComponent<UserDataStore_PlayerProfile>();
        if (userDataStore != null) {
            userDataStore.Init();
        } else {
            throw new Exception("UserDataStore_PlayerProfile not found on Rewired Input Manager on a platform where we expect it");
        }
    }
        
    /// <summary>
    /// Every pre-disconnect is logged, but the platform is told only when the departing controller
    /// belongs to a player marked as playing.
    /// </summary>
    static void OnControllerPreDisconnect(ControllerStatusChangedEventArgs args) {
        Debug.Log("A controller is being disconnected! Name = " + args.name + " Id = " 
            + args.controllerId + " Type = " + args.controllerType);
        if (IsControllerUsedByActivePlayer(args.controller)) {
            GameSettings.Platform.OnActiveControllerDisconnected();
        }
    }

    /// <summary>
    /// Tests that a controller is currently being used by a player character on the current map.
    /// This function can be used to check whether to respond to a controller Pre Disconnect event.
    /// </summary>
    /// <param name="controller"></param>
    /// <returns></returns>
    public static bool IsControllerUsedByActivePlayer(Controller controller) {
        // Checks Rewired player ids 0 to playerCount - 1, so player 1 is id 0; players not marked
        // as playing are ignored even if they hold the controller.
        for (int i = 0; i < GameSettings.playerCount; i++) {
            var player = ReInput.players.GetPlayer(i);
            if (player.isPlaying) {
                if (player.controllers.ContainsController(controller)) {
                    return true;
                }
            }
        }
        return false;
    }

    public void Destroy() {
        ReInput.ControllerPreDisconnectEvent -= OnControllerPreDisconnect;
    }

    public static void UpdateRewiredSettings() {
        ReInput.configuration.assignJoysticksToPlayingPlayersOnly = false;
    }

    public static bool ControllerPresent {
        get {
            return ControllerCount > 0;
        }
    }

    /// <summary>
    /// Tries to detect if a flight stick is currently plugged
    /// </summary>
    public static bool FlightStickPresent {
        // Matches joystick names against two fixed substrings; any other stick, or one reporting a
        // different name, is not detected.
        get {
            if (ControllerCount > 0) {
                foreach (var controller in ReInput.controllers.Joysticks) {

                    if (controller.name.Contains("Saitek") || controller.name.Contains("AV8R")) {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    public static int ControllerCount {
        get {
            return ReInput.controllers.joystickCount + ReInput.controllers.customControllerCount;
        }
    }

    /// <summary>
    /// Lists all the non-keyboard, non-mouse controllers
    /// </summary>
    public static List<Controller> Controllers {
        // Builds a new list on every call and filters by controller name, not type, dropping
        // entries named exactly Keyboard or Mouse.
        get {
           
            var lst = ReInput.controllers.Controllers.ToList();
            lst.RemoveAll(x => x.name == "Keyboard" || x.name == "Mouse");

            return lst;
        }
    }

    /// <summary>
    /// Returns on the first player whose button went down this frame; with checkIsPlaying false,
    /// players not marked as playing count too.
    /// </summary>
    public static bool GetButtonDownAnyPlayer(string actionName, bool checkIsPlaying = true) {
        bool down = false;
        foreach (var player in ReInput.players.AllPlayers) {
            bool active = checkIsPlaying ? player.isPlaying : true;
            if (active && player.GetButtonDown(actionName)) {
                down = true;
                break;
            }
        }

        return down;
    }

    /// <summary>
    /// Unlike GetButtonDownAnyPlayer, this always skips players not marked as playing and reports a
    /// held button, not just the frame of the press.
    /// </summary>
    public static bool GetButtonAnyPlayer(string actionName) {
        bool down = false;
        foreach (var player in ReInput.players.AllPlayers) {
            if (player.isPlaying && player.GetButton(actionName)) {
                down = true;
                break;
            }
        }

        return down;
    }
    /// <summary>
    /// True only when the positive and the negative side of the same axis action both register a
    /// short press at once.
    /// </summary>
    public static bool GetAxisBothButtons(Player p, string actionName) {
        return p.GetButtonShortPress(actionName) && p.GetNegativeButtonShortPress(actionName);
    }

    /// <summary>
    /// playerNum is 1-based, so player 1 maps to Rewired id 0. Keyboard maps are toggled only for
    /// players holding at least one joystick or custom controller, so a keyboard-only player keeps
    /// the keyboard whatever enable says; maps are fetched for keyboard id 0.
    /// </summary>
    public static void ToggleKeyboardForPlayer(int playerNum, bool enable) {
        var player = ReInput.players.GetPlayer(playerNum - 1);
        // go thru keyboard maps
        if (player.controllers.joystickCount > 0 || player.controllers.customControllerCount > 0) {
            var maps = player.controllers.maps.GetMaps(ControllerType.Keyboard, 0);
            foreach (var map in maps) {
                map.enabled = enable;
            }
        }
    }

    public static void SetupKeyboardInput(bool enableKeyboardForAllPlayers) {
        for (int i = 1; i <= GameSettings.playerCount; i++) {
            ToggleKeyboardForPlayer(i, enableKeyboardForAllPlayers);
        }
    }

    public static Vector2 GetMenuStick(int playerNumber = 0) {
        return menuSticks[playerNumber];
    }

    /// <summary>
    /// Gets the current input as a Menu Action
    /// </summary>
    /// <param name="player"></param>
    /// <returns></returns>
    public static MenuAction GetMenuAction(Player player) {
        var stick = player.GetAxis2D("UIHorizontal", "UIVertical");
        float tt = threshhold;
        if (player.GetButtonDown("UIHorizontal")) {
            return MenuAction.Right;
        }
        else if (player.GetNegativeButtonDown("UIHorizontal")) {
            return MenuAction.Left;
        }
        else if (player.GetButtonDown("UIVertical")) {
            return MenuAction.Up;
        }
        else if (player.GetNegativeButtonDown("UIVertical")) {
            return MenuAction.Down;
        }
        else if (player.GetButtonDown("UIPage")) {
            return MenuAction.PageRight;
        }
        else if (player.GetNegativeButtonDown("UIPage")) {
            return MenuAction.PageLeft;
        }
        else if (player.GetButtonDown("UISubmit")) {
            return MenuAction.Submit;
        }
        else if (player.GetButtonDown("UICancel")) {
            return MenuAction.Cancel;
        }
        else if (player.GetButtonDown("UIAltAction")) {
            return MenuAction.AltAction;
        } else if (player.GetButtonTimedPressDown("UISubmit", 3f)) {
            return MenuAction.LongPressSubmit;
        }
        return MenuAction.None;
    }

    public static MenuAction GetMenuAction(int playerNumber = 0) {

        Player player;
        // Both 0 and 1 resolve to Rewired player 0; higher numbers are 1-based, so 2 becomes id 1.
        if (playerNumber > 0) {
            player = ReInput.players.GetPlayer(playerNumber - 1);
        } else {
            player = ReInput.players.GetPlayer(0);
        }

        return GetMenuAction(player);
    }

    public static bool IsSixAxisControllerPresent() {
        return false;
    }

    public static bool IsSixAxisControllerPresent(Player p) {
        return false;
    }

    public static Quaternion GetSixAxisRotation(Player input, int sensorId = -1) {
        return GameSettings.Platform.GetSixAxisRotation(input, sensorId);
    }

    /// <summary>
    /// Counts players, not joysticks: a player holding two joysticks adds one.
    /// </summary>
    public static int AssignedJoystickCount() {
        int count = 0;
        foreach (var p in ReInput.players.Players) {
            if (p.controllers.joystickCount > 0) {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// The Default layout reloads the default joystick maps and enables the Default category with
    /// that layout, ignoring categoryName. Any other layout first disables every Default-category
    /// map, loads the requested category and layout for each of the player's joysticks, then
    /// enables the Default category under the new layout name.
    /// </summary>
    public static void AssignLayout(Player player, string categoryName, string layoutName = "Default") {

        if (layoutName == "Default") {
            var helper = player.controllers.maps;
            helper.LoadDefaultMaps(ControllerType.Joystick);
            helper.SetMapsEnabled(true, "Default", layoutName);
            return;
        }

        var maps = player.controllers.maps;
        maps.SetMapsEnabled(false, "Default");

        foreach (var j in player.controllers.Joysticks) {
            maps.LoadMap(ControllerType.Joystick, j.id, categoryName, layoutName, true);
        }

        maps.SetMapsEnabled(true, "Default", layoutName);
    }

    /// <summary>
    /// Clears joysticks from every player before giving this joystick to playerId, a Rewired id
    /// used as given, with removal from other players requested; auto-assignment then hands out the
    /// remaining joysticks.
    /// </summary>
    public static void AssignFirstJoystick(Controller joystick, int playerId) {

        foreach (var player in ReInput.players.Players) {
            player.controllers.ClearControllersOfType<Joystick>();
        }
        ReInput.players.GetPlayer(playerId).controllers.AddController(joystick, true);

        // Auto-assign controllers to players 1+
        ReInput.controllers.AutoAssignJoysticks();
    }

    public static void SetupSingleplayerControllers() {
        ReInput.players.GetPlayer(1).isPlaying = false; // disable player 2 since we're in singleplayer
    }

    /// <summary>
    /// If six axis is present and the player turned it on but didn't turn on six axis, turn it on, followed by the fancy popup for it
    /// </summary>
    public static void SixAxisPreLaunchCheck() {
        if (GameSettings.options.sixAxis && IsSixAxisControllerPresent()) {
            OptionsMenu.SetSixAxis(true);
            OptionsMenu.ShowSixAxisSafetyGuide(false);
        }
    }

    /// <summary>
    /// Locks / Unlocks and shows / hides the mouse depending on the mouse controls and the lock option
    /// </summary>
    /// <param name="mouseControls"></param>
    public static void RefreshMouse(bool mouseControls) {
        // With mouse controls on, the cursor stays visible and is locked only if the lockMouse
        // option is also set; without mouse controls it is unlocked and hidden.
        if (mouseControls) {
            if (GameSettings.options.lockMouse) {
                Cursor.lockState = CursorLockMode.Locked;
            } else {
                Cursor.lockState = CursorLockMode.None;
            }
            Cursor.visible = true;
        } else {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = false;
        }
    }

}
