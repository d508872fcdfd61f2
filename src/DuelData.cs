/*
 * Stores the duel score table as JSON in PlayerPrefs under the key "duel_score", using TinyJSON.
 */
using System.Collections.Generic;

using UnityEngine;

public class DuelData  {

	public Dictionary<string, int> score;

	/// <summary>
	/// Returns null when the key is missing or empty; callers treat that as a fresh duel.
	/// </summary>
	public static DuelData Load() {
		DuelData duelData = null;
		string dataJSON = PlayerPrefs.GetString("duel_score");
		if (!string.IsNullOrEmpty(dataJSON)) {
			 var data = TinyJSON.JSON.Load(dataJSON);
			 duelData = data.Make<DuelData>();
		}
		return duelData;
	}

	public void Save () {
		string dataJSON = TinyJSON.JSON.Dump(this);
		PlayerPrefs.SetString("duel_score", dataJSON);
	}
}
