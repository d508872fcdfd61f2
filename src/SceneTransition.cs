/*
 * Loads another level through GameLevel, on its own after 'delay' seconds from Start when
 * 'automatic' is set.
 */
using UnityEngine;

public class SceneTransition : MonoBehaviour {

	public bool startup;
	public string nextSceneName = string.Empty;
	public int nextSceneIndex = -1;
	public bool automatic = true;
	public float delay = 1.0f;

	void Start() {
		if (automatic) Invoke("OnNextScene", delay);
	}
	void OnNextScene() {
		if (string.IsNullOrEmpty(nextSceneName)) {
			// -1 means no index was set, so the level after the current one loads.
			if (nextSceneIndex == -1)
				GameLevel.LoadLevel(Application.loadedLevel + 1);
			else
				GameLevel.LoadLevel(nextSceneIndex);
		} else {
			GameLevel.LoadLevel(nextSceneName);
		}
	}
}
