// Inspector labels for Loadout.slotPrefabs; the order is the slot index, so it must match
// WeaponSpawner.staticSlotTypes: 0 primary, 1-3 secondary, 4 special, 5 skin, 6 aero mod.
public enum LoadoutSlots
{
    PrimaryWeapon,
    SecondaryWeapon1,
    SecondaryWeapon2,
    SecondaryWeapon3,
    Special,
    Skin,
    AeroMod
}
