/*
 * In Awake, sets this GameObject's active state depending on whether the running platform matches
 * the standalone, console or listed platform options.
 */
using UnityEngine;

public class SetActiveOnPlatform : MonoBehaviour {

	public bool setActive;

	public bool anyConsolePlatform;
	public bool anyStandalone;

	public RuntimePlatform[] onlyPlatforms;

	void Awake() {

		bool active = false;

		//start from 'anyStandalone'
		active = anyStandalone && (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.LinuxPlayer);
		active = active || (anyConsolePlatform && Application.isConsolePlatform);

		if (onlyPlatforms != null) {
			foreach(RuntimePlatform p in onlyPlatforms) {
				if (Application.platform == p) {
					active = true;
					break;
				}
			}
		}

		// On a match, setActive is applied as given, so the object can be either shown or hidden.
		if (active){
			gameObject.SetActive(setActive);
		} else {
			// This branch is reached only when the platform is not in onlyPlatforms, so flip stays
			// true and the object ends up deactivated.
			if (setActive) {
				bool flip = true;
				foreach(RuntimePlatform p in onlyPlatforms) {
					if (Application.platform == p) {
						flip = false;
					}
				}
				//effectively hiding it
				gameObject.SetActive(!flip);

			} else {
				//it is designed to be deactivated normally, so keep it around
			}
		}
	}
}
