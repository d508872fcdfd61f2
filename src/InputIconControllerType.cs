// The game tells only keyboard mode (no controller connected) from controller mode.
public enum InputIconControllerType
{
    Keyboard,
    Controller
}
