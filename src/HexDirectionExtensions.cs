/// <summary>
/// Opposite shifts a direction three steps: E (1) gives W (4), NW (5) gives SE (2).
/// </summary>
public static class HexDirectionExtensions
{
    public static HexDirection Opposite(this HexDirection direction)
    {
        return (int)direction < 3 ? (direction + 3) : (direction - 3);
    }
}
