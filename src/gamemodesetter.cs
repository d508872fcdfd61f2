/*
 * Writes its mode into GameSettings.gameMode on Awake, then destroys itself.
 */
using UnityEngine;

public class GameModeSetter : MonoBehaviour {
	public GameMode mode;

	void Awake() {
		GameSettings.gameMode = mode;
		Destroy(gameObject);
	}
}
