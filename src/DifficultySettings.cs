using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scales a scene to the island the run has reached. Difficulty is a budget measured against
/// EnemyDescription.difficulty: an enemy fits it when CanSpawn says so, and a patrol holds as many
/// as the budget pays for. Counts, rates and sizes set in the scene grow by increasePerIsland.
/// </summary>
public class DifficultySettings : MonoBehaviour
{
    public EnemySet enemySet;

    [Header("Difficulty budget")]
    public int startDifficulty = 1;         // island 1
    public int difficultyPerIsland = 1;
    public int difficultyPerThreatLevel = 1; // reinforcements, above threat level 1

    [Header("Scaling")]
    // Share of the scene's value added per island after the first: 0.1 makes island 13 2.2 times
    // island 1.
    public float increasePerIsland = 0.1f;
    // Docking cost on island 1; every landing on the island adds the scaled cost again.
    public int dockingCost = 100;

    private static DifficultySettings singleton;

    public static DifficultySettings Instance
    {
        get
        {
            return singleton;
        }
    }

    private void Awake()
    {
        singleton = this;
    }

    public int totalDifficulty
    {
        get
        {
            return GetDifficultyForIsland(IslandNum);
        }
    }

    // Only a run that makes progress climbs; free flight, custom missions, the tutorial and PvP
    // play at island 1.
    private int IslandNum
    {
        get
        {
            PlayerProgress progress = GameSettings.GetProgress(1);
            return GameSettings.CanMakeProgress && progress != null ? progress.GetIslandNum() : 1;
        }
    }

    private float Scale
    {
        get
        {
            return 1f + increasePerIsland * (IslandNum - 1);
        }
    }

    public int GetDifficultyForIsland(int islandNum)
    {
        return startDifficulty + difficultyPerIsland * (islandNum - 1);
    }

    public int GetMaxPatrolSize(EnemyDescription enemy)
    {
        return GetPatrolSize(totalDifficulty, enemy);
    }

    public List<EnemyDescription> GetReinforcementEnemies(int threatLevel)
    {
        int difficulty = GetReinforcementDifficulty(threatLevel);
        return enemySet.enemyList.FindAll(e => e.CanSpawn(difficulty));
    }

    public int GetReinforcementPatrolSize(int threatLevel, EnemyDescription enemy)
    {
        return GetPatrolSize(GetReinforcementDifficulty(threatLevel), enemy);
    }

    private int GetReinforcementDifficulty(int threatLevel)
    {
        return totalDifficulty + difficultyPerThreatLevel * (threatLevel - 1);
    }

    // As many as the budget pays for, at least one and at most the enemy's maxPatrolSize.
    private int GetPatrolSize(int difficulty, EnemyDescription enemy)
    {
        int size = Mathf.FloorToInt(difficulty / (float)enemy.difficulty);
        return Mathf.Clamp(size, 1, enemy.maxPatrolSize);
    }

    private int Scaled(int count)
    {
        return Mathf.RoundToInt(count * Scale);
    }

    public void ApplyDifficulty(AirbaseSpawner spawner)
    {
        spawner.maxCount = Scaled(spawner.maxCount);
        spawner.patrolCount = Scaled(spawner.patrolCount);
        spawner.spawnRate /= Scale;
        spawner.resupplyRate /= Scale;
    }

    // Applied again after each landing, so the cost is worked out afresh rather than scaled.
    public void ApplyDifficulty(DockingArea dock)
    {
        dock.cost = Scaled(dockingCost) * (Director.Instance.landingCount + 1);
    }

    // Later prefabs in the list count as the tougher ones: their weights grow with the island.
    public void ApplyDifficulty(RandomSpawner spawner)
    {
        for (int i = 0; i < spawner.weights.Count; i++)
        {
            spawner.weights[i] *= 1f + (Scale - 1f) * i;
        }
    }

    // On each newly launched player fighter; a negative cap (no limit) stays negative.
    public void ApplyDifficulty(AIAttackerLimit limit)
    {
        limit.maxAttackers = Scaled(limit.maxAttackers);
    }

    // The area grows like the counts do.
    public void ApplyDifficulty(SkyRogueContinentGenerator generator)
    {
        float side = Mathf.Sqrt(Scale);
        generator.width = Mathf.RoundToInt(generator.width * side);
        generator.height = Mathf.RoundToInt(generator.height * side);
    }

    public void ApplyDifficulty(PatrolZone zone)
    {
        zone.maxPatrollers = Scaled(zone.maxPatrollers);
        zone.zoneSize *= Scale;
    }

    /// <summary>
    /// Command centres are left to the mission. currentEnemies are the escorts for air and sea
    /// commands; as with mission targets, when no enemy fits the island the whole list is used.
    /// </summary>
    public void ApplyDifficulty(SiteRenderer site)
    {
        site.landSites = Scaled(site.landSites);
        site.seaSites = Scaled(site.seaSites);
        site.defenseCount = Scaled(site.defenseCount);
        site.airbaseCount = Scaled(site.airbaseCount);
        site.airShipCount = Scaled(site.airShipCount);
        site.seaPatrolCount = Scaled(site.seaPatrolCount);

        int difficulty = totalDifficulty;
        site.currentEnemies = enemySet.enemyList.FindAll(e => e.CanSpawn(difficulty));
        if (site.currentEnemies.Count == 0)
        {
            site.currentEnemies = Utils.CopyList(enemySet.enemyList);
        }
    }

    // Picks the patrol for the spawner's current threat level; none when no enemy fits it.
    public void ApplyDifficulty(ReinforcementSpawner spawner)
    {
        List<EnemyDescription> enemies = GetReinforcementEnemies(spawner.threatLevel);
        if (enemies.Count == 0)
        {
            spawner.currentEnemy = null;
            return;
        }

        spawner.currentEnemy = enemies[Random.Range(0, enemies.Count)];
        spawner.patrolCount = GetReinforcementPatrolSize(spawner.threatLevel, spawner.currentEnemy);
    }
}
