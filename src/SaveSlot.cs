// Cast to int as a player number for GameSettings.GetProgress, which starts at 1.
public enum SaveSlot
{
    Profile = 1
}
