// Tech and AircraftTech keep resource lists of this type, but nothing fills or reads them, and no
// resource is named.
public enum ResourceType
{
}
