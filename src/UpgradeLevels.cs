// Inspector labels for [EnumList] upgrade lists. Level 1 is the base and has no entry, so index 0
// is level 2. Lists may be longer; later entries show their index instead.
public enum UpgradeLevels
{
    Level2,
    Level3
}
