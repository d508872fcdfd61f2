// Top to bottom as the menu lists them: Up selects Enemies, Down selects Techs.
public enum AeropediaType
{
    Enemies,
    Techs
}
