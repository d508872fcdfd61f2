/// <summary>
/// Ways players can share the game: none, or a split screen.
/// </summary>
public enum MultiplayerMethod
{
    None,
    Splitscreen
}
