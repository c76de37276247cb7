// Stand-in for Unity's player loop, Time, Input, coroutines and SceneManager (UnityEngine), written for this project.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    // The host's side of the engine: it registers scenes, sets Input and runs frames.
    public static class Engine
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly List<(Object obj, double at)> destroys = new List<(Object, double)>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal static string pendingScene;
        internal static int frame;
        static bool loading;
        public static bool quit;

        public static IReadOnlyList<GameObject> Roots => roots;
        public static void AddScene(string name, Action build) => scenes[name] = build;

        // One frame: a pending scene load, Starts, FixedUpdate, Update, coroutines, tweens, destroys.
        public static void Frame()
        {
            if (pendingScene != null) LoadScene();
            frame++;
            List<MonoBehaviour> fresh;
            while ((fresh = Behaviours().Where(b => !b.started).ToList()).Count > 0)
            {
                foreach (MonoBehaviour b in fresh)
                {
                    if (b.started || !Alive(b)) continue;
                    b.started = true;
                    Call(b, "Start");
                }
            }
            // FixedUpdate runs exactly once per frame here, just before Update. Unity runs it on
            // its own fixed step, zero or several times a frame.
            foreach (string message in new[] { "FixedUpdate", "Update" })
            {
                foreach (MonoBehaviour b in Behaviours())
                {
                    if (b.started && Alive(b)) Call(b, message);
                }
            }
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (!Alive(c.owner)) coroutines.Remove(c);
                else if (c.frame < frame && Time.now >= c.wake - 1e-6 && !Step(c)) coroutines.Remove(c);
            }
            LeanTween.Update();
            while (destroys.Any(d => d.at <= Time.now + 1e-6))
            {
                var due = destroys.First(d => d.at <= Time.now + 1e-6);
                destroys.Remove(due);
                DestroyNow(due.obj);
            }
            Input.EndFrame();
        }

        static bool Alive(MonoBehaviour b) => !b.destroyed && b.gameObject.activeInHierarchy;

        static List<MonoBehaviour> Behaviours() => All<MonoBehaviour>().Where(b => b.awoken).ToList();

        // Components of active objects, depth-first in hierarchy order.
        internal static IEnumerable<T> All<T>()
        {
            var stack = new Stack<Transform>(roots.ToArray().Reverse().Select(g => g.transform));
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                if (!t.gameObject.activeSelf) continue;
                foreach (Component c in t.gameObject.components.ToArray())
                {
                    if (c is T found) yield return found;
                }
                for (int i = t.children.Count - 1; i >= 0; i--) stack.Push(t.children[i]);
            }
        }

        // Unity finds a message by name on the class or a base class, private included; the most derived wins.
        internal static void Call(MonoBehaviour b, string message)
        {
            if (!messages.TryGetValue((b.GetType(), message), out MethodInfo m))
            {
                for (Type t = b.GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[(b.GetType(), message)] = m;
            }
            if (m == null) return;
            try
            {
                m.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void Awake(GameObject go)
        {
            if (loading || !go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour b && !b.awoken && !b.destroyed)
                {
                    b.awoken = true;
                    Call(b, "Awake");
                }
            }
            foreach (Transform child in go.transform) Awake(child.gameObject);
        }

        // Clones the whole tree, copies serialized fields with references inside the tree pointed at their clones.
        internal static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject clone = Clone(source, parent, map);
            clone.name = source.name + "(Clone)";
            foreach (var pair in map)
            {
                if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
            }
            Awake(clone);
            return (T)map[original];
        }

        static GameObject Clone(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            go.tag = source.tag;
            if (!source.activeSelf) go.SetActive(false);
            go.transform.SetParent(parent, false);
            go.transform.CopyFrom(source.transform);
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source.components)
            {
                if (!(c is Transform)) map[c] = go.AddComponent(c.GetType(), false);
            }
            foreach (Transform child in source.transform) Clone(child.gameObject, go.transform, map);
            return go;
        }

        static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            for (Type t = source.GetType(); t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly;
                    if (serialized && Copy(f.GetValue(source), map, out object value)) f.SetValue(target, value);
                }
            }
        }

        static bool Copy(object value, Dictionary<Object, Object> map, out object copy)
        {
            copy = value;
            Type type = value?.GetType();
            if (value == null || type.IsValueType || value is string) return true;
            if (value is Object o)
            {
                if (map.TryGetValue(o, out Object clone)) copy = clone;
                return true;
            }
            if (value is Array a && type.GetArrayRank() == 1)
            {
                Array array = Array.CreateInstance(type.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    if (Copy(a.GetValue(i), map, out object e)) array.SetValue(e, i);
                }
                copy = array;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    if (Copy(item, map, out object e)) list.Add(e);
                }
                copy = list;
                return true;
            }
            if (!type.IsDefined(typeof(SerializableAttribute), false) || value is Delegate) return false;
            copy = Activator.CreateInstance(type, true);
            CopyFields(value, copy, map);
            return true;
        }

        internal static void Destroy(Object obj, float t)
        {
            if (obj != null) destroys.Add((obj, Time.now + t));
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                Transform parent = go.transform.parent;
                if (parent != null) parent.children.Remove(go.transform);
                else roots.Remove(go);
                DestroyTree(go);
            }
            obj.destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour b && b.awoken) Call(b, "OnDestroy");
                c.destroyed = true;
            }
            go.destroyed = true;
            foreach (Transform child in go.transform) DestroyTree(child.gameObject);
        }

        static void LoadScene()
        {
            string name = pendingScene;
            pendingScene = null;
            foreach (GameObject go in roots.ToArray()) DestroyNow(go);
            destroys.Clear();
            coroutines.Clear();
            loading = true;
            try
            {
                scenes[name]();
            }
            finally
            {
                loading = false;
            }
            foreach (GameObject go in roots.ToArray()) Awake(go);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = owner, routine = routine };
            if (Step(c)) coroutines.Add(c);
            return c;
        }

        // Runs a coroutine to its next yield: null waits a frame, WaitForSeconds its time.
        static bool Step(Coroutine c)
        {
            try
            {
                if (!c.routine.MoveNext()) return false;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
            c.frame = frame;
            c.wake = c.routine.Current is WaitForSeconds w ? Time.now + w.seconds : 0;
            return true;
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal int frame;
        internal double wake;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public static class Time
    {
        internal static double now => Engine.frame * 0.02;
        /// <summary>
        /// Every frame lasts exactly 0.02 s here, so time advances with the frame count. Unity's
        /// deltaTime is the measured length of the last frame.
        /// </summary>
        public static float deltaTime => 0.02f;
        public static float fixedTime => (float)now;
    }

    /// <summary>
    /// Only three phases exist here. Unity's TouchPhase also has Stationary and Canceled, and its
    /// Ended is the fourth value.
    /// </summary>
    public enum TouchPhase { Began, Moved, Ended }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
        public int fingerId { get; set; }
    }

    // The game reads Input; the host sets it for the coming frame.
    public static class Input
    {
        static readonly HashSet<string> buttons = new HashSet<string>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static bool held, wasHeld;
        static Touch[] touches = new Touch[0];

        /// <summary>
        /// These are settable here so the host can drive them. In Unity, touchSupported and
        /// mousePosition are read-only and come from the device.
        /// </summary>
        public static bool touchSupported { get; set; }
        public static Vector3 mousePosition { get; set; }
        public static int touchCount => touches.Length;

        /// <summary>
        /// A button or axis name that was never pressed or set reads false or 0 here. Unity throws
        /// ArgumentException for a name not set up in the Input Manager.
        /// </summary>
        public static bool GetButtonDown(string name) => buttons.Contains(name);
        public static float GetAxis(string name) => axes.TryGetValue(name, out float v) ? v : 0;
        /// <summary>
        /// Only button 0, the left button, is tracked here; Unity also reports buttons 1 and 2.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && held && !wasHeld;
        public static bool GetMouseButtonUp(int button) => button == 0 && !held && wasHeld;
        public static bool GetMouseButton(int button) => button == 0 && held;
        public static Touch GetTouch(int index) => touches[index];

        // Host side: a button down for one frame, an axis until set again, the mouse button held or not, touches for one frame.
        public static void PressButton(string name) => buttons.Add(name);
        public static void SetAxis(string name, float value) => axes[name] = value;
        public static void SetMouseButton(bool pressed) => held = pressed;
        public static void SetTouches(params Touch[] current) => touches = current;

        internal static void EndFrame()
        {
            buttons.Clear();
            wasHeld = held;
            touches = new Touch[0];
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.pendingScene = sceneName;
    }
}
