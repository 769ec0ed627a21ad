// Stand-in for Unity's rendering, audio, animation and camera types (not Unity): nothing is drawn or heard; values are kept.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; set; } = 1;
        public int height { get; set; } = 1;
    }
    public class Texture2D : Texture { public Texture2D(int width, int height) { this.width = width; this.height = height; } }

    public class TextAsset : Object
    {
        public byte[] bytes { get; set; } = new byte[0];
        public string text { get => System.Text.Encoding.UTF8.GetString(bytes); set => bytes = System.Text.Encoding.UTF8.GetBytes(value ?? ""); }
        public override string ToString() => text;
    }

    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public Material(Material source)
        {
            name = source.name; shader = source.shader; renderQueue = source.renderQueue;
            foreach (var kv in source.props) props[kv.Key] = kv.Value;
        }
        public Material(Shader shader) { this.shader = shader; }
        public Material() { }
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        T Get<T>(string p, T d) => props.TryGetValue(p, out var v) ? (T)v : d;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }
        public Color GetColor(string p) => Get(p, Color.white);
        public void SetColor(string p, Color c) => props[p] = c;
        public Texture GetTexture(string p) => Get<Texture>(p, null);
        public void SetTexture(string p, Texture t) => props[p] = t;
        public Vector2 GetTextureOffset(string p) => Get(p + "_ST_Offset", Vector2.zero);
        public void SetTextureOffset(string p, Vector2 o) => props[p + "_ST_Offset"] = o;
        public Vector2 GetTextureScale(string p) => Get(p + "_ST_Scale", Vector2.one);
        public void SetTextureScale(string p, Vector2 s) => props[p + "_ST_Scale"] = s;
        public float GetFloat(string p) => Get(p, 0f);
        public void SetFloat(string p, float f) => props[p] = f;
        public bool HasProperty(string p) => props.ContainsKey(p);
    }

    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        [NonSerialized] bool[] owned = new bool[0];
        public bool enabled { get; set; } = true;
        public bool castShadows { get; set; } = true;
        public bool receiveShadows { get; set; } = true;
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
        public Material sharedMaterial { get => shared.Length > 0 ? shared[0] : null; set => sharedMaterials = new[] { value }; }
        public Material[] sharedMaterials { get => (Material[])shared.Clone(); set { shared = (Material[])(value ?? new Material[0]).Clone(); owned = new bool[shared.Length]; } }
        // Reading `material(s)` gives this renderer its own copies, as Unity does.
        public Material material
        {
            get { Own(); return shared.Length > 0 ? shared[0] : null; }
            set { if (shared.Length == 0) { shared = new Material[1]; owned = new bool[1]; } shared[0] = value; owned[0] = true; }
        }
        public Material[] materials
        {
            get { Own(); return (Material[])shared.Clone(); }
            set { sharedMaterials = value; for (int i = 0; i < owned.Length; i++) owned[i] = true; }
        }
        void Own()
        {
            if (owned == null || owned.Length != shared.Length) owned = new bool[shared.Length];
            for (int i = 0; i < shared.Length; i++)
                if (!owned[i] && shared[i]) { shared[i] = new Material(shared[i]) { name = shared[i].name + " (Instance)" }; owned[i] = true; }
        }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones { get; set; } = new Transform[0];
        public Mesh sharedMesh { get; set; }
    }

    public struct BoneWeight
    {
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
        public float weight0, weight1, weight2, weight3;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];
        public Color[] colors { get; set; } = new Color[0];
        public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
        public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
        public int vertexCount => vertices.Length;
        public Bounds bounds { get; set; }
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(vertices[0], Vector3.zero); foreach (var v in vertices) b.Encapsulate(v); bounds = b;
        }
        public void RecalculateNormals() { if (normals.Length != vertices.Length) normals = vertices.Select(_ => Vector3.up).ToArray(); }
        public void Clear() { vertices = normals = new Vector3[0]; uv = new Vector2[0]; triangles = new int[0]; boneWeights = new BoneWeight[0]; }
    }

    public class MeshFilter : Component
    {
        Mesh shared;
        [NonSerialized] bool owned;
        public Mesh sharedMesh { get => shared; set { shared = value; owned = false; } }
        public Mesh mesh
        {
            get
            {
                if (!owned && shared)
                {
                    var src = shared;
                    shared = new Mesh { name = src.name + " Instance", vertices = (Vector3[])src.vertices.Clone(), normals = (Vector3[])src.normals.Clone(),
                        uv = (Vector2[])src.uv.Clone(), triangles = (int[])src.triangles.Clone(), colors = (Color[])src.colors.Clone(),
                        boneWeights = (BoneWeight[])src.boneWeights.Clone(), bindposes = (Matrix4x4[])src.bindposes.Clone(), bounds = src.bounds };
                }
                owned = true; return shared;
            }
            set { shared = value; owned = true; }
        }
    }

    public class AudioClip : Object
    {
        public float length { get; set; }
        public int frequency { get; set; } = 44100;
        public int channels { get; set; } = 2;
        public int samples => (int)(length * frequency);
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool mute { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        [NonSerialized] bool playing, woke;
        [NonSerialized] double since;
        [NonSerialized] AudioClip last;
        public AudioClip LastPlayed => last;
        public float time => playing ? (float)(Time.unscaled - since) : 0f;
        public bool isPlaying => playing && (loop || clip == null || clip.length <= 0f || time < clip.length);
        public void Play() { if (!clip) return; playing = true; since = Time.unscaled; last = clip; }
        public void Play(ulong delay) => Play();
        public void Stop() => playing = false;
        public void Pause() => playing = false;
        public void PlayOneShot(AudioClip c) => PlayOneShot(c, 1f);
        public void PlayOneShot(AudioClip c, float volumeScale) { if (c) last = c; }
        internal override void OnLive(bool live)
        {
            if (!live) { playing = false; return; }
            if (!woke) { woke = true; if (playOnAwake) Play(); }
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }

    public class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
        public float frameRate { get; set; } = 60f;
        public WrapMode wrapMode { get; set; }
    }

    public class AnimationState
    {
        public AnimationClip clip { get; internal set; }
        public string name { get; set; }
        public float time { get; set; }
        public float speed { get; set; } = 1f;
        public bool enabled { get; set; }
        public float weight { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
        public float length => clip ? clip.length : 0f;
        public float normalizedTime { get => length > 0f ? time / length : 0f; set => time = value * length; }
    }

    public class Animation : Behaviour, System.Collections.IEnumerable
    {
        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        List<AnimationClip> clips = new List<AnimationClip>();
        [NonSerialized] Dictionary<string, AnimationState> states;
        [NonSerialized] readonly Queue<string> queued = new Queue<string>();
        [NonSerialized] bool woke;

        Dictionary<string, AnimationState> States
        {
            get
            {
                if (states == null) states = new Dictionary<string, AnimationState>();
                foreach (var c in clips.Append(clip))
                    if (c && !states.ContainsKey(c.name)) states[c.name] = new AnimationState { clip = c, name = c.name, wrapMode = c.wrapMode };
                return states;
            }
        }
        public void AddClip(AnimationClip c, string newName)
        {
            if (!c) return;
            clips.Add(c);
            States[newName] = new AnimationState { clip = c, name = newName, wrapMode = c.wrapMode };
        }
        public void RemoveClip(string name) { clips.RemoveAll(c => c && c.name == name); States.Remove(name); }
        public int GetClipCount() => States.Count;
        public AnimationClip GetClip(string name) => this[name]?.clip;
        public AnimationState this[string name] => States.TryGetValue(name, out var s) ? s : null;
        public System.Collections.IEnumerator GetEnumerator() => States.Values.ToList().GetEnumerator();
        public bool isPlaying => States.Values.Any(s => s.enabled);
        public bool IsPlaying(string name) => this[name]?.enabled == true;

        public bool Play() => clip && Play(clip.name);
        public bool Play(PlayMode mode) => Play();
        public bool Play(string name, PlayMode mode = PlayMode.StopSameLayer)
        {
            var s = this[name];
            if (s == null) { Debug.Log("The animation state " + name + " could not be played because it couldn't be found!"); return false; }
            foreach (var o in States.Values) if (o != s && o.enabled) { o.enabled = false; o.time = 0f; }
            s.enabled = true;
            return true;
        }
        public AnimationState PlayQueued(string name, QueueMode mode = QueueMode.CompleteOthers)
        {
            if (mode == QueueMode.PlayNow || !isPlaying) Play(name); else queued.Enqueue(name);
            return this[name];
        }
        public void Stop() { foreach (var s in States.Values) { s.enabled = false; s.time = 0f; } queued.Clear(); }
        public void Stop(string name) { var s = this[name]; if (s != null) { s.enabled = false; s.time = 0f; } }
        public void Rewind() { foreach (var s in States.Values) s.time = 0f; }
        public void Rewind(string name) { var s = this[name]; if (s != null) s.time = 0f; }
        public void Sample() { }
        public bool CrossFade(string name, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer) => Play(name, mode);

        internal void Advance(float dt)
        {
            foreach (var s in States.Values.Where(s => s.enabled).ToList())
            {
                s.time += s.speed * dt;
                if (s.time >= 0f && s.time <= s.length) continue;
                var wm = s.wrapMode != WrapMode.Default ? s.wrapMode : wrapMode;
                if (wm == WrapMode.Loop && s.length > 0f) s.time = Mathf.Repeat(s.time, s.length);
                else if (wm == WrapMode.ClampForever) s.time = Mathf.Clamp(s.time, 0f, s.length);
                else { s.enabled = false; s.time = 0f; }
            }
            while (!isPlaying && queued.Count > 0) Play(queued.Dequeue());
        }
        internal override void OnLive(bool live)
        {
            if (live && !woke) { woke = true; if (playAutomatically && clip) Play(); }
        }
    }

    public class ParticleSystem : Component
    {
        public bool enableEmission { get; set; } = true;
        public float emissionRate { get; set; } = 10f;
        public bool loop { get; set; } = true;
        public bool playOnAwake { get; set; } = true;
        public Color startColor { get; set; } = Color.white;
        public float startSize { get; set; } = 1f;
        public float startSpeed { get; set; } = 5f;
        public float startLifetime { get; set; } = 5f;
        [NonSerialized] bool playing, woke;
        public bool isPlaying => playing;
        public bool isStopped => !playing;
        public int particleCount => playing && enableEmission ? 1 : 0;
        public void Play() => playing = true;
        public void Play(bool withChildren) => Play();
        public void Stop() => playing = false;
        public void Stop(bool withChildren) => Stop();
        public void Pause() => playing = false;
        public void Clear() { }
        public void Emit(int count) { }
        internal override void OnLive(bool live)
        {
            if (!live) { playing = false; return; }
            if (!woke) { woke = true; if (playOnAwake) playing = true; }
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public static Camera main => Engine.LiveObjects().Where(g => g.activeInHierarchy && g.tag == "MainCamera")
            .SelectMany(g => g.GetComponents<Camera>()).FirstOrDefault(c => c.enabled);
        public static Camera current => main;
        public static Camera[] allCameras => Engine.LiveObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Camera>()).Where(c => c.enabled).ToArray();
        float Focal => orthographic ? Screen.height * 0.5f / orthographicSize : Screen.height * 0.5f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var d = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float f = Focal, k = orthographic || d.z == 0f ? f : f / d.z;
            return new Vector3(Screen.width * 0.5f + d.x * k, Screen.height * 0.5f + d.y * k, d.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            float f = Focal, k = orthographic ? 1f / f : s.z / f;
            var d = new Vector3((s.x - Screen.width * 0.5f) * k, (s.y - Screen.height * 0.5f) * k, s.z);
            return transform.position + transform.rotation * d;
        }
        public Vector3 WorldToViewportPoint(Vector3 p) { var s = WorldToScreenPoint(p); return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z); }
    }
}
