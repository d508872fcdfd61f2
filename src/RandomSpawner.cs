/*
 * Replaces itself with one prefab chosen at random from possiblePrefabs, weighted by the matching
 * entry in weights. It then sets the spawned object's Destroyable to team 2 and destroys the
 * spawner.
 */
using UnityEngine;
using System.Collections.Generic;

public class RandomSpawner : MonoBehaviour 
{
    public List<GameObject> possiblePrefabs;
    public List<float> weights;
    float[] realWeights;

    public bool spawnOnAwake = true;
    bool keepParent = true;

	// Use this for initialization
	void Start () 
    {
        DifficultySettings.Instance.ApplyDifficulty(this);

        realWeights = new float[weights.Count];

        float totalWeight = 0;
        foreach (var w in weights)
        {
            totalWeight += w;
        }
        for (int i = 0; i < realWeights.Length; i++)
        {
            // Weights 3 and 1 normalize to 0.75 and 0.25.
            realWeights[i] = weights[i] / totalWeight;
        }

        if (spawnOnAwake)
            OnSpawn();
	}
    
    void OnSpawn()
    {
        float max = float.NegativeInfinity;
        GameObject best = possiblePrefabs[0];
        for (int i = 0; i < realWeights.Length; i++)
        {
            // Each entry scores its normalized weight minus a fresh random value in 0..1, and the
            // highest score wins, so heavier entries win more often.
            float thisWeight = realWeights[i] - UnityEngine.Random.value;
            if (thisWeight > max) 
            {
                max = thisWeight;
                best = possiblePrefabs[i];
            }
        }
        GameObject go = Instantiate(best, transform.position, transform.rotation);

        if (keepParent)
        {
            go.transform.parent = transform.parent;
        }
        
        Destroyable d = go.GetComponentInChildren<Destroyable>();
        if (d != null)
        {
            d.team = 2;
        }

        Destroy(gameObject);
    }
}
