/*
 * Spawns a burst of prefab copies once OnKill starts doSpawn, placing each at a random vertex of
 * sourceMesh or a random point within boomAreaRadius, then converting that local offset to world
 * space. Afterwards it destroys only this component, not its GameObject.
 */
using UnityEngine;
using System.Collections;

public class BoomSpawner : MonoBehaviour {

    public GameObject prefab;

    public Mesh sourceMesh;
    [Tooltip("Only used when sourceMesh is null")]
    public float boomAreaRadius;

    public bool attachBooms;

	public int boomCount = 5;
	public float minDelay = 0.5f, maxDelay = 1.0f;

	public void OnKill()
	{
		StartCoroutine(doSpawn());
	}

	IEnumerator doSpawn()
	{
        if (prefab != null)
        {
            for (int i = 0; i < boomCount; ++i)
            {
                Vector3 pos = Vector3.zero;

                if (sourceMesh != null)
                {
                    pos = GetRandomVertex(sourceMesh);
                }
                else
                {
                    pos = UnityEngine.Random.insideUnitSphere * boomAreaRadius;
                }
                pos = transform.TransformPoint(pos);

                if (attachBooms)
                {
                    // Parenting makes the spawned copy follow this object.
                    Instantiate(prefab, pos, Quaternion.identity, transform);
                }
                else
                {
                    Instantiate(prefab, pos, Quaternion.identity);
                }


                // The delay is uniform between minDelay and maxDelay: with 0.5, 1.0 and
                // Random.value 0.4 it is 0.7 seconds, and the last spawn also waits before the
                // component is destroyed.
                yield return new WaitForSeconds(Mathf.Lerp(minDelay, maxDelay, UnityEngine.Random.value));
            }
        }
        else
        {
            Debug.LogError("BoomSpawner created with no prefab, name: " + this.gameObject.name);
        }

        Destroy(this);
    }

    Vector3 GetRandomVertex(Mesh mesh)
    {
        if (mesh.isReadable)
        {
            // Integer Random.Range excludes its upper bound, so the index stays below vertexCount.
            return mesh.vertices[UnityEngine.Random.Range(0, mesh.vertexCount)];
        }
        else
        {
            Debug.LogError("Tried to get random vertex on unreadable mesh: " + mesh.name);
            return Vector3.zero;
        }
    }
}
