// Stand-in for the Unity engine (a host, not rebuilt): the objects, components, transforms, frame
// loop, scene loading and plain 2D physics that the game's scripts and the start call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        static bool Alive(Object o) => !(o is null) && !o.destroyed;
        // As in Unity, a destroyed object equals null.
        public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();
        internal Object Clone() => (Object)MemberwiseClone();

        // Copies a GameObject with its children and components; references inside the copy point at the copy.
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            // Only a GameObject works here; a component argument makes the cast null and the call
            // throws, whereas Unity copies that component's GameObject and returns the copied
            // component.
            var copy = (original as GameObject).Copy(map);
            foreach(var o in map.Values){
                for(var t = o.GetType(); t != null; t = t.BaseType){
                    foreach(var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)){
                        if(f.GetValue(o) is Object v && map.TryGetValue(v, out var n)){ f.SetValue(o, n); }
                    }
                }
            }
            copy.name = original.name + "(Clone)";
            // Always activates the copy; Unity keeps the original's active state, so a clone of an
            // inactive original stays inactive.
            copy.SetActive(true);
            copy.transform.parent = null;
            copy.transform.localPosition = position;
            return copy as T;
        }

        public static void Destroy(Object obj, float t = 0f) => Engine.destroys.Add((obj, Time.time + t));

        public static Object FindObjectOfType(Type type) =>
            Engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).FirstOrDefault(type.IsInstanceOfType);

        public static void DontDestroyOnLoad(Object target) => ((GameObject)target).keep = true;
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool keep;
        public Transform transform;
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Attach(transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            foreach(var t in components.Where(t => !typeof(Transform).IsAssignableFrom(t))){ Attach((Component)Activator.CreateInstance(t)); }
            Engine.objects.Add(this);
        }

        public static GameObject Find(string name) => Engine.objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        public void SetActive(bool value) => activeSelf = value;
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T AddComponent<T>() where T : Component, new() => (T)Attach(new T());

        Component Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        internal GameObject Copy(Dictionary<Object, Object> map)
        {
            var copy = (GameObject)Clone();
            map[this] = copy;
            copy.components = components.Select(c => {
                var n = (Component)c.Clone();
                if(n is MonoBehaviour b){ b.awoken = b.started = false; }
                return (Component)(map[c] = n);
            }).ToList();
            ((Transform)map[transform]).children = transform.children.Select(c => { c.gameObject.Copy(map); return (Transform)map[c]; }).ToList();
            Engine.objects.Add(copy);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
    }

    public class Transform : Component
    {
        /// <summary>
        /// Assigning parent directly only sets this field, leaving the children lists and the world
        /// position alone, unlike Unity's parent setter, which acts as SetParent.
        /// </summary>
        public Transform parent;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Vector3 position {
            // Adds offsets only; Unity's world position also applies parent rotation and scale, so
            // localScale never moves children here.
            get => parent is null ? localPosition : parent.position + localPosition;
            set => localPosition = parent is null ? value : value - parent.position;
        }

        // Keeps the world position, as Unity does.
        public void SetParent(Transform p)
        {
            var world = position;
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
            position = world;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = value; }
    }

    public class SpriteRenderer : Component
    {
        /// <summary>
        /// A field, so color.a can be set in place; in Unity color is a property and must be
        /// assigned whole.
        /// </summary>
        public Color color = new Color(1f, 1f, 1f, 1f);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a){ this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y){ this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 up => new Vector2(0f, 1f);
        public float magnitude => (float)Math.Sqrt(x * x + y * y);
        public static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z = 0f){ this.x = x; this.y = y; this.z = z; }
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * t;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public override string ToString() => $"({x:0.##}, {y:0.##})";
    }

    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
    }

    public class SerializeField : Attribute { }
    public class HideInInspector : Attribute { }

    public static class Time
    {
        public static float deltaTime => 1f / 60f;
        public static float time { get; internal set; }
    }

    public enum KeyCode { Escape = 27 }

    public static class Input
    {
        // Keys pressed this frame, set by the start.
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    }

    public static class Screen
    {
        public static int width = 1920, height = 1080;
        public static bool fullScreen = true;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            (Screen.width, Screen.height, fullScreen) = (width, height, fullscreen);
            Debug.Log($"Screen {width}x{height} {(fullscreen ? "fullscreen" : "windowed")}");
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class Random
    {
        static System.Random random = new System.Random();
        public static void InitState(int seed) => random = new System.Random(seed);
        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }

    public static class Application
    {
        public static void LoadLevel(string name) => SceneManager.LoadScene(name);
    }

    // The player loop. A frame: Awake then Start for behaviours newly active in the hierarchy,
    // Update, timers and tweens, physics, then due destroys and a pending scene load.
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Func<bool>> tickers = new List<Func<bool>>();
        internal static readonly List<(Object obj, float time)> destroys = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        public static void Frame()
        {
            Time.time += Time.deltaTime;
            var live = objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
            // Awake waits for the next Frame after activation or Instantiate; Unity runs Awake,
            // and OnEnable, at once when an object becomes active.
            foreach(var b in live.Where(b => !b.awoken)){ b.awoken = true; Send(b, "Awake"); }
            // Start runs for disabled behaviours too; Unity calls it only once the script is
            // enabled.
            foreach(var b in live.Where(b => !b.started && b.gameObject.activeInHierarchy)){ b.started = true; Send(b, "Start"); }
            foreach(var b in live.Where(b => b.enabled && b.gameObject.activeInHierarchy)){ Send(b, "Update"); }
            foreach(var t in tickers.ToList()){ if(!t()){ tickers.Remove(t); } }
            // One physics step per frame of deltaTime; Unity steps by fixedDeltaTime, 0.02 s by
            // default, independent of frames.
            Physics2D.Simulate(Time.deltaTime);
            Input.down.Clear();
            foreach(var d in destroys.Where(d => d.time <= Time.time).ToList()){ destroys.Remove(d); DestroyNow(d.obj); }
            if(SceneManager.pending != null){
                var scene = SceneManager.pending;
                SceneManager.pending = null;
                objects.Where(g => g.transform.parent is null && !g.keep).ToList().ForEach(DestroyNow);
                SceneManager.scenes[scene]();
            }
        }

        // Destroys every object, kept ones too, so that a new start begins empty.
        public static void Reset()
        {
            objects.ToList().ForEach(DestroyNow);
            tickers.Clear();
            destroys.Clear();
            SceneManager.pending = null;
            Time.time = 0f;
        }

        static void DestroyNow(Object o)
        {
            if(o is GameObject g){
                g.transform.children.ToList().ForEach(c => DestroyNow(c.gameObject));
                g.transform.parent?.children.Remove(g.transform);
                g.components.ForEach(c => c.destroyed = true);
                objects.Remove(g);
            }
            // A destroyed component stays in its GameObject's list, so GetComponent still returns
            // it; Unity removes it.
            o.destroyed = true;
        }

        // Calls the named message on each behaviour of the object that has it, as Unity does.
        internal static void SendMessage(GameObject g, string name, object arg)
        {
            foreach(var b in g.components.OfType<MonoBehaviour>().ToList()){ Send(b, name, arg); }
        }

        static void Send(MonoBehaviour b, string name, params object[] args)
        {
            var key = (b.GetType(), name);
            if(!methods.TryGetValue(key, out var m)){
                methods[key] = m = b.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            }
            try {
                // A message method declared without the parameter makes Invoke throw
                // TargetParameterCountException, which is not caught here; Unity calls such a
                // method with no argument.
                m?.Invoke(b, args);
            } catch(TargetInvocationException e){
                Debug.LogError(e.InnerException);
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Each scene's builder, registered by the start as Unity's build settings list the scenes.
        public static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static string pending;

        // Loads at the end of the frame.
        public static void LoadScene(string sceneName) => pending = sceneName;
    }
}
