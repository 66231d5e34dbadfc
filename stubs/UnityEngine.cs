// Stand-in for the Unity engine (UnityEngine), so the game's scripts can run outside Unity. It is
// written from the scripts' calls, not from Unity's code: objects, components, the members the
// scripts call, and no rendering, physics or asset loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        /// <summary>A destroyed object compares equal to null, as in Unity.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj) => Engine.Destroy(obj);

        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? ((Component)obj).gameObject;
            go.keepOnLoad = true;
        }

        /// <summary>
        /// Gives the bare name, whereas Unity appends the type in parentheses.
        /// </summary>
        public override string ToString() => name;
    }

    public sealed class GameObject : Object
    {
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();
        internal bool keepOnLoad;
        bool active = true;

        /// <summary>UI objects get a RectTransform, others a Transform.</summary>
        public GameObject(string name, bool isUI = false)
        {
            this.name = name;
            transform = isUI ? new RectTransform() : new Transform();
            transform.gameObject = this;
            transform.name = name;
            components.Add(transform);
            Engine.objects.Add(this);
        }

        public bool activeSelf => active;

        public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            if (value) Engine.Awaken(this);
            else Engine.StopDeadRoutines();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { gameObject = this, name = name };
            components.Add(c);
            return c;
        }

        public T[] GetComponents<T>() where T : class => components.OfType<T>().ToArray();

        public T GetComponent<T>() where T : class
        {
            foreach (Component c in components)
                if (c is T t) return t;
            return null;
        }

        /// <summary>Itself first, then its children depth-first.</summary>
        public T GetComponentInChildren<T>() where T : class
        {
            // Inactive objects are searched too, whereas Unity's GetComponentInChildren skips
            // inactive ones unless asked to include them.
            T own = GetComponent<T>();
            if (own != null) return own;
            foreach (Transform child in transform.children)
            {
                T found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        internal bool awoken, started;

        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() where T : class => gameObject.GetComponentInChildren<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Transform parent;
        internal readonly List<Transform> children = new List<Transform>();

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public override string ToString() => $"({x}, {y})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f);
        public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction { }

    public static class Time
    {
        public static float deltaTime;
        public static float time;
    }

    public static class Random
    {
        static System.Random generator = new System.Random();

        public static void InitState(int seed) => generator = new System.Random(seed);

        /// <summary>The maximum is excluded.</summary>
        public static int Range(int min, int max) => generator.Next(min, max);
    }

    public static class Mathf
    {
        public static int Abs(int value) => Math.Abs(value);
        public static float Abs(float value) => Math.Abs(value);
        public static int Min(int a, int b) => Math.Min(a, b);
    }

    public enum KeyCode { Z, RightControl, Joystick1Button3 }

    /// <summary>Buttons, keys and axes read a state that the engine's host sets by name.</summary>
    public static class Input
    {
        internal static readonly HashSet<string> held = new HashSet<string>();
        internal static readonly HashSet<string> heldLastFrame = new HashSet<string>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        /// <summary>
        /// A name the host never set reads as not held, and an unknown axis reads as 0. Unity
        /// instead throws for a button or axis missing from its input settings.
        /// </summary>
        public static bool GetButton(string buttonName) => held.Contains(buttonName);
        public static bool GetButtonDown(string buttonName) => held.Contains(buttonName) && !heldLastFrame.Contains(buttonName);
        public static bool GetButtonUp(string buttonName) => !held.Contains(buttonName) && heldLastFrame.Contains(buttonName);
        public static bool GetKeyDown(KeyCode key) => GetButtonDown(key.ToString());
        public static float GetAxisRaw(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0f;
    }

    public enum SystemLanguage { English, Japanese, Portuguese }

    public static class Application
    {
        public static SystemLanguage systemLanguage
        {
            get
            {
                // Only Japanese and Portuguese are told apart here, from the UI culture, and every
                // other language reads as English. Unity reports the system language itself.
                switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
                {
                    case "ja": return SystemLanguage.Japanese;
                    case "pt": return SystemLanguage.Portuguese;
                    default: return SystemLanguage.English;
                }
            }
        }
    }

    public static class Cursor
    {
        public static bool visible = true;
    }

    public static class Debug
    {
        /// <summary>Where log lines go; standard output unless the host replaces it.</summary>
        public static Action<string> output = Console.WriteLine;

        /// <summary>
        /// A null message throws here, while Unity logs it as Null.
        /// </summary>
        public static void Log(object message) => output(message.ToString());
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    /// <summary>Named blank placeholders for art, sound and fonts.</summary>
    public class Sprite : Object { public Sprite(string name) { this.name = name; } }
    public class AudioClip : Object { public AudioClip(string name) { this.name = name; } }
    public class Font : Object { public Font(string name) { this.name = name; } }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
    }

    /// <summary>Remembers the last state played and the parameters set.</summary>
    public class Animator : Behaviour
    {
        public string state;
        public Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public List<string> triggers = new List<string>();

        public void Play(string stateName) => state = stateName;
        public void SetTrigger(string triggerName) => triggers.Add(triggerName);
        public void SetBool(string parameterName, bool value) => bools[parameterName] = value;
    }

    /// <summary>Its time runs on while it plays; no sound is made.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float time;
        public bool loop;
        public bool isPlaying;
        public AudioClip lastOneShot;

        public void Play() => isPlaying = true;

        public void Stop()
        {
            isPlaying = false;
            time = 0f;
        }

        public void PlayOneShot(AudioClip oneShot) => lastOneShot = oneShot;

        void Update()
        {
            // The loop flag and the clip's length are ignored: time keeps growing and isPlaying
            // stays true until Stop. Unity instead wraps a looping source and stops one that
            // reaches its clip's end.
            if (isPlaying) time += Time.deltaTime;
        }
    }
}
