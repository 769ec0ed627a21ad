// Stand-in for Unity's rendering, audio, animation and camera types (not Unity): nothing is drawn or heard; values are kept.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Animation states move only when Advance is called with a frame time, and an AudioSource
    /// measures its clip length against Time.unscaled, so isPlaying, queued playback and looping
    /// change over frames even though no sound or image is produced.
    /// </summary>
    public class Texture : Object { }

    public class TextAsset : Object
    {
        public byte[] bytes { get; set; } = new byte[0];
        public string text => System.Text.Encoding.UTF8.GetString(bytes);
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public Material() { }
        public Material(Material source) { name = source.name; renderQueue = source.renderQueue; foreach (var kv in source.props) props[kv.Key] = kv.Value; }
        public int renderQueue { get; set; } = 2000;
        T Get<T>(string p, T d) => props.TryGetValue(p, out var v) ? (T)v : d;
        public Color color { get => Get("_Color", new Color(1, 1, 1)); set => props["_Color"] = value; }
        public Vector2 GetTextureOffset(string p) => Get(p + " offset", Vector2.zero);
        public void SetTextureOffset(string p, Vector2 o) => props[p + " offset"] = o;
        public Vector2 GetTextureScale(string p) => Get(p + " scale", new Vector2(1, 1));
        public void SetTextureScale(string p, Vector2 s) => props[p + " scale"] = s;
    }

    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        [NonSerialized] bool[] owned = new bool[0];
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get => First; set => SetFirst(value, false); }
        public Material[] sharedMaterials => (Material[])shared.Clone();
        // Reading `material(s)` gives this renderer its own copies, as Unity does; setting them uses what is given.
        public Material material { get { Own(); return First; } set => SetFirst(value, true); }
        public Material[] materials
        {
            get { Own(); return (Material[])shared.Clone(); }
            set { shared = (Material[])(value ?? new Material[0]).Clone(); owned = shared.Select(_ => true).ToArray(); }
        }
        Material First => shared.Length > 0 ? shared[0] : null;
        void SetFirst(Material m, bool own) { if (shared.Length == 0) shared = new Material[1]; Array.Resize(ref owned, shared.Length); shared[0] = m; owned[0] = own; }
        void Own()
        {
            Array.Resize(ref owned, shared.Length);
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

    public struct BoneWeight { public int boneIndex0; public float weight0; }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];
        public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
        public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
    }

    public class MeshFilter : Component
    {
        Mesh shared;
        [NonSerialized] bool owned;
        public Mesh sharedMesh { get => shared; set { shared = value; owned = false; } }
        // Reading `mesh` gives this filter its own copy (or a new empty mesh), as Unity does.
        public Mesh mesh
        {
            get
            {
                if (!shared) shared = new Mesh();
                else if (!owned)
                    shared = new Mesh { name = shared.name + " Instance", vertices = (Vector3[])shared.vertices.Clone(), normals = (Vector3[])shared.normals.Clone(),
                        uv = (Vector2[])shared.uv.Clone(), triangles = (int[])shared.triangles.Clone(), boneWeights = (BoneWeight[])shared.boneWeights.Clone(), bindposes = (Matrix4x4[])shared.bindposes.Clone() };
                owned = true; return shared;
            }
            set { shared = value; owned = true; }
        }
    }

    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool mute { get; set; }
        public bool loop { get; set; }
        [NonSerialized] bool playing, woke;
        [NonSerialized] double since;
        public AudioClip LastPlayed { get; private set; }
        public bool isPlaying => playing && (loop || !clip || clip.length <= 0f || Time.unscaled - since < clip.length);
        public void Play() { if (!clip) return; playing = true; since = Time.unscaled; LastPlayed = clip; }
        public void Stop() => playing = false;
        /// <summary>
        /// Unity plays the clip at volume times volumeScale alongside anything already playing;
        /// this stub only records the clip in LastPlayed, ignores volumeScale and leaves isPlaying
        /// untouched.
        /// </summary>
        public void PlayOneShot(AudioClip c, float volumeScale = 1f) { if (c) LastPlayed = c; }
        internal override void OnLive(bool live)
        {
            if (!live) playing = false;
            else if (!woke) { woke = true; Play(); } // plays on awake, as Unity's default does
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }

    /// <summary>
    /// Unity's WrapMode also has PingPong (4) and ClampForever (8); this stub has only these three,
    /// and Advance treats every mode but Loop as Once.
    /// </summary>
    public enum WrapMode { Default = 0, Once = 1, Loop = 2 }

    public class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
    }

    public class AnimationState
    {
        public AnimationClip clip { get; internal set; }
        public string name { get; internal set; }
        public float time { get; set; }
        public float speed { get; set; } = 1f;
        public bool enabled { get; set; }
        public float length => clip ? clip.length : 0f;
    }

    // A state plays while its time, moved by speed each frame, stays in 0..length; then it stops and rewinds (or loops).
    public class Animation : Behaviour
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
                states = states ?? new Dictionary<string, AnimationState>();
                foreach (var c in clips.Append(clip))
                    if (c && !states.ContainsKey(c.name)) states[c.name] = new AnimationState { clip = c, name = c.name };
                return states;
            }
        }
        public void AddClip(AnimationClip c, string newName)
        {
            if (!c) return;
            clips.Add(c);
            States[newName] = new AnimationState { clip = c, name = newName };
        }
        public AnimationState this[string name] => States.TryGetValue(name, out var s) ? s : null;
        public bool isPlaying => States.Values.Any(s => s.enabled);

        public bool Play() => clip && Play(clip.name);
        public bool Play(string name)
        {
            var s = this[name];
            if (s == null) { Debug.Log("The animation state " + name + " could not be played because it couldn't be found!"); return false; }
            foreach (var o in States.Values) if (o != s && o.enabled) { o.enabled = false; o.time = 0f; }
            s.enabled = true;
            return true;
        }
        /// <summary>
        /// Unity's PlayQueued returns a new state that copies the clip; this stub queues the name
        /// itself and returns the existing state, which may be null, and a queued name that cannot
        /// be found is logged only when it is dequeued.
        /// </summary>
        public AnimationState PlayQueued(string name)
        {
            if (isPlaying) queued.Enqueue(name); else Play(name);
            return this[name];
        }
        public void Stop() { foreach (var s in States.Values) { s.enabled = false; s.time = 0f; } queued.Clear(); }
        public void Rewind() { foreach (var s in States.Values) s.time = 0f; }

        internal void Advance(float dt)
        {
            foreach (var s in States.Values.Where(s => s.enabled).ToList())
            {
                s.time += s.speed * dt;
                if (s.time >= 0f && s.time <= s.length) continue;
                if (wrapMode == WrapMode.Loop && s.length > 0f)
                    s.time -= (float)Math.Floor(s.time / s.length) * s.length;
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
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public static Camera main => Engine.LiveObjects().Where(g => g.activeInHierarchy && g.tag == "MainCamera")
            .SelectMany(g => g.GetComponents<Camera>()).FirstOrDefault(c => c.enabled);
        // A pinhole projection centred on the screen.
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var d = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float f = Screen.height * 0.5f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float k = d.z == 0f ? f : f / d.z;
            return new Vector3(Screen.width * 0.5f + d.x * k, Screen.height * 0.5f + d.y * k, d.z);
        }
    }
}
