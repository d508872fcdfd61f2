// Stand-in for the engine's Instantiate (Unity is not available here): clones the whole hierarchy,
// copies the components' serialized fields as the engine would (public or [SerializeField], not
// [NonSerialized], of serializable types), points references inside the clone at the cloned
// objects, then wakes the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly engine = typeof(Object).Assembly;

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null) || original.destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneTree(source, null, map);
            foreach (var pair in map)
                if (pair.Key is Component && !(pair.Key is Transform))
                    CopyFields(pair.Key, pair.Value, map);

            Transform t = clone.transform;
            if (parent != null)
            {
                t.parentTransform = parent;
                parent.children.Add(t);
                if (worldPositionStays)
                {
                    t.position = source.transform.position;
                    t.rotation = source.transform.rotation;
                }
            }
            if (position.HasValue)
                t.position = position.Value;
            if (rotation.HasValue)
                t.rotation = rotation.Value;
            clone.name = source.name + "(Clone)";
            if (clone.activeInHierarchy)
                Runtime.Activated(clone);
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, source.transform is RectTransform);
            if (!source.activeSelf)
                go.SetActive(false);
            go.tag = source.tag;
            go.layer = source.layer;
            go.isStatic = source.isStatic;
            Transform t = go.transform;
            CopyFields(source.transform, t, map);
            t.localPosition = source.transform.localPosition;
            t.localRotation = source.transform.localRotation;
            t.localScale = source.transform.localScale;
            if (parent != null)
            {
                t.parentTransform = parent;
                parent.children.Add(t);
            }
            map[source] = go;
            map[source.transform] = t;
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed)
                    continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.owner = go;
                go.components.Add(copy);
                if (copy is MonoBehaviour mb)
                {
                    mb.enabled = ((MonoBehaviour)c).enabled;
                    Runtime.behaviours.Add(mb);
                }
                else if (copy is Behaviour b)
                    b.enabled = ((Behaviour)c).enabled;
                map[c] = copy;
            }
            foreach (var child in source.transform.children.ToArray())
                CloneTree(child.gameObject, t, map);
            return go;
        }

        static bool Serialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType))
                return false;
            if (f.DeclaringType.Assembly == engine)
                return true;
            return (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsDefined(typeof(CompilerGeneratedAttribute), false) && SerializableType(f.FieldType);
        }

        static bool SerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
                return true;
            if (t.IsArray)
                return t.GetArrayRank() == 1 && SerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return SerializableType(t.GetGenericArguments()[0]);
            if (t.Namespace != null && t.Namespace.StartsWith("UnityEngine") && t.Assembly == engine)
                return true;
            return t.IsSerializable && !t.IsAbstract && !t.IsInterface && !typeof(IDictionary).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t);
        }

        // An object loaded from a scene or asset never holds null in a serialized string, array,
        // list or serializable class field; components the host creates get the same.
        internal static void FillSerialized(object target, int depth = 0)
        {
            for (Type type = target.GetType(); type != null && type.Assembly != engine; type = type.BaseType)
                foreach (var f in type.GetFields(Flags))
                {
                    if (!Serialized(f) || f.GetValue(target) != null || typeof(Object).IsAssignableFrom(f.FieldType))
                        continue;
                    Type t = f.FieldType;
                    object value = null;
                    try
                    {
                        if (t == typeof(string))
                            value = "";
                        else if (t.IsArray)
                            value = Array.CreateInstance(t.GetElementType(), 0);
                        else if (t == typeof(AnimationCurve))
                            value = new AnimationCurve();
                        else if (!t.IsValueType && depth < 7 && t.GetConstructor(Type.EmptyTypes) != null)
                        {
                            value = Activator.CreateInstance(t);
                            if (!(value is IList))
                                FillSerialized(value, depth + 1);
                        }
                    }
                    catch (Exception)
                    {
                        value = null;
                    }
                    if (value != null)
                        f.SetValue(target, value);
                }
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
        {
            for (Type type = from.GetType(); type != null && type != typeof(object) && type != typeof(Object); type = type.BaseType)
            {
                if (type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour) || type == typeof(Transform))
                    continue;
                foreach (var f in type.GetFields(Flags))
                    if (Serialized(f))
                        f.SetValue(to, Copy(f.GetValue(from), map, depth + 1));
            }
        }

        static object Copy(object value, Dictionary<Object, Object> map, int depth)
        {
            // A null field stays null in the clone here; for a null serialized string, array, list
            // or serializable class field, Unity's serializer gives an empty one or a fresh object
            // instead.
            if (value == null || depth > 10)
                return value;
            if (value is Object obj)
                return map.TryGetValue(obj, out var mapped) ? mapped : obj;
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || t.Assembly == engine && t.IsValueType)
                return value;
            if (value is Array array)
            {
                var result = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                    result.SetValue(Copy(array.GetValue(i), map, depth + 1), i);
                return result;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)value)
                    list.Add(Copy(item, map, depth + 1));
                return list;
            }
            if (!SerializableType(t) && t.Assembly != engine)
                return value;
            // The copy takes the value's runtime type; Unity's serializer rebuilds a plain
            // serializable class as the field's declared type unless the field is marked
            // SerializeReference.
            object copy = t.IsValueType ? value : (t.GetConstructor(Flags | BindingFlags.Instance, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t));
            CopyFields(value, copy, map, depth);
            return copy;
        }
    }
}
