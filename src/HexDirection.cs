// Clockwise from north-east around a pointy-topped hex (rows offset sideways, as in
// Overworld.hexOffsets). The value indexes HexCell's neighbours, and Opposite relies on opposite
// directions being three steps apart.
public enum HexDirection
{
    NE,
    E,
    SE,
    SW,
    W,
    NW
}
