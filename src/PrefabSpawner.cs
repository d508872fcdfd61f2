/*
 * Replaces its own GameObject with an instance of prefab that has the same position, rotation,
 * parent and local scale, spawning in Awake or in Start depending on spawnOnAwake.
 */
using Network;
using UnityEngine;

public class PrefabSpawner : MonoBehaviour
{
    public GameObject prefab;
    public bool spawnOnAwake;

    private void Awake()
	{
        if(spawnOnAwake)
        {
            SpawnPrefab();
        }
	}
	private void Start()
	{
		// Exactly one of Awake and Start spawns; spawning in Start lets other objects run their
		// Awake first.
		if(!spawnOnAwake)
		{
            SpawnPrefab();
        }
	}
    public void SpawnPrefab()
	{
        var newObject = Instantiate(prefab, transform.position, transform.rotation, transform.parent);
        // Strips Unity's "(Clone)" suffix so the instance keeps the prefab's name.
        newObject.name = newObject.name.Replace("(Clone)", string.Empty);
        newObject.transform.localScale = transform.localScale;
        // The spawner's own object is then removed, which leaves only the new instance.
        Destroy(gameObject);
	}
}
