// Stand-in for UnityEngine.Mesh (Unity is not available here): holds its arrays and sub-meshes;
// nothing is drawn.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct CombineInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
    }

    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        List<int[]> subMeshes = new List<int[]> { new int[0] };

        /// <summary>
        /// Always true in this stub. In Unity it is false for a mesh imported without read/write
        /// access.
        /// </summary>
        public bool isReadable { get { return true; } }
        public int vertexCount { get { return verts.Length; } }
        public Vector3[] vertices { get { return (Vector3[])verts.Clone(); } set { verts = (Vector3[])value.Clone(); } }
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
        public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
        public Bounds bounds { get; set; }

        public int[] triangles
        {
            get { return subMeshes.SelectMany(s => s).ToArray(); }
            set { subMeshes = new List<int[]> { (int[])value.Clone() }; }
        }

        public int subMeshCount
        {
            get { return subMeshes.Count; }
            set
            {
                while (subMeshes.Count < value)
                    subMeshes.Add(new int[0]);
                if (subMeshes.Count > value)
                    subMeshes.RemoveRange(value, subMeshes.Count - value);
            }
        }

        public int[] GetTriangles(int submesh) { return (int[])subMeshes[submesh].Clone(); }
        public void SetTriangles(int[] triangles, int submesh) { subMeshes[submesh] = (int[])triangles.Clone(); }
        public void SetTriangles(List<int> triangles, int submesh) { SetTriangles(triangles.ToArray(), submesh); }
        public void GetVertices(List<Vector3> list) { list.Clear(); list.AddRange(verts); }
        public void SetVertices(List<Vector3> list) { vertices = list.ToArray(); }
        public void GetNormals(List<Vector3> list) { list.Clear(); list.AddRange(normals); }
        public void SetNormals(List<Vector3> list) { normals = list.ToArray(); }
        public void GetColors(List<Color> list) { list.Clear(); list.AddRange(colors); }
        /// <summary>
        /// Every channel other than 0 reads uv2 in this stub. In Unity channel 1 is uv2, and
        /// channels 2 and up are uv3 onward.
        /// </summary>
        public void GetUVs(int channel, List<Vector2> list) { list.Clear(); list.AddRange(channel == 0 ? uv : uv2); }
        public void GetUVs(int channel, List<Vector3> list) { list.Clear(); list.AddRange((channel == 0 ? uv : uv2).Select(v => (Vector3)v)); }
        /// <summary>
        /// Here too, any channel other than 0 writes uv2 rather than the matching higher UV set.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> list) { if (channel == 0) uv = list.ToArray(); else uv2 = list.ToArray(); }
        public void MarkDynamic() { }
        public void Clear() { verts = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; uv2 = new Vector2[0]; colors = new Color[0]; subMeshes = new List<int[]> { new int[0] }; }

        public void RecalculateBounds()
        {
            if (verts.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            var b = new Bounds(verts[0], Vector3.zero);
            foreach (var v in verts)
                b.Encapsulate(v);
            bounds = b;
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            var tris = triangles;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 face = Vector3.Cross(verts[tris[i + 1]] - verts[tris[i]], verts[tris[i + 2]] - verts[tris[i]]);
                n[tris[i]] += face;
                n[tris[i + 1]] += face;
                n[tris[i + 2]] += face;
            }
            normals = n.Select(v => v.normalized).ToArray();
        }

        // Appends each part's vertices and triangles (transforms are taken as identity).
        public void CombineMeshes(CombineInstance[] combine)
        {
            var v = new List<Vector3>();
            var t = new List<int>();
            foreach (var c in combine)
            {
                if (c.mesh == null)
                    continue;
                int offset = v.Count;
                v.AddRange(c.mesh.verts);
                t.AddRange(c.mesh.GetTriangles(c.subMeshIndex).Select(i => i + offset));
            }
            verts = v.ToArray();
            subMeshes = new List<int[]> { t.ToArray() };
            RecalculateBounds();
        }
    }
}
