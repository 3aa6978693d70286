// Stand-in for Unity's engine (UnityEngine): Transform (hierarchy, local and world position,
// rotation and scale, sibling order) and RectTransform of a screen-space canvas.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public class Transform : Component, IEnumerable {
        Vector3 lp;
        Quaternion lr = Quaternion.identity;
        Vector3 ls = new Vector3(1, 1, 1);
        [NonSerialized] internal Transform p;
        [NonSerialized] internal List<Transform> kids = new List<Transform>();

        internal Transform() { }

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Vector3 position {
            get => p is null ? lp : p.TransformPoint(lp);
            set => lp = p is null ? value : p.InverseTransformPoint(value);
        }
        public Quaternion rotation {
            get => p is null ? lr : p.rotation * lr;
            set => lr = p is null ? value : Quaternion.Inverse(p.rotation) * value;
        }
        /// <summary>
        /// Scales are multiplied axis by axis, ignoring the parent rotations that Unity's
        /// lossyScale takes into account.
        /// </summary>
        public Vector3 lossyScale => p is null ? ls : Mul(p.lossyScale, ls);
        public Vector3 forward => rotation * new Vector3(0, 0, 1);
        public Vector3 up => rotation * new Vector3(0, 1, 0);
        public Vector3 right => rotation * new Vector3(1, 0, 0);

        static Vector3 Mul(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        static float Div(float a, float b) => b == 0 ? 0 : a / b;
        static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(Div(a.x, b.x), Div(a.y, b.y), Div(a.z, b.z));

        public Vector3 TransformPoint(Vector3 v) {
            v = lp + lr * Mul(ls, v);
            return p is null ? v : p.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 v) {
            if (!(p is null)) v = p.InverseTransformPoint(v);
            return Div(Quaternion.Inverse(lr) * (v - lp), ls);
        }

        public Transform parent { get => p; set => SetParent(value); }
        public void SetParent(Transform parent) => SetParent(parent, true);
        public void SetParent(Transform parent, bool worldPositionStays) {
            if (ReferenceEquals(parent, p)) return;
            bool was = gameObject.activeInHierarchy;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            p?.kids.Remove(this);
            p = parent;
            parent?.kids.Add(this);
            if (worldPositionStays) {
                position = wp;
                rotation = wr;
                ls = parent is null ? ws : Div(ws, parent.lossyScale);
            }
            Engine.ActivityChanged(gameObject, was);
        }

        public int childCount => kids.Count;
        public Transform GetChild(int index) => kids[index];
        public Transform Find(string n) {
            Transform t = this;
            foreach (var part in n.Split('/')) {
                t = t.kids.Find(k => k.name == part);
                if (t is null) return null;
            }
            return t;
        }
        public IEnumerator GetEnumerator() => kids.ToArray().GetEnumerator();

        /// <summary>
        /// A root transform always reports index 0, and SetSiblingIndex leaves it unmoved, whereas
        /// Unity orders root objects within their scene.
        /// </summary>
        public int GetSiblingIndex() => p is null ? 0 : p.kids.IndexOf(this);
        public void SetSiblingIndex(int index) {
            if (p is null) return;
            p.kids.Remove(this);
            p.kids.Insert(Math.Max(0, Math.Min(index, p.kids.Count)), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public void RotateAround(Vector3 point, Vector3 axis, float angle) {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        // AddComponent<RectTransform>() swaps the plain Transform for a RectTransform keeping its place.
        internal void ReplaceWith(Transform t) {
            t.lp = lp; t.lr = lr; t.ls = ls; t.p = p; t.kids = kids;
            if (!(p is null)) p.kids[p.kids.IndexOf(this)] = t;
            foreach (var k in kids) k.p = t;
            kids = new List<Transform>();
            p = null;
            go.comps.Remove(this);
            Engine.Unregister(this);
            destroyed = true;
            go.Attach(t);
        }
    }

    public sealed class RectTransform : Transform {
        Vector2 size = new Vector2(100, 100);

        internal RectTransform() { }

        public Vector2 sizeDelta { get => size; set => size = value; }
        /// <summary>
        /// This equals the local x and y and the rect is centred, so both match Unity only with a
        /// centred pivot and anchors meeting at the parent's centre.
        /// </summary>
        public Vector2 anchoredPosition {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
        public Rect rect => new Rect(-size.x / 2, -size.y / 2, size.x, size.y);
    }
}
