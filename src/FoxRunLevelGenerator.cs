/*
 * Streams level geometry along +z ahead of the player in sub-levels configured by
 * LevelGenerationData. Update fills sectors until the generated edge is lookAhead past the player,
 * either as rows of rotated chunks with optional defenses or as waves of airborne enemies. Once
 * the sub-level's end distance is reached, it spawns the end prefab once and stops.
 * StartNextSubLevel waits three seconds, advances to the next entry with wraparound, and moves the
 * start and end marks relative to the player's current position.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class LevelGenerationData
{
    public float levelEndDistance = 10000;
    public GameObject levelEndPrefab;
    public float sectorLength = 100;
    [Range(0,1)]
    public float defenseChance = 0.2f;
    public GameObject defensePrefab;
    public bool airToAir;
    public GameObject[] prefabs;
}

public class FoxRunLevelGenerator : MonoBehaviour
{
    public Transform player;
    public float lookAhead = 1000;
    public Vector3 sectorSize = new Vector3(40,20,100);
    public Vector3 chunkSize = new Vector3(20,20,20);
    public float generatedDistance;
    public float levelEndDistance = 10000;
    public float subLevelBeginDistance;
    public GameObject levelEndPrefab;

    public int[] weights;

    public int subLevelIndex;
    public LevelGenerationData[] subLevels;
    private bool subLevelComplete;

    private void SetGenerationData(LevelGenerationData data)
    {
        // The end is measured from where generation currently stands, so a sub-level spans
        // data.levelEndDistance of newly generated track.
        levelEndDistance = generatedDistance + data.levelEndDistance;
        levelEndPrefab = data.levelEndPrefab;
    }

    private void Awake()
    {
        // subLevels must hold at least one entry, and subLevelIndex must be a valid index into it.
        SetGenerationData(subLevels[subLevelIndex]);
    }

    public LevelGenerationData CurrentSubLevel
    {
        get { return subLevels[subLevelIndex]; }
    }

    public void StartNextSubLevel()
    {
        StartCoroutine(DoNextSubLevel());
    }

    private void Update()
    {
        // don't start next segment until previous one completes
        if(generatedDistance >= levelEndDistance) {
            // The flag makes the end prefab spawn once per sub-level; DoNextSubLevel clears it.
            if(!subLevelComplete) {
                subLevelComplete = true;
                Vector3 position = new Vector3(0, 0, generatedDistance);
                if(levelEndPrefab != null) {
                    GameObject levelEnd = Instantiate(levelEndPrefab, position, Quaternion.identity);
                }
            }
        }
        else {
            // Several sectors may be generated in one frame; with lookAhead 1000 and sectorLength
            // 100, ten are filled at the start.
            while(generatedDistance < player.position.z + lookAhead) {
                float sectorLength = CurrentSubLevel.sectorLength;
                Vector3 center = new Vector3(0, 0, generatedDistance);
                if(CurrentSubLevel.airToAir) {
                    // Air-to-air waves spawn around the player's current z rather than the
                    // generated edge. Adding 1000 plus sectorLength means the next wave comes
                    // after the player covers that distance.
                    GenerateAirToAir(new Vector3(0, 0, player.position.z));
                    // special move; generate the 'next' space combat sector when this one is 1km away
                    generatedDistance += 1000;
                }
                else {
                    GenerateChunk(center);
                }
                generatedDistance += sectorLength;
            }
        }
    }

    private IEnumerator DoNextSubLevel()
    {
        yield return new WaitForSeconds(3.0f);
        subLevelIndex++;
        if(subLevelIndex >= subLevels.Length) {
            subLevelIndex = 0;
        }
        subLevelBeginDistance = player.position.z;
        // New sectors begin lookAhead ahead of where the player is when the sub-level switches,
        // and the new end is measured from there.
        generatedDistance = subLevelBeginDistance + lookAhead;
        SetGenerationData(subLevels[subLevelIndex]);
        subLevelComplete = false;
    }

    private float GetIncomingDistance()
    {
        return generatedDistance + lookAhead;
    }

    /// <summary>
    /// Runs five rolls with an 80% chance each, giving 0 to 5 enemies. Each is either prefabs[0]
    /// placed 100 behind the center facing +z, or prefabs[1] placed 1000 ahead and turned 180
    /// degrees. Enemies are scattered ±20 in x and 15 to 25 in y, so the sub-level needs at least
    /// two prefabs.
    /// </summary>
    private void GenerateAirToAir(Vector3 center)
    {
        for(int i = 0; i < 5; ++i) {
            // so we don't always get 5 dogfights
            if(Random.value < 0.8f) {
                Quaternion rotation = Quaternion.identity;
                Vector3 position = center;
                position.y = 20;
                Vector2 insideUnitCircle = UnityEngine.Random.insideUnitCircle;
                position.x += insideUnitCircle.x * 20;
                position.y += insideUnitCircle.y * 5;
                GameObject prefab;

                if(UnityEngine.Random.value < 0.5f) {
                    prefab = CurrentSubLevel.prefabs[0];
                    position.z -= 100;
                }
                else {
                    prefab = CurrentSubLevel.prefabs[1];
                    position.z += 1000;
                    rotation = Quaternion.Euler(0, 180, 0);
                }

                GameObject enemy = Instantiate(prefab, position, rotation);
            }
        }
    }

    /// <summary>
    /// Lays chunks left to right across sectorSize.x; with a width of 40 and a chunk width of 20,
    /// the centers fall at x = -10 and 10. A null prefab pick leaves a gap, and if no gap appeared,
    /// one random chunk is destroyed so the row always has an opening.
    /// </summary>
    private void GenerateChunk(Vector3 center)
    {
        Vector3 position = center;
        position.x -= sectorSize.x/2;
        position.x += chunkSize.x/2;

        // place N chunks across
        // we don't want to place BEDROCK, so use Object.Destroy after if one touches it
        // that guarantees at least one opening exists.

        // make chunks
        List<GameObject> chunks = new List<GameObject>();
        bool hasBedrockOpening = false;
        while(position.x < sectorSize.x/2) {
            // get a chunk
            GameObject chunk = PickPrefab();

            if(chunk != null) {
                GameObject spawnedChunk = Instantiate(chunk, position, Quaternion.identity);
                // Random.Range with integers excludes the upper bound, so the turns are 0, 90 or
                // 180 degrees.
                spawnedChunk.transform.Rotate(0, 90*Random.Range(0,3), 0);
                chunks.Add(spawnedChunk);

                // spawn defense
                if(Random.value <= CurrentSubLevel.defenseChance) {
                    // Chunk prefabs that may roll a defense need a child named socket, which sets
                    // the defense's pose. The defense is parented so it goes with the chunk.
                    Transform socket = spawnedChunk.transform.Find("socket");
                    GameObject defensePrefab = CurrentSubLevel.defensePrefab;
                    GameObject spawned = Instantiate(defensePrefab, socket.position, socket.rotation);
                    spawned.transform.SetParent(spawnedChunk.transform);
                }
            } else {
                hasBedrockOpening = true;
            }

            position.x += chunkSize.x;
        }

        if(!hasBedrockOpening) {
            int i = Random.Range(0, chunks.Count);
            Object.Destroy(chunks[i]);
        }
    }

    private GameObject PickPrefab()
    {
        // Entries in prefabs may be null; picking one is how gaps are made.
        int index = Random.Range(0, CurrentSubLevel.prefabs.Length);

        return CurrentSubLevel.prefabs[index];
    }
}
