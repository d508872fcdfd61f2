// Disabled comes first so that unset features mean no respawning.
public enum RespawnRules
{
    Disabled,
    Pay,
    Kills,
    Countdown
}
