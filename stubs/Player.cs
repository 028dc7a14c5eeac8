// Stand-in for the Unity engine's player loop (the part of the engine that is not the API the game calls):
// the host drives it to build scenes, register assets, run frames and feed input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Player
    {
        /// Every line the engine and its stand-ins write (Debug.Log, sounds, analytics, scene loads, URLs, quit).
        public static Action<string> Output = Console.WriteLine;
        public static void Write(string line) { Output?.Invoke(line); }

        /// Frame step in seconds of game time (fixed, so runs repeat exactly).
        public static float FrameStep = 1f / 60f;

        /// The folder Application.persistentDataPath names (saves and PlayerPrefs).
        public static string DataPath = Directory.GetCurrentDirectory();

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static readonly List<Object> doomed = new List<Object>();
        internal static readonly List<(string path, Object asset)> resources = new List<(string, Object)>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Queue<(int kind, Vector2 at, KeyCode key)> input = new Queue<(int, Vector2, KeyCode)>();
        internal static string nextLevel;
        internal static double now;
        // Messages wait while a scene or a clone is being built; inside > 0 while the engine, not the host, runs.
        internal static int building, inside, width = 768, height = 1024;
        internal static bool handheld;

        /// Forget every object, asset, scene builder, input, time and PlayerPrefs cache (tests call this between runs).
        public static void Reset()
        {
            foreach (GameObject g in objects.ToArray())
                if (!g.asset && g.transform.parent == null) Kill(g);
            objects.Clear(); behaviours.Clear(); routines.Clear(); doomed.Clear(); resources.Clear(); scenes.Clear(); input.Clear();
            nextLevel = null; now = 0; building = inside = 0; width = 768; height = 1024; handheld = false;
            Time.frameCount = 0; Time.fixedDeltaTime = 0.02f;
            Application.loadedLevelName = ""; Application.targetFrameRate = -1;
            Input.held = Input.down = Input.up = false; Input.pointer = default; Input.keys.Clear(); Input.multiTouchEnabled = true;
            Random.seed = 0;
            PlayerPrefs.ints = null;
            LeanTween.cancelAll(false);
        }

        /// A builder that makes the objects of the named scene; Application.LoadLevel(name) calls it.
        public static void RegisterScene(string name, Action build) { scenes[name] = build; }

        /// An asset that Resources.Load(path) / LoadAll(path) return.
        public static void RegisterResource(string path, Object asset) { resources.Add((path, MakeAsset(asset))); }

        /// Turn a GameObject (and its children) built by the host into an asset (a prefab): it leaves the scene,
        /// gets no messages and FindObjectOfType does not see it; Instantiate makes scene objects of it.
        /// (Objects the host makes itself, outside LoadScene/Frame/Pause, get their first messages when the next
        /// of those starts, so the host can fill their fields first.)
        public static T MakeAsset<T>(T obj) where T : Object
        {
            GameObject g = obj as GameObject ?? (obj as Component)?.gameObject;
            if (g == null) return obj;
            g.transform.Attach(null);
            foreach (Transform t in g.Tree<Transform>()) t.gameObject.asset = true;
            return obj;
        }

        /// Build a scene at once (the boot scene): destroys non-DontDestroyOnLoad objects, runs the builder,
        /// then Awake/OnEnable for what it built, as a scene load does.
        public static void LoadScene(string name)
        {
            inside++;
            try { Wake(true); Load(name); } finally { inside--; }
        }

        static void Load(string name)
        {
            if (!scenes.TryGetValue(name, out Action build)) { Write("no scene " + name); return; }
            foreach (GameObject g in objects.ToArray())
                if (!g.asset && !g.keep && g.transform.parent == null) Kill(g);
            Application.loadedLevelName = name;
            building++;
            try { build(); } finally { building--; }
            Wake(false);
            Write("scene " + name);
        }

        /// Run one frame: input, FixedUpdate, Start/Update, coroutines, LeanTween, OnPostRender, OnGUI,
        /// end-of-frame destroys and any pending LoadLevel.
        public static void Frame()
        {
            inside++;
            try
            {
                TakeInput();
                Time.frameCount++;
                now += FrameStep;
                Wake(true);
                foreach (MonoBehaviour b in behaviours.ToArray())
                    if (b.on && !b.started)
                    {
                        b.started = true;
                        if (b.Send("Start") is IEnumerator e) b.StartCoroutine(e);
                    }
                Call("FixedUpdate", true);
                Resume(true);
                Call("Update", true, true);
                Resume(false);
                LeanTween.update();
                Call("LateUpdate", true);
                foreach (GameObject g in SceneObjects)
                    if (g.GetComponent<Camera>() is Camera c && c.enabled)
                        foreach (MonoBehaviour b in g.comps.OfType<MonoBehaviour>().ToArray())
                            if (b.on) b.Send("OnPostRender");
                Call("OnGUI", false);
                while (doomed.Count > 0)
                {
                    Object o = doomed[0];
                    doomed.RemoveAt(0);
                    Kill(o);
                }
                behaviours.RemoveAll(b => b.destroyed);
                if (nextLevel != null)
                {
                    string level = nextLevel;
                    nextLevel = null;
                    Load(level);
                }
            }
            finally { inside--; }
        }

        // Update goes to the newest scripts first (so a child made after its parent handles a press before it), as in Unity.
        static void Call(string message, bool needsStart, bool newestFirst = false)
        {
            MonoBehaviour[] all = behaviours.ToArray();
            if (newestFirst) Array.Reverse(all);
            foreach (MonoBehaviour b in all)
                if (b.on && (b.started || !needsStart)) b.Send(message);
        }

        static void Resume(bool fixedPhase)
        {
            foreach (Coroutine r in routines.ToArray())
                if (r.Ready(fixedPhase)) r.Step();
        }

        // One pointer event per frame (so a press and a release make two frames); keys go along with it.
        static void TakeInput()
        {
            Input.down = Input.up = false;
            Input.keys.Clear();
            bool pointer = false;
            while (input.Count > 0 && (input.Peek().kind == 3 || !pointer))
            {
                var (kind, at, key) = input.Dequeue();
                if (kind == 3) { Input.keys.Add(key); continue; }
                pointer = true;
                Input.pointer = at;
                if (kind == 0) Input.held = Input.down = true;
                if (kind == 2) { Input.held = false; Input.up = true; }
            }
        }

        /// Run frames for the given seconds of game time.
        public static void Run(float seconds)
        {
            for (int i = (int)Math.Round(seconds / FrameStep); i > 0; i--) Frame();
        }

        /// Pointer input in screen pixels (one finger / the mouse's left button), for the next frames, one event a frame.
        public static void PointerDown(Vector2 screen) { input.Enqueue((0, screen, default)); }
        public static void PointerMove(Vector2 screen) { input.Enqueue((1, screen, default)); }
        public static void PointerUp(Vector2 screen) { input.Enqueue((2, screen, default)); }

        /// A key pressed for one frame.
        public static void Key(KeyCode key) { input.Enqueue((3, default, key)); }

        /// OnApplicationPause(paused) to every scene object.
        public static void Pause(bool paused)
        {
            inside++;
            try
            {
                Wake(true);
                foreach (MonoBehaviour b in behaviours.ToArray())
                    if (b.on) b.Send("OnApplicationPause", paused);
            }
            finally { inside--; }
        }

        /// Screen size in pixels and the device type the game sees.
        public static void SetScreen(int width, int height) { Player.width = width; Player.height = height; }
        public static void SetHandheld(bool handheld) { Player.handheld = handheld; }

        /// The active scene objects, roots first in creation order, children after their parent.
        public static IEnumerable<GameObject> SceneObjects
        {
            get
            {
                var list = new List<GameObject>();
                foreach (GameObject g in objects)
                    if (!g.asset && g.transform.parent == null) Active(g, list);
                return list;
            }
        }

        static void Active(GameObject g, List<GameObject> list)
        {
            if (!g.self) return;
            list.Add(g);
            foreach (Transform t in g.transform.kids) Active(t.gameObject, list);
        }

        // Awake/OnEnable/OnDisable for every object whose state changed while messages waited.
        internal static void Wake(bool hostMade)
        {
            if (hostMade) foreach (GameObject g in objects) g.waiting = false;
            foreach (MonoBehaviour b in behaviours.ToArray()) b.Refresh();
        }

        internal static void Refresh(GameObject g)
        {
            foreach (MonoBehaviour b in g.Tree<MonoBehaviour>().ToArray()) b.Refresh();
        }

        internal static void StopRoutines(MonoBehaviour owner)
        {
            foreach (Coroutine r in routines.Where(r => r.owner == owner).ToList()) { r.done = true; routines.Remove(r); }
        }

        // Destroy now: OnDisable, then OnDestroy, for the object's whole hierarchy; assets stay.
        internal static void Kill(Object o)
        {
            GameObject g = o as GameObject ?? (o as Component)?.gameObject;
            if (o.destroyed || o.dying || o is Transform || g != null && g.asset) return;
            o.dying = true;
            Component[] parts = o is Component c ? new[] { c } : g?.Tree<Component>().ToArray() ?? new Component[0];
            MonoBehaviour[] scripts = parts.OfType<MonoBehaviour>().ToArray();
            foreach (MonoBehaviour b in scripts) if (b.on) { b.on = false; b.Send("OnDisable"); }
            foreach (MonoBehaviour b in scripts) if (b.awoken) b.Send("OnDestroy");
            foreach (Component part in parts)
            {
                part.destroyed = true;
                if (part is MonoBehaviour b) StopRoutines(b);
                if (o is Component) part.gameObject.comps.Remove(part); else part.gameObject.destroyed = true;
            }
            o.destroyed = true;
            if (o is GameObject)
            {
                g.transform.Attach(null);
                objects.RemoveAll(x => x.destroyed);
            }
        }
    }
}
