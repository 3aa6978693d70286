// Stand-in for the Unity player (UnityEngine): the host's part. The static class Engine declares the
// project's layers and tags, registers scenes built in code, runs frames (Start, Update, coroutines,
// Invoke, LateUpdate, end of frame, Destroy, scene load) and sends application focus; the rest of the
// class is the lifecycle, Instantiate's cloning and Destroy that the engine's objects call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine {
    public static class Engine {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly Dictionary<Type, List<Component>> byType = new Dictionary<Type, List<Component>>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(MonoBehaviour b, string name, double due)> invokes = new List<(MonoBehaviour, string, double)>();
        internal static readonly List<(Object o, double due)> destroys = new List<(Object, double)>();
        internal static readonly string[] layers = new string[32];
        static readonly HashSet<string> tags = new HashSet<string> { "Untagged", "Respawn", "Finish", "EditorOnly", "MainCamera", "Player", "GameController" };
        static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        internal static int suspend, activeScene;
        static int pendingScene = -1;
        static bool inFrame;
        const double Eps = 1e-5;

        static Engine() {
            layers[0] = "Default"; layers[1] = "TransparentFX"; layers[2] = "Ignore Raycast"; layers[4] = "Water"; layers[5] = "UI";
        }

        public static void DeclareLayers(params string[] names) {
            for (int i = 8; i < 32; i++) layers[i] = i - 8 < names.Length ? names[i - 8] : null;
        }
        public static void DeclareTags(params string[] names) => tags.UnionWith(names);
        public static void RegisterScene(int buildIndex, Action build) => scenes[buildIndex] = build;

        public static void RunFrame() {
            inFrame = true;
            try {
                Time.Advance();
                var bs = behaviours.ToArray();
                foreach (var b in bs)
                    if (b.live && !b.started) {
                        b.started = true;
                        if (Call(b, Start) is IEnumerator e) b.StartCoroutine(e);
                    }
                foreach (var b in bs) if (b.live && b.started) Call(b, Update);
                Resume(false);
                foreach (var iv in invokes.Where(i => i.due <= Time.t + Eps).ToArray()) {
                    invokes.Remove(iv);
                    if (iv.b.destroyed || !iv.b.go.activeInHierarchy) continue;
                    var m = Method(iv.b.GetType(), iv.name, 0);
                    if (m == null) Debug.LogError("Trying to Invoke method: " + iv.b.GetType().Name + "." + iv.name + " couldn't be called.");
                    else Run(m, iv.b, null);
                }
                foreach (var b in bs) if (b.live && b.started) Call(b, LateUpdate);
                Resume(true);
                foreach (var d in destroys.Where(d => d.due <= Time.t + Eps).ToArray()) {
                    destroys.Remove(d);
                    Kill(d.o);
                }
                if (pendingScene >= 0) {
                    int s = pendingScene;
                    pendingScene = -1;
                    Load(s);
                }
                Input.Clear();
                coroutines.RemoveAll(c => c.done);
            } finally { inFrame = false; }
        }

        public static void SendFocus(bool focus) {
            foreach (var b in behaviours.ToArray()) if (b.live) Call(b, Focus, focus);
        }

        public static void Reset() {
            inFrame = true;
            UnloadAll();
            inFrame = false;
            foreach (var g in objects) {
                g.destroyed = true;
                foreach (var c in g.comps) c.destroyed = true;
            }
            objects.Clear(); byType.Clear(); behaviours.Clear(); coroutines.Clear();
            invokes.Clear(); destroys.Clear(); scenes.Clear();
            pendingScene = -1; activeScene = 0; suspend = 0;
            Time.Reset();
            Input.Clear();
            Random.source = new System.Random(0);
        }

        internal static void LoadScene(int buildIndex) {
            // Outside a frame, the scene is built at once within this call, whereas Unity's
            // SceneManager.LoadScene never loads immediately and completes in the next frame.
            // Inside a frame, the load waits until after that frame's destroys.
            if (inFrame) pendingScene = buildIndex; else Load(buildIndex);
        }
        static void Load(int buildIndex) {
            // Every root object is destroyed before the index is looked up, so an unregistered
            // index leaves no scene at all. Unity reports the error and keeps the loaded scene.
            UnloadAll();
            if (!scenes.TryGetValue(buildIndex, out var build)) {
                Debug.LogError("Scene with build index " + buildIndex + " couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            activeScene = buildIndex;
            suspend++;
            try { build(); } finally { suspend--; }
            foreach (var g in objects.ToArray()) if (!g.destroyed && g.activeInHierarchy) WakeObject(g);
        }
        static void UnloadAll() {
            foreach (var g in objects.ToArray()) if (g.transform.p is null) Kill(g);
        }

        internal static void CheckTag(string tag) {
            if (!tags.Contains(tag)) throw new UnityException("Tag: " + tag + " is not defined.");
        }

        internal static void Register(Component c) {
            if (!byType.TryGetValue(c.GetType(), out var list)) byType[c.GetType()] = list = new List<Component>();
            list.Add(c);
            if (c is MonoBehaviour b) behaviours.Add(b);
        }
        internal static void Unregister(Component c) {
            c.destroyed = true;
            byType[c.GetType()].Remove(c);
            if (c is MonoBehaviour b) {
                behaviours.Remove(b);
                b.live = false;
                b.StopAllCoroutines();
            }
        }

        // Lifecycle messages, found by name from the most derived class up (any access).
        const int Awake = 0, OnEnable = 1, Start = 2, Update = 3, LateUpdate = 4, OnDisable = 5, OnDestroy = 6, Focus = 7;
        static readonly string[] messages = { "Awake", "OnEnable", "Start", "Update", "LateUpdate", "OnDisable", "OnDestroy", "OnApplicationFocus" };
        static readonly Dictionary<Type, MethodInfo[]> messageCache = new Dictionary<Type, MethodInfo[]>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methodCache = new Dictionary<(Type, string, int), MethodInfo>();

        static MethodInfo Method(Type type, string name, int args) {
            if (methodCache.TryGetValue((type, name, args), out var found)) return found;
            for (var t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args);
            return methodCache[(type, name, args)] = found;
        }
        static object Call(MonoBehaviour b, int message, object arg = null) {
            var t = b.GetType();
            if (!messageCache.TryGetValue(t, out var ms)) {
                ms = new MethodInfo[messages.Length];
                for (int i = 0; i < ms.Length; i++) ms[i] = Method(t, messages[i], i == Focus ? 1 : 0);
                messageCache[t] = ms;
            }
            return ms[message] == null ? null : Run(ms[message], b, message == Focus ? new[] { arg } : null);
        }
        static object Run(MethodInfo m, object target, object[] args) {
            try { return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null); }
            catch (Exception e) { Debug.LogException(e); return null; }
        }

        internal static void Wake(MonoBehaviour b) {
            if (!b.awoken) { b.awoken = true; Call(b, Awake); }
            if (b.on && !b.live && !b.destroyed && b.go.activeInHierarchy) { b.live = true; Call(b, OnEnable); }
        }
        static void WakeObject(GameObject g) {
            foreach (var c in g.comps.ToArray())
                if (c is MonoBehaviour b && !b.destroyed && g.activeInHierarchy) Wake(b);
        }
        internal static void EnabledChanged(MonoBehaviour b) {
            if (b.on && b.awoken && !b.live && !b.destroyed && b.go.activeInHierarchy) { b.live = true; Call(b, OnEnable); }
            else if (!b.on && b.live) { b.live = false; Call(b, OnDisable); }
        }
        internal static void ActivityChanged(GameObject g, bool was) {
            bool now = g.activeInHierarchy;
            if (now && !was && suspend == 0) Activate(g);
            else if (was && !now) Deactivate(g, true);
        }
        static void Activate(GameObject g) {
            WakeObject(g);
            foreach (var k in g.transform.kids.ToArray()) if (k.gameObject.activeInHierarchy) Activate(k.gameObject);
        }
        static void Deactivate(GameObject g, bool root) {
            if (!root && !g.active) return;
            foreach (var c in g.comps.ToArray())
                if (c is MonoBehaviour b) {
                    if (b.live) { b.live = false; Call(b, OnDisable); }
                    b.StopAllCoroutines();
                }
            foreach (var k in g.transform.kids.ToArray()) Deactivate(k.gameObject, false);
        }

        // Coroutines: wait 0 = null (next frame), 1 = scaled seconds, 2 = unscaled seconds, 3 = end of frame.
        internal static void Step(Coroutine c) {
            bool more;
            try { more = c.routine.MoveNext(); } catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more || c.done) { c.done = true; return; }
            c.frame = Time.frameCount;
            switch (c.routine.Current) {
                case WaitForSeconds w: c.wait = 1; c.due = Time.t + w.seconds; break;
                case WaitForSecondsRealtime w: c.wait = 2; c.due = Time.ut + w.seconds; break;
                case WaitForEndOfFrame _: c.wait = 3; break;
                default: c.wait = 0; break;
            }
        }
        static void Resume(bool endOfFrame) {
            foreach (var c in coroutines.ToArray()) {
                if (c.done || c.owner.destroyed) { c.done = true; continue; }
                if (endOfFrame ? c.wait == 3 : c.wait != 3 && c.frame < Time.frameCount &&
                    (c.wait == 0 || (c.wait == 1 ? Time.t : Time.ut) + Eps >= c.due)) Step(c);
            }
        }

        // Destroy: a GameObject goes with its children (OnDisable, then OnDestroy if it was ever awake).
        static void Kill(Object o) {
            if (o.destroyed) return;
            if (o is GameObject g) {
                var all = new List<GameObject>();
                Gather(g, all);
                foreach (var x in all)
                    foreach (var c in x.comps.ToArray())
                        if (c is MonoBehaviour b && b.live) { b.live = false; Call(b, OnDisable); }
                foreach (var x in all)
                    foreach (var c in x.comps.ToArray())
                        if (c is MonoBehaviour b && b.awoken) Call(b, OnDestroy);
                g.transform.p?.kids.Remove(g.transform);
                g.transform.p = null;
                foreach (var x in all) {
                    foreach (var c in x.comps) Unregister(c);
                    x.destroyed = true;
                    objects.Remove(x);
                }
            } else if (o is Component c) {
                // Destroying a Transform is silently ignored here. Unity refuses it as well, but
                // logs an error saying to destroy the GameObject instead.
                if (c is Transform) return;
                if (c is MonoBehaviour b) {
                    if (b.live) { b.live = false; Call(b, OnDisable); }
                    if (b.awoken) Call(b, OnDestroy);
                }
                c.go.comps.Remove(c);
                Unregister(c);
            } else o.destroyed = true;
        }
        static void Gather(GameObject g, List<GameObject> all) {
            all.Add(g);
            foreach (var k in g.transform.kids) Gather(k.gameObject, all);
        }

        // Instantiate: clone the hierarchy, copy fields (references into it remapped), then awake it.
        internal static Object Clone(Object original, Transform parent, bool place, Vector3 position, Quaternion rotation) {
            var g = original as GameObject ?? (original as Component)?.go;
            if (g is null) return original.Copy();
            var map = new Dictionary<Object, Object>();
            GameObject clone;
            suspend++;
            try {
                clone = CloneTree(g, map);
                foreach (var pair in map)
                    if (pair.Key is Component from)
                        foreach (var f in CopiedFields(from.GetType())) f.SetValue(pair.Value, Remap(f.GetValue(from), map));
                clone.name = g.name + "(Clone)";
                Transform t = clone.transform, o = g.transform;
                if (!(parent is null)) t.SetParent(parent, false);
                else { t.localPosition = o.position; t.localRotation = o.rotation; }
                if (place) { t.position = position; t.rotation = rotation; }
            } finally { suspend--; }
            if (suspend == 0 && clone.activeInHierarchy) Activate(clone);
            return map[original];
        }
        static GameObject CloneTree(GameObject g, Dictionary<Object, Object> map) {
            var c = new GameObject(g.name) { layer = g.layer, tagName = g.tagName, active = g.active };
            map[g] = c;
            if (g.transform is RectTransform) c.AddComponent(typeof(RectTransform));
            map[g.transform] = c.transform;
            foreach (var k in g.comps)
                if (!(k is Transform)) {
                    var n = (Component)Activator.CreateInstance(k.GetType(), true);
                    if (k is Behaviour b) ((Behaviour)n).on = b.on;
                    c.Attach(n);
                    map[k] = n;
                }
            foreach (var kid in g.transform.kids) {
                var t = CloneTree(kid.gameObject, map).transform;
                t.p = c.transform;
                c.transform.kids.Add(t);
            }
            return c;
        }

        // Engine components keep all their state; scripts copy what Unity serializes (public or
        // [SerializeField] fields of serializable types).
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static FieldInfo[] CopiedFields(Type type) {
            if (fieldCache.TryGetValue(type, out var fields)) return fields;
            bool engine = type.Namespace != null && type.Namespace.StartsWith("UnityEngine");
            var list = new List<FieldInfo>();
            for (var t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && !typeof(Delegate).IsAssignableFrom(f.FieldType) &&
                        (engine || (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType)))
                        list.Add(f);
            return fieldCache[type] = list.ToArray();
        }
        static bool Serializable(Type t) {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]);
            string ns = t.Namespace ?? "";
            return t.IsValueType && ns.StartsWith("UnityEngine") || t.IsDefined(typeof(SerializableAttribute), false) && !ns.StartsWith("System");
        }
        static object Remap(object v, Dictionary<Object, Object> map) {
            switch (v) {
                case Object o:
                    return map.TryGetValue(o, out var c) ? c : o;
                case Array a:
                    var copy = (Array)a.Clone();
                    if (!a.GetType().GetElementType().IsValueType)
                        for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                    return copy;
                case IList l when l.GetType().IsGenericType && l.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var list = (IList)Activator.CreateInstance(l.GetType());
                    foreach (var x in l) list.Add(Remap(x, map));
                    return list;
                // Unity's Instantiate copies only persistent listeners set in the editor and drops
                // those added with AddListener. Here every listener is copied, and one whose
                // target lies in the cloned tree is rebound to the clone's matching object.
                case UnityEvent e:
                    // A new event whose listeners on the original's objects call the clone's.
                    var calls = (UnityEvent)Activator.CreateInstance(e.GetType());
                    foreach (var d in e.calls)
                        calls.AddListener(d.Target is Object t && map.TryGetValue(t, out var to) ? (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), to, d.Method) : d);
                    return calls;
                default:
                    return v;
            }
        }
    }
}
