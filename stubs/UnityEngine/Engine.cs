// Stand-in for the Unity player itself (engine not available here): the player loop on a simulated
// clock, Unity messages found by reflection, coroutines, end-of-frame destruction, scene loading,
// prefab assets and the hooks the host and the tests drive it with.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// Every frame moves the clock on by exactly this step, whereas a Unity player's frame time
        /// varies with load and vsync.
        /// </summary>
        public const float FrameTime = 1f / 60f;
        public static List<string> Log { get; } = new List<string>();
        public static bool QuitRequested { get; set; }
        public static Vector3 MousePosition { get; set; }
        public static event Action<string> PageScript;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        internal static int assetDepth, deferDepth;
        internal static string sceneName = "";
        static readonly List<Behaviour> behaviours = new List<Behaviour>(), fresh = new List<Behaviour>(), pending = new List<Behaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> doomed = new List<Object>();
        static readonly List<KeyCode> pressed = new List<KeyCode>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static List<Action> later = new List<Action>();
        static string pendingScene;
        static bool inFrame;

        public static void RegisterScene(string name, Action build) => scenes[name] = build;
        public static bool HasScene(string name) => scenes.ContainsKey(name);
        public static void RegisterPrefab(string path, GameObject prefab) => prefabs[path] = prefab;

        // Builds an asset: nothing created inside gets Awake/Start/Update or is found or destroyed by scenes.
        public static GameObject Prefab(string name, Action<GameObject> build)
        {
            assetDepth++;
            try
            {
                var go = new GameObject(name);
                build?.Invoke(go);
                return go;
            }
            finally { assetDepth--; }
        }

        public static void PressKey(KeyCode key) => pressed.Add(key);

        // Runs the action at the start of the next frame (services answering "later", as a network would).
        public static void Later(Action action) => later.Add(action);

        public static void Run(float seconds)
        {
            for (int i = Frames(seconds); i > 0; i--) Step();
        }

        public static bool RunUntil(Func<bool> cond, float maxSeconds)
        {
            for (int i = Frames(maxSeconds); i > 0; i--)
            {
                if (cond()) return true;
                Step();
            }
            return cond();
        }

        static int Frames(float seconds) => (int)Math.Ceiling(seconds / FrameTime - 1e-3);

        public static void Step()
        {
            if (inFrame) throw new InvalidOperationException("Engine.Step called during a frame");
            inFrame = true;
            try
            {
                Time.Advance();
                keysUp.Clear();
                keysUp.UnionWith(keysDown);
                keysDown.Clear();
                keysDown.UnionWith(pressed);
                keysUp.ExceptWith(keysDown);
                pressed.Clear();

                List<Action> now = later;
                later = new List<Action>();
                foreach (Action a in now) Safe(a);

                for (List<Behaviour> due; (due = fresh.FindAll(b => b.live && !b.started)).Count > 0;)
                    foreach (Behaviour b in due)
                        if (b.live && !b.started)
                        {
                            b.started = true;
                            b.Send("Start");
                        }
                fresh.RemoveAll(b => b.started || b.destroyed);

                // Only Update runs each frame here, since Bind looks up Update alone; FixedUpdate,
                // LateUpdate and the other per-frame messages the Unity player calls are never
                // sent.
                foreach (Behaviour b in behaviours.ToArray())
                    if (b.live && b.started && b.updateFn != null) Safe(b.updateFn);

                foreach (Coroutine co in coroutines.ToArray())
                    if (!co.done && co.waitingOn == null && co.frame < Time.frameCount && Time.t + 1e-6 >= co.resumeAt) Advance(co);
                coroutines.RemoveAll(co => co.done);

                for (int i = 0; i < doomed.Count; i++) DestroyNow(doomed[i]);
                doomed.Clear();
                if (pendingScene != null)
                {
                    string s = pendingScene;
                    pendingScene = null;
                    LoadNow(s);
                }
            }
            finally { inFrame = false; }
        }

        static void Safe(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static object Invoke(MethodInfo m, object target, object[] args)
        {
            try { return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null); }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        // A Unity message: a parameterless method of that name at any access level, base classes included.
        internal static MethodInfo FindMethod(Type type, string name) => FindMethod(type, name, 0, false);
        // SendMessage / StartCoroutine(string): prefers the given arity, takes 0 or 1 parameter.
        internal static MethodInfo FindMethod(Type type, string name, bool withArg) => FindMethod(type, name, withArg ? 1 : 0, true);

        static MethodInfo FindMethod(Type type, string name, int arity, bool lenient)
        {
            var key = (type, name, lenient ? arity + 2 : arity);
            if (methods.TryGetValue(key, out MethodInfo found)) return found;
            MethodInfo other = null;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    int n = m.GetParameters().Length;
                    if (n == arity) { found = m; break; }
                    if (lenient && n <= 1 && other == null) other = m;
                }
            return methods[key] = found ?? other;
        }

        internal static void Register(Behaviour b)
        {
            behaviours.Add(b);
            fresh.Add(b);
            b.Bind();
            if (deferDepth > 0)
            {
                b.queued = true;
                pending.Add(b);
            }
            else b.Activate();
        }

        // Ends a scene load or clone: Awake/OnEnable of what was built, in creation order.
        internal static void EndDefer()
        {
            if (--deferDepth > 0) return;
            while (pending.Count > 0)
            {
                Behaviour[] list = pending.ToArray();
                pending.Clear();
                foreach (Behaviour b in list) b.queued = false;
                foreach (Behaviour b in list) b.Activate();
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (routine == null) return null;
            if (owner.destroyed || (owner._go != null && (owner._go.isAsset || !owner._go.activeInHierarchy)))
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, routine = routine, name = name };
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        static void Advance(Coroutine co)
        {
            object current;
            try
            {
                if (!co.routine.MoveNext())
                {
                    Finish(co);
                    return;
                }
                current = co.routine.Current;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Finish(co);
                return;
            }
            if (co.done) return;
            co.frame = Time.frameCount;
            co.resumeAt = 0;
            switch (current)
            {
                case WaitForSeconds w:
                    co.resumeAt = Time.t + w.seconds;
                    break;
                case WWW www:
                    www.Wait();
                    break;
                case Coroutine c when !c.done:
                    co.waitingOn = c;
                    c.waiter = co;
                    break;
                case IEnumerator e:
                    var child = new Coroutine { owner = co.owner, routine = e, nested = true };
                    coroutines.Add(child);
                    Advance(child);
                    if (!child.done)
                    {
                        co.waitingOn = child;
                        child.waiter = co;
                    }
                    break;
            }
        }

        // A finished coroutine resumes the one waiting for it at once, as Unity does.
        static void Finish(Coroutine co)
        {
            co.done = true;
            Coroutine w = co.waiter;
            if (w != null && !w.done && w.waitingOn == co)
            {
                w.waitingOn = null;
                Advance(w);
            }
        }

        internal static void StopCoroutines(Predicate<Coroutine> match)
        {
            foreach (Coroutine co in coroutines.ToArray())
                if (!co.done && match(co)) Stop(co);
        }

        static void Stop(Coroutine co)
        {
            co.done = true;
            if (co.waitingOn != null && co.waitingOn.nested) Stop(co.waitingOn);
            Coroutine w = co.waiter;
            if (w != null && !w.done && w.waitingOn == co)
            {
                w.waitingOn = null;
                w.frame = Time.frameCount;
            }
        }

        internal static void QueueDestroy(Object o) => doomed.Add(o);

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                var nodes = new List<GameObject>();
                go.Collect(nodes);
                foreach (GameObject n in nodes)
                    foreach (Component c in n.components.ToArray()) (c as Behaviour)?.Deactivate();
                foreach (GameObject n in nodes)
                    foreach (Component c in n.components.ToArray())
                        if (c is Behaviour b && b.awoken) b.Send("OnDestroy");
                foreach (GameObject n in nodes)
                {
                    n.destroyed = true;
                    foreach (Component c in n.components)
                    {
                        c.destroyed = true;
                        if (c is Behaviour b) behaviours.Remove(b);
                    }
                    objects.Remove(n);
                }
                go.transform._parent?.children.Remove(go.transform);
            }
            else if (o is Component c)
            {
                // Destroying a Transform is silently ignored here; Unity also refuses it but logs
                // an error.
                if (c is Transform) return;
                if (c is Behaviour b)
                {
                    b.Deactivate();
                    if (b.awoken) b.Send("OnDestroy");
                    behaviours.Remove(b);
                }
                c.destroyed = true;
                c._go?.components.Remove(c);
            }
            else o.destroyed = true;
            StopCoroutines(co => co.owner.destroyed);
        }

        internal static void LoadScene(string name)
        {
            if (inFrame) pendingScene = name;
            else LoadNow(name);
        }

        static void LoadNow(string name)
        {
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && go.transform._parent == null && !go.keep) DestroyNow(go);
            sceneName = name;
            deferDepth++;
            try
            {
                // An unregistered scene name still unloads the current scene's objects and leaves
                // an empty scene under that name; Unity instead logs an error and keeps the
                // current scene.
                if (scenes.TryGetValue(name, out Action build)) build();
            }
            catch (Exception e) { Debug.LogException(e); }
            finally { EndDefer(); }
        }

        internal static void RaisePageScript(string script)
        {
            Debug.Log("[Page] " + script);
            PageScript?.Invoke(script);
        }
    }
}
