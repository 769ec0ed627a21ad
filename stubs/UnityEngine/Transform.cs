// Stand-in for Unity's Transform (not Unity): hierarchy, local/world position, rotation and scale.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component
    {
        [NonSerialized] internal Transform parentRaw;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        Vector3 lp, ls = Vector3.one;
        Quaternion lr = Quaternion.identity;

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Vector3 position
        {
            get => parentRaw == null ? lp : parentRaw.TransformPoint(lp);
            set => lp = parentRaw == null ? value : parentRaw.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentRaw == null ? lr : parentRaw.rotation * lr;
            set => lr = parentRaw == null ? value : Quaternion.Inverse(parentRaw.rotation) * value;
        }
        /// <summary>
        /// Multiplies the scales up the chain component by component, ignoring rotations; Unity
        /// derives lossyScale from the world matrix, so the two differ under a rotated parent with
        /// non-uniform scale.
        /// </summary>
        public Vector3 lossyScale => parentRaw == null ? ls : Vector3.Scale(parentRaw.lossyScale, ls);

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = lr * Vector3.Scale(ls, p) + lp;
            return parentRaw == null ? v : parentRaw.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var v = Quaternion.Inverse(lr) * ((parentRaw == null ? p : parentRaw.InverseTransformPoint(p)) - lp);
            return new Vector3(Div(v.x, ls.x), Div(v.y, ls.y), Div(v.z, ls.z));
        }
        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        // Turns about the object's own axes.
        public void Rotate(Vector3 eulers) => lr = lr * Quaternion.Euler(eulers);
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
        public void LookAt(Vector3 worldPosition)
        {
            var d = worldPosition - position;
            if (d.sqrMagnitude > 1E-10f) rotation = Quaternion.LookRotation(d, Vector3.up);
        }

        // Setting the parent keeps the world position, rotation and (as near as it can) scale.
        public Transform parent
        {
            get => parentRaw;
            set
            {
                if (value == parentRaw) return;
                for (var x = value; x != null; x = x.parentRaw)
                    if (x == this) { Debug.LogError("Cannot parent " + name + " under its own child."); return; }
                Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
                parentRaw?.children.Remove(this);
                parentRaw = value;
                value?.children.Add(this);
                position = wp; rotation = wr;
                var ps = value == null ? Vector3.one : value.lossyScale;
                ls = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
                Engine.Refresh(gameObject);
            }
        }
        public Transform root { get { var x = this; while (x.parentRaw != null) x = x.parentRaw; return x; } }
        public int childCount => children.Count;
        public int GetChildCount() => children.Count;
        public Transform GetChild(int index) => children[index];
        // Finds by name or path among the children, inactive ones included.
        public Transform Find(string name)
        {
            var x = this;
            foreach (var part in name.Split('/'))
                if ((x = x.children.FirstOrDefault(c => c.Alive && c.name == part)) == null) return null;
            return x;
        }
        public Transform FindChild(string name) => Find(name);
    }
}
