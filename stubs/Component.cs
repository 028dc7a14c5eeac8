// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: shortcuts, messages and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public Collider2D collider2D { get { return GetComponent<Collider2D>(); } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
    }

    public class Behaviour : Component
    {
        internal bool en = true;
        public bool enabled
        {
            get { return en; }
            set { if (en == value) return; en = value; (this as MonoBehaviour)?.Refresh(); }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, on, started;

        // Awake when the object is first active in the hierarchy, then OnEnable/OnDisable as it turns on and off.
        internal void Refresh()
        {
            if (destroyed || gameObject.asset || gameObject.waiting || Player.building > 0) return;
            if (!awoken && gameObject.activeInHierarchy) { awoken = true; Send("Awake"); }
            bool active = gameObject.activeInHierarchy;
            if (!on && awoken && active && en && !destroyed) { on = true; Send("OnEnable"); }
            else if (on && !(active && en)) { on = false; Send("OnDisable"); }
            if (!active) Player.StopRoutines(this);
        }

        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        // A message reaches the most derived method of that name, of any access, on the class or a base class.
        internal object Send(string message, params object[] args)
        {
            Type type = GetType();
            if (!methods.TryGetValue((type, message), out MethodInfo m))
            {
                for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (MethodInfo c in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (c.Name == message && c.GetParameters().Length == args.Length) { m = c; break; }
                methods[(type, message)] = m;
            }
            if (m == null) return null;
            try { return m.Invoke(this, args); }
            catch (TargetInvocationException e) { Player.Write("exception: " + e.InnerException); return null; }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { owner = this, done = !gameObject.activeInHierarchy };
            if (c.done) return c;
            c.stack.Push(routine);
            Player.routines.Add(c);
            c.Step();
            return c;
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal int frame;
        internal double until;
        internal bool done;

        // Ready in this phase (fixed: after FixedUpdate; else after Update) of the frame?
        internal bool Ready(bool fixedPhase)
        {
            if (done || Time.frameCount <= frame) return false;
            if (wait is WaitForFixedUpdate) return fixedPhase;
            if (fixedPhase) return false;
            if (wait is Coroutine c) return c.done;
            return !(wait is WaitForSeconds) || Player.now >= until - 1e-6;
        }

        // Run to the next yield; a yielded IEnumerator runs to its end first.
        internal void Step()
        {
            while (stack.Count > 0)
            {
                IEnumerator e = stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception x) { Player.Write("exception: " + x); break; }
                if (!more) { stack.Pop(); continue; }
                if (e.Current is IEnumerator n) { stack.Push(n); continue; }
                wait = e.Current;
                frame = Time.frameCount;
                if (wait is WaitForSeconds w) until = Player.now + w.seconds;
                return;
            }
            done = true;
            Player.routines.Remove(this);
        }
    }
}
