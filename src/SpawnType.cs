// Read by name from *.mission.json spawns, so the names must match the mission files.
public enum SpawnType
{
    ModPrefab,
    EnemyDescription
}
