// Stand-in for the Unity engine: JsonUtility, JSON of an object's serialized fields (public or [SerializeField]).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var ms = new MemoryStream();
            var options = new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            using (var w = new Utf8JsonWriter(ms, options)) WriteObject(w, obj);
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        /// <summary>Sets the fields named by the JSON's keys; fields whose keys are absent keep their values.</summary>
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (string.IsNullOrEmpty(json)) return;
            JsonDocument doc;
            try { doc = JsonDocument.Parse(json); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
            using (doc) if (doc.RootElement.ValueKind == JsonValueKind.Object) ReadObject(doc.RootElement, objectToOverwrite);
        }

        static readonly Type[] EngineBases = { typeof(object), typeof(ValueType), typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject) };

        // Serialized fields, base class first; the engine's base classes add none.
        static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (Type t = type; t != null && Array.IndexOf(EngineBases, t) < 0; t = t.BaseType)
                chain.Insert(0, t);
            return chain.SelectMany(t => t.GetFields(Declared)).Where(f => !f.IsInitOnly && !f.IsNotSerialized
                && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType, true));
        }

        static bool Serializable(Type t, bool allowList)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return t != typeof(IntPtr) && t != typeof(UIntPtr);
            if (t.IsArray) return allowList && t.GetArrayRank() == 1 && Serializable(t.GetElementType(), false);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return allowList && Serializable(t.GetGenericArguments()[0], false);
            // Fields holding engine objects are skipped here, unlike Unity, which writes such a
            // reference as its instance id.
            if (t.IsAbstract || t.IsInterface || t.IsGenericType || typeof(Delegate).IsAssignableFrom(t) || typeof(Object).IsAssignableFrom(t)) return false;
            return t.IsSerializable || t.IsValueType && t.Assembly == typeof(Object).Assembly;
        }

        static void WriteObject(Utf8JsonWriter w, object obj)
        {
            w.WriteStartObject();
            foreach (FieldInfo f in Fields(obj.GetType()))
            {
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(obj), f.FieldType);
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, object v, Type t)
        {
            if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
            else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
            else if (t == typeof(float)) w.WriteNumberValue((float)v);
            else if (t == typeof(double)) w.WriteNumberValue((double)v);
            else if (t == typeof(ulong)) w.WriteNumberValue((ulong)v);
            else if (t.IsEnum || t.IsPrimitive) w.WriteNumberValue(Convert.ToInt64(v));
            else if (t.IsArray || t.IsGenericType)
            {
                Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                w.WriteStartArray();
                if (v != null) foreach (object e in (IList)v) WriteValue(w, e, et);
                w.WriteEndArray();
            }
            else WriteObject(w, v ?? Activator.CreateInstance(t, true));
        }

        static void ReadObject(JsonElement e, object target)
        {
            foreach (FieldInfo f in Fields(target.GetType()))
                if (e.TryGetProperty(f.Name, out JsonElement v)) f.SetValue(target, ReadValue(v, f.FieldType, f.GetValue(target)));
        }

        // Value of type t from e; a value of the wrong kind leaves the current one.
        static object ReadValue(JsonElement e, Type t, object current)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.String when t == typeof(string): return e.GetString();
                case JsonValueKind.True when t == typeof(bool): return true;
                case JsonValueKind.False when t == typeof(bool): return false;
                case JsonValueKind.Number when t.IsEnum: return Enum.ToObject(t, e.GetInt64());
                case JsonValueKind.Number when t.IsPrimitive && t != typeof(bool):
                    return t == typeof(ulong) ? e.GetUInt64() : t == typeof(long) ? e.GetInt64() : Convert.ChangeType(e.GetDouble(), t);
                case JsonValueKind.Array when t.IsArray || t.IsGenericType:
                {
                    Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                    var items = e.EnumerateArray().Select(x => ReadValue(x, et, null)).ToArray();
                    IList list = t.IsArray ? Array.CreateInstance(et, items.Length) : (IList)Activator.CreateInstance(t);
                    for (int i = 0; i < items.Length; i++)
                        if (t.IsArray) list[i] = items[i]; else list.Add(items[i]);
                    return list;
                }
                case JsonValueKind.Object when !t.IsPrimitive && !t.IsEnum && t != typeof(string) && !t.IsArray && !t.IsGenericType:
                {
                    object target = current ?? Activator.CreateInstance(t, true);
                    ReadObject(e, target);
                    return target;
                }
            }
            return current ?? (t.IsValueType ? Activator.CreateInstance(t) : null);
        }
    }
}
