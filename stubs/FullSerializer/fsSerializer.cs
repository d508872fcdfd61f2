// Stand-in for the FullSerializer plugin (not available here): reflection (de)serializer over Newtonsoft.Json, only what the game calls.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using static JsonShapes;

namespace FullSerializer
{
    public class fsSerializer
    {
        const int MaxDepth = 100;
        const BindingFlags Instance = BindingFlags.Public | BindingFlags.Instance;
        static readonly ConcurrentDictionary<Type, MemberInfo[]> members = new ConcurrentDictionary<Type, MemberInfo[]>();

        public fsResult TrySerialize(Type storageType, object instance, out fsData data)
        {
            data = null;
            try
            {
                // Unlike the plugin, no $type entry is written when the instance's type differs
                // from storageType. Reading back therefore builds storageType itself, or the type
                // of the existing object.
                JToken token = IsEngineObject(storageType) ? JValue.CreateNull() : Encode(instance, new HashSet<object>(ReferenceEqualityComparer.Instance), 0);
                data = new fsData(token);
                return fsResult.Success;
            }
            catch (Exception e) when (!(e is TargetInvocationException))
            {
                return fsResult.Fail(e.Message);
            }
        }

        public fsResult TryDeserialize(fsData data, Type storageType, ref object result)
        {
            try
            {
                Type type = result != null && storageType.IsInstanceOfType(result) ? result.GetType() : storageType;
                result = Decode(data.Token, type, result);
                return fsResult.Success;
            }
            catch (Exception e) when (!(e is TargetInvocationException))
            {
                return fsResult.Fail(e.Message);
            }
        }

        static bool IsEngineObject(Type type)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                if (t.FullName == "UnityEngine.Object")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only public instance fields and public get/set properties are taken. The plugin also
        /// takes non-public members marked SerializeField or fsProperty, and by default it skips
        /// properties that are not auto-properties.
        /// </summary>
        static MemberInfo[] MembersOf(Type type)
        {
            return members.GetOrAdd(type, t =>
            {
                var list = new List<MemberInfo>();
                var seen = new HashSet<string>();
                foreach (FieldInfo field in t.GetFields(Instance))
                {
                    if (!field.IsDefined(typeof(NonSerializedAttribute), false) && !field.IsDefined(typeof(fsIgnoreAttribute), true) && seen.Add(field.Name))
                    {
                        list.Add(field);
                    }
                }
                string ns = t.Namespace ?? string.Empty;
                if (ns != "UnityEngine" && !ns.StartsWith("UnityEngine.", StringComparison.Ordinal))
                {
                    foreach (PropertyInfo prop in t.GetProperties(Instance))
                    {
                        if (prop.GetIndexParameters().Length == 0 && prop.GetGetMethod(false) != null && prop.GetSetMethod(false) != null
                            && !prop.IsDefined(typeof(fsIgnoreAttribute), true) && seen.Add(prop.Name))
                        {
                            list.Add(prop);
                        }
                    }
                }
                return list.ToArray();
            });
        }

        static Type MemberType(MemberInfo member)
        {
            return member is FieldInfo f ? f.FieldType : ((PropertyInfo)member).PropertyType;
        }

        static JToken Encode(object value, HashSet<object> stack, int depth)
        {
            if (value == null)
            {
                return JValue.CreateNull();
            }
            if (depth > MaxDepth)
            {
                throw new InvalidOperationException("Object graph too deep to serialize (over " + MaxDepth + " levels) at " + value.GetType().FullName);
            }
            Type type = value.GetType();
            switch (value)
            {
                case string s: return new JValue(s);
                case char c: return new JValue(c.ToString());
                case bool b: return new JValue(b);
                case Enum e: return new JValue(e.ToString());
                case float f: return new JValue(f);
                case double d: return new JValue(d);
                case decimal m: return new JValue(m);
                case ulong u: return new JValue(u);
                case IConvertible when type.IsPrimitive: return new JValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                case DateTime dt: return new JValue(dt.ToString("o", CultureInfo.InvariantCulture));
                case Type t: return new JValue(t.FullName);
            }
            // A reference that is already on the stack, which is a cycle, is written as null. The
            // plugin instead writes $id and $ref entries and restores the cycle when it reads the
            // data back.
            if (IsEngineObject(type) || (!type.IsValueType && !stack.Add(value)))
            {
                return JValue.CreateNull();
            }
            try
            {
                if (value is IDictionary dict)
                {
                    var obj = new JObject();
                    foreach (DictionaryEntry entry in dict)
                    {
                        obj[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = Encode(entry.Value, stack, depth + 1);
                    }
                    return obj;
                }
                if (value is IEnumerable list)
                {
                    var array = new JArray();
                    foreach (object item in list)
                    {
                        array.Add(Encode(item, stack, depth + 1));
                    }
                    return array;
                }
                var result = new JObject();
                foreach (MemberInfo member in MembersOf(type))
                {
                    object memberValue = member is FieldInfo f ? f.GetValue(value) : ((PropertyInfo)member).GetValue(value);
                    result[member.Name] = IsEngineObject(MemberType(member)) ? JValue.CreateNull() : Encode(memberValue, stack, depth + 1);
                }
                return result;
            }
            finally
            {
                if (!type.IsValueType)
                {
                    stack.Remove(value);
                }
            }
        }

        static object Decode(JToken token, Type type, object existing)
        {
            Type nullable = Nullable.GetUnderlyingType(type);
            if (token.Type == JTokenType.Null || token.Type == JTokenType.Undefined || IsEngineObject(type))
            {
                return type.IsValueType && nullable == null ? Activator.CreateInstance(type) : null;
            }
            type = nullable ?? type;
            if (type == typeof(object))
            {
                return Plain(token);
            }
            if (type == typeof(string))
            {
                return token is JValue v ? Text(v) : token.ToString(Newtonsoft.Json.Formatting.None);
            }
            if (type.IsEnum)
            {
                if (token.Type == JTokenType.String)
                {
                    return Enum.Parse(type, ((string)token).Trim(), true);
                }
                return Enum.ToObject(type, Convert.ToInt64(Value(token, type), CultureInfo.InvariantCulture));
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                return Convert.ChangeType(Value(token, type), type, CultureInfo.InvariantCulture);
            }
            if (type.IsArray)
            {
                Type element = type.GetElementType();
                JArray items = Expect<JArray>(token, type);
                Array array = Array.CreateInstance(element, items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    array.SetValue(Decode(items[i], element, null), i);
                }
                return array;
            }
            Type[] dictArgs = GenericArgs(type, typeof(IDictionary<,>));
            if (dictArgs != null && typeof(IDictionary).IsAssignableFrom(Concrete(type, dictArgs)))
            {
                JObject obj = Expect<JObject>(token, type);
                var dict = existing as IDictionary ?? (IDictionary)Create(Concrete(type, dictArgs));
                dict.Clear();
                foreach (var pair in obj)
                {
                    dict[Key(pair.Key, dictArgs[0])] = Decode(pair.Value, dictArgs[1], null);
                }
                return dict;
            }
            Type[] listArgs = GenericArgs(type, typeof(ICollection<>));
            if (listArgs != null)
            {
                JArray items = Expect<JArray>(token, type);
                object list = existing ?? Create(Concrete(type, listArgs));
                Type collection = typeof(ICollection<>).MakeGenericType(listArgs);
                collection.GetMethod("Clear").Invoke(list, null);
                MethodInfo add = collection.GetMethod("Add");
                foreach (JToken item in items)
                {
                    add.Invoke(list, new[] { Decode(item, listArgs[0], null) });
                }
                return list;
            }
            JObject fields = Expect<JObject>(token, type);
            object result = existing ?? Create(type);
            foreach (MemberInfo member in MembersOf(type))
            {
                if (!fields.TryGetValue(member.Name, out JToken memberToken))
                {
                    continue;
                }
                if (member is FieldInfo field)
                {
                    if (!field.IsInitOnly)
                    {
                        field.SetValue(result, Decode(memberToken, field.FieldType, null));
                    }
                }
                else
                {
                    var prop = (PropertyInfo)member;
                    prop.SetValue(result, Decode(memberToken, prop.PropertyType, null));
                }
            }
            return result;
        }

        static T Expect<T>(JToken token, Type type) where T : JToken
        {
            if (token is T typed)
            {
                return typed;
            }
            throw new InvalidCastException("Cannot deserialize " + type.FullName + " from JSON " + token.Type);
        }

        static object Value(JToken token, Type type)
        {
            return Expect<JValue>(token, type).Value;
        }
    }
}
