// A hex cell's grid position. HexCell stores it, but nothing reads it yet.
[System.Serializable]
public struct HexCoordinates
{
}
