// Stand-in for the Unity player's loop (not Unity): the host-side Engine, Time, Application, AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        internal static double now, levelStart, unscaled;
        public static float time => (float)now;
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        public static float timeSinceLevelLoad => (float)(now - levelStart);
        internal static void Reset() { now = levelStart = unscaled = 0; deltaTime = 0; fixedDeltaTime = 0.02f; timeScale = 1f; frameCount = 0; }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Only isDone is offered; Unity's AsyncOperation also reports progress and has
        /// allowSceneActivation and a completed event.
        /// </summary>
        public bool isDone { get; internal set; }
    }

    public static class Application
    {
        public static int loadedLevel { get; internal set; } = -1;
        public static string loadedLevelName { get; internal set; } = "";
        public static bool isLoadingLevel => Engine.loading || Engine.pendingLoad.HasValue;
        /// <summary>
        /// Settable here, while Unity's isEditor is read-only and set by the player itself.
        /// </summary>
        public static bool isEditor { get; set; }
        public static bool QuitRequested { get; internal set; }
        public static string OpenedURL { get; internal set; }
        /// <summary>
        /// Only the request is recorded and the loop keeps running, where a Unity player would shut
        /// down.
        /// </summary>
        public static void Quit() => QuitRequested = true;
        /// <summary>
        /// The URL is only stored for the host to read; Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => OpenedURL = url;
        public static void LoadLevel(int index) => Engine.RequestLoad(index, null);
        /// <summary>
        /// Called outside a frame, the scene is built and isDone set before this returns, while
        /// Unity finishes an async load over later frames; inside a frame the load waits for the
        /// frame's end, as LoadLevel does.
        /// </summary>
        public static AsyncOperation LoadLevelAsync(int index) { var op = new AsyncOperation(); Engine.RequestLoad(index, op); return op; }
        internal static void Reset() { loadedLevel = -1; loadedLevelName = ""; QuitRequested = false; OpenedURL = null; isEditor = false; }
    }

    public static class Engine
    {
        internal static readonly Stopwatch clock = Stopwatch.StartNew();
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly SortedDictionary<int, (string name, Action build)> scenes = new SortedDictionary<int, (string, Action)>();
        internal static int building;
        internal static bool loading, inFrame;
        internal static int? pendingLoad;
        static readonly List<AsyncOperation> pendingOps = new List<AsyncOperation>();
        static readonly List<(Object obj, double at)> destroys = new List<(Object, double)>();
        class Inv { public MonoBehaviour m; public string name; public double next; public float rate; }
        static readonly List<Inv> invokes = new List<Inv>();
        const double Eps = 1e-5;

        public static bool Pacing { get; set; } = true;

        // A fresh engine. The last run's objects go first as at a quit (OnDisable, OnDestroy), so their listeners
        // leave the game's static events.
        public static void Reset()
        {
            foreach (var r in Roots) DestroyNow(r);
            foreach (var g in objects) { g.destroyed = true; foreach (var c in g.comps) c.destroyed = true; }
            objects.Clear(); scenes.Clear(); destroys.Clear(); invokes.Clear(); pendingOps.Clear();
            building = 0; loading = inFrame = false; pendingLoad = null;
            Time.Reset(); Input.Reset(); Screen.Reset(); SystemInfo.Reset(); Application.Reset(); PlayerPrefs.Reset();
            AudioListener.volume = 1f; Gizmos.Reset(); GUILayout.Drawn.Clear(); Physics.Reset();
            QualitySettings.Reset(); Random.Reset();
        }

        public static void RegisterScene(int index, string name, Action build) => scenes[index] = (name, build);

        internal static void RequestLoad(int index, AsyncOperation op)
        {
            if (op != null) pendingOps.Add(op);
            Load(index);
        }

        public static void Load(int index)
        {
            if (loading || inFrame) { pendingLoad = index; return; }
            loading = true;
            try
            {
                for (int? next = index; next.HasValue;)
                {
                    int i = next.Value; pendingLoad = null;
                    if (!scenes.TryGetValue(i, out var s)) Debug.LogError("Level '" + i + "' couldn't be loaded because it has not been added to the build settings.");
                    else
                    {
                        foreach (var r in Roots.Where(r => !r.keep).ToList()) DestroyNow(r);
                        Application.loadedLevel = i; Application.loadedLevelName = s.name; Time.levelStart = Time.now;
                        building++;
                        try { s.build(); } finally { building--; }
                        foreach (var r in Roots.ToList()) Refresh(r);
                    }
                    next = pendingLoad;
                }
            }
            finally
            {
                loading = false;
                foreach (var op in pendingOps) op.isDone = true;
                pendingOps.Clear();
            }
        }

        public static void Prefab(GameObject go) { go.prefab = true; Refresh(go); }
        internal static bool IsPrefab(GameObject g) { for (var t = g.transform; t != null; t = t.parentRaw) if (t.gameObject.prefab) return true; return false; }
        public static IReadOnlyList<GameObject> Roots => objects.Where(g => !g.destroyed && g.transform.parentRaw == null && !g.prefab).ToList();
        public static GameObject FindRoot(string name) => Roots.FirstOrDefault(g => g.name == name);
        internal static GameObject[] LiveObjects() => objects.Where(g => !g.destroyed && !IsPrefab(g)).ToArray();
        // The components of type T on active live objects, taken before any of them runs.
        internal static List<T> Active<T>() => objects.Where(Live).SelectMany(g => g.comps.OfType<T>()).ToList();
        internal static void Register(GameObject g) => objects.Add(g);
        internal static bool Live(GameObject g) => g is object && !g.destroyed && g.activeInHierarchy && !IsPrefab(g);

        // ---- lifecycle ----
        internal static void Refresh(GameObject root)
        {
            if (building > 0 || !root) return;
            foreach (var g in root.Tree(true).ToList()) foreach (var c in g.comps.ToList()) Sync(c);
        }
        internal static void Sync(Component c)
        {
            if (building > 0 || !c) return;
            bool live = Live(c.go);
            if (c is MonoBehaviour m)
            {
                if (live && !m.awoken) { m.awoken = true; Call(m, "Awake"); live = Live(m.go) && m.Alive; }
                bool want = live && m.enabled && m.Alive;
                if (want && !m.onEnabled) { m.onEnabled = true; Call(m, "OnEnable"); }
                else if (!want && m.onEnabled) { m.onEnabled = false; Call(m, "OnDisable"); }
                if (!Live(m.go)) StopAll(m);
            }
            else c.OnLive(live && (!(c is Behaviour b) || b.enabled));
        }

        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static MethodInfo FindMethod(Type type, string name, int args)
        {
            if (methods.TryGetValue((type, name, args), out var mi)) return mi;
            for (var t = type; t != null && mi == null; t = t.BaseType)
                mi = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args && !x.IsGenericMethodDefinition);
            return methods[(type, name, args)] = mi;
        }
        internal static object Invoke(MethodInfo mi, object target, object[] args)
        {
            try { return mi.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }
        internal static object Call(MonoBehaviour m, string name)
        {
            var mi = FindMethod(m.GetType(), name, 0);
            return mi == null ? null : Invoke(mi, m, null);
        }
        static readonly Dictionary<(Type, string), MethodInfo[]> overloads = new Dictionary<(Type, string), MethodInfo[]>();
        // Calls a message on one behaviour: a one-parameter method taking the value, or a parameterless one.
        internal static bool Message(MonoBehaviour m, string name, object value)
        {
            var type = m.GetType();
            if (!overloads.TryGetValue((type, name), out var ones))
            {
                var list = new List<MethodInfo>();
                for (var t = type; t != null; t = t.BaseType)
                    list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(x => x.Name == name && x.GetParameters().Length == 1 && !x.IsGenericMethodDefinition && list.All(y => y.GetBaseDefinition() != x.GetBaseDefinition())));
                overloads[(type, name)] = ones = list.ToArray();
            }
            var one = ones.FirstOrDefault(x => value == null ? !x.GetParameters()[0].ParameterType.IsValueType : x.GetParameters()[0].ParameterType.IsInstanceOfType(value));
            if (one != null) { Invoke(one, m, new[] { value }); return true; }
            var none = FindMethod(type, name, 0);
            if (none != null) { Invoke(none, m, null); return true; }
            if (ones.Length > 0) Debug.LogError("Failed to call function " + name + " of class " + type.Name + ": the parameter does not take " + (value ?? "null"));
            return false;
        }
        internal static bool Deliver(GameObject g, string name, object value)
        {
            if (!Live(g)) return false;
            bool any = false;
            foreach (var m in g.comps.OfType<MonoBehaviour>().ToList()) if (m.Alive) any |= Message(m, name, value);
            return any;
        }

        // ---- destroy ----
        internal static void QueueDestroy(Object o, float t) => destroys.Add((o, t > 0f ? Time.now + t : -1));
        internal static void DestroyNow(Object o)
        {
            if (ReferenceEquals(o, null) || o.destroyed) return;
            if (o is GameObject g)
            {
                if (g.dying) return;
                var tree = g.Tree(true).ToList();
                foreach (var x in tree) x.dying = true;
                var behaviours = tree.SelectMany(x => x.comps.OfType<MonoBehaviour>()).ToList();
                foreach (var m in behaviours) if (m.onEnabled) { m.onEnabled = false; Call(m, "OnDisable"); }
                foreach (var m in behaviours) if (m.awoken && !m.dying) { m.dying = true; Call(m, "OnDestroy"); }
                foreach (var x in tree)
                {
                    foreach (var c in x.comps) { if (c is MonoBehaviour m) StopAll(m); else c.OnLive(false); c.destroyed = true; }
                    x.destroyed = true; objects.Remove(x);
                }
                g.transform.parentRaw?.children.Remove(g.transform);
            }
            else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted.");
            else if (o is Component c)
            {
                if (c.dying) return;
                c.dying = true;
                if (c is MonoBehaviour m)
                {
                    if (m.onEnabled) { m.onEnabled = false; Call(m, "OnDisable"); }
                    if (m.awoken) Call(m, "OnDestroy");
                    StopAll(m);
                }
                else c.OnLive(false);
                c.destroyed = true; c.go?.comps.Remove(c);
            }
            else o.destroyed = true;
        }

        // ---- coroutines and invokes ----
        internal static Coroutine StartRoutine(MonoBehaviour m, IEnumerator e, string method)
        {
            if (!Live(m.go)) { Debug.LogError("Coroutine couldn't be started because the game object '" + m.name + "' is inactive!"); return null; }
            if (e == null) return null;
            var co = new Coroutine { owner = m, method = method };
            co.stack.Push(e);
            m.coroutines.Add(co);
            Advance(co);
            return co;
        }
        internal static void StopRoutine(Coroutine co) { co.done = true; co.owner?.coroutines.Remove(co); }
        static void StopAll(MonoBehaviour m) { foreach (var co in m.coroutines.ToList()) StopRoutine(co); }
        static void Advance(Coroutine co)
        {
            co.lastFrame = Time.frameCount; co.waitFor = null; co.resumeAt = 0;
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); moved = false; co.stack.Clear(); }
                if (co.done) return;
                if (!moved)
                {
                    if (co.stack.Count > 0) co.stack.Pop();
                    if (co.stack.Count == 0)
                    {
                        StopRoutine(co);
                        foreach (var w in co.waiters) if (!w.done && w.waitFor == co && w.owner && Live(w.owner.go)) Advance(w);
                        return;
                    }
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator inner: co.stack.Push(inner); continue;
                    case WaitForSeconds w: co.resumeAt = Time.now + w.seconds; return;
                    case Coroutine c: co.waitFor = c; if (!c.done) c.waiters.Add(co); return;
                    case AsyncOperation op: co.waitFor = op; return;
                    default: return;
                }
            }
        }
        static bool Ready(Coroutine co) =>
            !co.done && co.lastFrame != Time.frameCount && co.resumeAt <= Time.now + Eps
            && !(co.waitFor is Coroutine c && !c.done) && !(co.waitFor is AsyncOperation op && !op.isDone);

        internal static void AddInvoke(MonoBehaviour m, string name, float delay, float rate) =>
            invokes.Add(new Inv { m = m, name = name, next = Time.now + delay, rate = rate });

        // ---- the frame ----
        public static void Step(int frames = 1) { for (int i = 0; i < frames; i++) Frame(); }
        public static void Wait(float seconds) => Step((int)Math.Ceiling(seconds / 0.02 - 1e-6));

        static List<MonoBehaviour> Behaviours() => Active<MonoBehaviour>();
        static bool Running(MonoBehaviour m) => m.Alive && m.enabled && Live(m.go);
        static void EnsureStarted(MonoBehaviour m)
        {
            if (m.started || !Running(m)) return;
            m.started = true;
            if (Call(m, "Start") is IEnumerator e) StartRoutine(m, e, "Start");
        }
        static void Phase(string name)
        {
            foreach (var m in Behaviours())
            {
                EnsureStarted(m);
                if (Running(m) && FindMethod(m.GetType(), name, 0) is MethodInfo mi) Invoke(mi, m, null);
            }
        }

        static void Frame()
        {
            long start = clock.ElapsedTicks;
            inFrame = true;
            try
            {
                Time.frameCount++;
                // Each frame counts as exactly 0.02 s of unscaled time, so deltaTime is 0.02 times
                // timeScale (0.01 at a timeScale of 0.5), not the measured frame time Unity uses.
                Time.deltaTime = 0.02f * Time.timeScale;
                Time.now += Time.deltaTime; Time.unscaled += 0.02;
                Input.BeginFrame();
                foreach (var m in Behaviours()) EnsureStarted(m);
                // FixedUpdate runs at most once per frame, and not at all while timeScale is 0,
                // whatever fixedDeltaTime is; Unity runs it once for each fixed step the elapsed
                // time holds, which can be zero or several per frame.
                if (Time.timeScale > 0f)
                {
                    Phase("FixedUpdate");
                    foreach (var rb in Active<Rigidbody>()) rb.Step(Time.fixedDeltaTime);
                }
                Phase("Update");
                Phase("LateUpdate");
                GUILayout.Drawn.Clear();
                // OnGUI is called once per frame here, where Unity calls it once for each GUI
                // event, with at least a layout and a repaint pass.
                Phase("OnGUI");
                // Coroutines resume after LateUpdate and OnGUI here; in Unity a coroutine waiting
                // on null or WaitForSeconds resumes after Update and before LateUpdate.
                foreach (var m in Behaviours())
                    foreach (var co in m.coroutines.ToList())
                        if (Ready(co) && Live(m.go)) Advance(co);
                foreach (var i in invokes.ToList())
                {
                    if (!invokes.Contains(i)) continue;
                    if (!i.m) { invokes.Remove(i); continue; }
                    if (i.next > Time.now + Eps) continue;
                    if (i.rate > 0f) i.next += i.rate; else invokes.Remove(i);
                    if (Live(i.m.go) && FindMethod(i.m.GetType(), i.name, 0) is MethodInfo mi) Invoke(mi, i.m, null);
                }
                foreach (var a in Active<Animation>()) if (a.enabled) a.Advance(Time.deltaTime);
                for (int pass = 0; pass < 4; pass++)
                {
                    var due = destroys.Where(d => d.at < 0 || d.at <= Time.now + Eps).ToList();
                    if (due.Count == 0) break;
                    foreach (var d in due) { destroys.Remove(d); DestroyNow(d.obj); }
                }
            }
            finally { inFrame = false; }
            if (pendingLoad.HasValue) Load(pendingLoad.Value);
            if (Pacing)
            {
                var wait = TimeSpan.FromMilliseconds(20) - TimeSpan.FromTicks((clock.ElapsedTicks - start) * TimeSpan.TicksPerSecond / Stopwatch.Frequency);
                if (wait > TimeSpan.Zero) System.Threading.Thread.Sleep(wait);
            }
        }

        // ---- contacts ----
        public static void TriggerEnter(Collider a, Collider b) => Contact("OnTriggerEnter", a, b, false);
        public static void TriggerStay(Collider a, Collider b) => Contact("OnTriggerStay", a, b, false);
        public static void TriggerExit(Collider a, Collider b) => Contact("OnTriggerExit", a, b, false);
        public static void CollisionEnter(Collider a, Collider b) => Contact("OnCollisionEnter", a, b, true);
        public static void CollisionExit(Collider a, Collider b) => Contact("OnCollisionExit", a, b, true);
        static bool Touchable(Collider c) => c && c.enabled && Live(c.go);
        static void Contact(string msg, Collider a, Collider b, bool collision)
        {
            if (!Touchable(a) || !Touchable(b)) return;
            // Each Collision is given only the other collider; no contact points or relative
            // velocity are worked out, as Unity's physics would.
            object ab = collision ? new Collision { collider = b } : (object)b, ba = collision ? new Collision { collider = a } : (object)a;
            Send(a, msg, ab); Send(b, msg, ba);
        }
        static void Send(Collider self, string msg, object arg)
        {
            Deliver(self.go, msg, arg);
            var rb = self.attachedRigidbody;
            if (rb && rb.go != self.go) Deliver(rb.go, msg, arg);
        }

        // ---- input and messages from the host ----
        public static void KeyDown(KeyCode k) => Input.pendingKeys.Add(k);
        public static void SetAxis(string name, float v) => Input.axes[name] = v;
        public static Vector3 MousePosition { get => Input.mousePosition; set => Input.mousePosition = value; }
        public static void MouseButtonDown(int b) => Input.pendingButtons.Add(b);
        public static string[] JoystickNames { get => Input.joysticks; set => Input.joysticks = value ?? new string[0]; }
        public static void SendToAll(string message) { foreach (var g in LiveObjects()) Deliver(g, message, null); }
    }
}
