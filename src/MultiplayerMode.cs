/// <summary>
/// Single player, or split screen played cooperatively or player versus player.
/// </summary>
public enum MultiplayerMode
{
    Singleplayer,
    Coop_Splitscreen,
    PvP_Splitscreen
}
