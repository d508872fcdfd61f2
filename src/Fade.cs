/*
 * Fades an object's renderer to a target alpha over a set time using iTween, then hides the
 * object. It can start by itself after a delay.
 */
using UnityEngine;
using System.Collections;

public class Fade : MonoBehaviour {
	public float alpha;
	public float delay;
	public float time = 1;
	public bool playOnAwake = true;
	
	void Start () {
		if (playOnAwake)
			Invoke("DoEffect", delay);
	}
	
	void DoEffect() {
		StartCoroutine(DoFade(transform, alpha, time));
	}
	
	/// <summary>
	/// The object is activated and its renderer enabled before fading, and deactivated after time
	/// seconds whatever the target alpha.
	/// </summary>
	public static IEnumerator DoFade(Transform whiteIn, float alpha, float time) {
		whiteIn.gameObject.SetActive(true);
		if (!whiteIn.GetComponent<Renderer>().enabled)
			whiteIn.GetComponent<Renderer>().enabled = true;
		iTween.FadeTo(whiteIn.gameObject, alpha, time);
		yield return new WaitForSeconds(time);
		whiteIn.gameObject.SetActive(false);
	}
}
