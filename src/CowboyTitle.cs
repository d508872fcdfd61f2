/*
 * Runs a two-player join screen. Both player markers start hidden and the saved duel score is
 * cleared, then each Rewired player shows their marker by pressing UISubmit. When player one is in
 * and player two has joined, or single-player is forced, the countdown starts and hides the
 * single-player hint. On reaching zero it stores the player count and loads the next scene in
 * build order.
 */
using Rewired;
using UnityEngine;

public class CowboyTitle : MonoBehaviour {
	public float countDown = 5f;
	public AudioClip activateSound;
	public Transform P1Graphics;
	public Transform P2Graphics;
	public Transform singleplayerInstructions;
	public bool starting;
	private float countDownRemaining;
	private bool forceSingleplayer;

	void Awake(){
		P1Graphics.gameObject.SetActive(false);
		P2Graphics.gameObject.SetActive(false);
		PlayerPrefs.DeleteKey("duel_score");
	}

	void Start(){
		GameSettings.options.lockMouse = false;
	}
	
	void Update () {
		if(forceSingleplayer){
			P1Graphics.gameObject.SetActive(true);
			GetComponent<AudioSource>().PlayOneShot(activateSound);
		}

		// Each player joins once, with their own Submit press.
		if(!P1Graphics.gameObject.activeSelf && ReInput.players.GetPlayer(0).GetButtonDown("UISubmit")){
			P1Graphics.gameObject.SetActive(true);
			GetComponent<AudioSource>().PlayOneShot(activateSound);
		}

		if(!P2Graphics.gameObject.activeSelf && ReInput.players.GetPlayer(1).GetButtonDown("UISubmit")){
			P2Graphics.gameObject.SetActive(true);
			GetComponent<AudioSource>().PlayOneShot(activateSound);
		}
		
		if(P1Graphics.gameObject.activeSelf){
			if(P2Graphics.gameObject.activeSelf || forceSingleplayer){
				countDownRemaining = countDown;
				starting = true;
			}
		}

		if(starting){
			singleplayerInstructions.gameObject.SetActive(false);
			// Time is taken from countDown itself, so with the default 5 the next scene loads
			// about five seconds after both have joined.
			countDown -= Time.deltaTime;
			if(countDown <= 0){
				if(forceSingleplayer){
					GameSettings.playerCount = 1;
				}else{
					GameSettings.playerCount = 2;
				}
    			Application.LoadLevel(Application.loadedLevel + 1);
			}
		}
	}
}
