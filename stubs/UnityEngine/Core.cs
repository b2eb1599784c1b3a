// Stand-in for the Unity engine, not Unity itself: game objects, components, the engine's static services
// and the stand-in's own player loop, which the host (example/) runs frame by frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class GameObject
    {
        public string name;
        public Transform transform;
        readonly List<Component> components = new();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                PlayerLoop.behaviours.Add(behaviour);
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.Euler(Vector3.zero);
        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 right => rotation * new Vector3(1, 0, 0);

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion turn = Quaternion.AngleAxis(angle, axis);
            position = point + turn * (position - point);
            rotation = turn * rotation;
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        public void Invoke(string methodName, float time) => PlayerLoop.invokes.Add((Time.time + time, this, methodName));

        public static void print(object message) => Debug.Log(message);

        //calls a message such as Start or Update, private ones too; an exception is logged, as Unity does
        internal void Call(string methodName)
        {
            try
            {
                GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException);
            }
        }
    }

    public static class PlayerLoop
    {
        internal static readonly List<MonoBehaviour> behaviours = new();
        internal static readonly List<(float due, MonoBehaviour behaviour, string methodName)> invokes = new();

        //forgets the behaviours of the last scene
        public static void Clear()
        {
            behaviours.Clear();
            invokes.Clear();
        }

        public static void Frame()
        {
            MonoBehaviour[] frame = behaviours.ToArray();
            foreach (MonoBehaviour behaviour in frame.Where(b => !b.started))
            {
                behaviour.started = true;
                behaviour.Call("Start");
            }
            // Each frame calls FixedUpdate exactly once, while Unity may call it zero or several
            // times per frame.
            foreach (MonoBehaviour behaviour in frame)
            {
                behaviour.Call("FixedUpdate");
            }
            foreach (MonoBehaviour behaviour in frame)
            {
                behaviour.Call("Update");
            }
            var due = invokes.Where(i => i.due <= Time.time).OrderBy(i => i.due).ToList();
            invokes.RemoveAll(i => i.due <= Time.time);
            foreach (var invoke in due)
            {
                invoke.behaviour.Call(invoke.methodName);
            }
            Time.time += Time.fixedDeltaTime;
            Input.Clear();
        }
    }

    public static class Time
    {
        public static float fixedDeltaTime => 0.02f;
        /// <summary>
        /// Every frame advances time by a fixed 0.02 s regardless of real time, and deltaTime
        /// equals that step, unlike Unity, where deltaTime is the measured frame time.
        /// </summary>
        public static float deltaTime => fixedDeltaTime;
        internal static float time;
    }

    //what the host sets holds for the next frame only
    public static class Input
    {
        static readonly Dictionary<string, float> axes = new();
        static readonly HashSet<int> down = new(), up = new();

        /// <summary>
        /// An axis the host never set reads 0 here, while Unity throws for an axis name that is not
        /// in its input settings.
        /// </summary>
        public static float GetAxis(string axisName) => axes.GetValueOrDefault(axisName);
        public static bool GetMouseButtonDown(int button) => down.Contains(button);
        public static bool GetMouseButtonUp(int button) => up.Contains(button);
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;
        public static void SetMouseButton(int button, bool pressed) => (pressed ? down : up).Add(button);

        internal static void Clear()
        {
            axes.Clear();
            down.Clear();
            up.Clear();
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
    }

    public static class Application
    {
        public static event Action quitting;
        public static void Quit() => quitting?.Invoke();
    }

    public record struct Color(float r, float g, float b, float a)
    {
        public static Color red => new(1, 0, 0, 1);
        public static Color green => new(0, 1, 0, 1);
    }

    public struct JointSpring
    {
        public float spring;
        public float damper;
        public float targetPosition;
    }

    /// <summary>
    /// Only stores the spring, so nothing simulates the joint, unlike Unity's physics, which can
    /// drive the hinge toward targetPosition.
    /// </summary>
    public class HingeJoint : Component
    {
        public JointSpring spring { get; set; }
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }
}
