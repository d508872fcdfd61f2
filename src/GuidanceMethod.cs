// None (0) is what an unguided weapon keeps. The lowercased name is a localization key.
public enum GuidanceMethod
{
    None,
    FireAndForget,
    Camera,
    CameraMark,
    SemiActive,
    Infrared
}
