/*
 * Reads one Rewired player's actions each frame and turns them into roll, pitch, thrust and weapon
 * fire on an airfoil and two weapon groups. Update skips work until an airfoil is set and Rewired
 * is ready, then looks the player up once in Initialize before GetInput and ProcessInput run.
 */
using UnityEngine;
using Rewired;

public class FoxRunController : MonoBehaviour {
    public FoxRunAirfoil airfoil;
    public Transform primaryWeaponGroup;
    public Transform secondaryWeaponGroup;
    public int playerId = 0;
    private Player player;
    private Vector3 moveVector;
    private bool fire;
    private bool missile;
    private bool thrust;

    [System.NonSerialized]
    private bool initialized;

    /// <summary>
    /// Runs on the first frame Rewired reports ready, since Update returns before that.
    /// </summary>
    private void Initialize() {
        player = ReInput.players.GetPlayer(playerId);
        initialized = true;
    }

    void Update () {
        if(airfoil == null)
        {
            return;
        }

        if (!ReInput.isReady) {
            return;
        }

        if(!initialized) {
            Initialize();
        }

        GetInput();
        ProcessInput();
    }

    private void GetInput()
    {
        moveVector.x = player.GetAxis("Move Horizontal"); // get input by name or action id
        moveVector.y = player.GetAxis("Move Vertical");
        fire = player.GetButton("Fire");
        missile = player.GetButtonDown("Missile");
        thrust = player.GetButton("Thrust");
        // Holding Quit for one second or more reloads the current scene.
        if(player.GetButtonTimePressed("Quit") >= 1) {
            Application.LoadLevel(Application.loadedLevel);
        }

        float timeHorizontalActive = (float)player.GetAxisTimeActive("Move Horizontal");
        float timeVerticalActive = (float)player.GetAxisTimeActive("Move Vertical");
        // The longest continuous activity of either movement axis, in seconds.
        moveTimeActive = Mathf.Max(timeHorizontalActive, timeVerticalActive);
    }

    public static void RotateUpdate(Transform target, Vector2 stick, float timeActive, float speed)
    {
    }

    private float moveTimeActive;
    private void ProcessInput()
    {
        Vector2 moveVector = new Vector2(this.moveVector.x, this.moveVector.y);
        // Roll and pitch are applied only while a stick axis is off center.
        if(moveVector.x != 0 || moveVector.y != 0) {
            airfoil.Roll(moveVector.x);
            airfoil.Pitch(moveVector.y);
        }
        if(fire) {
            // Fire repeats while held, reaching every component under the primary group each
            // frame. Missile uses GetButtonDown, so it fires once per press.
            primaryWeaponGroup.BroadcastMessage("Fire");
        }
        if(thrust) {
            airfoil.Thrust(1);
        }
        if(missile) {
            secondaryWeaponGroup.BroadcastMessage("Fire");
        }
    }

    public void ApplyUpgrades()
    {
        Weapon[] primaryWeapons = primaryWeaponGroup.GetComponentsInChildren<Weapon>();
        Weapon[] secondaryWeapons = secondaryWeaponGroup.GetComponentsInChildren<Weapon>();
    }
}
