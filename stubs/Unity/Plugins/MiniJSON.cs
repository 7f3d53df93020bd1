// Stand-in of the MiniJSON helper (MiniJSON.Json) and of the Facebook SDK's copy (Facebook.MiniJSON.Json): parse to plain collections, write compact JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace MiniJSON
{
    /// <summary>
    /// Parses JSON into Dictionary&lt;string,object&gt;, List&lt;object&gt;, long, double, bool,
    /// string and null, and writes such values back as compact JSON.
    /// </summary>
    public static class Json
    {
        /// <summary>
        /// Returns the parsed value, or null when the text is null or not valid JSON.
        /// </summary>
        public static object Deserialize(string json)
        {
            if (json == null)
            {
                return null;
            }

            try
            {
                JsonDocumentOptions options = new JsonDocumentOptions { MaxDepth = 512 };
                using (JsonDocument document = JsonDocument.Parse(json, options))
                {
                    return ToValue(document.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        public static string Serialize(object obj)
        {
            StringBuilder builder = new StringBuilder();
            WriteValue(builder, obj);
            return builder.ToString();
        }

        private static object ToValue(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    Dictionary<string, object> table = new Dictionary<string, object>();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        // A repeated key keeps the last value.
                        table[property.Name] = ToValue(property.Value);
                    }
                    return table;
                case JsonValueKind.Array:
                    List<object> list = new List<object>();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        list.Add(ToValue(item));
                    }
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    return ToNumber(element);
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        private static object ToNumber(JsonElement element)
        {
            string raw = element.GetRawText();
            // A number written with an exponent, or a whole number too large for long, comes back
            // here as a double, whereas MiniJSON only looks for a '.' and reads such text as a
            // long, giving 0 when it does not parse.
            bool isWhole = raw.IndexOfAny(new[] { '.', 'e', 'E' }) < 0;
            long whole;
            if (isWhole && element.TryGetInt64(out whole))
            {
                return whole;
            }

            return element.GetDouble();
        }

        private static void WriteValue(StringBuilder builder, object value)
        {
            if (value == null)
            {
                builder.Append("null");
            }
            else if (value is string text)
            {
                WriteString(builder, text);
            }
            else if (value is bool flag)
            {
                builder.Append(flag ? "true" : "false");
            }
            else if (value is IDictionary dictionary)
            {
                WriteObject(builder, dictionary);
            }
            else if (value is IList list)
            {
                WriteArray(builder, list);
            }
            else if (value is char character)
            {
                WriteString(builder, character.ToString());
            }
            else if (value is float single)
            {
                builder.Append(single.ToString("R", CultureInfo.InvariantCulture));
            }
            else if (value is double number)
            {
                builder.Append(number.ToString("R", CultureInfo.InvariantCulture));
            }
            else if (value is sbyte || value is byte || value is short || value is ushort
                || value is int || value is uint || value is long || value is ulong || value is decimal)
            {
                builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else
            {
                // Enums and every other object are written as their text.
                WriteString(builder, value.ToString());
            }
        }

        private static void WriteObject(StringBuilder builder, IDictionary dictionary)
        {
            builder.Append('{');
            bool first = true;
            foreach (DictionaryEntry entry in dictionary)
            {
                if (!first)
                {
                    builder.Append(',');
                }
                first = false;
                WriteString(builder, entry.Key.ToString());
                builder.Append(':');
                WriteValue(builder, entry.Value);
            }
            builder.Append('}');
        }

        private static void WriteArray(StringBuilder builder, IList list)
        {
            builder.Append('[');
            for (int i = 0; i < list.Count; i++)
            {
                if (i > 0)
                {
                    builder.Append(',');
                }
                WriteValue(builder, list[i]);
            }
            builder.Append(']');
        }

        private static void WriteString(StringBuilder builder, string text)
        {
            builder.Append('"');
            foreach (char c in text)
            {
                switch (c)
                {
                    case '"': builder.Append("\\\""); break;
                    case '\\': builder.Append("\\\\"); break;
                    case '\b': builder.Append("\\b"); break;
                    case '\f': builder.Append("\\f"); break;
                    case '\n': builder.Append("\\n"); break;
                    case '\r': builder.Append("\\r"); break;
                    case '\t': builder.Append("\\t"); break;
                    default:
                        if (c < 32 || c > 126)
                        {
                            builder.Append("\\u");
                            builder.Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            builder.Append(c);
                        }
                        break;
                }
            }
            builder.Append('"');
        }
    }
}

namespace Facebook.MiniJSON
{
    /// <summary>
    /// The Facebook SDK's JSON helper; it behaves exactly as MiniJSON.Json.
    /// </summary>
    public static class Json
    {
        public static object Deserialize(string json)
        {
            return global::MiniJSON.Json.Deserialize(json);
        }

        public static string Serialize(object obj)
        {
            return global::MiniJSON.Json.Serialize(obj);
        }
    }
}
