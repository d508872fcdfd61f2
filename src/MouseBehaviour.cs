/*
 * Keeps one persistent instance that decides each frame whether mouse controls are on for a single
 * local player. Pressing any mouse button turns them on. Nonzero Roll/Pitch input from player 0,
 * while a Director has players, turns them off. Each switch updates GameSettings.mouseControls and
 * InputHelper together.
 */
using UnityEngine;
using Rewired;

// Script for deactivating the cursor when
// using the gamepad for input.

public class MouseBehaviour : MonoBehaviour {

    public Player player { get; private set; }
    public bool inFlight { get; private set; }

    public bool flightKeyboard { get; private set; }

    public static MouseBehaviour Instance { get; private set;}


    // Make sure there is exactly one instance of this class at any given moment and that this
    // instance is persistent across levels.
    void Awake() {
        if (Instance != null ) {
            Debug.LogErrorFormat("Destroying {0} singleton in this scene because one already exists!", GetType().ToString());
            Destroy(gameObject);
            return;
        }

        Instance = this;

        DontDestroyOnLoad(gameObject);

        // Only the surviving instance gets this far, so mouse controls start enabled when the
        // first instance wakes.
        AwakeContinued();
    }

    void AwakeContinued() {
        Set(true);
    }

    void Update() {
        // Player 0 is fetched again every frame and exposed through the player property.
        player = ReInput.players.GetPlayer(0);
        TryOverrideMouseControls(player);
    }

    void Set(bool enabled) {
        GameSettings.Instance.mouseControls = enabled;
        InputHelper.RefreshMouse(enabled);
    }

    void TryOverrideMouseControls(Player player) {
        // With more than one player, the mouse mode and the inFlight and flightKeyboard flags keep
        // their previous values.
        if (GameSettings.playerCount > 1) {
            return;
        }
        inFlight = Director.Instance != null && Director.Instance.PlayerCount > 0;
        flightKeyboard = inFlight && ( player != null && player.GetAxis2D("Roll", "Pitch") != Vector2.zero);
        var mouseButtonDown = Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2);
        var justMouseButtonDown = false;
        if (!GameSettings.Instance.mouseControls && (mouseButtonDown || justMouseButtonDown)) {
            Set(true);
        } else if (GameSettings.Instance.mouseControls && flightKeyboard) {
            Set(false);
        }
    }


}
