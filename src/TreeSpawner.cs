/*
 * Places a random number of randomly chosen prefabs around this object once at startup, parented
 * under root, and then removes itself. Every draw comes from Unity's Random after it is reseeded
 * through WorldGenerator.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections.Generic;

public class TreeSpawner : MonoBehaviour
{
    public Transform root;

    public GameObject[] prefabs;

    public Material materialOverride;

    public int minCount = 1;

    public int maxCount = 1;

    public Bounds bounds;

    public Vector3 randomOffset = Vector3.one;

    private List<Transform> trees = new List<Transform>();

    private void Start()
    {
        if (root == null)
        {
            root = base.transform;
        }
        // Marks the spawner static before its trees are created.
        base.gameObject.isStatic = true;
        this.Spawn();
    }

    private void Spawn()
    {
        WorldGenerator.SetSeed();
        // Unity's integer Range excludes the upper bound, so minCount 2 and maxCount 5 give 2, 3
        // or 4 trees, and equal values give exactly that count.
        int num = UnityEngine.Random.Range(this.minCount, this.maxCount);
        for (int i = 0; i < num; i++)
        {
            // The unit sphere is scaled per axis, so a randomOffset of (4, 0, 4) spreads trees
            // over a flat disc of radius 4.
            Vector3 b = UnityEngine.Random.insideUnitSphere;
            b.x *= this.randomOffset.x;
            b.y *= this.randomOffset.y;
            b.z *= this.randomOffset.z;
            Vector3 position = base.transform.position + b;
            // Range(0, 5) yields 0 to 4, giving a yaw of 0, 60, 120, 180 or 240 degrees.
            Quaternion rotation = Quaternion.Euler(0f, (float)UnityEngine.Random.Range(0, 5) * 60f, 0f);
            int index = UnityEngine.Random.Range(0, this.prefabs.Length);
            GameObject original = this.prefabs[index];
            GameObject gameObject = UnityEngine.Object.Instantiate(original, position, rotation, this.root);
            // Prefabs carrying a NavMeshAgent move, so they are left non-static.
            if (gameObject.GetComponent<NavMeshAgent>() != null)
            {
                gameObject.isStatic = false;
            }
            else
            {
                gameObject.isStatic = true;
            }
        }
        // Only the component is destroyed, leaving the spawned trees and root in place.
        UnityEngine.Object.Destroy(this);
    }
}
