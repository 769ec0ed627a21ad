// Stand-in for Unity's physics types (not Unity): nothing is simulated; bodies move by their velocity each fixed step.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, no collisions are detected, and Step moves a body by its drag-damped velocity
    /// alone, without gravity or rotation.
    /// </summary>
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();
        static (int, int) Pair(int a, int b) => a < b ? (a, b) : (b, a);
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore) ignored.Add(Pair(layer1, layer2)); else ignored.Remove(Pair(layer1, layer2));
        }
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => ignored.Contains(Pair(layer1, layer2));
        internal static void Reset() { gravity = new Vector3(0f, -9.81f, 0f); ignored.Clear(); }
    }

    public class Rigidbody : Component
    {
        [NonSerialized] Vector3 v, av;
        public Vector3 velocity { get => v; set => v = value; }
        public Vector3 angularVelocity { get => av; set => av = value; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public void WakeUp() { }
        /// <summary>
        /// Unity applies added forces during the next physics step; here velocity changes at once,
        /// with Force and Acceleration scaled by Time.fixedDeltaTime and a non-positive mass
        /// treated as 1.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            float dt = Time.fixedDeltaTime, m = mass > 0f ? mass : 1f;
            v += mode == ForceMode.Force ? force / m * dt : mode == ForceMode.Acceleration ? force * dt : mode == ForceMode.Impulse ? force / m : force;
        }
        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddForce(new Vector3(x, y, z), mode);
        internal void Step(float dt)
        {
            if (drag > 0f) v *= Mathf.Clamp01(1f - drag * dt);
            if (v != Vector3.zero) transform.position += v * dt;
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody
        {
            get { for (var t = transform; t != null; t = t.parentRaw) { var rb = t.gameObject.GetComponent<Rigidbody>(); if (rb) return rb; } return null; }
        }
    }

    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody => collider ? collider.attachedRigidbody : null;
        public GameObject gameObject => collider ? collider.gameObject : null;
        public Transform transform => collider ? collider.transform : null;
    }
}
