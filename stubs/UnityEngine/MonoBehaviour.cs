// Stand-in for the Unity engine (UnityEngine): Behaviour, MonoBehaviour, coroutines, Invoke, and the
// frame loop (EngineLoop, stand-in only) that the host and the tests step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (this is MonoBehaviour m) EngineLoop.EnabledChanged(m);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, onEnabled, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(this, routine);
            EngineLoop.coroutines.Add(co);
            co.Run();
            return co;
        }

        public void Invoke(string methodName, float time) { EngineLoop.AddInvoke(this, methodName, time, 0f); }

        public void InvokeRepeating(string methodName, float time, float repeatRate) { EngineLoop.AddInvoke(this, methodName, time, repeatRate); }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal object wait;
        internal int frame;
        float until;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool WaitsEndOfFrame { get { return wait is WaitForEndOfFrame; } }

        internal bool Ready
        {
            get
            {
                if (wait is WaitForEndOfFrame) return false;
                if (wait is Coroutine c) return c.done;
                return frame < Time.frameCount && (!(wait is WaitForSeconds) || Time.time >= until);
            }
        }

        internal void Run()
        {
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    done = true;
                    break;
                }
                if (done) break;
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0) done = true;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                wait = y;
                frame = Time.frameCount;
                if (y is WaitForSeconds w) until = Time.time + w.seconds;
                return;
            }
            EngineLoop.coroutines.Remove(this);
            foreach (Coroutine waiting in EngineLoop.coroutines.ToArray())
                if (!waiting.done && waiting.wait == (object)this) waiting.Run();
        }
    }

    public static class EngineLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<KeyValuePair<string, bool>> loads = new List<KeyValuePair<string, bool>>();
        internal static readonly List<Action> nextFrame = new List<Action>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static bool building;

        sealed class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public float due, rate;
        }

        public static bool QuitRequested { get; internal set; }

        // A scene builder runs like a scene load: the objects it creates get Awake and OnEnable when it returns,
        // after it has wired their fields.
        public static void RegisterScene(string name, Action build) { scenes[name] = build; }

        // A registered GameObject becomes an asset (a prefab): out of the scene, no lifecycle; its copies
        // made by Instantiate are live. Build it inactive if its components must not wake.
        public static void RegisterResource(string path, Object obj)
        {
            resources[path] = obj;
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (ReferenceEquals(go, null)) return;
            go.isAsset = true;
            Untrack(go);
        }

        public static void Step(float deltaTime)
        {
            EndOfFrame();
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += Time.deltaTime;
            Time.timeSinceLevelLoad += Time.deltaTime;
            // realtimeSinceStartup moves only by the stepped deltaTime in this stub, so it never
            // runs ahead of the steps; in Unity it follows the real clock whether or not frames
            // advance.
            Time.realtimeSinceStartup += deltaTime;
            Action[] actions = nextFrame.ToArray();
            nextFrame.Clear();
            foreach (Action a in actions) a();

            MonoBehaviour[] snapshot = behaviours.ToArray();
            foreach (MonoBehaviour b in snapshot)
            {
                if (b.started || !Runs(b)) continue;
                b.started = true;
                MethodInfo m = Method(b.GetType(), "Start", 0);
                if (m == null) continue;
                object r = Call(b, m, null);
                if (r is IEnumerator e && Runs(b)) b.StartCoroutine(e);
            }
            // FixedUpdate runs exactly once per Step here, whatever deltaTime is (0.5 or 0.001
            // alike), always just before Update; Unity instead runs it zero or more times per
            // frame on its fixed timestep, so physics-paced code sees a different call count here.
            foreach (MonoBehaviour b in snapshot)
                if (b.started && Runs(b)) Call(b, "FixedUpdate");
            foreach (MonoBehaviour b in snapshot)
                if (b.started && Runs(b)) Call(b, "Update");

            foreach (Invocation inv in invokes.ToArray())
            {
                if (inv.due > Time.time || !invokes.Contains(inv)) continue;
                if (inv.rate > 0f) inv.due += inv.rate;
                else invokes.Remove(inv);
                // A method name with no matching method is skipped silently here, and a one-shot
                // entry is still removed; Unity logs an error that the invoked method couldn't be
                // called.
                Call(inv.owner, inv.method);
            }

            foreach (Coroutine co in coroutines.ToArray())
                if (!co.done && co.Ready) co.Run();

            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.started && Runs(b)) Call(b, "LateUpdate");

            foreach (Coroutine co in coroutines.ToArray())
                if (!co.done && co.WaitsEndOfFrame) co.Run();

            EndOfFrame();
        }

        // What was destroyed goes before the levels asked for are loaded, also for taps between frames.
        static void EndOfFrame()
        {
            while (destroyQueue.Count > 0)
            {
                Object o = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                DestroyNow(o);
            }
            RunLoads();
        }

        public static void Reset()
        {
            foreach (GameObject g in objects.ToArray())
                if (ReferenceEquals(g.transform.parentT, null)) DestroyNow(g);
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            loads.Clear();
            nextFrame.Clear();
            Time.Reset();
            Application.Reset();
            PlayerPrefs.Reset();
            Network.Reset();
            QuitRequested = false;
        }

        static bool Runs(MonoBehaviour b)
        {
            return !b.destroyed && b.awoken && b.enabledFlag && b.gameObject.activeInHierarchy;
        }

        internal static void RequestLoad(string name, bool additive) { loads.Add(new KeyValuePair<string, bool>(name, additive)); }

        static void RunLoads()
        {
            while (loads.Count > 0)
            {
                KeyValuePair<string, bool> load = loads[0];
                loads.RemoveAt(0);
                if (!scenes.TryGetValue(load.Key, out Action build))
                {
                    Debug.LogError("Level '" + load.Key + "' couldn't be loaded because it has not been registered.");
                    continue;
                }
                if (!load.Value)
                {
                    foreach (GameObject g in objects.ToArray())
                        if (ReferenceEquals(g.transform.parentT, null) && !g.keepOnLoad) DestroyNow(g);
                    Time.timeSinceLevelLoad = 0f;
                }
                Application.loadedLevelName = load.Key;
                building = true;
                try
                {
                    build();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
                building = false;
                foreach (MonoBehaviour m in behaviours.ToArray())
                    if (!m.destroyed && m.gameObject.activeInHierarchy) Wake(m);
            }
        }

        internal static void QueueDestroy(Object obj) { destroyQueue.Add(obj); }

        static void Subtree(GameObject g, List<GameObject> list)
        {
            list.Add(g);
            foreach (Transform c in g.transform.children) Subtree(c.go, list);
        }

        internal static void Track(GameObject root)
        {
            List<GameObject> list = new List<GameObject>();
            Subtree(root, list);
            foreach (GameObject g in list)
            {
                objects.Add(g);
                foreach (Component c in g.components)
                    if (c is MonoBehaviour m) behaviours.Add(m);
            }
        }

        static void Untrack(GameObject root)
        {
            List<GameObject> list = new List<GameObject>();
            Subtree(root, list);
            foreach (GameObject g in list)
            {
                objects.Remove(g);
                foreach (Component c in g.components)
                    if (c is MonoBehaviour m) Forget(m);
            }
        }

        static void Forget(MonoBehaviour m)
        {
            behaviours.Remove(m);
            invokes.RemoveAll(i => i.owner == (object)m);
            foreach (Coroutine co in coroutines.ToArray())
                if (co.owner == (object)m) { co.done = true; coroutines.Remove(co); }
        }

        internal static void Added(Component c)
        {
            if (!(c is MonoBehaviour m)) return;
            if (!c.transform.root.gameObject.isAsset) behaviours.Add(m);
            if (c.gameObject.activeInHierarchy && !building) Wake(m);
        }

        static void Wake(MonoBehaviour m)
        {
            if (!m.awoken)
            {
                m.awoken = true;
                Call(m, "Awake");
            }
            if (m.enabledFlag && !m.onEnabled && !m.destroyed && m.gameObject.activeInHierarchy)
            {
                m.onEnabled = true;
                Call(m, "OnEnable");
            }
        }

        internal static void EnabledChanged(MonoBehaviour m)
        {
            if (m.destroyed || !m.gameObject.activeInHierarchy || building && !m.awoken) return;
            if (m.enabledFlag) Wake(m);
            else if (m.onEnabled)
            {
                m.onEnabled = false;
                Call(m, "OnDisable");
            }
        }

        internal static void ActiveChanged(GameObject g, bool wasActive)
        {
            bool now = g.activeInHierarchy;
            if (now == wasActive) return;
            List<GameObject> list = new List<GameObject>();
            Subtree(g, list);
            foreach (GameObject o in list)
            {
                foreach (Component c in o.components.ToArray())
                {
                    if (!(c is MonoBehaviour m) || m.destroyed) continue;
                    if (now)
                    {
                        if (o.activeInHierarchy && !building) Wake(m);
                    }
                    else
                    {
                        foreach (Coroutine co in coroutines.ToArray())
                            if (co.owner == (object)m) { co.done = true; coroutines.Remove(co); }
                        if (m.onEnabled)
                        {
                            m.onEnabled = false;
                            Call(m, "OnDisable");
                        }
                    }
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted.");
                return;
            }
            if (obj is GameObject g)
            {
                List<GameObject> list = new List<GameObject>();
                Subtree(g, list);
                foreach (GameObject o in list)
                    foreach (Component c in o.components.ToArray())
                        if (c is MonoBehaviour m) Finish(m);
                Transform p = g.transform.parentT;
                if (!ReferenceEquals(p, null)) p.children.Remove(g.transform);
                g.transform.parentT = null;
                foreach (GameObject o in list)
                {
                    o.destroyed = true;
                    objects.Remove(o);
                    foreach (Component c in o.components) c.destroyed = true;
                }
                return;
            }
            if (obj is Component comp)
            {
                if (comp is MonoBehaviour m) Finish(m);
                comp.gameObject.components.Remove(comp);
            }
            obj.destroyed = true;
        }

        static void Finish(MonoBehaviour m)
        {
            if (m.destroyed) return;
            Forget(m);
            if (m.onEnabled)
            {
                m.onEnabled = false;
                Call(m, "OnDisable");
            }
            if (m.awoken) Call(m, "OnDestroy");
            m.destroyed = true;
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate)
        {
            invokes.Add(new Invocation { owner = owner, method = method, due = Time.time + time, rate = rate });
        }

        internal static MethodInfo Method(Type type, string name, int args)
        {
            string key = type.FullName + ":" + name + ":" + args;
            if (methods.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length == args && !m.IsGenericMethodDefinition) { found = m; break; }
                }
            }
            return methods[key] = found;
        }

        static object Call(Component c, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(c, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException ?? e);
                return null;
            }
        }

        static void Call(Component c, string name)
        {
            MethodInfo m = Method(c.GetType(), name, 0);
            if (m != null) Call(c, m, null);
        }

        // SendMessage and RPC delivery: a method with no argument or with one.
        internal static bool CallMessage(Component c, string name, object value)
        {
            MethodInfo m0 = Method(c.GetType(), name, 0), m1 = Method(c.GetType(), name, 1);
            if (m1 != null && (value == null ? m0 == null : m1.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
                Call(c, m1, new object[] { value });
            else if (m0 != null)
                Call(c, m0, null);
            else
                return false;
            return true;
        }

        internal static bool CallWithArgs(Component c, string name, object[] args)
        {
            MethodInfo m = Method(c.GetType(), name, args.Length);
            if (m == null) return false;
            Call(c, m, args);
            return true;
        }
    }
}
