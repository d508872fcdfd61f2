// Stand-in for the object-pool extensions (the plugin is not available here): a pool keeps
// recycled copies of a prefab inactive and hands them out again before cloning new ones.
using System.Collections.Generic;
using UnityEngine;

public static class ObjectPoolExtensions
{
    static readonly Dictionary<GameObject, Stack<GameObject>> pools = new Dictionary<GameObject, Stack<GameObject>>();
    static readonly Dictionary<GameObject, GameObject> prefabOf = new Dictionary<GameObject, GameObject>();

    public static void CreatePool(this GameObject prefab)
    {
        if (prefab != null && !pools.ContainsKey(prefab))
            pools[prefab] = new Stack<GameObject>();
    }

    public static void CreatePool<T>(this T prefab) where T : Component
    {
        if (prefab != null)
            prefab.gameObject.CreatePool();
    }

    public static GameObject Spawn(this GameObject prefab, Vector3 position, Quaternion rotation)
    {
        if (pools.TryGetValue(prefab, out var pool))
        {
            while (pool.Count > 0)
            {
                var pooled = pool.Pop();
                if (!pooled)
                    continue;
                pooled.transform.position = position;
                pooled.transform.rotation = rotation;
                pooled.SetActive(true);
                return pooled;
            }
        }
        var obj = Object.Instantiate(prefab, position, rotation);
        if (pool != null)
            prefabOf[obj] = prefab;
        return obj;
    }

    public static void Recycle(this GameObject obj)
    {
        if (obj != null && prefabOf.TryGetValue(obj, out var prefab) && pools.TryGetValue(prefab, out var pool))
        {
            obj.SetActive(false);
            pool.Push(obj);
        }
        else
            Object.Destroy(obj);
    }
}
