// Stand-in for UnityEngine.Transform: the position, rotation and scale hierarchy.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal Vector3 lp, ls = Vector3.one;
        internal Quaternion lr = Quaternion.identity;
        Transform p;
        internal readonly List<Transform> kids = new List<Transform>();

        public Vector3 localPosition { get { return lp; } set { lp = value; } }
        public Quaternion localRotation { get { return lr; } set { lr = value; } }
        public Vector3 localScale { get { return ls; } set { ls = value; } }

        public Vector3 position
        {
            get { return p == null ? lp : p.TransformPoint(lp); }
            set { lp = p == null ? value : p.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return p == null ? lr : p.rotation * lr; }
            set { lr = p == null ? value : Quaternion.Inverse(p.rotation) * value; }
        }
        /// <summary>
        /// Scales are multiplied axis by axis and rotation is left out, so under a rotated parent
        /// with uneven scale this differs from Unity's lossyScale.
        /// </summary>
        internal Vector3 lossyScale { get { return p == null ? ls : Mul(p.lossyScale, ls); } }

        static Vector3 Mul(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
        static Vector3 Div(Vector3 a, Vector3 b) { return new Vector3(D(a.x, b.x), D(a.y, b.y), D(a.z, b.z)); }
        static float D(float a, float b) { return b == 0 ? 0 : a / b; }

        internal Vector3 TransformPoint(Vector3 v)
        {
            Vector3 l = lp + lr * Mul(ls, v);
            return p == null ? l : p.TransformPoint(l);
        }
        internal Vector3 InverseTransformPoint(Vector3 v)
        {
            Vector3 l = p == null ? v : p.InverseTransformPoint(v);
            return Div(Quaternion.Inverse(lr) * (l - lp), ls);
        }

        public Transform parent
        {
            get { return p; }
            set
            {
                if (value == p) return;
                Vector3 wp = position, ws = lossyScale;
                Quaternion wr = rotation;
                bool was = gameObject.activeInHierarchy;
                Attach(value);
                position = wp;
                rotation = wr;
                ls = value == null ? ws : Div(ws, value.lossyScale);
                if (was != gameObject.activeInHierarchy) Player.Refresh(gameObject);
            }
        }

        internal void Attach(Transform to)
        {
            p?.kids.Remove(this);
            p = to;
            to?.kids.Add(this);
        }

        internal Transform root { get { return p == null ? this : p.root; } }
        public int childCount { get { return kids.Count; } }
        public Transform GetChild(int index) { return kids[index]; }
        public IEnumerator GetEnumerator() { for (int i = 0; i < kids.Count; i++) yield return kids[i]; }

        public void Translate(Vector3 v) { position += rotation * v; }
        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }
        public void Rotate(Vector3 euler) { lr = lr * Quaternion.Euler(euler); }
        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }
        public void Rotate(Vector3 axis, float angle, Space space)
        {
            rotation = Quaternion.AngleAxis(angle, space == Space.World ? axis : rotation * axis) * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
    }
}
