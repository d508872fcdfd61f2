/*
 * Simplify hides the controller graphic and grid labels when the platform asks for the simplified
 * mapper.
 */
using UnityEngine;

public class ConsoleControlMapper : MonoBehaviour {

	public Transform controllerGroup;
	public Transform gridLabels;

	public void Simplify() {
		if (GameSettings.Platform.ShowSimplifiedControlMapper()) {
			controllerGroup.gameObject.SetActive(false);
			gridLabels.gameObject.SetActive(false);
		}
	}

}
