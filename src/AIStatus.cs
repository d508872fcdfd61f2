/// <summary>
/// The result an AIFunction leaf returns: succeeded, failed or still running.
/// </summary>
public enum AIStatus
{
    Success,
    Failure,
    Running
}
