// Stand-in for Unity's UnityEngine.Object (engine not available here): names, Unity's null
// semantics for destroyed objects, Instantiate (hierarchy clone with reference remapping),
// Destroy at the end of the frame, DontDestroyOnLoad and FindObjectOfType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        int id = ++nextId;
        internal bool destroyed;
        string _name = "";

        public virtual string name { get => _name; set => _name = value; }
        public override string ToString() => this ? name + " (" + GetType().FullName + ")" : "null";
        public override bool Equals(object o) => ReferenceEquals(this, o) || (o == null && !this);
        public override int GetHashCode() => id;

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = !a, bn = !b;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static Object Instantiate(Object original) => Clone(original, null);
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
            Clone(original, t => { t.position = position; t.rotation = rotation; });
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, t => t.SetParent(parent, false));

        public static void Destroy(Object obj)
        {
            if (obj) Engine.QueueDestroy(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go) go.keep = true;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type)
        {
            foreach (GameObject go in Engine.objects.ToArray())
                if (go.activeInHierarchy)
                    foreach (Component c in go.components)
                        if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (GameObject go in Engine.objects.ToArray())
                if (go.activeInHierarchy)
                    foreach (Component c in go.components)
                        if (c is T t) list.Add(t);
            return list.ToArray();
        }

        // The clone's root is placed (setup) before its behaviours get Awake/OnEnable, as in Unity.
        static Object Clone(Object original, Action<Transform> setup)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                // A non-GameObject original is copied shallowly here, with every field included;
                // Unity copies only its serialized data.
                var copy = (Object)original.MemberwiseClone();
                copy.id = ++nextId;
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            Engine.deferDepth++;
            try
            {
                GameObject root = CloneTree(src, null, map);
                root.name = src.name + "(Clone)";
                foreach (var kv in map)
                    if (kv.Key is Component c && !(c is Transform)) CopyFields(c, kv.Value, map);
                setup?.Invoke(root.transform);
                return (Object)map[original];
            }
            finally { Engine.EndDefer(); }
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name) { tag = src.tag, layer = src.layer };
            go._activeSelf = src._activeSelf;
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.CopyFrom(src.transform);
            if (parent != null) { go.transform._parent = parent; parent.children.Add(go.transform); }
            foreach (Component c in src.components.ToArray())
                if (!(c is Transform)) map[c] = go.AddRaw(c.GetType());
            foreach (Transform child in src.transform.children.ToArray())
                CloneTree(child.gameObject, go.transform, map);
            return go;
        }

        static void CopyFields(Component from, object to, Dictionary<object, object> map)
        {
            // Every instance field is copied here, private and [NonSerialized] ones included;
            // Unity's Instantiate carries over only serialized fields, so the rest keep their
            // initial values there.
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(to, Remap(f.GetValue(from), map));
            if (from is Behaviour b) ((Behaviour)to)._enabled = b._enabled;
        }

        static object Remap(object v, Dictionary<object, object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out object m) ? m : o;
                case UnityEventBase e: return e.CloneWith(x => Remap(x, map));
                case Array a when a.Rank == 1:
                    var copy = (Array)a.Clone();
                    if (!a.GetType().GetElementType().IsValueType)
                        for (int i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map), i);
                    return copy;
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (object x in l) list.Add(Remap(x, map));
                    return list;
                default: return v;
            }
        }
    }

    public class ScriptableObject : Object { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        /// <summary>
        /// Only the one-type constructor and field exist here; Unity's attribute also takes two or
        /// three types, kept in further fields.
        /// </summary>
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}
