// Only AircraftItem.classRestriction uses this, and nothing reads it yet. Any (0) is the unset
// value, so an item that sets nothing is restricted to nothing.
public enum AircraftClass
{
    Any
}
