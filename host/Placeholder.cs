// Plays the Unity editor's part for the placeholder scenes: makes an object with its components and
// fills every empty inspector reference (widgets, child objects, arrays, art) with a blank child.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Make and Add fill a new component at once. New leaves it empty so that a caller can set some
    /// references first and call Fill after, which keeps them.
    /// </summary>
    public static class Placeholder
    {
        public static T Make<T>(string name, Component parent = null, bool active = true) where T : Component =>
            Fill(New<T>(name, parent, active));

        public static GameObject Child(string name, Component parent)
        {
            var go = new GameObject(name);
            // Passing false keeps the child's local position, rotation and scale instead of its
            // world placement.
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>An object with the component, its references left for the scene to set before Fill.</summary>
        public static T New<T>(string name, Component parent = null, bool active = true) where T : Component
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent.transform, false);
            if (!active) go.SetActive(false);
            return go.AddComponent<T>();
        }

        public static T Add<T>(GameObject go) where T : Component => Fill(go.AddComponent<T>());

        public static T Fill<T>(T c) where T : Component
        {
            Fill(c, 0);
            return c;
        }

        static void Fill(Component c, int depth)
        {
            // The walk goes up through the base types and stops at the first one from the assembly
            // that defines Component, so fields of those built-in types are left alone.
            for (var t = c.GetType(); t != null && t.Assembly != typeof(Component).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Only inspector-style fields are filled: writable fields that are public or
                    // marked SerializeField, and not NonSerialized.
                    if (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsDefined(typeof(NonSerializedAttribute))) continue;
                    if (f.FieldType.IsArray)
                    {
                        var et = f.FieldType.GetElementType();
                        if (!Fillable(et)) continue;
                        // A null array becomes one element. An existing array keeps its length,
                        // and only its empty slots are filled, each child named after the field
                        // and index, such as Icons0.
                        var arr = (Array)f.GetValue(c) ?? Array.CreateInstance(et, 1);
                        for (int i = 0; i < arr.Length; i++)
                            if (arr.GetValue(i) as UnityEngine.Object == null) arr.SetValue(Blank(et, f.Name + i, c, depth), i);
                        f.SetValue(c, arr);
                    }
                    else if (Fillable(f.FieldType) && f.GetValue(c) as UnityEngine.Object == null)
                        f.SetValue(c, Blank(f.FieldType, f.Name, c, depth));
                }
        }

        static bool Fillable(Type t) =>
            t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t) || t == typeof(Sprite) || t == typeof(Texture2D) || t == typeof(AudioClip);

        static object Blank(Type t, string name, Component owner, int depth)
        {
            // Art and sound come from Resources at "<owner type>/<field name>". A missing asset
            // leaves the field null.
            if (t == typeof(Sprite)) return Resources.Load<Sprite>(owner.GetType().Name + "/" + name);
            if (t == typeof(Texture2D)) return Resources.Load<Texture2D>(owner.GetType().Name + "/" + name);
            if (t == typeof(AudioClip)) return Resources.Load<AudioClip>(owner.GetType().Name + "/" + name);
            var go = Child(name, owner);
            if (t == typeof(GameObject)) return go;
            if (t == typeof(Transform) || t == typeof(RectTransform)) return go.transform;
            if (t == typeof(Button)) go.AddComponent<Image>();
            var c = go.AddComponent(t);
            // Nested blanks are filled only three levels deep. Fill at depth 0 makes blanks filled
            // at depths 1, 2 and 3, and blanks made at depth 3 keep their own references empty.
            if (depth < 3 && t.Assembly != typeof(Component).Assembly) Fill(c, depth + 1);
            return c;
        }
    }
}
