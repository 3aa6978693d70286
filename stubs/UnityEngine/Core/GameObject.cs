// Stand-in for Unity's engine (UnityEngine): GameObject, its tag, layer, activity and components.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public sealed class GameObject : Object {
        internal readonly List<Component> comps = new List<Component>();
        internal bool active = true;
        internal string tagName = "Untagged";
        Transform tr;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) {
            this.name = name;
            Engine.objects.Add(this);
            Attach(new Transform());
        }
        public GameObject(string name, params Type[] components) : this(name) {
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform => tr;
        /// <summary>
        /// Any int is stored as the layer here, while Unity accepts only layers 0 to 31 and reports
        /// an error for others.
        /// </summary>
        public int layer { get; set; }
        public string tag {
            get => tagName;
            set { Engine.CheckTag(value); tagName = value; }
        }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (tr.p is null || tr.p.gameObject.activeInHierarchy);

        public void SetActive(bool value) {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            Engine.ActivityChanged(this, was);
        }

        internal void Attach(Component c) {
            c.go = this;
            if (c is Transform t) { tr = t; comps.Insert(0, t); } else comps.Add(c);
            Engine.Register(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) {
            if (typeof(Transform).IsAssignableFrom(type)) {
                if (type == typeof(RectTransform) && !(tr is RectTransform)) tr.ReplaceWith(new RectTransform());
                return tr;
            }
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var need in new[] { r.m_Type0, r.m_Type1 })
                    if (need != null && GetComponent(need) is null) AddComponent(need);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is MonoBehaviour b && activeInHierarchy && Engine.suspend == 0) Engine.Wake(b);
            return c;
        }

        public Component GetComponent(Type type) {
            foreach (var c in comps) if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>() {
            foreach (var c in comps) if (c is T t) return t;
            return default;
        }
        public T GetComponentInChildren<T>(bool includeInactive = false) {
            var all = new List<T>();
            Collect(all, includeInactive, true);
            return all.Count > 0 ? all[0] : default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
            var all = new List<T>();
            Collect(all, includeInactive, false);
            return all.ToArray();
        }
        bool Collect<T>(List<T> all, bool includeInactive, bool first) {
            if (!includeInactive && !activeInHierarchy) return false;
            foreach (var c in comps)
                if (c is T t) { all.Add(t); if (first) return true; }
            foreach (var k in tr.kids) if (k.gameObject.Collect(all, includeInactive, first)) return true;
            return false;
        }
        public T GetComponentInParent<T>() {
            for (var t = tr; !(t is null); t = t.p)
                if (t.gameObject.activeInHierarchy && t.gameObject.GetComponent<T>() is T c && c != null) return c;
            return default;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag) {
            Engine.CheckTag(tag);
            return Engine.objects.Where(g => g.tagName == tag && g.activeInHierarchy).ToArray();
        }
    }
}
