/*
 * Converts JSON text to plain .NET objects and back. Deserialize parses with System.Text.Json's
 * JsonDocument and hands the root to ToObject, which rebuilds the element tree recursively.
 * Serialize passes one StringBuilder down through the recursive Write calls, and each call appends
 * one value. The class keeps no state between calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace MiniJSONSS {
    /// <summary>
    /// JSON text to and from plain objects: dictionaries (Dictionary&lt;string, object&gt;), lists
    /// (List&lt;object&gt;), strings, whole numbers as long, other numbers as double, bools and null.
    /// </summary>
    public static class Json {
        /// <summary>Null when the text is not JSON.</summary>
        public static object Deserialize(string json) {
            // Null text returns null instead of reaching Parse.
            if (json == null) return null;
            try {
                // ToObject builds new dictionaries, lists and strings, so nothing that is returned
                // depends on the document, which is disposed when the using block ends.
                using (JsonDocument doc = JsonDocument.Parse(json)) {
                    return ToObject(doc.RootElement);
                }
            }
            catch (JsonException) {
                // Only parse errors are caught and turned into null.
                return null;
            }
        }

        static object ToObject(JsonElement e) {
            switch (e.ValueKind) {
                case JsonValueKind.Object:
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    // The indexer overwrites, so with a repeated key the last value wins:
                    // {"a":1,"a":2} gives a = 2L.
                    foreach (JsonProperty p in e.EnumerateObject()) dict[p.Name] = ToObject(p.Value);
                    return dict;
                case JsonValueKind.Array:
                    List<object> list = new List<object>();
                    foreach (JsonElement item in e.EnumerateArray()) list.Add(ToObject(item));
                    return list;
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    long n;
                    // 2 becomes 2L. A value such as 2.5, or 9223372036854775808, which is past the
                    // range of long, falls through to double.
                    if (e.TryGetInt64(out n)) return n;
                    return e.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    // The JSON Null kind ends here.
                    return null;
            }
        }

        /// <summary>Any dictionary or list; values that are not numbers, bools or null are written as strings.</summary>
        public static string Serialize(object obj) {
            StringBuilder sb = new StringBuilder();
            Write(sb, obj);
            return sb.ToString();
        }

        static void Write(StringBuilder sb, object value) {
            if (value == null) {
                sb.Append("null");
            }
            else if (value is bool) {
                // Bools are checked before the numeric cases, so they are written as true or
                // false.
                sb.Append((bool)value ? "true" : "false");
            }
            else if (value is IDictionary) {
                sb.Append('{');
                bool first = true;
                foreach (DictionaryEntry entry in (IDictionary)value) {
                    if (!first) sb.Append(',');
                    first = false;
                    // Each key is passed through ToString and then written as a JSON string, so an
                    // int key 5 becomes "5".
                    Write(sb, entry.Key.ToString());
                    sb.Append(':');
                    Write(sb, entry.Value);
                }
                sb.Append('}');
            }
            else if (value is IList) {
                sb.Append('[');
                bool first = true;
                foreach (object item in (IList)value) {
                    if (!first) sb.Append(',');
                    first = false;
                    Write(sb, item);
                }
                sb.Append(']');
            }
            else if (value is float || value is double) {
                // The "R" format keeps enough digits to parse back to the same value, and the
                // invariant culture always uses '.' as the decimal separator.
                sb.Append(((IFormattable)value).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (value is sbyte || value is byte || value is short || value is ushort || value is int
                     || value is uint || value is long || value is ulong || value is decimal) {
                // Integers and decimals are written in invariant digits with no quotes.
                sb.Append(((IFormattable)value).ToString(null, CultureInfo.InvariantCulture));
            }
            else {
                sb.Append(JsonSerializer.Serialize(value.ToString()));
            }
        }
    }
}
