// Stand-in for Unity's physics types (not Unity): nothing is simulated; bodies move by their velocity each fixed step.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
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
        public float angularDrag { get; set; } = 0.05f;
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public bool freezeRotation { get; set; }
        public bool detectCollisions { get; set; } = true;
        [NonSerialized] bool sleeping;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public void MovePosition(Vector3 p) => transform.position = p;
        public void MoveRotation(Quaternion r) => transform.rotation = r;
        public void WakeUp() => sleeping = false;
        public void Sleep() { sleeping = true; v = av = Vector3.zero; }
        public bool IsSleeping() => sleeping;
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            sleeping = false;
            float dt = Time.fixedDeltaTime, m = mass > 0f ? mass : 1f;
            switch (mode)
            {
                case ForceMode.Force: v += force / m * dt; break;
                case ForceMode.Acceleration: v += force * dt; break;
                case ForceMode.Impulse: v += force / m; break;
                default: v += force; break;
            }
        }
        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddForce(new Vector3(x, y, z), mode);
        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(transform.TransformDirection(force), mode);
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            float dt = Time.fixedDeltaTime, m = mass > 0f ? mass : 1f;
            av += mode == ForceMode.Force ? torque / m * dt : mode == ForceMode.Acceleration ? torque * dt : mode == ForceMode.Impulse ? torque / m : torque;
        }
        internal void Step(float dt)
        {
            if (isKinematic || sleeping || !Alive) return;
            if (drag > 0f) v *= Mathf.Clamp01(1f - drag * dt);
            if (angularDrag > 0f) av *= Mathf.Clamp01(1f - angularDrag * dt);
            if (v != Vector3.zero) transform.position += v * dt;
            if (!freezeRotation && av.sqrMagnitude > 1E-12f) transform.rotation = Quaternion.AngleAxis(av.magnitude * dt * Mathf.Rad2Deg, av) * transform.rotation;
        }
    }

    public struct Bounds
    {
        public Vector3 center, extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
        public Vector3 size { get => extents * 2f; set => extents = value * 0.5f; }
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;
        public bool Contains(Vector3 p) => p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y && p.z >= min.z && p.z <= max.z;
        public void Encapsulate(Vector3 p) { var lo = Vector3.Min(min, p); var hi = Vector3.Max(max, p); center = (lo + hi) * 0.5f; extents = (hi - lo) * 0.5f; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Material material { get; set; }
        public Rigidbody attachedRigidbody
        {
            get { for (var t = transform; t != null; t = t.parentRaw) { var rb = t.gameObject.GetComponent<Rigidbody>(); if (rb) return rb; } return null; }
        }
        internal virtual Vector3 LocalSize => Vector3.one;
        public Bounds bounds => new Bounds(transform.position, Vector3.Scale(transform.lossyScale, LocalSize));
    }

    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public Vector3 center { get; set; }
        internal override Vector3 LocalSize => Vector3.one * radius * 2f;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 center { get; set; }
        internal override Vector3 LocalSize => size;
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public Collider thisCollider { get; internal set; }
        public Collider otherCollider { get; internal set; }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody { get; internal set; }
        public GameObject gameObject => collider ? collider.gameObject : null;
        public Transform transform => collider ? collider.transform : null;
        public Vector3 relativeVelocity { get; internal set; }
        public ContactPoint[] contacts { get; internal set; }
        internal static Collision Make(Collider self, Collider other)
        {
            var rs = self.attachedRigidbody; var ro = other.attachedRigidbody;
            Vector3 p = (self.transform.position + other.transform.position) * 0.5f, n = (self.transform.position - other.transform.position).normalized;
            return new Collision
            {
                collider = other, rigidbody = ro,
                relativeVelocity = (ro ? ro.velocity : Vector3.zero) - (rs ? rs.velocity : Vector3.zero),
                contacts = new[] { new ContactPoint { point = p, normal = n, thisCollider = self, otherCollider = other } }
            };
        }
    }
}
