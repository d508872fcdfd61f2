/*
 * Drives a demo booth menu: on start it shows booth-only objects, and each Play_ button writes a
 * preset island, mission, loadout and upgrade levels into player 1's saved progress before
 * starting a level. BeginGame runs the title menu's whiteout transition and loads the chosen
 * levelName one second later, so each Play_ method must set levelName before calling it. Pressing
 * M, or calling Play_Main, hides the booth objects and hands control back to the main menu.
 */
using UnityEngine;

public class BoothMenu : MonoBehaviour
{
	public TitleMenu		 titleMenu;
	public Transform[]		 boothOnlyStuff;
    public Loadout[]         loadouts;
    public EnvironmentSettings[] environments;
    string levelName = "island_blue";

    int difficultyLevel = 1;

	void Start()
	{
		for (int i = 0; i < boothOnlyStuff.Length; ++i)
		{
			boothOnlyStuff[i].gameObject.SetActive(true);
		}

        // Stalling stays enabled unless Play_Blue turns it off.
        GameSettings.disableStalling = false;
	}

	void Update()
	{
		if( Input.GetKeyDown( KeyCode.M ) )
		{
			Play_Main();
		}
	}

	PlayerProgress GetPlayerData()
	{
		// Every read and Save in this class uses player slot 1.
		return GameSettings.GetProgress( 1 );
	}

	public void Play_Blue()
	{
        levelName = "island_1_blue";
        PlayerProgress data = GetPlayerData();
        data.islandNum = 1;
        data.currentMission = MissionDescription.Generate(3,false, false);
        data.Save(1);
        difficultyLevel = 1;
        // ChooseLoadout applies difficultyLevel as the upgrade level, so that level is set first;
        // the UpgradeAll call below then overwrites loadout 0's entries, here turning 1 into 2.
        ChooseLoadout(0);
        UpgradeAll(0,2);
        GameSettings.disableStalling = true;
        BeginGame("Default");
	}

    public void Play_Arid()
    {
        levelName = "island_2_arid";
        PlayerProgress data = GetPlayerData();
        data.islandNum = 5;
        data.currentMission = MissionDescription.Generate(4,true, false);
        data.Save(1);
        difficultyLevel = 2;
        ChooseLoadout(1);
        UpgradeAll(0,2);
        BeginGame("Default");
    }

    public void  Play_Snow()
    {
        levelName = "island_3_snow";
        PlayerProgress data = GetPlayerData();
        data.islandNum = 9;
        data.currentMission = MissionDescription.Generate(6,false, true);
        data.Save(1);
        difficultyLevel = 3;
        ChooseLoadout(2);
        UpgradeAll(0,3);
        BeginGame("Default");
    }

    public void  Play_Shmup()
    {
        levelName = "island_1_blue";
        PlayerProgress data = GetPlayerData();
        data.islandNum = 4;
        data.currentMission = MissionDescription.Generate(6,false,true);
        data.Save(1);
        difficultyLevel = 3;
        ChooseLoadout(3);
        UpgradeAll(0, 3);
        BeginGame("Default");
    }

    public void  Play_Carrier()
    {
        GameSettings.Instance.PlayerPermanentData.tutorialComplete = true;
        GameSettings.Instance.PlayerPermanentData.Save();
        // Unlike the other Play_ methods this skips BeginGame, so levelName and the delayed level
        // load are not used.
        titleMenu.BeginGame("Default");
    }

	public void Play_Main()
	{
		PlayerProgress data = GetPlayerData();
		data.islandNum = 1;
		data.Save(1);

		for( int i = 0; i < boothOnlyStuff.Length; ++i )
		{
			boothOnlyStuff[ i ].gameObject.SetActive( false );
		}
		titleMenu.EnableMainMenu( true );
		// OnGUIFocusEnd goes to components on this GameObject before it is deactivated.
		SendMessage( "OnGUIFocusEnd" );
		gameObject.SetActive( false );
	}

	public void BeginGame( string gameModeString )
	{
		titleMenu.SetupGameMode("Default");
		titleMenu.whiteOut.OnTransitionOut();
		Invoke( "StartCurrentGameMode", 1.0f );
	}

	void StartCurrentGameMode()
	{
        GameLevel.LoadLevel(levelName);
	}

    public void ChooseLoadout(int loadoutIndex)
    {
        // copy the specified loadout to the current loadout for this player, to make sure
        // we see the most recently selected loadout

        Loadout loadout = loadouts[loadoutIndex];
        
        GameSettings.GetSettings(1).CurrentLoadoutName = loadout.aeroPrefab.name;
        
        loadout.SaveToSettings(1, loadout.aeroPrefab.name);

        PlayerOptions options = GameSettings.GetSettings(1);
        // The options are fetched again and saved so the new loadout name persists.
        options.Save(1);

        UpgradeAll(loadoutIndex, difficultyLevel);
    }

    void UpgradeAll(int loadoutIndex, int upgradeLevel)
    {
        PlayerProgress data = GetPlayerData();
        // Each non-null slot prefab and the aero prefab gets an entry keyed by prefab name;
        // prefabs sharing a name share one entry.
        foreach (GameObject pf in loadouts[loadoutIndex].slotPrefabs)
        {
            if (pf != null)
            {
                data.upgrades[pf.name] = upgradeLevel;
            }
        }

        data.upgrades[loadouts[loadoutIndex].aeroPrefab.name] = upgradeLevel;

        data.Save(1);
    }
}
