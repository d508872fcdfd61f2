// Names are parsed from menu strings (TitleMenu.SetupGameMode) and written into save file names
// and JSON, so they must not be renamed. Default comes first: it is the value of a fresh save.
public enum GameMode
{
    Default,
    Adventure,
    Single_Player,
    Tutorial,
    Endless,
    Freeflight,
    CustomMission,
    Coop_Splitscreen,
    PvP_Splitscreen
}
