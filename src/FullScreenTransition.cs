/*
 * Fades a full-screen overlay: a transition in fades it to transparent over delay seconds and then
 * hides it, while a transition out fades it to opaque and leaves it shown.
 */
using UnityEngine;

public class FullScreenTransition : MonoBehaviour {

	public Transform whiteIn;
	public bool soundOnTransitionOut;
	private bool transitionOut;
	public float delay = 1f;
	
	public void OnTransitionIn() {
		whiteIn.gameObject.SetActive(true);
		iTween.Stop(whiteIn.gameObject);
		iTween.FadeTo(whiteIn.gameObject, 0f, delay);
		Invoke("Deactivate", delay);
	}

	public void OnTransitionOut() {
		whiteIn.gameObject.SetActive(true);
		iTween.Stop(whiteIn.gameObject);
		iTween.FadeTo(whiteIn.gameObject, 1f, delay);
		transitionOut = true;
		if (soundOnTransitionOut) {
			GetComponent<AudioSource>().Play();
		}
	}

	public void Deactivate() {
		// Once a transition out has started, a pending Deactivate leaves the overlay visible.
		if (!transitionOut) {
			whiteIn.gameObject.SetActive(false);
		}
	}
}
