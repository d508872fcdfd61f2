/// <summary>
/// Names an AI mission; None (0) is the default of an unset value.
/// </summary>
public enum AIMission
{
    None,
    Escort
}
