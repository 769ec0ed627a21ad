// Stand-in for Unity's Object, GameObject, Component, Behaviour, MonoBehaviour (not Unity): null rules, Instantiate, Destroy, messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Instantiate first builds all the new GameObjects and components, recording each
    /// source-to-copy pair, and only then copies fields, so a reference anywhere in the tree can be
    /// remapped to its copy whatever order the components come in. Destroying, activating and
    /// enabling all pass the real work to Engine.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Object
    {
        static int nextId;
        [NonSerialized] internal bool destroyed, dying;
        [NonSerialized] int id = ++nextId;
        [NonSerialized] string _name = "";
        public virtual string name { get => _name; set => _name = value; }
        public override string ToString() => name + " (" + GetType().Name + ")";
        // A destroyed object (or a component of a destroyed object) equals null and is false.
        internal virtual bool Alive => !destroyed;
        static bool IsNull(Object o) => ReferenceEquals(o, null) || !o.Alive;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object ob ? this == ob : o == null && IsNull(this);
        public override int GetHashCode() => id;

        public static Object Instantiate(Object original) => Clone(original, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, position, rotation);
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) { if (obj) Engine.QueueDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
        /// <summary>
        /// Unity refuses to destroy an asset unless allowDestroyingAssets is true; here the flag is
        /// ignored and both overloads go straight to Engine.DestroyNow.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => Engine.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go) go.transform.root.gameObject.keep = true;
        }
        public static Object FindObjectOfType(Type type) =>
            Engine.Active<Component>().FirstOrDefault(c => c.Alive && type.IsInstanceOfType(c));

        // Clones the whole GameObject hierarchy of `original`; references into it are remapped into the clone.
        static Object Clone(Object original, Vector3? pos, Quaternion? rot)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo is null)
            {
                // Unity's Instantiate of a Mesh or other asset copies its data; apart from
                // Material, this memberwise clone shares arrays and other referenced objects with
                // the original, so a cloned Mesh holds the same vertex array as its source.
                var o = original is Material m ? new Material(m) : (Object)original.MemberwiseClone();
                o.id = ++nextId; o.name = original.name + "(Clone)";
                return o;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            var root = CloneTree(srcGo, map, pairs);
            foreach (var (s, d) in pairs) { CopyFields(s, d, map, 0); Fill(d, 0); }
            root.name = srcGo.name + "(Clone)";
            if (pos.HasValue) root.transform.position = pos.Value;
            if (rot.HasValue) root.transform.rotation = rot.Value;
            Engine.Refresh(root);
            return map[original];
        }
        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var g = new GameObject(src.name) { tag = src.tag, layer = src.layer, own = src.own };
            map[src] = g;
            foreach (var c in src.comps.Where(c => c.Alive).ToList())
            {
                var d = c is Transform ? g.transform : (Component)Activator.CreateInstance(c.GetType(), true);
                if (!(c is Transform)) { d.go = g; g.comps.Add(d); }
                map[c] = d; pairs.Add((c, d));
            }
            foreach (var ch in src.transform.children.ToList())
            {
                var cg = CloneTree(ch.gameObject, map, pairs);
                cg.transform.parentRaw = g.transform; g.transform.children.Add(cg.transform);
            }
            return g;
        }

        // Serialized fields: every field of the stand-ins' own types; public or [SerializeField] fields of the game's.
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var fs)) return fs;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && !typeof(Delegate).IsAssignableFrom(f.FieldType)
                        && (t.Assembly == typeof(Object).Assembly || (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType)))
                        list.Add(f);
            return fieldCache[type] = list.ToArray();
        }
        static bool Serializable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsValueType || t.IsClass && !t.IsGenericType) && (t.Namespace == "UnityEngine" || t.IsDefined(typeof(SerializableAttribute), false));
        }
        // Unity's serializer never leaves a serialized array, list, string or [Serializable] class field of a script null.
        internal static void Fill(object target, int depth)
        {
            if (depth > 7) return;
            foreach (var f in Fields(target.GetType()))
            {
                if (f.DeclaringType.Assembly == typeof(Object).Assembly || f.GetValue(target) != null) continue;
                var t = f.FieldType;
                object v = t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : t == typeof(string) ? ""
                    : typeof(Object).IsAssignableFrom(t) || t.IsAbstract || t.GetConstructor(Type.EmptyTypes) == null ? null : Activator.CreateInstance(t);
                if (v == null) continue;
                f.SetValue(target, v);
                if (!t.IsArray && t != typeof(string) && !(v is IList)) Fill(v, depth + 1);
            }
        }
        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in Fields(src.GetType())) f.SetValue(dst, CloneValue(f.GetValue(src), map, depth));
        }
        static object CloneValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var c) ? c : o;
                case string _: return v;
                case Array a:
                    var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) na.SetValue(CloneValue(a.GetValue(i), map, depth), i);
                    return na;
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in l) nl.Add(CloneValue(e, map, depth));
                    return nl;
            }
            var t = v.GetType();
            if (t.IsValueType || !t.IsDefined(typeof(SerializableAttribute), false) || depth > 7) return v;
            var n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(v, n, map, depth + 1);
            return n;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;
        internal override bool Alive => !destroyed && go is object && !go.destroyed;
        internal virtual void OnLive(bool live) { }
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public override string name { get => go?.name; set { if (go is object) go.name = value; } }
        public string tag { get => go.tag; set => go.tag = value; }
        public Rigidbody rigidbody => GetComponent<Rigidbody>();
        public Collider collider => GetComponent<Collider>();
        public Renderer renderer => GetComponent<Renderer>();
        public Animation animation => GetComponent<Animation>();
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type t) => go.GetComponent(t);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public Component[] GetComponentsInChildren(Type t, bool includeInactive = false) => go.GetComponentsInChildren(t, includeInactive);
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.SendMessage(methodName, value, options);
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set { if (_enabled == value) return; _enabled = value; if (go is object) Engine.Sync(this); }
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner; internal string method;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done; internal double resumeAt; internal object waitFor; internal int lastFrame;
        internal readonly List<Coroutine> waiters = new List<Coroutine>();
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, onEnabled, started;
        [NonSerialized] internal List<Coroutine> coroutines = new List<Coroutine>();
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartRoutine(this, routine, null);
        public Coroutine StartCoroutine(string methodName)
        {
            var m = Engine.FindMethod(GetType(), methodName, 0);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            return Engine.StartRoutine(this, Engine.Live(go) ? (IEnumerator)m.Invoke(this, null) : null, methodName);
        }
        // Stops the coroutines started by this name.
        public void StopCoroutine(string methodName) { foreach (var c in coroutines.Where(c => c.method == methodName).ToList()) Engine.StopRoutine(c); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.AddInvoke(this, methodName, time, repeatRate);
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> comps = new List<Component>();
        [NonSerialized] internal bool own = true, keep, prefab;
        [NonSerialized] readonly Transform t;
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            t = new Transform { go = this };
            comps.Add(t);
            Engine.Register(this);
        }
        public Transform transform => t;
        public GameObject gameObject => this;
        public Rigidbody rigidbody => GetComponent<Rigidbody>();
        public Collider collider => GetComponent<Collider>();
        public Renderer renderer => GetComponent<Renderer>();
        public Animation animation => GetComponent<Animation>();

        // Unity 3's `active`: the object's own flag. It takes part only while it and its parents are active.
        public bool active { get => own; set { if (own == value) return; own = value; Engine.Refresh(this); } }
        public bool activeInHierarchy => own && !destroyed && (t.parentRaw is null || t.parentRaw.gameObject.activeInHierarchy);
        public void SetActiveRecursively(bool state)
        {
            foreach (var g in Tree(true).ToList()) g.own = state;
            Engine.Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return t;
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this; comps.Add(c); Fill(c, 0);
            Engine.Sync(c);
            return c;
        }

        IEnumerable<Component> Live => comps.Where(c => c.Alive);
        public T GetComponent<T>() => Live.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => Live.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => Live.OfType<T>().ToArray();
        internal IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var c in t.children.ToList()) foreach (var g in c.gameObject.Tree(includeInactive)) yield return g;
        }
        public T GetComponentInChildren<T>() => Tree(false).SelectMany(g => g.GetComponents<T>()).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Tree(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => Tree(includeInactive).SelectMany(g => g.Live.Where(type.IsInstanceOfType)).ToArray();

        // Calls the named method (any visibility, no parameter or one taking the value) on every script of an active object.
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (!Engine.Deliver(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // By name, or by path ("a/b", "/root/b"), among active objects.
        public static GameObject Find(string name)
        {
            var segs = name.Split('/').Where(p => p.Length > 0).ToArray();
            if (segs.Length == 0) return null;
            foreach (var g in Engine.LiveObjects())
            {
                if (g.name != segs[segs.Length - 1] || !g.activeInHierarchy) continue;
                var x = g.t; int i = segs.Length - 1;
                while (i > 0 && x.parentRaw != null && x.parentRaw.name == segs[i - 1]) { x = x.parentRaw; i--; }
                if (i == 0 && (!name.StartsWith("/") || x.parentRaw == null)) return g;
            }
            return null;
        }
    }
}
