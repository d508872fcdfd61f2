/// <summary>
/// The platform for the Steam build. Steam's own features need the Steam client running
/// (SteamManager.Initialized); without it the base behaviour is what this platform does.
/// </summary>
public class SteamPlatformInterface : PlatformInterface
{
}
