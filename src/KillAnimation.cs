/// <summary>
/// Names how a kill is animated; Destroy (0) is the default value.
/// </summary>
public enum KillAnimation
{
    Destroy,
    Sink,
    PopUp,
    DropOff
}
