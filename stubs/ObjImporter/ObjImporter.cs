// Stand-in for the OBJ importer plugin script (not available here): own Wavefront OBJ reader, only what the game calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public class ShinObjImporter
{
    // Above this many unique vertices the mesh cannot use 16-bit indices; the caller reports it.
    private const int MaxVertices = 65000;

    // Reads v, vt, vn and f (v, v/vt, v//vn, v/vt/vn, negative = relative to the end); polygons
    // are fan-triangulated, other statements are ignored. Coordinates and winding are kept as in
    // the file. Returns null when the file has no faces or too many vertices; throws on
    // malformed numbers or indices out of range.
    public Mesh ImportFile(string filePath)
    {
        List<Vector3> positions = new List<Vector3>();
        List<Vector2> texCoords = new List<Vector2>();
        List<Vector3> fileNormals = new List<Vector3>();
        Dictionary<(int, int, int), int> lookup = new Dictionary<(int, int, int), int>();
        List<Vector3> vertices = new List<Vector3>();
        List<Vector2> uvs = new List<Vector2>();
        List<Vector3> normals = new List<Vector3>();
        List<int> triangles = new List<int>();
        bool allNormals = true;
        bool anyUv = false;
        List<int> face = new List<int>();

        foreach (string rawLine in File.ReadLines(filePath))
        {
            string line = rawLine;
            int comment = line.IndexOf('#');
            if (comment >= 0)
            {
                line = line.Substring(0, comment);
            }
            string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                continue;
            }
            switch (parts[0])
            {
                case "v":
                    positions.Add(new Vector3(Num(parts, 1), Num(parts, 2), Num(parts, 3)));
                    break;
                case "vt":
                    texCoords.Add(new Vector2(Num(parts, 1), parts.Length > 2 ? Num(parts, 2) : 0f));
                    break;
                case "vn":
                    fileNormals.Add(new Vector3(Num(parts, 1), Num(parts, 2), Num(parts, 3)));
                    break;
                case "f":
                    face.Clear();
                    for (int i = 1; i < parts.Length; i++)
                    {
                        string[] refs = parts[i].Split('/');
                        int v = Index(refs, 0, positions.Count);
                        int vt = Index(refs, 1, texCoords.Count);
                        int vn = Index(refs, 2, fileNormals.Count);
                        if (v < 0)
                        {
                            throw new FormatException("Face without a vertex index: " + parts[i]);
                        }
                        var key = (v, vt, vn);
                        if (!lookup.TryGetValue(key, out int index))
                        {
                            index = vertices.Count;
                            lookup.Add(key, index);
                            vertices.Add(positions[v]);
                            uvs.Add(vt >= 0 ? texCoords[vt] : new Vector2(0f, 0f));
                            normals.Add(vn >= 0 ? fileNormals[vn] : new Vector3(0f, 0f, 0f));
                            anyUv |= vt >= 0;
                            allNormals &= vn >= 0;
                        }
                        face.Add(index);
                    }
                    for (int i = 2; i < face.Count; i++)
                    {
                        triangles.Add(face[0]);
                        triangles.Add(face[i - 1]);
                        triangles.Add(face[i]);
                    }
                    break;
            }
        }

        if (triangles.Count == 0 || vertices.Count > MaxVertices)
        {
            return null;
        }
        Mesh mesh = new Mesh();
        mesh.name = Path.GetFileNameWithoutExtension(filePath);
        mesh.vertices = vertices.ToArray();
        if (anyUv)
        {
            mesh.uv = uvs.ToArray();
        }
        if (allNormals)
        {
            mesh.normals = normals.ToArray();
        }
        mesh.triangles = triangles.ToArray();
        if (!allNormals)
        {
            mesh.RecalculateNormals();
        }
        mesh.RecalculateBounds();
        return mesh;
    }

    private static float Num(string[] parts, int i)
    {
        if (i >= parts.Length)
        {
            throw new FormatException("Missing number in: " + string.Join(" ", parts));
        }
        return float.Parse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    // Zero-based index into a list of count items, or -1 when the slot is absent or empty.
    private static int Index(string[] refs, int slot, int count)
    {
        if (slot >= refs.Length || refs[slot].Length == 0)
        {
            return -1;
        }
        int n = int.Parse(refs[slot], NumberStyles.Integer, CultureInfo.InvariantCulture);
        int index = n < 0 ? count + n : n - 1;
        if (n == 0 || index < 0 || index >= count)
        {
            throw new FormatException("Index out of range: " + n);
        }
        return index;
    }
}
