// Stand-in for the TinyJSON plugin (not available here): JSON through Newtonsoft.Json, only what the game calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static JsonShapes;

namespace TinyJSON
{
    [Flags]
    public enum EncodeOptions
    {
        None = 0,
        PrettyPrint = 1
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class SkipAttribute : Attribute
    {
    }

    public sealed class Variant
    {
        readonly JToken token;

        internal Variant(JToken token)
        {
            this.token = token;
        }

        public T Make<T>()
        {
            return (T)Decoder.Decode(token, typeof(T));
        }

        public override string ToString()
        {
            return token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);
        }
    }

    public static class JSON
    {
        public static Variant Load(string json)
        {
            if (json == null)
            {
                throw new ArgumentNullException(nameof(json));
            }
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
            {
                var settings = new JsonLoadSettings { CommentHandling = CommentHandling.Ignore };
                JToken token = JToken.ReadFrom(reader, settings);
                while (reader.Read())
                {
                    if (reader.TokenType != JsonToken.Comment)
                    {
                        throw new JsonReaderException("Unexpected content after the JSON value: " + reader.TokenType);
                    }
                }
                return new Variant(token);
            }
        }

        public static void MakeInto<T>(Variant data, out T item)
        {
            item = data.Make<T>();
        }

        public static string Dump(object data)
        {
            return Dump(data, EncodeOptions.None);
        }

        public static string Dump(object data, EncodeOptions options)
        {
            JToken token = Encoder.Encode(data, new HashSet<object>(ReferenceEqualityComparer.Instance), 0);
            using (var text = new StringWriter(CultureInfo.InvariantCulture))
            using (var writer = new JsonTextWriter(text))
            {
                if ((options & EncodeOptions.PrettyPrint) != 0)
                {
                    writer.Formatting = Formatting.Indented;
                    writer.IndentChar = '\t';
                    writer.Indentation = 1;
                }
                token.WriteTo(writer);
                writer.Flush();
                return text.ToString();
            }
        }
    }

    static class Members
    {
        const BindingFlags Flags = BindingFlags.Public | BindingFlags.Instance;

        /// <summary>
        /// Only public instance fields are read and written here; TinyJSON can also take non-public
        /// fields and properties marked with its Include attribute.
        /// </summary>
        public static IEnumerable<FieldInfo> Of(Type type)
        {
            var seen = new HashSet<string>();
            foreach (FieldInfo field in type.GetFields(Flags))
            {
                if (field.IsDefined(typeof(NonSerializedAttribute), false) || field.IsDefined(typeof(SkipAttribute), true) || !seen.Add(field.Name))
                {
                    continue;
                }
                yield return field;
            }
        }
    }

    static class Encoder
    {
        const int MaxDepth = 64;

        public static JToken Encode(object value, HashSet<object> stack, int depth)
        {
            if (value == null || depth > MaxDepth)
            {
                return JValue.CreateNull();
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
            }
            if (!type.IsValueType && !stack.Add(value))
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
                // No type hint is written here, and none is read back when decoding, so an object
                // is always rebuilt as the declared type; TinyJSON can record the runtime type in
                // a type hint entry and use it when loading.
                var result = new JObject();
                foreach (FieldInfo field in Members.Of(type))
                {
                    result[field.Name] = Encode(field.GetValue(value), stack, depth + 1);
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
    }

    static class Decoder
    {
        public static object Decode(JToken token, Type type)
        {
            Type nullable = Nullable.GetUnderlyingType(type);
            if (token == null || token.Type == JTokenType.Null || token.Type == JTokenType.Undefined)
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
                return token is JValue v ? Text(v) : token.ToString(Formatting.None);
            }
            if (type.IsEnum)
            {
                if (token.Type == JTokenType.String)
                {
                    return Enum.Parse(type, ((string)token).Trim(), true);
                }
                return Enum.ToObject(type, Convert.ToInt64(((JValue)token).Value, CultureInfo.InvariantCulture));
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                if (!(token is JValue value))
                {
                    throw new InvalidCastException("Cannot make " + type.Name + " from JSON " + token.Type);
                }
                return Convert.ChangeType(value.Value, type, CultureInfo.InvariantCulture);
            }
            if (type.IsArray)
            {
                Type element = type.GetElementType();
                JArray items = AsArray(token, type);
                Array array = Array.CreateInstance(element, items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    array.SetValue(Decode(items[i], element), i);
                }
                return array;
            }
            Type[] dictArgs = GenericArgs(type, typeof(IDictionary<,>));
            if (dictArgs != null && typeof(IDictionary).IsAssignableFrom(Concrete(type, dictArgs)))
            {
                if (!(token is JObject obj))
                {
                    throw new InvalidCastException("Cannot make " + type.Name + " from JSON " + token.Type);
                }
                var dict = (IDictionary)Create(Concrete(type, dictArgs));
                foreach (var pair in obj)
                {
                    dict[Key(pair.Key, dictArgs[0])] = Decode(pair.Value, dictArgs[1]);
                }
                return dict;
            }
            Type[] listArgs = GenericArgs(type, typeof(ICollection<>));
            if (listArgs != null)
            {
                JArray items = AsArray(token, type);
                object list = Create(Concrete(type, listArgs));
                MethodInfo add = typeof(ICollection<>).MakeGenericType(listArgs).GetMethod("Add");
                foreach (JToken item in items)
                {
                    add.Invoke(list, new[] { Decode(item, listArgs[0]) });
                }
                return list;
            }
            if (!(token is JObject fields))
            {
                throw new InvalidCastException("Cannot make " + type.Name + " from JSON " + token.Type);
            }
            object result = Create(type);
            foreach (FieldInfo field in Members.Of(type))
            {
                if (!field.IsInitOnly && fields.TryGetValue(field.Name, out JToken fieldToken))
                {
                    field.SetValue(result, Decode(fieldToken, field.FieldType));
                }
            }
            return result;
        }

        static JArray AsArray(JToken token, Type type)
        {
            if (token is JArray array)
            {
                return array;
            }
            throw new InvalidCastException("Cannot make " + type.Name + " from JSON " + token.Type);
        }
    }
}
