using UnityEngine;
using UnityEngine.SceneManagement;
using Rewired;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

public class SceneLoader : MonoBehaviour {

	public static readonly string masterSceneName = "GameMaster";
	public static readonly string defaultSceneName = "island_1_blue";

	void Awake () {
		//if the master scene, load the first scene
		if (Application.loadedLevelName == masterSceneName) {
			SceneManager.LoadScene(defaultSceneName, LoadSceneMode.Additive);
		} else {
			//Destroy temporary stuff
			Destroy(GameObject.Find("PreviewCamera"));
			Utils.Cleanup();
			//Load the master scene on top of this one
			Debug.Log("SceneLoader: Additively loading " + masterSceneName);
			// An additive LoadScene finishes in a later frame, not before the next line runs.
			SceneManager.LoadScene(masterSceneName, LoadSceneMode.Additive);
			Debug.Log("SceneLoader: Additive load complete");
			Utils.Cleanup();
		}
		// Removes only this component, so the loading above runs once per instance.
		Destroy(this);
	}
	void MergeChildren(Transform source, Transform destination) {
		foreach (Transform child in source) {
			child.parent = destination;
		}
	}
}
