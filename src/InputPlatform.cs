// Standalone is the fallback for an unrecognised controller; StandaloneKeyboard is used when no
// controller is connected.
public enum InputPlatform
{
    Standalone,
    StandaloneKeyboard,
    XboxOne,
    Playstation4,
    Switch
}
