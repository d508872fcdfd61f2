// Stand-in for the engine's Resources and TextAsset (Unity is not available here): the host
// registers the assets a job needs; a missing one loads as null.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly string content;

        public TextAsset() : this("") { }
        public TextAsset(string text) { content = text ?? ""; }

        public string text { get { return content; } }
        /// <summary>
        /// Gives the UTF-8 encoding of the text, whereas Unity returns the asset's raw file bytes.
        /// </summary>
        public byte[] bytes { get { return Encoding.UTF8.GetBytes(content); } }
        public override string ToString() { return content; }
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();

        public static Object Load(string path) { return registered.TryGetValue(path, out var o) && o ? o : null; }
        public static T Load<T>(string path) where T : Object { return Load(path) as T; }
        public static Object Load(string path, Type type) { var o = Load(path); return type.IsInstanceOfType(o) ? o : null; }

        public static Object[] LoadAll(string path)
        {
            string prefix = path.TrimEnd('/') + "/";
            return registered.Where(p => p.Key.StartsWith(prefix) && p.Value).Select(p => p.Value).ToArray();
        }

        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path).OfType<T>().ToArray(); }
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
    }
}
