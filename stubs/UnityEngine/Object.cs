// Stand-in for UnityEngine's Object, GameObject, Component, Behaviour, MonoBehaviour and the player loop (Engine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
#pragma warning disable 660, 661

namespace UnityEngine
{
    public class Object
    {
        internal bool dead;
        string n;
        public virtual string name { get => n; set => n = value; }
        static bool L(Object o) => o is not null && !o.dead;
        public static bool operator ==(Object a, Object b) => L(a) || L(b) ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => L(o);
        public override string ToString() => $"{name} ({GetType().FullName})";
        public static T Instantiate<T>(T original, Transform parent = null) where T : Object => Engine.Instantiate(original, parent);
        public static void Destroy(Object obj) { if (obj) Engine.pend.Add(obj); }
        /// <summary>
        /// The whole root hierarchy of the target moves to the DontDestroyOnLoad scene even when
        /// the target is a child, while Unity accepts only root objects and warns otherwise.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { var g = target as GameObject ?? (target as Component)?.go; if (g) g.transform.root.go.sc = Engine.ddol; }
        /// <summary>
        /// Only components are searched, so asking for GameObject gives an empty array, whereas
        /// Unity's FindObjectsOfType can return GameObjects.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.Comps().Where(c => c.go.activeInHierarchy).OfType<T>().ToArray();
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T FindFirstObjectByType<T>() where T : Object => FindObjectOfType<T>();
    }

    public sealed class GameObject : Object
    {
        internal List<Component> comps = new();
        internal bool act = true;
        internal Scene sc = SceneManager.active;
        public Transform transform { get; }
        /// <summary>
        /// Every GameObject gets a RectTransform, where Unity gives a plain Transform.
        /// </summary>
        public GameObject(string name = "New Game Object", params Type[] components)
        {
            this.name = name;
            comps.Add(transform = new RectTransform { go = this, aw = true });
            Engine.all.Add(this);
            foreach (var t in components) AddComponent(t);
        }
        public bool activeInHierarchy => act && (transform.p is null || transform.p.go.activeInHierarchy);
        internal Scene Scn => transform.root.go.sc;
        public void SetActive(bool value)
        {
            if (act == value) return;
            var w = activeInHierarchy; act = value;
            if (w != activeInHierarchy) Engine.Act(this, value);
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var q in r.t) if (!GetComponent(q)) AddComponent(q);
            var c = (Component)Activator.CreateInstance(t, true);
            c.go = this; comps.Add(c);
            if (activeInHierarchy && Engine.defer == 0) Engine.Wake(c);
            return c;
        }
        public Component GetComponent(Type t) => comps.FirstOrDefault(t.IsInstanceOfType);
        public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
        /// <summary>
        /// Inactive objects in the chain are searched too, unlike Unity, which skips inactive
        /// GameObjects by default.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t is not null; t = t.p) { var c = t.go.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        internal bool aw, st;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        internal bool en = true;
        public bool enabled
        {
            get => en;
            set { if (en == value) return; en = value; if (aw && go.activeInHierarchy) Engine.Send(this, value ? "OnEnable" : "OnDisable"); }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// This starts even on an inactive GameObject, where Unity refuses and logs an error.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.Start(this, routine);
    }

    public class Coroutine { internal MonoBehaviour m; internal Stack<IEnumerator> s = new(); internal object w; internal int f; internal float u; }
    public class WaitForSeconds { internal float s; public WaitForSeconds(float seconds) => s = seconds; }
    public class AsyncOperation { internal System.Threading.Tasks.Task t; }

    public static class Engine
    {
        const BindingFlags BF = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        internal static List<GameObject> all = new();
        internal static List<Object> pend = new();
        internal static List<Coroutine> cos = new();
        internal static int defer, frame, depth;
        internal static Scene ddol = new("DontDestroyOnLoad");
        static Dictionary<string, Action> scenes = new();
        static Dictionary<(Type, string), MethodInfo> mc = new();
        static Dictionary<Type, FieldInfo[]> sf = new();

        public static void RegisterScene(string name, Action build) => scenes[name] = build;
        public static GameObject NewPrefab(string name) => new(name) { act = false, sc = null };
        public static void RunFrames(int n) { while (n-- > 0) Frame(); }
        public static void SetField(object target, string field, object value)
        {
            for (var b = target.GetType(); b != null; b = b.BaseType)
                if (b.GetField(field, BF | BindingFlags.Static) is { } f) { f.SetValue(target, value); return; }
            throw new MissingFieldException(target.GetType().Name, field);
        }
        public static void Reset()
        {
            foreach (var g in all) { g.dead = true; g.comps.ForEach(c => c.dead = true); }
            all.Clear(); pend.Clear(); cos.Clear(); scenes.Clear(); Physics.touch.Clear(); InputStandIn.v.Clear(); InputAction.all.Clear();
            SceneManager.active = new(""); frame = defer = 0; Time.time = 0;
        }

        internal static IEnumerable<Component> Comps() => all.ToArray().Where(g => !g.dead && g.Scn != null).SelectMany(g => g.comps.ToArray());
        internal static IEnumerable<Component> On() => Comps().Where(c => !c.dead && c.aw && !c.go.dead && c.go.activeInHierarchy && (c is not Behaviour b || b.en));

        static void Frame()
        {
            frame++;
            foreach (var c in On()) if (!c.st) { c.st = true; if (Send(c, "Start") is IEnumerator e && c is MonoBehaviour m) m.StartCoroutine(e); }
            // FixedUpdate and the physics step run exactly once per frame, and Time.time advances
            // a fixed 0.02, whereas Unity runs the fixed step zero or more times depending on
            // elapsed time.
            Each("FixedUpdate"); Physics.Step(); Each("Update");
            foreach (var co in cos.ToArray()) if (!co.m) cos.Remove(co); else if (Ready(co)) Step(co);
            Each("LateUpdate");
            while (pend.Count > 0) { var o = pend[0]; pend.RemoveAt(0); Kill(o); }
            InputStandIn.v.Remove("<Mouse>/delta");
            Time.time = frame * .02f;
        }
        static void Each(string m) { foreach (var c in On()) if (c.st) Send(c, m); }
        internal static void Quit()
        {
            foreach (var c in Comps().Where(c => c.aw)) Send(c, "OnApplicationQuit");
            for (int i = 0; i < 300 && cos.Count > 0; i++) Frame();
        }

        internal static object Send(Component c, string m, params object[] a)
        {
            var t = c.GetType();
            if (!mc.TryGetValue((t, m), out var f))
                for (var b = t; b != null && f == null; b = b.BaseType) mc[(t, m)] = f = b.GetMethods(BF).FirstOrDefault(x => x.Name == m && x.GetParameters().Length == a.Length);
            try { return f?.Invoke(c, a); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        internal static Coroutine Start(MonoBehaviour m, IEnumerator e)
        {
            var co = new Coroutine { m = m };
            co.s.Push(e); cos.Add(co); Step(co);
            return co;
        }
        static void Step(Coroutine co)
        {
            while (co.s.Count > 0)
            {
                var e = co.s.Peek();
                try { if (!e.MoveNext()) { co.s.Pop(); continue; } }
                catch (Exception x) { Debug.LogException(x); break; }
                if (e.Current is IEnumerator n) { co.s.Push(n); continue; }
                co.w = e.Current; co.f = frame;
                if (co.w is WaitForSeconds w) co.u = Time.time + w.s;
                return;
            }
            cos.Remove(co);
        }
        static bool Ready(Coroutine co)
        {
            if (frame <= co.f || co.w is WaitForSeconds && Time.time < co.u) return false;
            (co.w as AsyncOperation)?.t.Wait();
            return true;
        }

        internal static void Act(GameObject g, bool on, bool wakeOnly = false)
        {
            var ch = g.transform.ch.ToArray();
            foreach (var c in g.comps.ToArray())
                if (!c.aw) { if (on && defer == 0) Wake(c); }
                else if (!wakeOnly && c is Behaviour { en: true }) Send(c, on ? "OnEnable" : "OnDisable");
            foreach (var t in ch) if (t.go.act) Act(t.go, on, wakeOnly);
        }
        static void Awaken(GameObject g)
        {
            var l = new List<GameObject>(); Tree(g, l);
            foreach (var c in l.SelectMany(x => x.comps).Where(c => !c.aw).ToList()) Fill(c);
            if (g.activeInHierarchy) Act(g, true, true);
        }
        internal static void Wake(Component c)
        {
            c.aw = true; Fill(c); Send(c, "Awake");
            if (c is Behaviour { en: true } && !c.dead && c.go.activeInHierarchy) Send(c, "OnEnable");
        }

        static FieldInfo[] Ser(Type t)
        {
            if (!sf.TryGetValue(t, out var r))
            {
                var l = new List<FieldInfo>();
                for (var b = t; b != null; b = b.BaseType) l.AddRange(b.GetFields(BF).Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly));
                sf[t] = r = l.ToArray();
            }
            return r;
        }
        static bool Fillable(Type t) => (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t)) && !t.IsAbstract && !Net(t);
        static bool Net(Type t)
        {
            for (var b = t; b != null; b = b.BaseType)
                if (b.Namespace == "Mirror" && (b.Name == "NetworkManager" || b.Name == "NetworkBehaviour" && t.Namespace != "Mirror")) return true;
            return false;
        }
        /// <summary>
        /// Serialized component and GameObject fields left null are filled with new child objects,
        /// down to five nested levels, unlike Unity, which leaves them null.
        /// </summary>
        static void Fill(Component c)
        {
            if (depth > 4) return;
            depth++;
            try { foreach (var f in Ser(c.GetType())) Fill(c, f); } finally { depth--; }
        }
        static void Fill(Component c, FieldInfo f)
        {
            var t = f.FieldType; var e = t.IsArray ? t.GetElementType() : t;
            if (!typeof(Object).IsAssignableFrom(e)) return;
            if (t.IsArray)
            {
                var a = (Array)f.GetValue(c);
                if (a == null) f.SetValue(c, a = Array.CreateInstance(e, 0));
                if (Fillable(e)) for (int i = 0; i < a.Length; i++) if (a.GetValue(i) == null) a.SetValue(Make(c, e, f.Name + i), i);
            }
            else if (f.GetValue(c) == null && Fillable(e)) f.SetValue(c, Make(c, e, f.Name));
        }
        static Object Make(Component c, Type t, string n)
        {
            var g = new GameObject(n);
            g.transform.SetParent(c.transform, false);
            return t == typeof(GameObject) ? g : typeof(Transform).IsAssignableFrom(t) ? g.transform : g.AddComponent(t);
        }

        internal static T Instantiate<T>(T o, Transform p) where T : Object
        {
            if (!o) throw new ArgumentException("The Object you want to instantiate is null.");
            var m = new Dictionary<Object, Object>();
            var s = o as GameObject ?? (o as Component).go;
            var r = Clone(s, m, null);
            // The clone's root is always active, whereas Unity's Instantiate keeps the original's
            // active state.
            r.name = s.name + "(Clone)"; r.act = true;
            foreach (var (a, b) in m)
                if (a is Component) foreach (var f in Ser(a.GetType())) if (Copyable(f.FieldType)) f.SetValue(b, Map(f.GetValue(a), m));
            if (p) r.transform.SetParent(p, false);
            Awaken(r);
            return (T)m[o];
        }
        static GameObject Clone(GameObject s, Dictionary<Object, Object> m, Transform p)
        {
            var g = new GameObject(s.name) { act = s.act };
            if (p) g.transform.SetParent(p, false);
            m[s] = g; m[s.transform] = g.transform;
            foreach (var c in s.comps)
                if (c != s.transform)
                {
                    var n = (Component)Activator.CreateInstance(c.GetType(), true);
                    n.go = g; g.comps.Add(n); m[c] = n;
                    if (c is Behaviour b) ((Behaviour)n).en = b.en;
                }
            foreach (var t in s.transform.ch) Clone(t.go, m, g.transform);
            return g;
        }
        /// <summary>
        /// Other serializable classes are not copied and keep the new instance's values, where
        /// Unity deep-copies them.
        /// </summary>
        static bool Copyable(Type t) => t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
            || (t.IsArray ? Copyable(t.GetElementType()) : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Copyable(t.GetGenericArguments()[0]));
        static object Map(object v, Dictionary<Object, Object> m)
        {
            if (v is Object o) return m.TryGetValue(o, out var n) ? n : o;
            if (v is Array a)
            {
                var r = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(Map(a.GetValue(i), m), i);
                return r;
            }
            if (v is IList l) { var r = (IList)Activator.CreateInstance(v.GetType()); foreach (var x in l) r.Add(Map(x, m)); return r; }
            return v;
        }

        internal static void Kill(Object o)
        {
            if (!o) return;
            if (o is GameObject g)
            {
                var l = new List<GameObject>(); Tree(g, l);
                foreach (var x in l) foreach (var c in x.comps.ToArray()) Off(c);
                g.transform.p?.ch.Remove(g.transform);
                foreach (var x in l) { x.dead = true; all.Remove(x); x.comps.ForEach(c => c.dead = true); }
                return;
            }
            if (o is Component k) { Off(k); k.go.comps.Remove(k); }
            o.dead = true;
        }
        static void Off(Component c)
        {
            if (!c.aw || c.dead) return;
            if (c is Behaviour { en: true } && c.go.activeInHierarchy) Send(c, "OnDisable");
            Send(c, "OnDestroy");
        }
        static void Tree(GameObject g, List<GameObject> l) { l.Add(g); foreach (var t in g.transform.ch) Tree(t.go, l); }

        /// <summary>
        /// The scene loads at once inside the call, whereas Unity's LoadScene completes on the next
        /// frame.
        /// </summary>
        internal static void Load(string n)
        {
            n = System.IO.Path.GetFileNameWithoutExtension(n);
            if (!scenes.TryGetValue(n, out var b)) { Debug.LogError($"Scene '{n}' couldn't be loaded because it has not been registered"); return; }
            foreach (var g in SceneManager.active.GetRootGameObjects()) Kill(g);
            var s = SceneManager.active = new(n);
            defer++;
            try { b(); } finally { defer--; }
            foreach (var g in s.GetRootGameObjects()) Awaken(g);
        }
    }
}
