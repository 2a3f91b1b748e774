// Stands in for Unity's JsonUtility: FromJson/ToJson over the public fields of serializable classes
// (System.Text.Json with fields, case-sensitive names; numbers also read from strings; absent fields keep their
// default). Malformed JSON throws an ArgumentException, as Unity's does.
using System;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = MakeOptions(false);
        static readonly JsonSerializerOptions prettyOptions = MakeOptions(true);

        static JsonSerializerOptions MakeOptions(bool pretty)
        {
            var o = new JsonSerializerOptions
            {
                IncludeFields = true,
                PropertyNameCaseInsensitive = false,
                NumberHandling = JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.AllowNamedFloatingPointLiterals,
                WriteIndented = pretty,
                TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { OnlySerializedFields } },
            };
            o.Converters.Add(new LenientString());
            o.Converters.Add(new LenientBool());
            o.Converters.Add(new LenientNumber<int>(d => (int)d));
            o.Converters.Add(new LenientNumber<long>(d => (long)d));
            o.Converters.Add(new LenientNumber<float>(d => (float)d));
            o.Converters.Add(new LenientNumber<double>(d => d));
            return o;
        }

        // Unity serializes fields only (public, or [SerializeField]), never properties or [NonSerialized] fields.
        static void OnlySerializedFields(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            for (int i = info.Properties.Count - 1; i >= 0; i--)
            {
                JsonPropertyInfo p = info.Properties[i];
                if (!(p.AttributeProvider is FieldInfo f) || f.IsDefined(typeof(NonSerializedAttribute), false)) info.Properties.RemoveAt(i);
            }
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(json))
                    if (doc.RootElement.ValueKind != JsonValueKind.Object)
                        throw new ArgumentException("JSON must represent an object type.");
                return JsonSerializer.Deserialize(json, type, options);
            }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            catch (FormatException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? prettyOptions : options);
        }

        // A string field also takes a number or a boolean (kept as its text).
        sealed class LenientString : JsonConverter<string>
        {
            public override string Read(ref Utf8JsonReader r, Type t, JsonSerializerOptions o)
            {
                switch (r.TokenType)
                {
                    case JsonTokenType.String: return r.GetString();
                    case JsonTokenType.Null: return null;
                    case JsonTokenType.Number:
                    case JsonTokenType.True:
                    case JsonTokenType.False:
                        using (JsonDocument d = JsonDocument.ParseValue(ref r)) return d.RootElement.GetRawText();
                    default: throw new JsonException("Expected a string.");
                }
            }

            public override void Write(Utf8JsonWriter w, string v, JsonSerializerOptions o) => w.WriteStringValue(v ?? "");
        }

        // A bool field also takes 0/1 and "true"/"false"/"0"/"1".
        sealed class LenientBool : JsonConverter<bool>
        {
            public override bool Read(ref Utf8JsonReader r, Type t, JsonSerializerOptions o)
            {
                switch (r.TokenType)
                {
                    case JsonTokenType.True: return true;
                    case JsonTokenType.False: return false;
                    case JsonTokenType.Null: return false;
                    case JsonTokenType.Number: return r.GetDouble() != 0;
                    case JsonTokenType.String:
                        string s = r.GetString().Trim();
                        return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) ||
                               (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double n) && n != 0);
                    default: throw new JsonException("Expected a boolean.");
                }
            }

            public override void Write(Utf8JsonWriter w, bool v, JsonSerializerOptions o) => w.WriteBooleanValue(v);
        }
    
        // A number field also takes a numeric string; null or "" leave 0 (as Unity does).
        sealed class LenientNumber<T> : JsonConverter<T>
        {
            readonly Func<double, T> convert;
            public LenientNumber(Func<double, T> convert) { this.convert = convert; }

            public override T Read(ref Utf8JsonReader r, Type t, JsonSerializerOptions o)
            {
                switch (r.TokenType)
                {
                    case JsonTokenType.Number:
                        if (typeof(T) == typeof(long) && r.TryGetInt64(out long l)) return (T)(object)l;
                        return convert(r.GetDouble());
                    case JsonTokenType.Null: return default;
                    case JsonTokenType.True: return convert(1);
                    case JsonTokenType.False: return convert(0);
                    case JsonTokenType.String:
                        string s = r.GetString().Trim();
                        if (s.Length == 0) return default;
                        if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) return convert(d);
                        throw new JsonException("Expected a number, got \"" + s + "\".");
                    default: throw new JsonException("Expected a number.");
                }
            }

            public override void Write(Utf8JsonWriter w, T v, JsonSerializerOptions o)
            {
                switch (v)
                {
                    case int i: w.WriteNumberValue(i); break;
                    case long l: w.WriteNumberValue(l); break;
                    case float f: w.WriteNumberValue(f); break;
                    default: w.WriteNumberValue(Convert.ToDouble(v, CultureInfo.InvariantCulture)); break;
                }
            }
        }
    }
}
