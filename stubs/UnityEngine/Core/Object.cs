// Stand-in for Unity's engine (UnityEngine): the base Object (null when destroyed, Destroy,
// Instantiate, FindObjectsOfType) and the attributes and exceptions scripts use.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public class Object {
        static int lastId;
        internal int id = ++lastId;
        internal bool destroyed;
        string objName = "";

        /// <summary>
        /// The name stays readable after the object is destroyed here, whereas Unity throws a
        /// MissingReferenceException when a destroyed object's name is read.
        /// </summary>
        public virtual string name { get => objName; set => objName = value; }
        public int GetInstanceID() => id;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        static bool Same(Object a, Object b) {
            bool an = (object)a == null, bn = (object)b == null;
            if (an || bn) return an && bn || an && b.destroyed || bn && a.destroyed;
            return ReferenceEquals(a, b);
        }
        public static bool operator ==(Object a, Object b) => Same(a, b);
        public static bool operator !=(Object a, Object b) => !Same(a, b);
        public static implicit operator bool(Object o) => (object)o != null && !o.destroyed;
        public override bool Equals(object o) => o is Object x ? Same(this, x) : o == null && destroyed;
        public override int GetHashCode() => id;

        public static void Destroy(Object obj, float t = 0) {
            if (obj) Engine.destroys.Add((obj, Time.t + t));
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, false, default, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.Clone(original, parent, false, default, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Engine.Clone(original, parent, true, position, rotation);

        public static T[] FindObjectsOfType<T>() where T : Object {
            if (typeof(T) == typeof(GameObject)) return Engine.objects.Where(g => g.activeInHierarchy).Cast<T>().ToArray();
            var found = new List<T>();
            int lists = 0;
            foreach (var pair in Engine.byType)
                if (typeof(T).IsAssignableFrom(pair.Key) && pair.Value.Count > 0) {
                    lists++;
                    foreach (var c in pair.Value) if (c.gameObject.activeInHierarchy) found.Add((T)(Object)c);
                }
            if (lists > 1) found.Sort((a, b) => a.id.CompareTo(b.id));
            return found.ToArray();
        }
        internal Object Copy() {
            var o = (Object)MemberwiseClone();
            o.id = ++lastId;
            o.name = name + "(Clone)";
            return o;
        }
    }

    public class UnityException : Exception {
        public UnityException(string message) : base(message) { }
    }

    public class MissingReferenceException : Exception {
        public MissingReferenceException(string message) : base(message) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute {
        public Type m_Type0, m_Type1;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        /// <summary>
        /// Only two required types are held here; Unity's attribute also has a constructor taking a
        /// third type.
        /// </summary>
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
    }
}
