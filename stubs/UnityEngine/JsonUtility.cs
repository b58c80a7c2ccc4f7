// Stand-in for Unity's UnityEngine.JsonUtility (engine not available here): parsing is handed to
// System.Text.Json; as Unity's serializer does, it fills only public and [SerializeField] fields
// (never properties) of [Serializable] types, and skips fields of any other class type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            using JsonDocument doc = JsonDocument.Parse(json);
            if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
            // Any type is built and filled here, including MonoBehaviour and ScriptableObject
            // subclasses; Unity's FromJson refuses those with an ArgumentException because it
            // accepts only plain classes and structs.
            object o = Activator.CreateInstance(type, true);
            Fill(o, doc.RootElement);
            return o;
        }

        static void Fill(object o, JsonElement json)
        {
            for (Type t = o.GetType(); t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute))
                        && json.TryGetProperty(f.Name, out JsonElement v) && Read(v, f.FieldType, out object value))
                        f.SetValue(o, value);
        }

        static bool Serializable(Type t) =>
            t.IsPrimitive || t == typeof(string) || t.IsEnum ||
            (t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t));

        static bool Read(JsonElement v, Type t, out object value)
        {
            value = null;
            bool isList = t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
            if (t.IsArray || isList)
            {
                Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                if (!Serializable(et) || v.ValueKind != JsonValueKind.Array) return false;
                var items = new List<object>();
                foreach (JsonElement x in v.EnumerateArray())
                    items.Add(Read(x, et, out object item) ? item : et.IsValueType ? Activator.CreateInstance(et) : null);
                if (isList)
                {
                    var list = (IList)Activator.CreateInstance(t);
                    items.ForEach(i => list.Add(i));
                    value = list;
                }
                else
                {
                    Array a = Array.CreateInstance(et, items.Count);
                    for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
                    value = a;
                }
                return true;
            }
            if (!Serializable(t)) return false;
            switch (v.ValueKind)
            {
                case JsonValueKind.String when t == typeof(string):
                    value = v.GetString();
                    return true;
                case JsonValueKind.Number when t.IsEnum:
                    value = Enum.ToObject(t, v.GetInt64());
                    return true;
                case JsonValueKind.Number when t.IsPrimitive && t != typeof(bool) && t != typeof(char):
                    value = v.TryGetInt64(out long l) ? Convert.ChangeType(l, t, CultureInfo.InvariantCulture) : Convert.ChangeType(v.GetDouble(), t, CultureInfo.InvariantCulture);
                    return true;
                case JsonValueKind.True when t == typeof(bool):
                case JsonValueKind.False when t == typeof(bool):
                    value = v.GetBoolean();
                    return true;
                case JsonValueKind.Object when !t.IsPrimitive && !t.IsEnum && t != typeof(string):
                    value = Activator.CreateInstance(t, true);
                    Fill(value, v);
                    return true;
                default:
                    return false;
            }
        }
    }
}
