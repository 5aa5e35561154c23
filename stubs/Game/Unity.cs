// Stand-in for UnityEngine: objects and components, time, input, random, vectors, IMGUI (recording what is drawn), screen.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f, 1f);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public float magnitude => (float)System.Math.Sqrt(x * x + y * y + z * z);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            Vector3 d = target - current;
            float m = d.magnitude;
            return m <= maxDistanceDelta || m == 0f ? target : current + d * (maxDistanceDelta / m);
        }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public override string ToString() => $"({x:0.0}, {y:0.0}, {z:0.0})";
    }

    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Delete = 127,
        Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public class Object : Il2CppSystem.Object
    {
        internal static readonly List<Object> Live = new List<Object>();
        public string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }
        internal bool dontDestroyOnLoad;

        public Object() { Live.Add(this); }
        public static void DontDestroyOnLoad(Object target) { if (target != null) target.dontDestroyOnLoad = true; }
        /// <summary>
        /// Unity delays the actual destruction until after the current frame's update loop, but
        /// this stub removes the object from Live and frees it at once.
        /// </summary>
        public static void Destroy(Object obj) { if (obj != null && Live.Remove(obj)) obj.FreePointer(); }
        public static T Instantiate<T>(T original) where T : Object
        {
            // Unity copies a GameObject together with its components and children. This shallow
            // copy shares reference fields instead, so a cloned GameObject keeps the original's
            // components list.
            var clone = (T)original.MemberwiseClone();
            clone.NewPointer();
            clone.dontDestroyOnLoad = false;
            Live.Add(clone);
            return clone;
        }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var r = new List<T>();
            foreach (var o in Live) if (o is T t) r.Add(t);
            return r.ToArray();
        }
        public override string ToString() => name;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public GameObject(string name) { this.name = name; }
        public T AddComponent<T>() where T : Component
        {
            // Injected classes are built the interop way: through their (IntPtr) constructor.
            var ctor = typeof(T).GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(IntPtr) }, null);
            T c = ctor != null ? (T)ctor.Invoke(new object[] { IntPtr.Zero }) : (T)Activator.CreateInstance(typeof(T), true);
            c.gameObject = this;
            components.Add(c);
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Component() { }
        public Component(IntPtr ptr) { }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public Behaviour() { }
        public Behaviour(IntPtr ptr) : base(ptr) { }
    }

    public class MonoBehaviour : Behaviour
    {
        public MonoBehaviour() { }
        public MonoBehaviour(IntPtr ptr) : base(ptr) { }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    }

    public static class Random
    {
        internal static System.Random rng = new System.Random(0);
        /// <summary>
        /// Unity's value can return 1.0, but NextDouble here always stays below 1.
        /// </summary>
        public static float value => (float)rng.NextDouble();
        public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 here, unlike Unity, which reports the real screen width.
        /// </summary>
        public static int width { get; internal set; } = 1920;
    }

    public class GUIContent
    {
        public string text = "";
        public static GUIContent none => new GUIContent();
    }

    public class GUIStyleState { public Color textColor { get; set; } }

    public class GUIStyle
    {
        public int fontSize { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }

    // Records each frame's boxes and labels in order; the host prints them.
    public static class GUI
    {
        public static readonly List<string> Drawn = new List<string>();
        public static Color color { get; set; } = Color.white;
        public static void Box(Rect position, GUIContent content) => Drawn.Add($"[box {position.x:0},{position.y:0} {position.width:0}x{position.height:0}] {content?.text}");
        /// <summary>
        /// Nothing is drawn and the style is ignored. Only the text is recorded, where Unity would
        /// render the label.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) => Drawn.Add(text);
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager { public static string activeScene = "Main"; }
}
