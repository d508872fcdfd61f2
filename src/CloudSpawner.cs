/*
 * Lays cloud prefabs out on a grid, one per frame, and after spawning passes the cloud list to
 * DynamicObjectContainer with the bounds once a second. Each prefab type gets its own random
 * count, altitude and grid. Each cloud gets a random turn and offset, and its parts are jittered
 * and can be given materialOverride.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class CloudSpawner : MonoBehaviour {

    public Transform root;
    public Vector2 size;
    public GameObject[] prefabs;
    public float[] altitudes;
    public Vector2[] counts;
    public Vector3 randomOffset = Vector3.one;
    public float cloudDisturbance = 0.5f;
    public Material materialOverride;
    public Bounds bounds;

    List<Transform> clouds = new List<Transform>();
    float maxDivergence;
    float lastUpdateTime;
    bool finishedSpawn;

    const float updateRate = 1.0f;

    void Start() {
        // Squared length of half the bounds size.
        maxDivergence = (bounds.size * 0.5f).sqrMagnitude;

        StartCoroutine(Spawn());
    }

    IEnumerator Spawn() {
        finishedSpawn = false;
        WorldGenerator.SetSeed();

        for (int pi = 0; pi < prefabs.Length; pi++) {
            // Integer Random.Range excludes the upper value, so counts of (4, 10) give 4 to 9
            // clouds.
            var totalPrefabCount = UnityEngine.Random.Range((int)counts[pi].x, (int)counts[pi].y);
            int rowCount = Mathf.FloorToInt(Mathf.Sqrt(totalPrefabCount));
            var gridSpacing = size / rowCount;

            for (int i = 0; i < totalPrefabCount; i++) {
                int xi = i % rowCount;
                // Example: 10 clouds give rowCount 3, so cloud 7 sits at column 1, row 2, and
                // cloud 9 starts a fourth row at row 3.
                int yi = Mathf.FloorToInt(i / rowCount);
                var pos = new Vector3(xi * gridSpacing.x, altitudes[pi], yi * gridSpacing.y);
                pos += this.transform.position;

                // One random factor in -1..1 scales all three axes of randomOffset together.
                var perturbance = randomOffset * ((UnityEngine.Random.value-0.5f) * 2);
                pos += perturbance;

                // Range(0, 3) yields 0, 1 or 2, so clouds face 0, 90 or 180 degrees.
                var rot = Quaternion.Euler(0, UnityEngine.Random.Range(0, 3)*90.0f, 0);
                var cloudContainer = Instantiate(prefabs[pi], pos, rot);
                cloudContainer.transform.parent = root;

                // randomly perturb cloud positions, in local coordinate space
                foreach (Transform cloudPart in cloudContainer.transform) {
                    var delta = UnityEngine.Random.insideUnitSphere * cloudDisturbance;
                    cloudPart.localPosition += delta;

                    // assign different sky texture per cloud part
                    if (materialOverride != null) {
                        var renderer = cloudPart.GetComponent<Renderer>();
                        renderer.sharedMaterial = materialOverride;
                    }
                }

                clouds.Add(cloudContainer.transform);

                // space out spawns to avoid hitches
                yield return Utils.waitForEndOfFrame;
            }
        }

        finishedSpawn = true;
    }

    void OnDrawGizmos() {
        Gizmos.color = new Color(0.8f, 0.9f, 1f);
        Gizmos.DrawWireCube(bounds.center, bounds.extents);
    }

    void Update() {
        if (finishedSpawn) {
            float dt = Time.time - lastUpdateTime;
            if (dt > updateRate) {
                lastUpdateTime = Time.time;
                DynamicObjectContainer.ContainObjectsInBounds(clouds, bounds, maxDivergence);
            }
        }
    }

}
