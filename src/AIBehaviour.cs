/// <summary>
/// Names the kinds of AI behaviour; None (0) is the default value.
/// </summary>
public enum AIBehaviour
{
    None,
    AirCombat,
    Follow,
    LevelBombing,
    FlightAssist,
    Patrol,
    Fly
}
