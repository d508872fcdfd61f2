/*
 * Rules for a two-player duel, with the score kept across level reloads. Each kill of a player
 * adds a point, saves the score to DuelData, and then either reloads the level for a new round or
 * ends the match. The match ends once a player reaches maxScore. Scores are keyed by player number
 * as a string, "1" or "2".
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class DuelGameRules : MonoBehaviour {
	public List<GameObject> players;
	public List<FlightController> controllers;

	public Dictionary<string,int> score;
	public int maxScore = 3;
	
	public GameObject aiPrefab;

	bool gameOver;
	bool roundOver;
	
	TweenText tweenText;
		
	static AudioSource permanentJukebox;

	void Awake() {
	}

	void Start() {
		tweenText = GetComponent<TweenText>();	
		score = new Dictionary<string, int>();
		LoadScore();
	}
	
	void OnQuitGame() {
	}
		
	/// <summary>
	/// A saved score overrides the fresh table; with no save, every player's number starts at 0.
	/// </summary>
	void LoadScore() {
		
		DuelData duelData = DuelData.Load();
		if (duelData != null) {
			score = duelData.score;
			Debug.Log("Loaded scores! P1:" + score["1"] + " P2:" + score["2"]);
		} else {
			
			foreach(var fighter in Director.Instance.players) {
				string playerNumber = fighter.GetComponentInChildren<FlightController>().playerNumber.ToString();
				score[playerNumber] = 0;
			}
		}

		foreach(var fighter in Director.Instance.players) {
			string playerNumber = fighter.GetComponentInChildren<FlightController>().playerNumber.ToString();
		}
	}
	
	void SaveScore() {
	
		DuelData duelData = new DuelData();
		duelData.score = score;
		duelData.Save();
	}
	
	void OnDestroyed(DamageEvent deathEvent) {
		// roundOver and gameOver stop a second death from scoring again while the round-end
		// coroutine waits to reload.
		if (roundOver || gameOver)
			return;
		if (!Director.Instance.IsPlayer(deathEvent.victim))
			return;
			
		GameObject killer = deathEvent.owner;
		int killerPlayerNum = Director.Instance.GetPlayerNumber(deathEvent.owner);

		GameObject victim = deathEvent.victim;
		int victimPlayerNum = Director.Instance.GetPlayerNumber(deathEvent.victim);

		// A self-kill scores for the opponent: victim 1 credits player 2, and any other victim
		// credits player 1.
		if (deathEvent.owner == deathEvent.victim) {
			if (victimPlayerNum == 1)
				killerPlayerNum = 2;
			else
				killerPlayerNum = 1;
		}

		Debug.Log("KILL: " + deathEvent.owner.name + " destroyed " + deathEvent.victim.name);
		score[killerPlayerNum.ToString()] ++;
		// Saving after every kill matters because DoNextRound reloads the scene and Start reads
		// the score back.
		SaveScore();
		
		int killerScore = score[killerPlayerNum.ToString()];
		string killerName = deathEvent.owner.GetComponent<Description>().shortName;
		
		if (killerScore >= maxScore) {
			StartCoroutine(DoGameOver());
		} else {
			StartCoroutine(DoNextRound());
		}
	}
	
	/// <summary>
	/// Player 1's marks go above the title and player 2's below. For example, scores 2 and 1 give
	/// "XX", the title, then "X", with three newlines on each side of the title.
	/// </summary>
	string GetScoreText(string title) {
		int i;
		string line = string.Empty;
		for (i = 0; i < score["1"]; i++) {
			line += "X"; 
		}
		line += "\n\n\n" + title + "\n\n\n";
		for (i = 0; i < score["2"]; i++) {
			line += "X"; 
		}
		return line;
	}
	
	IEnumerator DoNextRound() {
		
		roundOver = true;
		
		string scoreText = GetScoreText("Scratch One!");
		tweenText.Print(scoreText, 0f);
		
		yield return new WaitForSeconds(3);
		
		Application.LoadLevel(Application.loadedLevel);
	}
	
	IEnumerator DoGameOver() {
	
		if (gameOver)
			yield return null;
			
		gameOver = true;
		
		Camera.main.transform.parent.BroadcastMessage("SwitchCameraMode", EFlightCameraMode.FlyBy);
		
		string scoreRoundText = GetScoreText("Winner!");
		tweenText.Print(scoreRoundText, 0f);

		// Deleting the saved score makes the next duel start from zero.
		PlayerPrefs.DeleteKey("duel_score");
		
		yield return new WaitForSeconds(10);
		
		string scoreboard = string.Empty;
		Application.LoadLevel("title");
	}
}
