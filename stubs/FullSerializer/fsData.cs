// Stand-in for the FullSerializer plugin (not available here): JSON data, parser, printer, result and attributes through Newtonsoft.Json, only what the game calls.
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FullSerializer
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class fsIgnoreAttribute : Attribute
    {
    }

    /// <summary>
    /// This attribute takes no options here, while the plugin's attribute also carries settings
    /// such as a converter, a processor and member serialization.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class fsObjectAttribute : Attribute
    {
    }

    public sealed class fsData
    {
        internal readonly JToken Token;

        internal fsData(JToken token)
        {
            Token = token ?? JValue.CreateNull();
        }

        public override string ToString()
        {
            return Token.ToString(Formatting.None);
        }
    }

    public sealed class fsResult
    {
        public static readonly fsResult Success = new fsResult(null);

        readonly string message;

        fsResult(string message)
        {
            this.message = message;
        }

        internal static fsResult Fail(string message)
        {
            return new fsResult(message ?? "Unknown failure");
        }

        public bool Succeeded
        {
            get { return message == null; }
        }

        public bool Failed
        {
            get { return message != null; }
        }

        public string FormattedMessages
        {
            get { return message ?? string.Empty; }
        }

        public fsResult AssertSuccess()
        {
            if (Failed)
            {
                throw new InvalidOperationException(message);
            }
            return this;
        }

        public override string ToString()
        {
            return Succeeded ? "Success" : "Failure: " + message;
        }
    }

    public static class fsJsonParser
    {
        public static fsData Parse(string input)
        {
            if (input == null)
            {
                throw new ArgumentNullException(nameof(input));
            }
            using (var reader = new JsonTextReader(new StringReader(input)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
            {
                JToken token = JToken.ReadFrom(reader, new JsonLoadSettings { CommentHandling = CommentHandling.Ignore });
                while (reader.Read())
                {
                    if (reader.TokenType != JsonToken.Comment)
                    {
                        throw new JsonReaderException("Unexpected content after the JSON value: " + reader.TokenType);
                    }
                }
                return new fsData(token);
            }
        }
    }

    public static class fsJsonPrinter
    {
        public static string CompressedJson(fsData data)
        {
            return data.Token.ToString(Formatting.None);
        }
    }
}
