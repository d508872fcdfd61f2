/*
 * Final-boss level rules. Start sets the Director to end the game on mission completion or when
 * the player is downed. OnIslandEnded runs a timed ending: it records the win, plays a white
 * flash, and starts a cutscene that destroys the mecha. It then loads the credits.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EndBossGameRules : MonoBehaviour {

	public Transform cutsceneCamera;
	public Transform cutsceneTeleport;

	public Transform mechaTeleport;
	public Transform mechaRoot;
	
	void Start() {
		Director.Instance.endOnMissionComplete = true;
		Director.Instance.endGame = true; //end the game when the player is downed
	}
		
	public void OnIslandEnded() {
		StartCoroutine(EndIslandCoroutine());
	}
	
	/// <summary>
	/// From start to credits the waits total about 12 seconds: 1 second of flash, 8 before the
	/// explosion, 2 after the camera effect and 1 for the final white-out.
	/// </summary>
	IEnumerator EndIslandCoroutine() {

		AchievementTracker.OnGameBeaten();
		GameSettings.Instance.PlayerPermanentData.OnGameBeaten();

		Jukebox.Instance.FadeOutMusic(-1f);
		Director.Instance.whiteIn.OnTransitionOut();
		yield return new WaitForSeconds(1);
		Director.Instance.whiteIn.OnTransitionIn();

		BeginCutscene();
		mechaRoot.BroadcastMessage("OnKill");
		yield return new WaitForSeconds(8);
		GameObject boom = mechaRoot.GetComponent<Destroyable>().boom;
		Instantiate(boom, mechaRoot.position, mechaRoot.rotation);
		mechaRoot.GetComponent<MechaMover>().ToggleJumpJets(false);
		cutsceneCamera.BroadcastMessage("DoEffect", 3f);
		yield return new WaitForSeconds(2);
		Director.Instance.whiteIn.OnTransitionOut();
		yield return new WaitForSeconds(1);
		GameLevel.LoadLevel("credits");
	}
	
	/// <summary>
	/// Moves the player to cutsceneTeleport and turns off every FlightCamera and its GUI. It then
	/// enables the cutscene camera, which follows the player if one exists, and moves the mecha to
	/// mechaTeleport.
	/// </summary>
	void BeginCutscene() {
		//teleport player
		Fighter player = Director.Instance.ActivePlayer;
		if (player != null) {
			player.transform.position = cutsceneTeleport.position;
			player.transform.rotation = cutsceneTeleport.rotation;
		}

		//turn off controller
		FlightCamera[] cams = GameObject.FindObjectsOfType<FlightCamera>();
		for(int i = 0; i < cams.Length; i++) {
			cams[i].ToggleGUI(false);
			cams[i].gameObject.SetActive(false);
		}

		//turn on cutscene camera
		cutsceneCamera.gameObject.SetActive(true);
		if (player != null) {
		cutsceneCamera.GetComponent<FollowTransform>().follow = player.transform;
		}

		//teleport enemies
		mechaRoot.position = mechaTeleport.position;
		mechaRoot.rotation = mechaTeleport.rotation;
	}
}
