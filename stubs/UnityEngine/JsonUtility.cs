// Stands in for Unity's JsonUtility: FromJson/ToJson over the public fields of serializable classes
// (System.Text.Json with fields, case-sensitive names; numbers also read from strings; absent fields keep their
// default). Malformed JSON throws an ArgumentException, as Unity's does.
using System;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            PropertyNameCaseInsensitive = false,
            NumberHandling = JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.AllowNamedFloatingPointLiterals,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { OnlySerializedFields } },
        };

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

        public static string ToJson(object obj)
        {
            if (obj == null) return "";
            return JsonSerializer.Serialize(obj, obj.GetType(), options);
        }
    }
}
