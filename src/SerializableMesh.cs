/*
 * Converts a Unity Mesh into flat arrays that JsonUtility can write, and back. Save tags the JSON
 * with the source file's last write time in ticks. Load rebuilds the mesh only when that stamp
 * matches the given time. It returns null when the file is missing, unreadable or stale, so a
 * changed source causes the cached file to be ignored.
 */
#pragma warning disable 618
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;

/// http://answers.unity3d.com/questions/1039451/how-can-i-save-meshes-at-runtime.html
[System.Serializable]
class SerializableMesh {
    [SerializeField]
    public float[] vertices;
    [SerializeField]
    public int[] triangles;
    [SerializeField]
    public float[] uv;
    [SerializeField]
    public float[] uv2;
    [SerializeField]
    public float[] normals;
    [SerializeField]
    public Color[] colors;

    /// <summary>
    /// Stored as DateTime ticks, so the check in Load is an exact integer match.
    /// </summary>
    [SerializeField]
    public long sourceFileLastWriteTime;


    public SerializableMesh (Mesh m) {
        var vertices = new List<Vector3> ();
        var uv = new List<Vector3> ();
        var uv2 = new List<Vector3> ();
        var normals = new List<Vector3> ();
        var colors = new List<Color>();
        m.GetVertices (vertices);
        m.GetUVs (0, uv);
        m.GetUVs (1, uv2);
        m.GetNormals (normals);
        m.GetColors (colors);

        // Packs each vertex as three consecutive floats, so vertex 2 occupies indexes 6, 7 and 8.
        this.vertices = new float[m.vertexCount * 3];
        for (int i = 0; i < m.vertexCount; i++) {
            this.vertices [i * 3] = vertices [i].x;
            this.vertices [i * 3 + 1] = vertices [i].y;
            this.vertices [i * 3 + 2] = vertices [i].z;
        }

        // Only the triangles of submesh 0 are kept, so other submeshes are lost on the round trip.
        this.triangles = m.GetTriangles (0);
        // UV channels are read as Vector3, but only x and y are stored, two floats per entry.
        this.uv = new float[uv.Count * 2];
        for (int i = 0; i < uv.Count; i++) {
            this.uv [i * 2] = uv [i].x;
            this.uv [i * 2 + 1] = uv [i].y;
        }

        this.uv2 = new float[uv2.Count * 2];
        for (int i = 0; i < uv2.Count; i++) {
            this.uv2 [i * 2] = uv2 [i].x;
            this.uv2 [i * 2 + 1] = uv2 [i].y;
        }

        this.normals = new float[normals.Count * 3];

        for (int i = 0; i < normals.Count; i++) {
            this.normals [i * 3] = normals [i].x;
            this.normals [i * 3 + 1] = normals [i].y;
            this.normals [i * 3 + 2] = normals [i].z;
        }

        // Colors are copied one by one; a mesh without colors gives an empty array.
        this.colors = new Color[colors.Count];
        for (int i = 0; i < colors.Count; i++)
        {
            this.colors[i] = colors[i];
        }
    }


    public Mesh GetMesh () {
        var m = new Mesh ();

        var vertices = new List<Vector3> (this.vertices.Length * 3);
        // The vertex count is recovered as length / 3, so any trailing floats beyond a multiple of
        // 3 are dropped.
        for (int i = 0; i < this.vertices.Length / 3; i++) {
            vertices.Add (new Vector3 (this.vertices [i * 3], this.vertices [i * 3 + 1], this.vertices [i * 3 + 2]));
        }

        m.SetVertices (vertices);

        // Triangles are set after the vertices because Unity checks triangle indexes against the
        // current vertex count.
        m.triangles = this.triangles;

        var uv = new List<Vector2> (this.uv.Length);
        for (int i = 0; i < this.uv.Length / 2; i++) {
            uv.Add (new Vector2 (this.uv [i * 2], this.uv [i * 2 + 1]));
        }

        m.SetUVs (0, uv);

        var uv2 = new List<Vector2> (this.uv2.Length * 2);
        for (int i = 0; i < this.uv2.Length / 2; i++) {
            uv2.Add (new Vector2 (this.uv2 [i * 2], this.uv2 [i * 2 + 1]));
        }
        m.SetUVs (1, uv2);

        var normals = new List<Vector3> (this.normals.Length * 3);

        for (int i = 0; i < this.normals.Length / 3; i++) {
            normals.Add (new Vector3 (this.normals [i * 3], this.normals [i * 3 + 1], this.normals [i * 3 + 2]));
        }
        m.SetNormals (normals);
        m.colors = this.colors;

        return m;
    }

    public static void Save (string path, Mesh myMesh, DateTime sourceFileLastWriteTime) {
        var serializableMesh = new SerializableMesh (myMesh);
        serializableMesh.sourceFileLastWriteTime = sourceFileLastWriteTime.Ticks;

        File.WriteAllText (path, JsonUtility.ToJson (serializableMesh));
    }

    public static Mesh Load (string path, DateTime sourceFileLastWriteTime) {
        if (!File.Exists (path)) {
            Debug.LogError ("File does not exist: " + path);
            return null;
        }

        Mesh mesh = null;

        try {
            SerializableMesh smesh = JsonUtility.FromJson<SerializableMesh> (File.ReadAllText (path));

            // A stamp mismatch logs and returns null, the same result as a parse error.
            if (smesh.sourceFileLastWriteTime == sourceFileLastWriteTime.Ticks) {
                mesh = smesh.GetMesh ();
            } else {
                Debug.Log ("Source mesh last write times don't match, ignoring " + path);
            }
        } catch (Exception e) {
            Debug.LogError ("Error when loading SerializableMesh: " + e.Message);
        }

        return mesh;

    }

}
