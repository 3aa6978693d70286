// Stand-in for Unity's engine (UnityEngine): Component, Behaviour, MonoBehaviour with coroutines
// and Invoke, and the yield instructions.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public class Component : Object {
        internal GameObject go;

        /// <summary>
        /// This returns the object even after the component is destroyed. Unity throws
        /// MissingReferenceException here, as transform just below does.
        /// </summary>
        public GameObject gameObject => go;
        public Transform transform => destroyed ? throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.") : go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public string tag { get => go.tag; set => go.tag = value; }
        public Component GetComponent(System.Type type) => go.GetComponent(type);
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
    }

    public class Behaviour : Component {
        internal bool on = true;
        public bool enabled {
            get => on;
            set {
                if (on == value) return;
                on = value;
                if (this is MonoBehaviour b) Engine.EnabledChanged(b);
            }
        }
    }

    public class MonoBehaviour : Behaviour {
        internal bool awoken, live, started;
        internal readonly List<Coroutine> routines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine) {
            if (!go.activeInHierarchy) {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = this, routine = routine };
            routines.RemoveAll(r => r.done);
            routines.Add(c);
            Engine.coroutines.Add(c);
            Engine.Step(c);
            return c;
        }
        public void StopCoroutine(Coroutine routine) {
            if (routine != null && routine.owner == this) routine.done = true;
        }
        public void StopAllCoroutines() {
            foreach (var c in routines) c.done = true;
            routines.Clear();
        }
        public void Invoke(string methodName, float time) => Engine.invokes.Add((this, methodName, Time.t + time));
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal int wait, frame;
        internal double due;
    }

    public sealed class WaitForSeconds : YieldInstruction {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// Unity's WaitForSecondsRealtime derives from CustomYieldInstruction. Here it derives from
    /// nothing, and the engine recognises it by its type.
    /// </summary>
    public class WaitForSecondsRealtime {
        internal float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
}
