/*
 * Turns objects and their components into text or binary form for mod content, and rebuilds them
 * from it. ComponentProxy keeps a map from field name to string. It fills the map from a live
 * component through ToString, and writes the values back by parsing each string for its field's
 * type. GameObjectProxy records a transform's local pose, the name of its spawned prefab and JSON
 * for each script, then rebuilds a GameObject from that record. MeshLoader writes and reads meshes
 * as a stream of int entry tags, each followed by its data. ModdingObject bundles display text
 * with component proxies keyed by name and transform proxies keyed by id.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FullSerializer;
using System.IO;
using UnityEngine.Rendering;
using System.Reflection;
using System;
using System.Globalization;
using TinyJSON;

/// <summary>
/// An attribute that can be placed only on fields; it carries no data.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Field)]
class Moddable : System.Attribute  { }

[System.Serializable]
public class ComponentProxy
{
    /// <summary>
    /// Keys are component field names. Values are text, either made by ToString or read from mod
    /// data.
    /// </summary>
    public Dictionary<string, string> fields = new Dictionary<string, string>();
    /// <summary>
    /// Maps each JSON key used by SerializeComponents to the component type looked up under it. The
    /// static constructor fills it once.
    /// </summary>
    static Dictionary<string, Type> componentMapping;

    /// <summary>
    /// Clears old entries first, so a field whose value is now null leaves no stale value behind.
    /// GetFields with no flags returns only public instance fields.
    /// </summary>
    public void SetFieldsFromComponent(Component comp)
    {
        fields.Clear();
        var componentFields = comp.GetType().GetFields();
        foreach (var f in componentFields)
        {
            // Each value is stored through ToString; fields whose value is null are skipped.
            var value = f.GetValue(comp);
            if (value != null)
            {
                fields[f.Name] = value.ToString();
            }
        }
    }

    /// <summary>
    /// First looks up an existing component by type name. If there is none, it resolves the name as
    /// a type in the assembly that defines Airfoil, adds that component, and then applies the
    /// stored fields. A name that resolves nowhere is reported through Prompt rather than thrown.
    /// </summary>
    public void AddComponentFromData(GameObject aero, string aeroFile, string componentName)
    {
        var comp = aero.GetComponent(componentName);
        if (comp == null)
        {
            //Lets try some reflection
            var asm = Assembly.GetAssembly(typeof(Airfoil));
            // Passing false makes GetType return null instead of throwing. A type inside a
            // namespace needs its namespace-qualified name here.
            var compType = asm.GetType(componentName, false);
            if (compType != null)
            {
                comp = aero.AddComponent(compType);
            }
        }

        if (comp != null)
        {
            SetFieldsOnComponent(comp);
            Debug.LogFormat("{0} : Loaded component '{1}'", aeroFile, componentName);
        }
        else
        {
            Prompt.Print(string.Format("{0} : Unknown component name '{1}'", aeroFile, componentName), "ERROR");
        }
    }

    /// <summary>
    /// Visits every public field. A field with no entry, an unsupported type or an unparseable
    /// value gets null back and keeps its current value.
    /// </summary>
    public void SetFieldsOnComponent(Component comp)
    {
        Debug.LogFormat("Loading component {0}", comp.GetType().ToString());
        var fieldsOnObj = comp.GetType().GetFields();
        foreach (var f in fieldsOnObj)
        {
            var val = DeserializeField(comp, f);
            if (val != null)
            {
                Utils.SetPropertyValue(comp, f.Name, val);
            }
        }
    }

    /// <summary>
    /// Converts the stored string to the field's type: strings are returned as they are, bool and
    /// int use their Parse methods, and float and Vector3 parse with the invariant culture. A field
    /// type not handled here returns null. A parse failure is logged and also returns null.
    /// </summary>
    object DeserializeField(Component comp, FieldInfo f)
    {
        if (fields.ContainsKey(f.Name))
        {
            var valueStr = fields[f.Name];
            try
            {
                if (f.FieldType == typeof(string))
                {
                    return valueStr;
                }

                if (f.FieldType == typeof(bool))
                {
                    bool val = bool.Parse(valueStr);
                    return val;
                }

                if (f.FieldType == typeof(int))
                {
                    int val = int.Parse(valueStr);
                    return val;
                }

                if (f.FieldType == typeof(float))
                {
                    // Parsing uses the invariant culture, so "1.5" reads the same in every locale.
                    float val = float.Parse(valueStr, CultureInfo.InvariantCulture);
                    return val;
                }

                if (f.FieldType == typeof(double))
                {
                    float val = float.Parse(valueStr, CultureInfo.InvariantCulture);
                    return val;
                }

                if (f.FieldType == typeof(Vector3))
                {
                    // A Vector3 is read as comma-separated numbers such as "1.5,0,-2". Parts after
                    // the third are ignored. Fewer than three throw an index error, which the
                    // catch below logs.
                    string[] values = valueStr.Split(',');
                    var x = float.Parse(values[0], CultureInfo.InvariantCulture);
                    var y = float.Parse(values[1], CultureInfo.InvariantCulture);
                    var z = float.Parse(values[2], CultureInfo.InvariantCulture);
                    var val = new Vector3(x, y, z);
                    return val;
                }
            }
            catch (System.Exception)
            {
                Debug.LogErrorFormat("Failed to set field: {0} = {1}", f.Name, valueStr);
            }
        }

        return null;
    }

    /// <summary>
    /// Passes the whole GameObject to TinyJSON with pretty printing. What appears depends on how
    /// that library encodes Unity objects.
    /// </summary>
    public static string TestSerialize(GameObject obj)
    {
        return JSON.Dump(obj, EncodeOptions.PrettyPrint);
    }

    /// <summary>
    /// Builds a table keyed by the mapping names, holding only the mapped components the object
    /// actually has, and encodes it as pretty-printed JSON. An object with none of them gives an
    /// empty table.
    /// </summary>
    public static string SerializeComponents(GameObject obj)
    {
        //Go thru the prefab and find mapped components
        var h = new Hashtable();
        foreach (var pair in componentMapping)
        {
            var compName = pair.Key;
            var compType = pair.Value;
            // GetComponent by type returns only the first match, so a second component of the same
            // type is left out.
            var comp = obj.GetComponent(compType) as Component;
            if (comp != null)
            {
                h.Add(compName, comp);
            }
        }

        return JSON.Dump(h, EncodeOptions.PrettyPrint);
    }

    /// <summary>
    /// The static constructor runs before the class is first used, so componentMapping is ready
    /// before SerializeComponents reads it.
    /// </summary>
    static ComponentProxy()
    {
        componentMapping = new Dictionary<string, Type>()
        {
            {"Destroyable", typeof(Destroyable)},
            {"Airfoil", typeof(Airfoil)},
            {"Description", typeof(Description)},
            {"Weapon", typeof(Weapon)},
        };
    }
}

/// <summary>
/// Environment settings serialized through FullSerializer: a list of tree prefab names and a
/// coverage value, 0.5 by default.
/// </summary>
[System.Serializable]
[fsObject]
public class EnvironmentData
{
    public List<string> treePrefabs = new List<string>();
    public float treeCoverage = 0.5f;
}

/// <summary>
/// A flat record for one object in a hierarchy. id and parentID link records into a tree, and -1
/// means none.
/// </summary>
[System.Serializable]
public class GameObjectProxy
{
    public string name;
    /// <summary>
    /// position holds x, y, z; rotation holds local Euler angles in degrees; scale holds local
    /// scale. All are stored as doubles.
    /// </summary>
    public double[] position;
    public double[] rotation;
    public double[] scale;
    public string prefabName;
    public Dictionary<string, string> components = new Dictionary<string, string>();
    public int id = -1;
    public int parentID = -1;

    public GameObjectProxy()
    {

    }

    /// <summary>
    /// True for any parentID of 0 or more; the default -1 marks a root.
    /// </summary>
    public bool HasParent()
    {
        return parentID >= 0;
    }

    /// <summary>
    /// Only local values are captured, so the pose is relative to the parent. id and parentID stay
    /// at -1 in this method.
    /// </summary>
    public static GameObjectProxy FromTransform(Transform input)
    {
        var proxy = new GameObjectProxy();
        proxy.name = input.name;

        var pos = input.localPosition;
        var rot = input.localRotation.eulerAngles;
        var scl = input.localScale;

        proxy.position = new double[] { pos.x, pos.y, pos.z };
        proxy.rotation = new double[] { rot.x, rot.y, rot.z };
        proxy.scale = new double[] { scl.x, scl.y, scl.z };

        // If the transform has a PrefabSpawner, its prefab's name is stored; Deserialize loads the
        // prefab again by that name.
        var spawner = input.GetComponent<PrefabSpawner>();
        if (spawner != null)
        {
            proxy.prefabName = spawner.prefab.name;
        }

        var comps = input.GetComponents<Component>();
        var comList = new List<Component>();
        foreach (var c in comps)
        {
            // Only MonoBehaviour scripts are stored. Built-in components such as the Transform,
            // colliders and renderers are skipped.
            if (!(c is MonoBehaviour))
            {
                continue;
            }
            var json = JsonUtility.ToJson(c);
            // The key is the component's full type name, which Deserialize looks up as a type.
            proxy.components[c.GetType().FullName] = json;
        }
        return proxy;
    }

    static readonly fsSerializer _serializer = new fsSerializer();


    /// <summary>
    /// Builds a new object from the name, the prefab and the component type names. Its transform
    /// keeps default values in this method.
    /// </summary>
    public GameObject Deserialize(string modPackRoot)
    {
        GameObject go = new GameObject();
        go.name = this.name;

        if (!string.IsNullOrEmpty(this.prefabName))
        {
            var spawner = go.AddComponent<PrefabSpawner>();
            // Looks for the prefab under ModPrefabs through GameResources first, then asks
            // ModLoader by name. If both miss, the spawner's prefab stays null.
            GameObject prefab = GameResources.Load("ModPrefabs/" + prefabName, ".prefab") as GameObject;
            if (prefab == null)
            {
                prefab = ModLoader.GetPrefab(prefabName);
            }
            spawner.prefab = prefab;
        }

        // Adds one component for each stored type name that resolves in the Airfoil assembly.
        // Names that do not resolve are skipped without a message.
        foreach (var compName in this.components.Keys)
        {
            var json = this.components[compName];
            var asm = Assembly.GetAssembly(typeof(Airfoil));
            var compType = asm.GetType(compName, false);
            if (compType != null)
            {
                var comp = go.AddComponent(compType);
            }
        }

        return go;
    }
}

/// <summary>
/// Pairs a mesh name with a material name.
/// </summary>
public class MeshProxy
{
    public string meshName;
    public string materialName;
}

public class MeshLoader
{
    /// <summary>
    /// Tags written as an int before each block of the binary stream. Their values come from
    /// declaration order, so inserting or reordering members changes how existing files are read.
    /// </summary>
    public enum EntryType
    {
        ChildTransformStart, ChildTransformEnd, Animation,
        MeshCollider, SphereCollider, CapsuleCollider, BoxCollider,
        MeshFilter, MeshRenderer, SkinnedMeshRenderer, Materials, Material, Textures,
        MeshStart, MeshVerts, MeshUV, MeshUV2, MeshNormals, MeshTangents, MeshTriangles, MeshBoneWeights, MeshBindPoses, MeshEnd, Light, TagAndLayer,
        MeshCollider2, SphereCollider2, CapsuleCollider2, BoxCollider2, WheelCollider, Camera, ParticleEmitter
    }

    public MeshLoader() { }

    /// <summary>
    /// Writes the MeshStart tag, the vertex count and the submesh count, then the positions. Each
    /// optional channel follows only if its array has exactly one entry per vertex. Bind poses come
    /// next with their own count, then one MeshTriangles block per submesh, then MeshEnd.
    /// BinaryWriter stores numbers little-endian.
    /// </summary>
    static void WriteMesh(BinaryWriter bw, Mesh mesh)
    {
        var vc = mesh.vertexCount;
        var vsc = mesh.subMeshCount;
        bw.Write((int)EntryType.MeshStart);
        bw.Write(vc);
        bw.Write(vsc);
        {
            var verts = mesh.vertices;
            bw.Write((int)EntryType.MeshVerts);
            foreach (var v in verts)
            {
                bw.Write(v.x);
                bw.Write(v.y);
                bw.Write(v.z);
            }
        }
        {
            var uvs = mesh.uv;
            if (uvs != null && uvs.Length == vc)
            {
                bw.Write((int)EntryType.MeshUV);
                foreach (var v in uvs)
                {
                    bw.Write(v.x);
                    bw.Write(v.y);
                }
            }
        }
        {
            var uvs = mesh.uv2;
            if (uvs != null && uvs.Length == vc)
            {
                bw.Write((int)EntryType.MeshUV2);
                foreach (var v in uvs)
                {
                    bw.Write(v.x);
                    bw.Write(v.y);
                }
            }
        }
        {
            var nrms = mesh.normals;
            if (nrms != null && nrms.Length == vc)
            {
                bw.Write((int)EntryType.MeshNormals);
                foreach (var v in nrms)
                {
                    bw.Write(v.x);
                    bw.Write(v.y);
                    bw.Write(v.z);
                }
            }
        }
        {
            var tans = mesh.tangents;
            if (tans != null && tans.Length == vc)
            {
                bw.Write((int)EntryType.MeshTangents);
                foreach (var v in tans)
                {
                    bw.Write(v.x);
                    bw.Write(v.y);
                    bw.Write(v.z);
                    bw.Write(v.w);
                }
            }
        }
        {
            var boneWeights = mesh.boneWeights;
            if (boneWeights != null && boneWeights.Length == vc)
            {
                bw.Write((int)EntryType.MeshBoneWeights);
                foreach (var v in boneWeights)
                {
                    bw.Write(v.boneIndex0);
                    bw.Write(v.weight0);
                    bw.Write(v.boneIndex1);
                    bw.Write(v.weight1);
                    bw.Write(v.boneIndex2);
                    bw.Write(v.weight2);
                    bw.Write(v.boneIndex3);
                    bw.Write(v.weight3);
                }
            }
        }
        {
            var bindPoses = mesh.bindposes;
            // Bind poses carry their own count because their number follows the bones, not the
            // vertices.
            if (bindPoses != null && bindPoses.Length > 0)
            {
                bw.Write((int)EntryType.MeshBindPoses);
                bw.Write(bindPoses.Length);
                foreach (var v in bindPoses)
                {
                    // Each matrix is written as 16 floats, row by row from m00 to m33; ReadMesh
                    // reads them in the same order.
                    bw.Write(v.m00);
                    bw.Write(v.m01);
                    bw.Write(v.m02);
                    bw.Write(v.m03);
                    bw.Write(v.m10);
                    bw.Write(v.m11);
                    bw.Write(v.m12);
                    bw.Write(v.m13);
                    bw.Write(v.m20);
                    bw.Write(v.m21);
                    bw.Write(v.m22);
                    bw.Write(v.m23);
                    bw.Write(v.m30);
                    bw.Write(v.m31);
                    bw.Write(v.m32);
                    bw.Write(v.m33);
                }
            }
        }

        // Submesh blocks are written in index order, and ReadMesh places each block by the order
        // it arrives in.
        for (int s = 0; s < vsc; s++)
        {
            var tris = mesh.GetTriangles(s);
            bw.Write((int)EntryType.MeshTriangles);
            bw.Write(tris.Length);
            foreach (var v in tris)
            {
                bw.Write(v);
            }
        }

        bw.Write((int)EntryType.MeshEnd);
    }

    /// <summary>
    /// Reads the stream that WriteMesh produces. It checks the MeshStart tag, then reads tagged
    /// blocks until MeshEnd, sizing each per-vertex array from the stored vertex count. A wrong
    /// first tag logs an error and returns null. A stream that ends early makes BinaryReader throw.
    /// </summary>
    static Mesh ReadMesh(BinaryReader br)
    {
        var mesh = new Mesh();
        var entry = (EntryType)br.ReadInt32();
        if (entry != EntryType.MeshStart)
        {
            Debug.LogError("Mesh Error");
            return null;
        }

        int vc = br.ReadInt32();
        // The submesh count is read here to move past it; the mesh's own subMeshCount grows below
        // as triangle blocks arrive.
        int vsc = br.ReadInt32();
        int subMeshIndex = 0;

        while (true)
        {
            entry = (EntryType)br.ReadInt32();
            if (entry == EntryType.MeshEnd)
            {
                break;
            }

            switch (entry)
            {
                case EntryType.MeshVerts:
                    {
                        var arr = new Vector3[vc];
                        for (int i = 0; i < vc; i++)
                        {
                            arr[i] = new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
                        }
                        // Per-vertex channels and triangles are checked against the vertex count,
                        // and WriteMesh emits MeshVerts before any of them.
                        mesh.vertices = arr;
                        break;
                    }
                case EntryType.MeshUV:
                    {
                        var arr = new Vector2[vc];
                        for (int i = 0; i < vc; i++)
                        {
                            arr[i] = new Vector2(br.ReadSingle(), br.ReadSingle());
                        }
                        mesh.uv = arr;
                        break;
                    }
                case EntryType.MeshUV2:
                    {
                        var arr = new Vector2[vc];
                        for (int i = 0; i < vc; i++)
                        {
                            arr[i] = new Vector2(br.ReadSingle(), br.ReadSingle());
                        }
                        mesh.uv2 = arr;
                        break;
                    }
                case EntryType.MeshNormals:
                    {
                        var arr = new Vector3[vc];
                        for (int i = 0; i < vc; i++)
                        {
                            arr[i] = new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
                        }
                        mesh.normals = arr;
                        break;
                    }
                case EntryType.MeshTangents:
                    {
                        var arr = new Vector4[vc];
                        for (int i = 0; i < vc; i++)
                        {
                            arr[i] = new Vector4(br.ReadSingle(), br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
                        }
                        mesh.tangents = arr;
                        break;
                    }
                case EntryType.MeshTriangles:
                    {
                        int len = br.ReadInt32();
                        var arr = new int[len];
                        for (int i = 0; i < len; i++)
                        {
                            arr[i] = br.ReadInt32();
                        }
                        // subMeshCount grows only when the next index equals it, so blocks fill
                        // indices 0, 1, 2 in order. SetTriangles needs the index to be below
                        // subMeshCount.
                        if (mesh.subMeshCount == subMeshIndex) mesh.subMeshCount++;
                        mesh.SetTriangles(arr, subMeshIndex);
                        subMeshIndex++;
                        break;
                    }
                case EntryType.MeshBoneWeights:
                    {
                        var arr = new BoneWeight[vc];
                        for (int i = 0; i < vc; i++)
                        {
                            arr[i] = new BoneWeight();
                            arr[i].boneIndex0 = br.ReadInt32();
                            arr[i].weight0 = br.ReadSingle();
                            arr[i].boneIndex1 = br.ReadInt32();
                            arr[i].weight1 = br.ReadSingle();
                            arr[i].boneIndex2 = br.ReadInt32();
                            arr[i].weight2 = br.ReadSingle();
                            arr[i].boneIndex3 = br.ReadInt32();
                            arr[i].weight3 = br.ReadSingle();
                        }
                        mesh.boneWeights = arr;
                        break;
                    }
                case EntryType.MeshBindPoses:
                    {
                        int len = br.ReadInt32();
                        var arr = new Matrix4x4[len];
                        for (int i = 0; i < len; i++)
                        {
                            arr[i] = new Matrix4x4();
                            arr[i].m00 = br.ReadSingle();
                            arr[i].m01 = br.ReadSingle();
                            arr[i].m02 = br.ReadSingle();
                            arr[i].m03 = br.ReadSingle();
                            arr[i].m10 = br.ReadSingle();
                            arr[i].m11 = br.ReadSingle();
                            arr[i].m12 = br.ReadSingle();
                            arr[i].m13 = br.ReadSingle();
                            arr[i].m20 = br.ReadSingle();
                            arr[i].m21 = br.ReadSingle();
                            arr[i].m22 = br.ReadSingle();
                            arr[i].m23 = br.ReadSingle();
                            arr[i].m30 = br.ReadSingle();
                            arr[i].m31 = br.ReadSingle();
                            arr[i].m32 = br.ReadSingle();
                            arr[i].m33 = br.ReadSingle();
                        }
                        mesh.bindposes = arr;
                        break;
                    }
            }
        }

        // Bounds are not stored in the stream, so they are recomputed from the loaded vertices.
        mesh.RecalculateBounds();
        return mesh;
    }
}

/// <summary>
/// Save data for a moddable object: display text, template, engine audio and skin names, plus
/// component proxies keyed by name and transform proxies keyed by integer id.
/// </summary>
[System.Serializable]
[fsObject]
public class ModdingObject
{
    public string shortName = string.Empty;
    public string fullName = string.Empty;
    public string description = string.Empty;
    public string templateName = "Aeroplane_briridex";
    public string engineAudio = string.Empty;
    public string engineAudioHigh = string.Empty;
    public string skinName = string.Empty;

    public Dictionary<string, ComponentProxy> components = new Dictionary<string, ComponentProxy>();
    public Dictionary<int, TransformProxy> transforms = new Dictionary<int, TransformProxy>();

    /// <summary>
    /// Copies the short name, full name and description from a Description on t. If t has none, it
    /// logs an error and keeps the current values.
    /// </summary>
    public void SaveDescription(Transform t)
    {
        var d = t.GetComponent<Description>();
        if (d != null)
        {
            shortName = d.shortName;
            fullName = d.fullName;
            description = d.description;
        }
        else
        {
            Debug.LogError("Tried to save Description, but none found on object: " + t.name);
        }
    }
}
