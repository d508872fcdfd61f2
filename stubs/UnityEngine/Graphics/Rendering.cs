// Stand-in for the engine's rendering types (Unity is not available here): plain holders of what
// is set on them; nothing is drawn. Camera does its projection maths; Texture2D keeps real pixels
// and reads and writes PNG through BigGustave.
using System;
using System.Collections.Generic;
using System.IO;
using BigGustave;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Shader : Object
    {
        /// <summary>
        /// Always returns a new Shader carrying the given name, unlike Unity, which returns null
        /// when no shader of that name exists.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; name = source.name; foreach (var p in source.properties) properties[p.Key] = p.Value; }
        public Shader shader { get; set; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get; set; }
        public Vector2 mainTextureScale { get; set; } = Vector2.one;

        public void SetColor(string name, Color value) { properties[name] = value; }
        public Color GetColor(string name) { return properties.TryGetValue(name, out var v) && v is Color c ? c : Color.white; }
        public void SetFloat(string name, float value) { properties[name] = value; }
        public float GetFloat(string name) { return properties.TryGetValue(name, out var v) && v is float f ? f : 0f; }
        public void SetTexture(string name, Texture value) { properties[name] = value; }
        public Texture GetTexture(string name) { return properties.TryGetValue(name, out var v) ? v as Texture : null; }
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            this.format = format;
            pixels = new Color[width * height];
        }

        public TextureFormat format { get; private set; }
        /// <summary>
        /// Out-of-range coordinates are always clamped to the nearest edge pixel here, while Unity
        /// clamps or repeats them according to the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) { return pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color; }
        public Color[] GetPixels() { return (Color[])pixels.Clone(); }
        public void SetPixels(Color[] colors) { pixels = (Color[])colors.Clone(); }
        /// <summary>
        /// Does nothing in this stub. In Unity, Apply uploads pixel changes to the GPU, but here
        /// GetPixel already reads the changed array.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }

        public void Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        // PNG rows run top-down; texture rows bottom-up.
        public bool LoadImage(byte[] data)
        {
            Png png;
            try
            {
                // Only PNG data can be read here; Unity's LoadImage also accepts JPG.
                png = Png.Open(data);
            }
            catch (Exception)
            {
                return false;
            }
            Resize(png.Width, png.Height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    var p = png.GetPixel(x, height - 1 - y);
                    pixels[y * width + x] = new Color32(p.R, p.G, p.B, p.A);
                }
            return true;
        }

        public byte[] EncodeToPNG()
        {
            var builder = PngBuilder.Create(width, height, true);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[y * width + x];
                    builder.SetPixel(new Pixel(c.r, c.g, c.b, c.a, false), x, height - 1 - y);
                }
            using (var stream = new MemoryStream())
            {
                builder.Save(stream);
                return stream.ToArray();
            }
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, rect = rect }; }
    }

    public class Renderer : Component
    {
        Material[] materials_ = new Material[0];

        public bool enabled { get; set; } = true;
        /// <summary>
        /// True whenever the renderer is enabled and its object is active in the hierarchy, unlike
        /// Unity, which reports whether any camera currently sees the renderer.
        /// </summary>
        public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
        /// <summary>
        /// A fixed one-unit cube at the transform's position, whereas Unity gives the world-space
        /// box around the rendered geometry.
        /// </summary>
        public Bounds bounds { get { return new Bounds(transform.position, Vector3.one); } }
        public Material sharedMaterial { get { return materials_.Length > 0 ? materials_[0] : null; } set { materials_ = new[] { value }; } }
        public Material[] sharedMaterials { get { return (Material[])materials_.Clone(); } set { materials_ = (Material[])value.Clone(); } }

        // The instance-material properties give this renderer its own copies.
        public Material material
        {
            get
            {
                if (materials_.Length > 0 && materials_[0] != null && !instanced)
                {
                    materials_[0] = new Material(materials_[0]);
                    instanced = true;
                }
                return sharedMaterial;
            }
            set { sharedMaterial = value; instanced = true; }
        }

        public Material[] materials { get { return sharedMaterials; } set { sharedMaterials = value; } }
        bool instanced;
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh { get; set; } public Transform[] bones { get; set; } = new Transform[0]; }
    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        // Like the instance material, reading mesh gives this filter its own copy.
        public Mesh mesh
        {
            get
            {
                if (sharedMesh != null && !instanced)
                {
                    sharedMesh = Object.Instantiate(sharedMesh);
                    instanced = true;
                }
                return sharedMesh;
            }
            set { sharedMesh = value; instanced = true; }
        }

        [System.NonSerialized] bool instanced;
    }

    public class Camera : Behaviour
    {
        public static Camera main { get { var tagged = GameObject.FindGameObjectWithTag("MainCamera"); return tagged != null ? tagged.GetComponent<Camera>() : null; } }
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float orthographicSize { get; set; } = 5f;
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public float depth { get; set; }
        public float aspect { get { return Screen.width * rect.width / Mathf.Max(1f, Screen.height * rect.height); } }
        public int pixelWidth { get { return (int)(Screen.width * rect.width); } }
        public int pixelHeight { get { return (int)(Screen.height * rect.height); } }

        // Viewport: (0,0) bottom-left to (1,1) top-right; z is the distance along the view.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            // Always projects as a perspective camera from fieldOfView, and orthographicSize plays
            // no part, while Unity also handles orthographic cameras.
            Vector3 local = transform.InverseTransformPoint(position);
            float halfHeight = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float z = local.z;
            if (Mathf.Abs(z) < 1e-6f)
                z = 1e-6f;
            return new Vector3(0.5f + local.x / (z * halfHeight * aspect) * 0.5f, 0.5f + local.y / (z * halfHeight) * 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float halfHeight = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var local = new Vector3((v.x - 0.5f) * 2f * v.z * halfHeight * aspect, (v.y - 0.5f) * 2f * v.z * halfHeight, v.z);
            return transform.TransformPoint(local);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(rect.x * Screen.width + v.x * pixelWidth, rect.y * Screen.height + v.y * pixelHeight, v.z);
        }

    }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static Color ambientLight { get; set; }
        public static Material skybox { get; set; }
    }

    public class Font : Object { }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
        public Font font { get; set; }
        public int fontSize { get; set; }
        public float characterSize { get; set; } = 1f;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[2];
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public void SetPosition(int index, Vector3 position) { points[index] = position; }
        [Obsolete] public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
    }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public void Clear() { }
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
        /// <summary>
        /// Empty in this stub; Unity rebuilds the layout of all canvases here.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }


    public class CanvasGroup : Component
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
    }

    public class Display
    {
        // The main display is active; the others the host connects wait for Activate.
        public static Display[] displays { get; private set; } = { new Display() };
        public static Display main { get { return displays[0]; } }
        public bool active { get; private set; } = true;
        internal static void Connect(int count) { displays = new Display[count]; for (int i = 0; i < count; i++) displays[i] = new Display { active = i == 0 }; }
        public void Activate() { active = true; }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}
