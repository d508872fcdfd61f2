// The slot an item fits. A loadout slot of Any takes every item (Loadout.isValidForSlot).
public enum AircraftSlot
{
    Any,
    PrimaryWeapon,
    SecondaryWeapon,
    Special,
    Skin,
    AeroMod
}
