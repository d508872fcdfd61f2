using UnityEngine;
using System.Collections.Generic;
using SerializedData;

public class PlayerAchievements : BaseData{
	
	//version this data struct was made with
	public readonly int version = 133;
	protected static readonly string defaultFilename = "PlayerAchievements.sav";

	//achievement unlocked state by name
	public	Dictionary<string, bool> achievements = new Dictionary<string, bool>();
	public static string GetDefaultFilename() {
		return defaultFilename;
	}

	public bool Save() {
		// Writes to the same fixed file that Load reads.
		return SaveToFile(defaultFilename, null);
	}

	//Call with PlayerAchievements.Load<PlayerAchievements>
	public static T Load<T>() {
		return SerializedData.BaseData.LoadFromFile<T>(defaultFilename);
	}

    
    //Load the achievements and hand them to the callback
    public static void LazyLoad(System.Action<PlayerAchievements> onLoaded) {
        // Loading is synchronous, so the callback runs before LazyLoad returns.
        onLoaded(Load<PlayerAchievements>());
	}



}
