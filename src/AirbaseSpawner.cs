/*
 * Keeps a stock of AI fighters at a base and puts them in the air. Shortly after start it applies
 * difficulty settings and places patrolCount fighters at patrol zones. After that, every spawnRate
 * seconds it launches a patrol fighter while fewer than patrolCount are tracked; otherwise it
 * scrambles one if an enemy is within scrambleRange. Each spawn uses one unit of count, resupply
 * restores one unit per resupplyRate seconds up to maxCount, and the status lights show whether
 * any stock remains. The static SpawnFighter and SetupFighter build a configured fighter from a
 * description or a prefab.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AirbaseSpawner : MonoBehaviour
{
    public int team = 1;
    public Transform spawnPoint;
    public Destroyable destroyable;
    public Transform statusLights;
    public GameObject fighterPrefab;
    public GameObject patrolPrefab;
    public GameObject aiPrefab;
    public EnemyDescription fighterDescription;

    /// <summary>
    /// Caps both the stored stock in count and the number of live fighters in launched.
    /// </summary>
    public int maxCount = 3;
    public int patrolCount = 3;
    public float spawnRate = 10.0f;
    public float resupplyRate = 60.0f;
    public float scrambleRange = 2000.0f;
    public bool oneShot = false; // destroy self upon spawning first enemy, to reduce scene complexity
    public bool isHelipad;

    /// <summary>
    /// Fighters still in stock; starts at maxCount, drops on every spawn and never goes below zero.
    /// </summary>
    private int count;
    private float lastSpawnTime;
    private float lastResupplyTime;
    /// <summary>
    /// Destroyables of the fighters this base has spawned; Launch prunes destroyed entries before
    /// checking the limit.
    /// </summary>
    private List<Destroyable> launched;
    private bool lateStartDone = false;
    private List<Transform> lights;

    private void Start()
    {
        if (destroyable == null)
        {
            destroyable = transform.parent.GetComponent<Destroyable>();
        }

        launched = new List<Destroyable>();
        count = maxCount;

        if (statusLights != null)
        {
            SetupLights(statusLights);
            UpdateLights(statusLights);
        }
    }

    private void LateStart()
    {
        if (DifficultySettings.Instance != null)
        {
            DifficultySettings.Instance.ApplyDifficulty(this);
        }

        PrewarmPatrolZones(patrolCount);
    }

    private void Update()
    {
        // This runs once, on the first Update after 0.1 seconds of game time, rather than in
        // Start.
        if (!lateStartDone && Time.time > 0.1f)
        {
            LateStart();
            lateStartDone = true;
        }

        if (spawnRate > 0 && (Time.time - lastSpawnTime) >= spawnRate)
        {
            if (launched.Count < patrolCount)
            {
                Launch(patrolPrefab);
                Debug.LogFormat("{0} launching ({1}/{2}, of {3} total) fighters to patrol", transform.parent.name, launched.Count, patrolCount, maxCount);
            }
            else
            {
                Scramble();
            }
            
            // Destroy takes effect at the end of the frame, so the light update and timer reset
            // below still run; only this component is removed, not the base.
            if (oneShot)
            {
                Destroy(this);
            }

            if (statusLights != null)
            {
                UpdateLights(statusLights);
            }
            lastSpawnTime = Time.time;
        }

        if (resupplyRate > 0 && (Time.time - lastResupplyTime) >= resupplyRate)
        {
            // lastResupplyTime only advances when a unit is added, so the timer is not reset while
            // stock is full. For example, with the last resupply at 10 s, a fighter launched at
            // 200 s and resupplyRate 60, the unit is restored on the next frame.
            if (count < maxCount)
            {
                count++;
                lastResupplyTime = Time.time;
                if (statusLights != null)
                {
                    UpdateLights(statusLights);
                }
            }
        }
    }

    private bool Scramble()
    {
        // The target search uses the Destroyable's team and transform, while the range is measured
        // from the parent; with scrambleRange 2000, an enemy 1500 units away triggers a launch.
        Transform nearestEnemy = AI.GetClosestTarget(destroyable.transform, destroyable.team, true, false);
        if (nearestEnemy != null)
        {
            if ((nearestEnemy.position - transform.parent.position).magnitude < scrambleRange)
            {
                Launch(fighterPrefab);
                Debug.LogFormat("{0} scrambling ({1}/{2}) fighters to intercept: {3}", transform.parent.name, launched.Count, maxCount, nearestEnemy.name);
                return true;
            }
        }

        return false;
    }

    public static Fighter SpawnFighter(EnemyDescription desc, Vector3 pos, Quaternion rot, int team)
    {
        GameObject prefab = desc.prefab;

        // Override with player's mod pack if applicable:
        bool modded = GameSettings.options.mods && GameSettings.Instance.replacementSettings != null;
        if (modded)
        {
            GameObject replacementPrefab = GameSettings.Instance.replacementSettings.GetPrefab(prefab.name);
            if (replacementPrefab != null)
            {
                Debug.Log("ReplacementSettings: replacing enemy '" + prefab.name + "' with '" + replacementPrefab.name);
                prefab = replacementPrefab;
            }
        }

        // The description supplies the loadout, AI brain and aero upgrade level; after spawning,
        // the short name is applied and the description is stored on the fighter's Destroyable.
        Fighter fighter = SpawnFighter(prefab, pos, rot, team, desc.loadout, desc.aiPrefab, desc.aeroUpgradeLevel);
        desc.SetShortName(fighter.gameObject);

        // Link the description to the spawned fighter:
        Destroyable destroyable = fighter.GetComponent<Destroyable>();
        if (destroyable != null)
        {
            destroyable.enemyDescription = desc;
        }

        return fighter;
    }

    public static Fighter SpawnFighter(GameObject prefab, Vector3 pos, Quaternion rot, int team, Loadout loadoutChoices, GameObject aiPrefab, int aeroUpgradeLevel = 0)
    {
        // A null prefab logs an error and returns null before any loadout override is considered,
        // so a loadout's aeroPrefab cannot stand in for a missing prefab.
        if (prefab == null)
        {
            Debug.LogError("Tried to spawn null fighter!");
            return null;
        }

        if (loadoutChoices != null && loadoutChoices.aeroPrefab != null)
        {
            // if specified, load aircraft prefab instead of enemy's prefab
            prefab = loadoutChoices.aeroPrefab;
        }

        GameObject spawnObj = Instantiate(prefab, pos, rot);
        return SetupFighter(spawnObj, team, loadoutChoices, aiPrefab, aeroUpgradeLevel);
    }

    public static Fighter SetupFighter(GameObject obj, int team, EnemyDescription desc)
    {
        Fighter fighter = SetupFighter(obj, team, desc.loadout, desc.aiPrefab, desc.aeroUpgradeLevel);
        desc.SetShortName(fighter.gameObject);
        return fighter;
    }

    public static Fighter SetupFighter(GameObject obj, int team, Loadout loadoutChoices, GameObject aiPrefab, int aeroUpgradeLevel = 0)
    {
        // Strips the suffix Unity appends on Instantiate, so 'Bandit(Clone)' becomes 'Bandit'.
        obj.name = obj.name.Replace("(Clone)", string.Empty);
        obj.SetActive(true);

        Fighter fighter = obj.GetComponent<Fighter>();
        fighter.SetTeam(team);

        WeaponSpawner weaponSpawner = fighter.GetComponent<WeaponSpawner>();
        // Weapons are loaded only when the fighter has a WeaponSpawner and a loadout is given;
        // otherwise it keeps what the prefab carries.
        if (weaponSpawner != null && loadoutChoices != null)
        {
            weaponSpawner.Load(loadoutChoices);
            weaponSpawner.SpawnWeapons();
        }

        if (aiPrefab != null)
        {
            GameObject aiBrainObj = Instantiate(aiPrefab, fighter.transform.position, fighter.transform.rotation);
            // As a child, the AI brain moves with the fighter and is destroyed with it.
            aiBrainObj.transform.parent = fighter.transform;

            AIFlyer aiFlyer = aiBrainObj.GetComponent<AIFlyer>();
            FlightController flightController = aiBrainObj.GetComponent<FlightController>();

            if (aiFlyer != null)
            {
                aiFlyer.SetPuppet(fighter.transform);

                // Find nearest patrol zone and register it:
                PatrolZone zone = PatrolZone.FindClosestPatrolZone(fighter.transform.position);
                // Only the closest zone registers the fighter; when no zone is found, the flyer
                // keeps its default destination.
                if (zone != null)
                {
                    Destroyable fighterDestroyable = obj.GetComponent<Destroyable>();
                    zone.Register(fighterDestroyable);

                    // Set fighter's initial destination:
                    aiFlyer.destination = zone.GetDestination();
                }
            }

            if (flightController != null)
            {
                // The flight controller simply reflects the aircraft's orientation:
                flightController.transform.parent = fighter.transform;
                flightController.transform.localPosition = Vector3.zero;
                flightController.transform.localRotation = Quaternion.identity;
                flightController.SetPuppet(fighter.transform);
            }
        }

        // Levels 0 and 1 skip the upgrader; a level of 3 calls UpgradeToLevel(3) when the fighter
        // has an AeroUpgrader.
        if (aeroUpgradeLevel > 1)
        {
            // Level 1 is the default
            AeroUpgrader upgrader = obj.GetComponent<AeroUpgrader>();
            if (upgrader != null)
            {                
                upgrader.UpgradeToLevel(aeroUpgradeLevel);
            }
        }

        return fighter;
    }

    private void PrewarmPatrolZones(int numFighters)
    {
        // Each pass asks for the farthest zone from the base position and spawns a fighter at that
        // zone's destination. count is reduced but never below zero: maxCount 3 with patrolCount 3
        // leaves count at 0, so nothing can launch until resupply.
        for (int i = 0; i < numFighters; i++)
        {
            PatrolZone zone = PatrolZone.FindFarthestPatrolZone(transform.position);
            if (zone != null)
            {
                Fighter fighter = SpawnFighter(fighterDescription, zone.GetDestination(), Quaternion.identity, team);
                launched.Add(fighter.GetComponent<Destroyable>());

                if (count > 0)
                {
                    count--;
                }
            }
        }
    }

    private void Launch(GameObject prefab)
    {
        // Pruning first makes the maxCount check below count only fighters that still exist.
        launched.RemoveAll(IsNull);

        // A refused launch leaves count untouched.
        if (launched.Count >= maxCount || count <= 0)
        {
            return;
        }

        count--;

        Fighter fighter = SpawnFighter(fighterDescription, spawnPoint.position, spawnPoint.rotation, team);
        // The new fighter is parented to the spawn point; launching is set to true on runways and
        // false on helipads.
        fighter.transform.SetParent(spawnPoint);

        fighter.launching = !isHelipad;

        launched.Add(fighter.GetComponent<Destroyable>());
    }

    private void SetupLights(Transform lightRoot)
    {
        // The slots are filled by child name: 0 depleted, 1 alert, 2 safe.
        lights = new List<Transform> { null, null, null };

        lights[0] = lightRoot.Find("depleted");
        lights[1] = lightRoot.Find("alert");
        lights[2] = lightRoot.Find("safe");
    }

    private void UpdateLights(Transform lightRoot)
    {
        GameObject active;
        // Picks the depleted light when stock is zero or less and the safe light otherwise, then
        // disables every other child of the root, so exactly one light stays on.
        if (count <= 0)
        {
            active = lights[0].gameObject;
        }
        else
        {
            active = lights[2].gameObject;
        }

        if (!active.activeSelf)
        {
            active.SetActive(true);
        }

        for (int i = 0; i < lightRoot.childCount; i++)
        {
            Transform child = lightRoot.GetChild(i);
            if (child.gameObject != active)
            {
                child.gameObject.SetActive(false);
            }
        }
    }

    private void OnKill()
    {
        // Removes the whole base object, unlike oneShot, which removes only this component.
        Destroy(gameObject);
    }

    public static bool IsNull(MonoBehaviour component)
    {
        return (component == null);
    }
}
