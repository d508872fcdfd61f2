using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Utils
{
    // One shared instance, so coroutines don't allocate a new one every frame.
    public static readonly WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();

    public static List<T> CopyList<T>(IEnumerable<T> source)
    {
        return new List<T>(source);
    }

    /// <summary>
    /// Roll angle in degrees, around the transform's forward axis, from its local up (or the given
    /// local axis) to the target. A target to the right gives a negative angle.
    /// </summary>
    public static float GetLocalAngleTowards(Transform transform, Vector3 target)
    {
        return GetLocalAngleTowards(transform, target, Vector3.up);
    }

    public static float GetLocalAngleTowards(Transform transform, Vector3 target, Vector3 up)
    {
        Vector3 local = transform.InverseTransformDirection(target - transform.position);
        float cross = up.x * local.y - up.y * local.x;
        float dot = up.x * local.x + up.y * local.y;
        return (float)Math.Atan2(cross, dot) * Mathf.Rad2Deg;
    }

    /// <summary>
    /// x is the angle between the transform's forward and the target (0 to 180); z is the roll
    /// angle towards it, as in GetLocalAngleTowards.
    /// </summary>
    public static Vector3 GetLocalAnglesTowards(Transform transform, Vector3 target)
    {
        float offAxis = Vector3.Angle(transform.forward, target - transform.position);
        return new Vector3(offAxis, 0f, GetLocalAngleTowards(transform, target));
    }

    public static bool PointInViewport(Camera cam, Vector3 worldPoint)
    {
        return Telemetry.PointInViewport(cam, worldPoint);
    }

    public static void SetLayerRecursively(GameObject obj, int layer)
    {
        SetLayer(obj.transform, layer);
    }

    // Sets the layer on the transform's object and everything under it.
    public static void SetLayer(Transform root, int layer)
    {
        root.gameObject.layer = layer;
        foreach (Transform child in root)
        {
            SetLayer(child, layer);
        }
    }

    /// <summary>
    /// Scales the transform evenly so its renderers' combined size is no larger than max on any
    /// axis and, where that allows, no smaller than min.
    /// </summary>
    public static void ScaleToBounds(Transform transform, Vector3 max, Vector3 min)
    {
        Vector3 size = GetCombinedBounds(transform.gameObject).size;
        float shrink = Mathf.Min(Ratio(max.x, size.x, float.PositiveInfinity),
            Mathf.Min(Ratio(max.y, size.y, float.PositiveInfinity), Ratio(max.z, size.z, float.PositiveInfinity)));
        float grow = Mathf.Max(Ratio(min.x, size.x, 0f), Mathf.Max(Ratio(min.y, size.y, 0f), Ratio(min.z, size.z, 0f)));

        transform.localScale *= Mathf.Min(Mathf.Max(1f, grow), shrink);
    }

    // An axis with no size sets no limit.
    static float Ratio(float limit, float size, float whenEmpty)
    {
        return size > 0f ? limit / size : whenEmpty;
    }

    // Bounds around every renderer on the object and its children.
    public static Bounds GetCombinedBounds(GameObject obj)
    {
        Bounds bounds = new Bounds(obj.transform.position, Vector3.zero);
        bool first = true;
        foreach (Renderer renderer in obj.GetComponentsInChildren<Renderer>())
        {
            if (first)
            {
                bounds = renderer.bounds;
                first = false;
            }
            else
            {
                bounds.Encapsulate(renderer.bounds.min);
                bounds.Encapsulate(renderer.bounds.max);
            }
        }
        return bounds;
    }

    // Depth-first search of every descendant by name.
    public static Transform FindInHierarchy(Transform root, string name)
    {
        foreach (Transform child in root)
        {
            if (child.name == name)
            {
                return child;
            }
            Transform found = FindInHierarchy(child, name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    /// <summary>
    /// Doubles the vertices with flipped normals and adds each triangle again in reverse winding,
    /// so the mesh shows from both sides.
    /// </summary>
    public static void AddBackfacesToMesh(Mesh mesh)
    {
        Vector3[] vertices = mesh.vertices;
        Vector3[] normals = mesh.normals;
        Vector2[] uv = mesh.uv;
        int count = vertices.Length;

        mesh.vertices = vertices.Concat(vertices).ToArray();
        mesh.normals = normals.Concat(normals.Select(n => -n)).ToArray();
        mesh.uv = uv.Concat(uv).ToArray();

        for (int s = 0; s < mesh.subMeshCount; s++)
        {
            int[] triangles = mesh.GetTriangles(s);
            int[] backfaces = new int[triangles.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                backfaces[i] = triangles[i] + count;
                backfaces[i + 1] = triangles[i + 2] + count;
                backfaces[i + 2] = triangles[i + 1] + count;
            }
            mesh.SetTriangles(triangles.Concat(backfaces).ToArray(), s);
        }
    }

    // Points every vertex at one spot of the palette texture.
    public static void SetUVs(Mesh mesh, Vector2 offset)
    {
        mesh.uv = Enumerable.Repeat(offset, mesh.vertexCount).ToArray();
    }

    public static Texture2D DrawGridOnTexture(float[,] grid)
    {
        return WorldGenerator.DrawGridOnTexture(grid);
    }

    // Null when the file is missing or isn't an image.
    public static Texture2D LoadTextureFromFile(string fullPath)
    {
        if (!File.Exists(fullPath))
        {
            return null;
        }

        Texture2D texture = new Texture2D(2, 2);
        if (!texture.LoadImage(File.ReadAllBytes(fullPath)))
        {
            return null;
        }
        return texture;
    }

    public static string LoadTextFile(string fullPath)
    {
        return SerializedData.BaseData.LoadTextFile(fullPath);
    }

    // Copies the files of sourceDir into destDir (created when missing); existing files are not
    // overwritten, the copy throws instead.
    public static void DirectoryCopy(string sourceDir, string destDir, bool copySubDirs)
    {
        DirectoryInfo dir = new DirectoryInfo(sourceDir);
        Directory.CreateDirectory(destDir);

        foreach (FileInfo file in dir.GetFiles())
        {
            file.CopyTo(Path.Combine(destDir, file.Name), false);
        }

        if (copySubDirs)
        {
            foreach (DirectoryInfo subDir in dir.GetDirectories())
            {
                DirectoryCopy(subDir.FullName, Path.Combine(destDir, subDir.Name), true);
            }
        }
    }

    // Frees what the last scene left behind before the next one loads.
    public static void Cleanup()
    {
        Resources.UnloadUnusedAssets();
        GC.Collect();
    }

    // "RRGGBB" or "RRGGBBAA", with or without a leading '#'.
    public static Color HexToColor(string hex)
    {
        hex = hex.TrimStart('#');
        byte r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
        byte g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
        byte a = hex.Length >= 8 ? byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber) : (byte)255;
        return new Color32(r, g, b, a);
    }

    public static Color FromHTMLColor(string htmlColor)
    {
        return HexToColor(htmlColor);
    }

    // "#RRGGBBAA", which FromHTMLColor reads back.
    public static string ToHTMLColor(Color color)
    {
        Color32 c = color;
        return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", c.r, c.g, c.b, c.a);
    }

    // Reads a public field (or property) by name.
    public static object GetPropertyValue(object obj, string name)
    {
        FieldInfo field = obj.GetType().GetField(name);
        if (field != null)
        {
            return field.GetValue(obj);
        }
        return obj.GetType().GetProperty(name).GetValue(obj, null);
    }

    // Sets a public field (or property) by name, converting the value to its type.
    public static void SetPropertyValue(object obj, string name, object value)
    {
        FieldInfo field = obj.GetType().GetField(name);
        if (field != null)
        {
            field.SetValue(obj, ConvertValue(value, field.FieldType));
            return;
        }
        PropertyInfo property = obj.GetType().GetProperty(name);
        property.SetValue(obj, ConvertValue(value, property.PropertyType), null);
    }

    /// <summary>
    /// Copies every public field and settable property of dst that src also has by name. src is
    /// an object (a placeholder component) or a Dictionary&lt;string, object&gt; of values by name.
    /// </summary>
    public static void CopySharedFields(object src, object dst)
    {
        IDictionary<string, object> values = src as IDictionary<string, object>;
        Type srcType = src.GetType();

        foreach (MemberInfo member in dst.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance))
        {
            FieldInfo dstField = member as FieldInfo;
            PropertyInfo dstProperty = member as PropertyInfo;
            if (dstField == null && (dstProperty == null || !dstProperty.CanWrite || dstProperty.GetIndexParameters().Length > 0))
            {
                continue;
            }

            object value;
            if (values != null)
            {
                if (!values.TryGetValue(member.Name, out value))
                {
                    continue;
                }
            }
            else
            {
                FieldInfo srcField = srcType.GetField(member.Name);
                PropertyInfo srcProperty = srcField == null ? srcType.GetProperty(member.Name) : null;
                if (srcField != null)
                {
                    value = srcField.GetValue(src);
                }
                else if (srcProperty != null && srcProperty.CanRead && srcProperty.GetIndexParameters().Length == 0)
                {
                    value = srcProperty.GetValue(src, null);
                }
                else
                {
                    continue;
                }
            }

            if (dstField != null)
            {
                dstField.SetValue(dst, ConvertValue(value, dstField.FieldType));
            }
            else
            {
                dstProperty.SetValue(dst, ConvertValue(value, dstProperty.PropertyType), null);
            }
        }
    }

    /// <summary>
    /// Lists are rebuilt element by element, so List&lt;CustomAeroData&gt; becomes List&lt;AeroData&gt;
    /// through AeroData's implicit operator; other values go through an implicit operator or
    /// Convert.ChangeType.
    /// </summary>
    static object ConvertValue(object value, Type type)
    {
        if (value == null || type.IsInstanceOfType(value))
        {
            return value;
        }

        IList list = value as IList;
        if (list != null && type.IsGenericType && typeof(IList).IsAssignableFrom(type))
        {
            Type elementType = type.GetGenericArguments()[0];
            IList result = (IList)Activator.CreateInstance(type);
            foreach (object item in list)
            {
                result.Add(ConvertValue(item, elementType));
            }
            return result;
        }

        MethodInfo implicitOperator = type.GetMethods(BindingFlags.Public | BindingFlags.Static)
            .Concat(value.GetType().GetMethods(BindingFlags.Public | BindingFlags.Static))
            .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == type
                && m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
        if (implicitOperator != null)
        {
            return implicitOperator.Invoke(null, new object[] { value });
        }

        if (type.IsEnum)
        {
            return Enum.Parse(type, value.ToString());
        }
        return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }
}
