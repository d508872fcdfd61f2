/*
 * AddFX spawns the explosion prefab at the transform and the trail prefab as a child, so the trail
 * follows the wreck. When extra booms or trails are set above 0, it adds a BoomSpawner fed with
 * the first child mesh and triggers it at once. Explosions are added unattached and trails
 * attached.
 */
using UnityEngine;

public static class ExtensionMethods
{
    public static void AddFX(this DeathFXSettings settings, Transform transform)
    {
        GameObject host = transform.gameObject;

        //spawn stuff
        GameObject.Instantiate(settings.boomPrefab, transform.position, transform.rotation);
        if (settings.trailPrefab != null)
        {
            GameObject test = GameObject.Instantiate(settings.trailPrefab, transform.position, transform.rotation);
            // Parenting keeps the trail moving with the wreck.
            test.transform.SetParent(transform);
        }

        // Only whether the extra counts are above zero is checked here.
        if (settings.extraBooms > 0)
        {
            MeshFilter meshFilter = transform.GetComponentInChildren<MeshFilter>();
            if (meshFilter)
            {
                BoomSpawner spawner = host.AddComponent<BoomSpawner>();
                spawner.prefab = settings.boomPrefab;
                spawner.sourceMesh = meshFilter.sharedMesh;
                spawner.attachBooms = false;
                spawner.OnKill();
            }

        }

        if (settings.extraTrails > 0)
        {
            MeshFilter meshFilter = transform.GetComponentInChildren<MeshFilter>();
            if (meshFilter)
            {
                BoomSpawner spawner = host.AddComponent<BoomSpawner>();
                spawner.prefab = settings.trailPrefab;
                spawner.sourceMesh = meshFilter.sharedMesh;
                spawner.attachBooms = true;
                spawner.OnKill();
            }

        }
    }

}
