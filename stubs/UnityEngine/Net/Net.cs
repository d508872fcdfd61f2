// Stand-in for the engine's web access, asset bundles and small helpers (Unity is not available
// here). WWW and UnityWebRequest really fetch over HTTP(S) or read file:// URLs; asset bundles
// cannot be read here and always fail to load; JsonUtility writes and reads public fields.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    internal static class Fetch
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        // A file URL is "file://" followed by the path as written, so "file:///" + "/home/x"
        // reads /home/x as the engine does.
        internal static string FilePath(string url) { return url.Substring("file://".Length); }

        internal static Task<byte[]> Get(string url)
        {
            if (url.StartsWith("file://"))
                return Task.Run(() => File.ReadAllBytes(FilePath(url)));
            return client.GetByteArrayAsync(url);
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly Task<byte[]> task;

        public WWW(string url)
        {
            this.url = url;
            task = Fetch.Get(url);
        }

        public string url { get; private set; }
        public bool isDone { get { return task.IsCompleted; } }
        public override bool keepWaiting { get { return !isDone; } }
        public string error { get { return task.IsFaulted ? task.Exception.InnerException.Message : null; } }
        public byte[] bytes { get { return task.IsCompleted && !task.IsFaulted ? task.Result : new byte[0]; } }
        public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
        public AssetBundle assetBundle { get { return AssetBundle.LoadFromMemory(bytes); } }
        public void Dispose() { }
    }

    // Asset bundles are a binary format of the engine that cannot be read here.
    public class AssetBundle : Object
    {
        public static AssetBundle LoadFromFile(string path) { Debug.LogError("Unable to read asset bundle " + path + " (not readable here)"); return null; }
        public static AssetBundle LoadFromMemory(byte[] binary) { Debug.LogError("Unable to read asset bundle from memory (not readable here)"); return null; }
        public string[] GetAllAssetNames() { return new string[0]; }
        public Object LoadAsset(string name) { return null; }
        public T LoadAsset<T>(string name) where T : Object { return null; }
        public void Unload(bool unloadAllLoadedObjects) { }
    }

    public static class Caching
    {
        /// <summary>
        /// Reports success without clearing anything, since nothing is cached here.
        /// </summary>
        public static bool ClearCache() { return true; }
    }

    public static class JsonUtility
    {
        static readonly Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings { ContractResolver = new FieldsOnly() };

        class FieldsOnly : Newtonsoft.Json.Serialization.DefaultContractResolver
        {
            protected override System.Collections.Generic.List<System.Reflection.MemberInfo> GetSerializableMembers(Type objectType)
            {
                // Only public instance fields are written, so private fields marked
                // SerializeField, which Unity's JsonUtility includes, are skipped.
                return new System.Collections.Generic.List<System.Reflection.MemberInfo>(Array.FindAll(objectType.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public), f => !f.IsNotSerialized));
            }
        }

        public static string ToJson(object obj) { return Newtonsoft.Json.JsonConvert.SerializeObject(obj, settings); }
        public static string ToJson(object obj, bool prettyPrint) { return Newtonsoft.Json.JsonConvert.SerializeObject(obj, prettyPrint ? Newtonsoft.Json.Formatting.Indented : Newtonsoft.Json.Formatting.None, settings); }
        public static T FromJson<T>(string json) { return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json, settings); }
    }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        /// <summary>
        /// Draws nothing here, unlike Unity, which renders the label or box.
        /// </summary>
        public static void Label(Rect position, string text) { }
        public static void Box(Rect position, string text) { }
        // True in the frame the host clicks a button with that label.
        public static bool Button(Rect position, string text) { return Input.guiClicks.Contains(text); }
    }

    public class GUILayoutOption { }

    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static bool Button(string text, params GUILayoutOption[] options) { return Input.guiClicks.Contains(text); }
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
    }

    public class TerrainData : Object
    {
        float[,] heights = new float[33, 33];
        [Obsolete] public int heightmapWidth { get { return heights.GetLength(1); } }
        [Obsolete] public int heightmapHeight { get { return heights.GetLength(0); } }
        public Vector3 size { get; set; } = new Vector3(1000, 600, 1000);
        public void SetHeights(int xBase, int yBase, float[,] values) { for (int y = 0; y < values.GetLength(0); y++) for (int x = 0; x < values.GetLength(1); x++) heights[yBase + y, xBase + x] = values[y, x]; }
    }

    public class Terrain : Behaviour
    {
        public TerrainData terrainData { get; set; }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] data = new byte[0];
        public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }
    }

    public class DownloadHandlerAudioClip : DownloadHandler
    {
        internal AudioClip clip;
        public static AudioClip GetContent(UnityWebRequest www) { return (www.downloadHandler as DownloadHandlerAudioClip)?.clip; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        public UnityWebRequest(string url) { this.url = url; downloadHandler = new DownloadHandler(); }
        public string url { get; private set; }
        public DownloadHandler downloadHandler { get; set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isDone { get; private set; }

        public static UnityWebRequest Get(string url) { return new UnityWebRequest(url); }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            Fetch.Get(url).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    error = t.Exception.InnerException.Message;
                    // HttpClient.GetByteArrayAsync throws on a non-success HTTP status, so a 404
                    // lands here as a network error, while Unity reports it as an HTTP error
                    // instead.
                    isNetworkError = true;
                }
                else
                {
                    downloadHandler.data = t.Result;
                    // The clip gets only a name taken from the URL's file name and no decoded
                    // audio, unlike Unity, which decodes the downloaded data.
                    if (downloadHandler is DownloadHandlerAudioClip audio)
                        audio.clip = new AudioClip { name = System.IO.Path.GetFileNameWithoutExtension(url.StartsWith("file://") ? Fetch.FilePath(url) : new Uri(url).LocalPath) };
                }
                isDone = true;
                op.Complete();
            });
            return op;
        }

        public void Dispose() { }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) { return new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerAudioClip() }; }
    }
}

namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        /// <summary>
        /// Setting a destination is only stored and moves nothing, unlike Unity, where the agent
        /// paths there over the navmesh.
        /// </summary>
        public Vector3 destination { get; set; }
        public float speed { get; set; } = 3.5f;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
