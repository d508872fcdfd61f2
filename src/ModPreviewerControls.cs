/*
 * Runs a mod preview scene. After leaving fullscreen and waiting one frame, it fills the fighter
 * chooser with the available aeros. Each frame, I/K, J/L and U/O spin the aero graphics about its
 * local X, Y and Z axes, G toggles the chooser graphics, and R reloads mods and refills the
 * chooser.
 */
using System.Collections;
using UnityEngine;

public class ModPreviewerControls : MonoBehaviour {

    public Transform aeroGraphics;
    public Transform chooserGraphics;
    public float rotateSpeed = 90;

    public FighterChooser fighterChooser;

    void Start() {
        Screen.fullScreen = false;
        StartCoroutine(LoadModHack());
    }

    IEnumerator LoadModHack() {
        // Deferring to the end of the first frame means the aero list is read only after that
        // frame's Start calls have all run.
        yield return Utils.waitForEndOfFrame;
        fighterChooser.choicePrefabs = GameSettings.Instance.GetAvailableAeros();
        fighterChooser.SetupVisuals();
    }

    void Update() {
        // Scaling by deltaTime makes rotateSpeed degrees per second: with 90 and a 0.02 s frame, a
        // held key turns 1.8 degrees.
        float actualRotate = rotateSpeed * Time.deltaTime;
        float x = 0;
        float y = 0;
        float z = 0;

        if (Input.GetKey(KeyCode.I)) {
            x = actualRotate;
        }

        // When both keys of a pair are held, the later check wins, so K overrides I.
        if (Input.GetKey(KeyCode.K)) {
            x = -actualRotate;
        }

        if (Input.GetKey(KeyCode.J)) {
            y = actualRotate;
        }

        if (Input.GetKey(KeyCode.L)) {
            y = -actualRotate;
        }

        if (Input.GetKey(KeyCode.U)) {
            z = actualRotate;
        }

        if (Input.GetKey(KeyCode.O)) {
            z = -actualRotate;
        }

        aeroGraphics.Rotate(x, y, z, Space.Self);

        if (Input.GetKeyDown(KeyCode.G)) {
            chooserGraphics.gameObject.SetActive(!chooserGraphics.gameObject.activeSelf);
        }

        if (Input.GetKeyDown(KeyCode.R)) {
            GameSettings.Instance.ReloadMods();
            fighterChooser.choicePrefabs = GameSettings.Instance.GetAvailableAeros();
            fighterChooser.SetupVisuals();
        }

        // Runs every frame and walks the whole subtree, re-enabling any object under the aero
        // graphics that has been deactivated.
        SetActiveHierarchy (aeroGraphics, true);
    }

    void SetActiveHierarchy(Transform root, bool toggle) {
        if (root.gameObject.activeSelf != toggle)
        {
            root.gameObject.SetActive(toggle);
        }
        for (int i = 0; i < root.childCount; ++i) {
            SetActiveHierarchy(root.GetChild(i), toggle);
        }
    }
}
