// Stand-in for the engine's message dispatch (Unity is not available here): callbacks and
// SendMessage find the most-derived method by name, public or private; a parameterless receiver
// drops the argument; a method returning IEnumerator is started as a coroutine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string), MethodInfo[]> cache = new Dictionary<(Type, string), MethodInfo[]>();

        // The methods of that name on the most-derived class that declares any.
        internal static MethodInfo[] Find(Type type, string name)
        {
            lock (cache)
            {
                if (cache.TryGetValue((type, name), out var found))
                    return found;
                found = new MethodInfo[0];
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    var here = t.GetMethods(Flags).Where(m => m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1).ToArray();
                    if (here.Length > 0)
                    {
                        found = here;
                        break;
                    }
                }
                cache[(type, name)] = found;
                return found;
            }
        }

        static MethodInfo Choose(MethodInfo[] methods, object value, bool hasValue)
        {
            if (hasValue)
            {
                foreach (var m in methods)
                {
                    var ps = m.GetParameters();
                    if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value)))
                        return m;
                }
            }
            return methods.FirstOrDefault(m => m.GetParameters().Length == 0)
                ?? (hasValue ? null : methods.FirstOrDefault(m => m.GetParameters().Length == 1 && m.GetParameters()[0].HasDefaultValue));
        }

        // Calls the method if the object has one; returns whether it had. Exceptions are logged, as the engine does.
        internal static bool TryInvoke(object target, string name, object value, bool hasValue, out object result)
        {
            result = null;
            var m = Choose(Find(target.GetType(), name), value, hasValue);
            if (m == null)
                return false;
            object[] args = m.GetParameters().Length == 0 ? new object[0] : new[] { hasValue ? value : m.GetParameters()[0].DefaultValue };
            try
            {
                result = m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            if (result is IEnumerator routine && target is MonoBehaviour mb)
                result = mb.StartCoroutine(routine);
            return true;
        }

        internal static object Invoke(object target, string name, object value, bool hasValue)
        {
            TryInvoke(target, name, value, hasValue, out object result);
            return result;
        }

        internal static void Call(object target, string name) { TryInvoke(target, name, null, false, out _); }

        static bool SendTo(GameObject go, string name, object value, bool hasValue)
        {
            bool received = false;
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour && !c.destroyed && TryInvoke(c, name, value, hasValue, out _))
                    received = true;
            return received;
        }

        internal static void Send(GameObject go, string name, object value, bool hasValue, SendMessageOptions options)
        {
            if (!SendTo(go, name, value, hasValue) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + name + " has no receiver!");
        }

        internal static void Broadcast(GameObject go, string name, object value, bool hasValue, SendMessageOptions options)
        {
            bool received = false;
            foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>(false))
                if (!mb.destroyed && TryInvoke(mb, name, value, hasValue, out _))
                    received = true;
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + name + " has no receiver!");
        }
    }
}
