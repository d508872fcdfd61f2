/*
 * Slides a dialog box in from 3 units to the left when started. On a UISubmit press from Rewired
 * player 0, it slides the box 3 units right over one second, puts it back at its start position
 * and hides it.
 */
using UnityEngine;
using System.Collections;

public class TutorialDialog : MonoBehaviour {
    public Transform dialogBox;

    public string text = "how do i shot web?";

    Vector3 originalPos;

    Rewired.Player player;

    void Start() {
        player = Rewired.ReInput.players.GetPlayer(0);
        StartCoroutine(TweenIn(dialogBox));

    }

    void Update() {
        if (player.GetButtonDown("UISubmit")) {
            StartCoroutine(TweenOut(dialogBox));
            // The box slides out over 1 s. This component removes itself once the box is hidden.
        }
    }

    void OnFinished() {
        Destroy(this);
    }

    IEnumerator TweenIn(Transform display) {
        // Saved before MoveFrom so TweenOut can return the box to its laid-out spot.
        originalPos = display.position;
        display.gameObject.SetActive(true);
        iTween.MoveFrom(display.gameObject, display.position - (Vector3.right * 3), 1);
        yield return null;
    }

    IEnumerator TweenOut(Transform display) {
        display.gameObject.SetActive(true);
        iTween.MoveTo(display.gameObject, display.position + (Vector3.right * 3), 1);
        yield return new WaitForSeconds(1);
        // Restoring the position lets the box be shown again in the right place later.
        display.position = originalPos;
        display.gameObject.SetActive(false);
        OnFinished();
    }
}
