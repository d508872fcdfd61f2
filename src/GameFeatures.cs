using System;

/// <summary>
/// Unity stores these switches inside any object that holds this type.
/// </summary>
[Serializable]
public class GameFeatures
{
	public bool warpEnabled;    //use fast travel? or drive the space ship?

	public bool photoMode;      //show photo mode button

	public RespawnRules coopRespawnRules;

	public bool uniqueProgressPerGameMode;   //do multiplayer game modes share progress unlocks, lives, etc.?
}
