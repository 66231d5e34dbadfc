// Stand-in for the Unity engine's player loop, so the game's scripts can run outside Unity: the
// small surface a host needs to act as the engine (build scenes, run frames, set input). Written
// from the scripts' calls, not from Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public double resumeAt;
            public long minFrame;
            public bool dead;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        static readonly HashSet<string> releaseAfterFrame = new HashSet<string>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static int pendingScene = -1;
        static bool building;
        static long frame;

        /// <summary>Simulated seconds since the engine was reset.</summary>
        public static double now;
        /// <summary>Called with each build index once its scene is built.</summary>
        public static Action<int> sceneLoaded;
        /// <summary>Exceptions the scripts threw; Unity logs them and goes on.</summary>
        public static readonly List<string> errors = new List<string>();

        public static void RegisterScene(int buildIndex, Action build) => scenes[buildIndex] = build;

        /// <summary>Runs a builder that creates objects and sets their fields, then wakes them.</summary>
        public static void Build(Action build)
        {
            building = true;
            try { build(); }
            finally { building = false; }
            foreach (GameObject go in objects.ToList())
                if (!go.destroyed && go.activeInHierarchy) WakeComponents(go);
        }

        internal static void LoadScene(int buildIndex) => pendingScene = buildIndex;

        /// <summary>Destroys every object not kept by DontDestroyOnLoad, then builds the scene.</summary>
        public static void LoadSceneNow(int buildIndex)
        {
            foreach (GameObject go in objects.ToList())
                if (!Root(go).keepOnLoad) toDestroy.Add(go);
            FlushDestroyed();
            // A build index with no registered builder loads here as an empty scene, where Unity
            // would refuse an index missing from its build settings.
            Build(scenes.TryGetValue(buildIndex, out Action build) ? build : () => { });
            sceneLoaded?.Invoke(buildIndex);
        }

        public static void Reset()
        {
            toDestroy.AddRange(objects);
            FlushDestroyed();
            routines.Clear();
            scenes.Clear();
            errors.Clear();
            Input.held.Clear();
            Input.heldLastFrame.Clear();
            Input.axes.Clear();
            releaseAfterFrame.Clear();
            pendingScene = -1;
            now = 0;
            frame = 0;
            Time.time = 0f;
        }

        public static void SetButton(string buttonName, bool isHeld)
        {
            if (isHeld) Input.held.Add(buttonName);
            else Input.held.Remove(buttonName);
        }

        /// <summary>Holds a button or key for the next frame only.</summary>
        public static void Press(string buttonName)
        {
            Input.held.Add(buttonName);
            releaseAfterFrame.Add(buttonName);
        }

        public static void SetAxis(string axisName, float value) => Input.axes[axisName] = value;

        /// <summary>The live object of that name, or null.</summary>
        public static GameObject Find(string objectName) => objects.FirstOrDefault(go => !go.destroyed && go.name == objectName);

        /// <summary>Runs frames of 1/60 s for that many seconds.</summary>
        public static void Run(double seconds)
        {
            // Durations round to whole 1/60 s frames, so 0.5 gives 30 frames and 0.01 gives one;
            // Unity's frame times vary instead.
            long frames = (long)Math.Round(seconds * 60);
            for (long i = 0; i < frames; i++) Frame(1f / 60f);
        }

        /// <summary>One frame: Start, Update, coroutines, destruction, then a pending scene load.</summary>
        public static void Frame(float deltaTime)
        {
            frame++;
            now += deltaTime;
            Time.time = (float)now;
            Time.deltaTime = deltaTime;

            foreach (Behaviour b in LiveBehaviours())
            {
                if (b.started || !b.awoken) continue;
                b.started = true;
                Call(b, "Start");
            }
            foreach (Behaviour b in LiveBehaviours())
                if (b.started) Call(b, "Update");

            foreach (Routine r in routines.ToList())
                if (!r.dead && frame >= r.minFrame && now >= r.resumeAt - 1e-4) Step(r);

            FlushDestroyed();
            if (pendingScene >= 0)
            {
                int index = pendingScene;
                pendingScene = -1;
                LoadSceneNow(index);
            }

            Input.heldLastFrame.Clear();
            Input.heldLastFrame.UnionWith(Input.held);
            foreach (string released in releaseAfterFrame) Input.held.Remove(released);
            releaseAfterFrame.Clear();
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Error($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                return null;
            }
            Routine r = new Routine { owner = owner, body = body };
            routines.Add(r);
            Step(r);
            return new Coroutine();
        }

        /// <summary>Coroutines end when their object is destroyed or no longer active.</summary>
        internal static void StopDeadRoutines()
        {
            foreach (Routine r in routines.ToList())
                if (r.owner.destroyed || !r.owner.gameObject.activeInHierarchy) Kill(r);
        }

        static void Kill(Routine r)
        {
            r.dead = true;
            routines.Remove(r);
        }

        static void Step(Routine r)
        {
            bool more;
            try { more = r.body.MoveNext(); }
            catch (Exception e) { Error(e.ToString()); more = false; }
            if (r.dead) return;
            if (!more) { Kill(r); return; }
            // Only WaitForSeconds delays by time here. Anything else yielded, such as a nested
            // Coroutine, resumes on the next frame, whereas Unity waits for a yielded Coroutine to
            // finish.
            r.resumeAt = now + ((r.body.Current as WaitForSeconds)?.seconds ?? 0f);
            r.minFrame = frame + 1;
        }

        internal static void Destroy(Object obj) => toDestroy.Add(obj);

        static void FlushDestroyed()
        {
            while (toDestroy.Count > 0)
            {
                Object obj = toDestroy[0];
                toDestroy.RemoveAt(0);
                if (obj.destroyed) continue;
                if (obj is GameObject go) DestroyObject(go);
                else if (obj is Component c) { DestroyComponent(c); c.gameObject.components.Remove(c); }
            }
            StopDeadRoutines();
        }

        static void DestroyObject(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToList()) DestroyObject(child.gameObject);
            foreach (Component c in go.components) DestroyComponent(c);
            go.destroyed = true;
            go.transform.SetParent(null);
            objects.Remove(go);
        }

        static void DestroyComponent(Component c)
        {
            if (c.awoken) Call(c, "OnDestroy");
            c.destroyed = true;
        }

        /// <summary>Awake once, when an object is first active; not while a scene is being built.</summary>
        internal static void Awaken(GameObject go)
        {
            if (building || !go.activeInHierarchy) return;
            WakeComponents(go);
            foreach (Transform child in go.transform.children.ToList()) Awaken(child.gameObject);
        }

        static void WakeComponents(GameObject go)
        {
            foreach (Component c in go.components.ToList())
            {
                if (c.awoken) continue;
                c.awoken = true;
                Call(c, "Awake");
            }
        }

        static GameObject Root(GameObject go) => go.transform.parent is null ? go : Root(go.transform.parent.gameObject);

        static IEnumerable<Behaviour> LiveBehaviours()
        {
            foreach (GameObject go in objects.ToList())
                foreach (Component c in go.components.ToList())
                    if (c is Behaviour b && !b.destroyed && b.enabled && go.activeInHierarchy) yield return b;
        }

        /// <summary>Lifecycle methods are private in the scripts, so they are found by name.</summary>
        static void Call(Component c, string methodName)
        {
            Type type = c.GetType();
            if (!methods.TryGetValue((type, methodName), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[(type, methodName)] = method;
            }
            if (method == null) return;
            try { method.Invoke(c, null); }
            catch (TargetInvocationException e) { Error(e.InnerException.ToString()); }
        }

        static void Error(string message)
        {
            errors.Add(message);
            Console.Error.WriteLine(message);
        }
    }
}
