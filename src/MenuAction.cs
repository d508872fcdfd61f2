// None is no input this frame.
public enum MenuAction
{
    None,
    Right,
    Left,
    Up,
    Down,
    PageRight,
    PageLeft,
    Submit,
    Cancel,
    AltAction,
    LongPressSubmit
}
