using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Script used to tween a visual element of the HUD onto the screen.
/// This is more for cosmetic things we don't want to keep on screen persistently.
/// </summary>
public class TweenText : MonoBehaviour {
	/// <summary> TextMesh display used for printing 3D glowing texts </summary>
	public TextMesh waveDisplay;
	/// <summary> Xform of the UI dialog box (using Unity's Canvas UI system) </summary>
	public Transform dialogBoxRoot;
	/// <summary> The distance to offset the dialog box each time it shows up </summary>
	public float dialogBoxOffset = 3f;

	/// <summary>
	/// Tweens a 3D glowing text object onto the screen to print a message.
	/// </summary>
	/// <param name="text">message to print</param>
	/// <param name="time">duration to show before tweening out (0 = never) </param>
	public void Print(string text, float time) {
		// Coroutines cannot start on an inactive object, so printing is skipped while this HUD is
		// hidden.
		if(!gameObject.activeInHierarchy) return;
		waveDisplay.gameObject.SetActive(true);
		waveDisplay.text = text;
		// An optional first child TextMesh gets the same text, so a layered copy of the message
		// stays in sync.
		if(waveDisplay.transform.childCount > 0) {
			TextMesh child = waveDisplay.transform.GetChild(0).GetComponent<TextMesh>();
			if(child != null) {
				child.text = text;
			}
		}
		// Resets to one unit forward so every message starts its slide from the same place.
		waveDisplay.transform.localPosition = Vector3.forward;
		StartCoroutine(doTween(waveDisplay.transform, time));
	}

	/// <summary>
	/// Tweens a dialog box onto the screen to print some text, such as a tutorial message
	/// </summary>
	/// <param name="text">message to print</param>
	/// <param name="time">duration to show before tweening out (0 = never)</param>
	public void PrintDialog(string text, float time) {
		dialogBoxRoot.gameObject.SetActive(true);
		dialogBoxRoot.GetComponentInChildren<Text>().text = text;
		StartCoroutine(doTween(dialogBoxRoot.transform, time));
	}

	/// <summary>
	/// Tweens some custom UI element onto the screen
	/// </summary>
	/// <param name="display">xform of something to be tweened in</param>
	public void PrintCustom(Transform display) {
		display.gameObject.SetActive(true);
		StartCoroutine(doTween(display, 0f));
	}
	/// <summary>
	/// Tweens some custom UI element off of the screen
	/// </summary>
	/// <param name="display">xform of something to be tweened out</param>
	public void HideCustom(Transform display) {
		StartCoroutine(TweenTextOut(display, 1f));
	}

	/// <summary>
	/// Tweens the 3D glowing text object off of the screen
	/// </summary>
	public void Hide() {
		// Same guard as Print: coroutines need an active object.
		if(!gameObject.activeInHierarchy) return;
		StartCoroutine(TweenTextOut(waveDisplay.transform, 1f));
	}

	/// <summary>
	/// Main tween coroutine method
	/// </summary>
	/// <param name="display">xform to tween</param>
	/// <param name="time">duration of the animation</param>
	/// <returns>IEnumerator for the coroutine</returns>
	private IEnumerator doTween(Transform display, float time) {
		Vector3 originalPos = display.position;

		// The 2/3 in and 1/3 out split of the total time; e.g. time 3 gives 2s sliding in and 1s
		// sliding out.
		float textInTime = time * .666f;
		float textOutTime = time * .333f;
		// Zero or negative time means stay on screen: a 2s slide in and no slide out.
		if(time <= 0) {
			textInTime = 2;
			textOutTime = 0;
		}

		StartCoroutine(TweenTextIn(display, textInTime));
		// When nothing is scheduled to slide out, the coroutine ends right after starting the
		// slide in, and the element stays until Hide or HideCustom is called.
		if(textOutTime > 0) {
			yield return new WaitForSeconds(textInTime); 
			StartCoroutine(TweenTextOut(display, textOutTime));
		}
	}

	/// <summary>
	/// Tween in an element
	/// </summary>
	/// <param name="display">xform to tween</param>
	/// <param name="time">duration of animation</param>
	/// <returns>IEnumerator for the coroutine</returns>
	private IEnumerator TweenTextIn(Transform display, float time) {
		// Finishing any running tween first snaps the element to its end position, so a new slide
		// starts from a settled place instead of stacking on a half-done move.
		display.DOComplete();
		display.gameObject.SetActive(true);
		float offset = dialogBoxOffset;
		// Canvas UI elements move in screen pixels, not world units, so the offset is scaled up
		// 500 times; a 3 offset becomes 1500 pixels.
		if(display.GetComponent<RectTransform>() != null)
			offset *= 500;

		// From() makes the offset position the start and the current position the end, so the
		// element slides in from the left to where it sits now.
		display.DOMove(display.position - Vector3.right * offset, time).From();
		yield return null;
	}

	/// <summary>
	/// Tween out an element
	/// </summary>
	/// <param name="display">Xform to tween</param>
	/// <param name="time">duration of animation</param>
	/// <returns>IEnumerator for the coroutine</returns>
	private IEnumerator TweenTextOut(Transform display, float time) {
		// Saved before the move so the element can be put back once hidden; it is one unscaled
		// offset left of the current position.
		Vector3 originalPos = display.position + Vector3.right * -dialogBoxOffset;
		float offset = dialogBoxOffset;
		if(display.GetComponent<RectTransform>() != null)
			offset *= 500;
		display.DOMove(display.position + Vector3.right * offset, time);
		// Waits out the whole slide before resetting and deactivating, so the element disappears
		// only after leaving the screen.
		yield return new WaitForSeconds(time);
		display.position = originalPos;
		// Completing after the position reset ends the finished tween without leaving it to fight
		// the next slide in.
		display.DOComplete();
		display.gameObject.SetActive(false);
	}
}
