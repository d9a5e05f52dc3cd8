// Stand-in for the Unity engine (not served by any registry): objects, components, transforms,
// time, input and the other engine services the scripts call.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        [NonSerialized] internal bool destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            // A Component passed here becomes null before Clone, unlike Unity, which copies the
            // component's whole GameObject and returns the copy's matching component.
            return (T)(Object)Engine.Clone(original as GameObject, position, rotation);
        }

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object o)
        {
            if (!(o is null))
            {
                Engine.pendingDestroys.Add(o);
            }
        }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool isPrefab;
        public int layer;
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }

        public GameObject(string _name)
        {
            name = _name;
            isPrefab = Engine.makingPrefabs;
            transform = new Transform();
            Attach(transform);
        }

        public bool activeInHierarchy => !destroyed && activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes: no OnEnable or OnDisable is sent and nothing is awoken, unlike
        /// Unity, where activating an object can run Awake and OnEnable at once.
        /// </summary>
        public void SetActive(bool _value) { activeSelf = _value; }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            Attach(c);
            if (!isPrefab)
            {
                Engine.Register(c);
                Engine.Awake(c);
            }
            return c;
        }

        public T GetComponent<T>() where T : class
        {
            foreach (Component c in components)
            {
                if (!c.destroyed && c is T t)
                {
                    return t;
                }
            }
            return null;
        }
    }

    public class Component : Object
    {
        [NonSerialized] public GameObject gameObject;

        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is a plain field, so changing it sends no OnEnable or OnDisable, which Unity's
        /// enabled property does.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
    }

    public sealed class WaitForFixedUpdate { }

    public class Transform : Component
    {
        [NonSerialized] Transform parentTransform;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                Vector3 pos = position;
                Quaternion rot = rotation;
                Vector3 scl = lossyScale;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                parentTransform?.children.Add(this);
                position = pos;
                rotation = rot;
                Vector3 ps = value is null ? Vector3.one : value.lossyScale;
                localScale = new Vector3(scl.x / ps.x, scl.y / ps.y, scl.z / ps.z);
            }
        }

        public Vector3 position
        {
            get => parentTransform is null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform is null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTransform is null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 lossyScale => parentTransform is null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parentTransform is null ? local : parentTransform.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = parentTransform is null ? p : parentTransform.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(localRotation) * (local - localPosition);
            return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
        }

        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

        public void LookAt(Vector3 target)
        {
            rotation = Quaternion.LookRotation(target - position, Vector3.up);
        }

        /// <summary>A direct child by name.</summary>
        public Transform Find(string _name)
        {
            foreach (Transform c in children)
            {
                // The whole string is matched against a single child's name, so a path such as
                // "a/b" is not followed down the hierarchy as Unity's Transform.Find does.
                if (c.gameObject.name == _name && !c.destroyed)
                {
                    return c;
                }
            }
            return null;
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        /// <summary>
        /// This value is fixed and read-only in this stub, while Unity lets scripts set
        /// Time.fixedDeltaTime.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    /// <summary>Buttons and axes read what the host set for the frame; names nobody set read 0.</summary>
    public static class Input
    {
        static readonly Dictionary<string, float> values = new Dictionary<string, float>();
        static readonly Dictionary<string, int> downFrames = new Dictionary<string, int>();

        /// <summary>Host side: replaces the held buttons and axes for the coming frame.</summary>
        public static void SetState(IDictionary<string, float> _values)
        {
            foreach (KeyValuePair<string, float> pair in _values)
            {
                if (pair.Value != 0f && !GetButton(pair.Key))
                {
                    downFrames[pair.Key] = Time.frameCount + 1;
                }
            }
            values.Clear();
            foreach (KeyValuePair<string, float> pair in _values)
            {
                values[pair.Key] = pair.Value;
            }
        }

        internal static void Clear()
        {
            values.Clear();
            downFrames.Clear();
        }

        /// <summary>
        /// Unity throws for an axis name the Input Manager does not define and smooths keyboard
        /// axes, whereas this stub returns the stored value unchanged.
        /// </summary>
        public static float GetAxis(string axisName) => values.TryGetValue(axisName, out float v) ? v : 0f;
        public static bool GetButton(string buttonName) => GetAxis(buttonName) != 0f;
        public static bool GetButtonDown(string buttonName) => GetButton(buttonName) && downFrames.TryGetValue(buttonName, out int f) && f == Time.frameCount;
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine("[log] " + message); }
        public static void LogException(Exception e) { Engine.errors.Add(e); Console.Error.WriteLine(e); }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }

    public static class Application
    {
        /// <summary>
        /// This only sets the flag, which RunFrame itself never reads, whereas Unity's built player
        /// shuts down.
        /// </summary>
        public static void Quit() { Engine.hasQuit = true; }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>There are no scene files: the name is only recorded.</summary>
        public static string lastLoadedScene { get; private set; }

        /// <summary>
        /// The objects already loaded stay, unlike Unity, which replaces the scene's objects on the
        /// next frame.
        /// </summary>
        public static void LoadScene(string sceneName) { lastLoadedScene = sceneName; }
    }
}
