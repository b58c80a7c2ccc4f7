// Stand-in for Unity's UnityEngine.GameObject (engine not available here): components, activation
// with OnEnable/OnDisable, tags, layers, Find, SendMessage and primitives.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool _activeSelf = true, isAsset, keep;

        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public Transform transform { get; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            isAsset = Engine.assetDepth > 0;
            // Every object here gets a RectTransform as its transform; Unity creates a plain
            // Transform and uses a RectTransform only for UI objects or when one is added.
            transform = new RectTransform { _go = this };
            this.components.Add(transform);
            if (!isAsset) Engine.objects.Add(this);
            foreach (Type t in components) AddComponent(t);
        }

        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => !destroyed && _activeSelf && (transform._parent == null || transform._parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf != value) ChangeActivation(() => _activeSelf = value);
        }

        // Applies a change that may switch objects of this subtree on or off, then tells their behaviours.
        internal void ChangeActivation(Action change)
        {
            var nodes = new List<GameObject>();
            Collect(nodes);
            var before = nodes.ConvertAll(n => n.activeInHierarchy);
            change();
            for (int i = 0; i < nodes.Count; i++)
            {
                bool now = nodes[i].activeInHierarchy;
                if (now != before[i] && !nodes[i].isAsset) nodes[i].ActiveChanged(now);
            }
        }

        internal void Collect(List<GameObject> into)
        {
            into.Add(this);
            foreach (Transform c in transform.children.ToArray()) c.gameObject.Collect(into);
        }

        void ActiveChanged(bool active)
        {
            foreach (Component c in components.ToArray())
                if (c is Behaviour b)
                {
                    if (active) b.Activate();
                    else b.Deactivate();
                }
            if (!active) Engine.StopCoroutines(co => ReferenceEquals(co.owner._go, this));
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return transform;
            // Only the attribute's first type is honoured here; Unity also adds the second and
            // third types a RequireComponent names.
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            return AddRaw(type);
        }

        internal Component AddRaw(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c._go = this;
            components.Add(c);
            if (c is Behaviour b && !isAsset) Engine.Register(b);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t) return t;
            return default;
        }
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Gather(list, includeInactive);
            return list.ToArray();
        }
        void Gather<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            list.AddRange(components.OfType<T>());
            foreach (Transform c in transform.children) c.gameObject.Gather(list, includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t._parent)
            {
                T c = t.gameObject.activeInHierarchy ? t.gameObject.GetComponent<T>() : default;
                if (c != null) return c;
            }
            return default;
        }

        public static GameObject Find(string name)
        {
            string[] path = name.TrimStart('/').Split('/');
            foreach (GameObject go in Engine.objects.ToArray())
            {
                if (go.name != path[0] || !go.activeInHierarchy || (name.StartsWith("/") && go.transform._parent != null)) continue;
                Transform t = path.Length == 1 ? go.transform : go.transform.Find(string.Join("/", path.Skip(1)));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        /// <summary>
        /// A tag that is not defined gives null or an empty array here; Unity throws for a tag
        /// missing from the tag manager.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            Engine.objects.Where(go => go.tag == tag && go.activeInHierarchy).ToArray();

        /// <summary>
        /// Every primitive gets a BoxCollider here; Unity gives a Sphere a SphereCollider, a
        /// Capsule or Cylinder a CapsuleCollider, a Plane or Quad a MeshCollider, and only a Cube a
        /// BoxCollider.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type) =>
            new GameObject(type.ToString(), typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider));

        public void SendMessage(string methodName) => Send(methodName, null, false);
        public void SendMessage(string methodName, object value) => Send(methodName, value, true);

        void Send(string methodName, object value, bool hasValue)
        {
            bool received = false;
            if (activeInHierarchy)
                foreach (Component c in components.ToArray())
                {
                    if (!(c is MonoBehaviour)) continue;
                    MethodInfo m = Engine.FindMethod(c.GetType(), methodName, hasValue);
                    if (m == null) continue;
                    received = true;
                    Engine.Invoke(m, c, m.GetParameters().Length == 1 ? new[] { value } : null);
                }
            if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }
}
