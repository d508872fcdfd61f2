/*
 * Picks missions at random for a given difficulty and builds each mission's target line. Generate
 * filters the configured targets by difficulty, by air or ground kind, and by the previous
 * mission's target, then picks one at random. The static last-mission field is what keeps two
 * calls in a row from choosing the same target.
 */
using System.Collections.Generic;
using UnityEngine;

public class MissionDescription
{
    public int difficulty = 1;
    public string targetDescriptionName;
    public int targetCount = 1;

    public EnemyDescription GetTargetDescription()
    {
        return EnemyDescription.GetEnemyDescription(targetDescriptionName);
    }

    /// <summary>
    /// A target whose prefab has a WingmanSpawner counts as that many descriptions. For example, 3
    /// targets with a spawner of 4 gives "12x" and the short name. An unknown target name gives
    /// "???".
    /// </summary>
    public string GetTargetList()
    {
        int n = 1;
        var td = GetTargetDescription();
        if (td != null)
        {
            var spawner = td.prefab.GetComponent<WingmanSpawner>();
            if (spawner != null)
            {
                n = spawner.descriptions.Length;
            }
            return string.Format("{0}x {1}", targetCount * n, GetTargetDescription().GetShortName());
        }
        else
        {
            return "???";
        }
    }

    static MissionDescription lastGeneratedMission = null;
    public static MissionDescription Generate(int difficulty, bool airOnly = false, bool groundOnly = false)
    {
        MissionDescription desc = new MissionDescription();
        desc.difficulty = difficulty;

        List<EnemyDescription> possibleTargets = new List<EnemyDescription>();
        string all = string.Empty;
        foreach (var e in GameSettings.Instance.missionTargetDescriptions)
        {
            if (e.CanSpawn(difficulty))
            {
                if (airOnly && !e.isAirTarget)
                    continue;

                if (groundOnly && e.isAirTarget)
                    continue;

                if (lastGeneratedMission != null && lastGeneratedMission.GetTargetDescription() == e)
                    continue;

                possibleTargets.Add(e);
                all += e.prefab.name + ", ";
            }
        }

        Debug.Log("Possible mission targets: " + all);

        if (possibleTargets.Count == 0)
        {
            Debug.LogWarning("No spawnable mission targets! :( Picking something random.");
            // Falls back to the full configured list, so difficulty, air/ground and the repeat
            // rule are all ignored here.
            possibleTargets = GameSettings.Instance.missionTargetDescriptions;
        }

        EnemyDescription target = possibleTargets[Random.Range(0, possibleTargets.Count)];

        desc.targetDescriptionName = target.name;
        // The ratio is floored: mission difficulty 5 against a target difficulty of 2 gives 2
        // targets, and a target harder than the mission gives 0.
        desc.targetCount = Mathf.FloorToInt(difficulty / (float)target.difficulty);

        lastGeneratedMission = desc;
        return desc;
    }
}
