// Stand-in for uGUI, UnityEvent, the EventSystem and TextMeshPro, written for this project.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    // Persistent calls are what a scene or prefab holds; Instantiate copies them with their targets remapped.
    [Serializable]
    public class UnityEvent
    {
        [SerializeField] List<PersistentCall> calls = new List<PersistentCall>();
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void AddPersistentListener(Object target, string method, object argument = null)
        {
            calls.Add(new PersistentCall { target = target, method = method, argument = argument });
        }

        public void Invoke()
        {
            foreach (PersistentCall c in calls.ToArray())
            {
                if (c.target != null) Run(() => c.Invoke());
            }
            foreach (UnityAction a in listeners.ToArray()) Run(() => a());
        }

        static void Run(Action call)
        {
            try
            {
                call();
            }
            catch (Exception e)
            {
                Debug.LogException(e is TargetInvocationException t ? t.InnerException : e);
            }
        }
    }

    [Serializable]
    class PersistentCall
    {
        [SerializeField] internal Object target;
        [SerializeField] internal string method;
        [SerializeField] internal object argument;

        internal void Invoke()
        {
            MethodInfo m = target.GetType().GetMethods().First(x => x.Name == method && x.GetParameters().Length <= 1);
            ParameterInfo[] p = m.GetParameters();
            m.Invoke(target, p.Length == 0 ? null : new[] { argument ?? p[0].DefaultValue });
        }
    }
}

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        /// <summary>
        /// Unity's ColorBlock also has disabledColor, colorMultiplier and fadeDuration; this stub
        /// keeps only these four colors.
        /// </summary>
        public Color normalColor, highlightedColor, pressedColor, selectedColor;
    }

    public class Button : Component
    {
        public Events.UnityEvent onClick = new Events.UnityEvent();
        public bool interactable = true;
        public ColorBlock colors;
    }

    public class Image : Component
    {
        public Sprite sprite;
        public Color color = new Color(1, 1, 1);
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Component
    {
        public static EventSystem current => Engine.All<EventSystem>().FirstOrDefault();

        // The host presses UI buttons directly, so the pointer is never over UI when it reaches the map.
        public bool IsPointerOverGameObject() => false;
        /// <summary>
        /// This overload also always gives false, unlike the EventSystem, which reports whether
        /// that pointer is over a UI object.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId) => false;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Component
    {
        public string text = "";
    }
}
