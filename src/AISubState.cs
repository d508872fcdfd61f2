/// <summary>
/// Names whether an AI engages or disengages; Engage (0) is the default.
/// </summary>
public enum AISubState
{
    Engage,
    Disengage
}
