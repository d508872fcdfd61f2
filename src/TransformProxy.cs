/*
 * Records a Transform's name, local position, Euler rotation and scale as double arrays, plus the
 * names of its spawner prefab, shared mesh and material. Deserialize rebuilds a GameObject with
 * only the name and either a prefab spawner or a mesh with a team material. Position, rotation,
 * scale and parent links are not applied there.
 */
using System;
using UnityEngine;

/// <summary>
/// Proxy for Unity's Transform, since it can't be serialized by itself.
/// </summary>
public class TransformProxy {

    /// <summary>
    /// -1 means no id; HasParent treats any non-negative parentID as having a parent.
    /// </summary>
    public int id = -1;
    public string name;
    public int parentID = -1;
    public double[] position;
    public double[] rotation;
    public double[] scale;
    public string prefabName;
    public string meshName;
    public string materialName;

    public bool HasParent () {
        return parentID >= 0;
    }

    public static TransformProxy FromTransform (Transform input) {
        TransformProxy proxy = new TransformProxy ();
        proxy.name = input.name;

        var localPos = input.localPosition;
        var localRot = input.localRotation.eulerAngles;
        var localScale = input.localScale;

        proxy.position = new double[] { localPos.x, localPos.y, localPos.z };
        proxy.rotation = new double[] { localRot.x, localRot.y, localRot.z };
        proxy.scale = new double[] { localScale.x, localScale.y, localScale.z };

        // Both a prefab name and a mesh name may be recorded; on rebuild the prefab name takes
        // priority.
        var prefabSpawner = input.GetComponent<PrefabSpawner>();
        if (prefabSpawner != null) {
            proxy.prefabName = prefabSpawner.prefab.name;
        }

        var meshFilter = input.GetComponent<MeshFilter>();
        if (meshFilter != null && meshFilter.sharedMesh != null) {
            proxy.meshName = meshFilter.sharedMesh.name;
        }

        if (input.GetComponent<Renderer>() != null) {
            proxy.materialName = input.GetComponent<Renderer>().sharedMaterial.name;
        }

        return proxy;
    }

    public GameObject Deserialize(string modPackRoot) {
        var obj = new GameObject();
        obj.name = this.name;
        if (!String.IsNullOrEmpty(this.prefabName)) {
            var spawner = obj.AddComponent<PrefabSpawner>();
            // Looks first for a built-in prefab under ModPrefabs and asks ModLoader only when that
            // does not yield a GameObject.
            var prefab = GameResources.Load("ModPrefabs/" + prefabName, ".prefab") as GameObject;
            if (prefab == null) {
                prefab = ModLoader.GetPrefab(prefabName);
            }
            spawner.prefab = prefab;
        } else if (!String.IsNullOrEmpty(meshName)) {
            var mf = obj.AddComponent <MeshFilter>();
            var mr = obj.AddComponent<MeshRenderer>();
            ModLoader.LoadMesh(modPackRoot, meshName, obj.transform);
            // An object or material named decals gets team decal material 1; everything else gets
            // team material 1.
            if (obj.name == "decals" || materialName == "decals") {
                mr.sharedMaterial = TeamSettings.Instance.teamDecalMaterials[1];
            } else {
                mr.sharedMaterial = TeamSettings.Instance.teamMaterials[1];
            }
        }
        return obj;
    }
}
