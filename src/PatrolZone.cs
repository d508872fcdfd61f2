/*
 * Tracks the Destroyables patrolling around this zone and caps them at maxPatrollers; the zone
 * passes itself to DifficultySettings at Start. Register adds a patroller and subscribes
 * Unregister to its kill event, which frees the slot on death. Static helpers pick an available
 * zone that is nearest, farthest or random. The nearest search uses the Director's list, while the
 * other two scan all loaded zones.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

#pragma warning disable
public class PatrolZone : MonoBehaviour {
    public int maxPatrollers = 3;
    public List<Destroyable> patrollers;
    public float zoneSize = 200;


    public bool isAvailable {
        get {
            return patrollers.Count < maxPatrollers;
        }
    }

    void Awake() {
        // The list is recreated in Awake, so any list assigned in the Inspector is discarded.
        patrollers = new List<Destroyable>();
    }

    void Start() {
        DifficultySettings.Instance.ApplyDifficulty(this);
    }

    public void Unregister(Destroyable deadGuy) {
        patrollers.Remove(deadGuy);
    }

    public void Register(Destroyable newPatroller) {
        patrollers.Add(newPatroller);
        // Registering the same patroller twice adds two entries and two handlers; its kill event
        // then removes both.
        newPatroller.OnDestroyableKilled += Unregister;
    }

    public Vector3 GetDestination() {
        // Picks a point inside a sphere of radius zoneSize around the zone, which includes points
        // above and below it.
        return transform.position + Random.insideUnitSphere * zoneSize;
    }

    public static PatrolZone FindClosestPatrolZone(Vector3 origin) {
        float distance = float.PositiveInfinity;
        PatrolZone closestPatrolZone = null;
        List<PatrolZone> allZones = Director.Instance.patrolZones;
        for(int i = 0; i < allZones.Count; ++i) {
            PatrolZone pZone = allZones[i];

            if (pZone == null)
                continue;

            float newDistance = Vector3.Distance(origin, pZone.transform.position);
            // Returns null when no zone is available; null entries in the Director's list are
            // skipped.
            if (pZone.isAvailable && newDistance < distance) {
                distance = newDistance;
                closestPatrolZone = pZone;
            }
        }
        return closestPatrolZone;
    }

    public static PatrolZone FindFarthestPatrolZone(Vector3 origin) {
        float distance = 0;
        PatrolZone farthestPatrolZone = null;
        var patrolZones = FindObjectsOfType<PatrolZone>();
        foreach(var pZone in patrolZones) {
            float newDistance = Vector3.Distance(origin, pZone.transform.position);
            if (pZone.isAvailable && newDistance > distance) {
                distance = newDistance;
                farthestPatrolZone = pZone;
            }
        }
        return farthestPatrolZone;
    }

    public static PatrolZone FindRandomPatrolZone(Vector3 origin) {
        PatrolZone randomPatrolZone = null;

        var patrolZones = FindObjectsOfType<PatrolZone>().Cast<PatrolZone>().Where(z => z.isAvailable).ToList();
        if (patrolZones.Count > 0) {
            randomPatrolZone = patrolZones[Random.Range(0, patrolZones.Count)];
        }
        return randomPatrolZone;
    }
}
