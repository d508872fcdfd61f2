// Shared by the TinyJSON and FullSerializer stand-ins (those plugins are not available here): the
// type shapes both read JSON into.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

internal static class JsonShapes
{
    internal static Type[] GenericArgs(Type type, Type generic)
    {
        if (type.IsGenericType && type.GetGenericTypeDefinition() == generic)
        {
            return type.GetGenericArguments();
        }
        foreach (Type face in type.GetInterfaces())
        {
            if (face.IsGenericType && face.GetGenericTypeDefinition() == generic)
            {
                return face.GetGenericArguments();
            }
        }
        return null;
    }

    internal static Type Concrete(Type type, Type[] args)
    {
        if (!type.IsInterface && !type.IsAbstract)
        {
            return type;
        }
        return args.Length == 2 ? typeof(Dictionary<,>).MakeGenericType(args) : typeof(List<>).MakeGenericType(args);
    }

    internal static object Create(Type type)
    {
        if (type.IsValueType || type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null) != null)
        {
            return Activator.CreateInstance(type, true);
        }
        return RuntimeHelpers.GetUninitializedObject(type);
    }

    internal static object Key(string key, Type type)
    {
        type = Nullable.GetUnderlyingType(type) ?? type;
        if (type == typeof(string) || type == typeof(object))
        {
            return key;
        }
        if (type.IsEnum)
        {
            return Enum.Parse(type, key, true);
        }
        return Convert.ChangeType(key, type, CultureInfo.InvariantCulture);
    }

    internal static string Text(JValue value)
    {
        switch (value.Value)
        {
            case string s: return s;
            case bool b: return b ? "true" : "false";
            case double d: return d.ToString("R", CultureInfo.InvariantCulture);
            default: return Convert.ToString(value.Value, CultureInfo.InvariantCulture);
        }
    }

    internal static object Plain(JToken token)
    {
        switch (token)
        {
            case JObject obj:
                var dict = new Dictionary<string, object>();
                foreach (var pair in obj)
                {
                    dict[pair.Key] = Plain(pair.Value);
                }
                return dict;
            case JArray array:
                var list = new List<object>();
                foreach (JToken item in array)
                {
                    list.Add(Plain(item));
                }
                return list;
            default:
                return ((JValue)token).Value;
        }
    }
}
