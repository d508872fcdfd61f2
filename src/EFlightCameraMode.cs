// Chase must stay first (0): it is the default and where cycling wraps to. Max must stay last:
// SwitchCameraMode(Max) steps mode + 1 and wraps at Max.
public enum EFlightCameraMode
{
    Chase,
    Cockpit,
    GlassCockpit,
    Wing,
    FlyBy,
    FlightAssist,
    TrackTarget,
    Max
}
