// Stand-in for Unity's UnityEngine.Component and UnityEngine.Behaviour (engine not available here):
// lookups forwarded to the GameObject, `enabled` with OnEnable/OnDisable, Unity's lifecycle flags.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject _go;

        public GameObject gameObject => _go;
        public Transform transform => _go?.transform;
        /// <summary>
        /// A Unity component always sits on a game object, but here one can have none, and it then
        /// keeps its own name.
        /// </summary>
        public override string name { get => _go != null ? _go.name : base.name; set { if (_go != null) _go.name = value; else base.name = value; } }
        public string tag { get => _go.tag; set => _go.tag = value; }

        public T GetComponent<T>() => _go.GetComponent<T>();
        public Component GetComponent(Type type) => _go.GetComponent(type);
        public T[] GetComponents<T>() => _go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => _go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => _go.GetComponentInParent<T>();
        public void SendMessage(string methodName) => _go.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => _go.SendMessage(methodName, value);
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true, awoken, live, queued, started;
        internal Action updateFn;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (!awoken || queued || destroyed || _go == null || _go.isAsset) return;
                if (value) Activate();
                else Deactivate();
            }
        }

        public bool isActiveAndEnabled => _enabled && _go != null && _go.activeInHierarchy;

        internal void Bind()
        {
            updateFn = Fn("Update");
        }

        Action Fn(string message)
        {
            MethodInfo m = Engine.FindMethod(GetType(), message);
            if (m == null) return null;
            return (Action)Delegate.CreateDelegate(typeof(Action), this, m, false) ?? (() => Send(message));
        }

        // Awake once (on an active object), then OnEnable when enabled.
        internal void Activate()
        {
            if (queued || destroyed || !_go.activeInHierarchy) return;
            if (!awoken)
            {
                awoken = true;
                Send("Awake");
            }
            if (_enabled && !live && !destroyed && _go.activeInHierarchy)
            {
                live = true;
                Send("OnEnable");
            }
        }

        internal void Deactivate()
        {
            if (!live) return;
            live = false;
            Send("OnDisable");
        }

        internal void Send(string message)
        {
            MethodInfo m = Engine.FindMethod(GetType(), message);
            if (m != null && Engine.Invoke(m, this, null) is IEnumerator e && this is MonoBehaviour mb)
                mb.StartCoroutine(e);
        }
    }
}
