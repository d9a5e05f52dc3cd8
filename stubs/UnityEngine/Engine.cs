// Stand-in for the Unity engine (not served by any registry): the player loop that Unity runs
// for the scripts. The host builds prefabs (with makingPrefabs set) and a scene (between
// BeginScene and EndScene), then calls RunFrame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        const float frameTime = 1f / 60f;
        const BindingFlags fieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>While set, new GameObjects are prefabs: templates outside the scene.</summary>
        public static bool makingPrefabs;
        public static bool hasQuit;
        public static readonly List<Exception> errors = new List<Exception>();

        internal static readonly List<Object> pendingDestroys = new List<Object>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        internal static readonly List<Collider> colliders = new List<Collider>();
        internal static readonly List<Camera> cameras = new List<Camera>();
        static readonly List<MonoBehaviour> pendingStarts = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();
        static List<Component> deferredAwakes;
        static float fixedAccumulator;

        /// <summary>Empties the scene and restarts time, input and random numbers.</summary>
        public static void Reset(int seed)
        {
            foreach (MonoBehaviour b in behaviours)
            {
                b.destroyed = true;
            }
            behaviours.Clear();
            bodies.Clear();
            colliders.Clear();
            cameras.Clear();
            pendingStarts.Clear();
            coroutines.Clear();
            pendingDestroys.Clear();
            errors.Clear();
            Physics.Clear();
            Input.Clear();
            hasQuit = false;
            makingPrefabs = false;
            deferredAwakes = null;
            fixedAccumulator = 0f;
            Time.time = 0f;
            Time.frameCount = 0;
            Time.deltaTime = frameTime;
            Random.InitState(seed);
        }

        /// <summary>Scene loading: Awake waits until EndScene, once every field is set.</summary>
        public static void BeginScene() { deferredAwakes = new List<Component>(); }

        public static void EndScene()
        {
            List<Component> list = deferredAwakes;
            deferredAwakes = null;
            foreach (Component c in list)
            {
                Awake(c);
            }
        }

        internal static void Register(Component c)
        {
            switch (c)
            {
                case MonoBehaviour b: behaviours.Add(b); pendingStarts.Add(b); break;
                case Rigidbody r: bodies.Add(r); break;
                case Collider col: colliders.Add(col); break;
                case Camera cam: cameras.Add(cam); break;
            }
        }

        internal static void Awake(Component c)
        {
            if (deferredAwakes != null)
            {
                deferredAwakes.Add(c);
            }
            else if (c is MonoBehaviour b && !b.awoken && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.awoken = true;
                // No OnEnable follows, unlike Unity, which sends it to an enabled behaviour right
                // after Awake.
                Send(b, "Awake");
            }
        }

        static MethodInfo FindMessage(Type type, string message)
        {
            if (!messageCache.TryGetValue((type, message), out MethodInfo m))
            {
                for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    m = t.GetMethod(message, fieldFlags);
                }
                messageCache[(type, message)] = m;
            }
            return m;
        }

        internal static void Send(MonoBehaviour b, string message, params object[] args)
        {
            MethodInfo m = FindMessage(b.GetType(), message);
            if (m == null)
            {
                return;
            }
            try
            {
                m.Invoke(b, m.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        static bool Live(MonoBehaviour b) => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;

        static void RunPendingStarts()
        {
            for (int i = 0; i < pendingStarts.Count; i++)
            {
                MonoBehaviour b = pendingStarts[i];
                if (b.destroyed)
                {
                    pendingStarts.RemoveAt(i--);
                }
                else if (Live(b))
                {
                    pendingStarts.RemoveAt(i--);
                    Awake(b);
                    b.started = true;
                    Send(b, "Start");
                }
            }
        }

        static void SendAll(string message, params object[] args)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.started && Live(b))
                {
                    Send(b, message, args);
                }
            }
        }

        /// <summary>One frame of 1/60 s: fixed steps of 0.02 s, Update, LateUpdate, rendering, Destroys.</summary>
        public static void RunFrame()
        {
            Time.frameCount++;
            // Time.time keeps this frame's value through the fixed steps below, whereas Unity
            // reports Time.fixedTime inside FixedUpdate.
            Time.time += frameTime;
            RunPendingStarts();
            fixedAccumulator += frameTime;
            while (fixedAccumulator >= Time.fixedDeltaTime - 1E-05f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                RunPendingStarts();
                SendAll("FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
                ResumeCoroutines();
            }
            Time.deltaTime = frameTime;
            RunPendingStarts();
            SendAll("Update");
            SendAll("LateUpdate");
            Camera main = Camera.main;
            if (main != null)
            {
                foreach (Component c in main.gameObject.components.ToArray())
                {
                    if (c is MonoBehaviour b && b.started && Live(b))
                    {
                        // Both images arrive as null here, while Unity passes the source and
                        // destination RenderTextures.
                        Send(b, "OnRenderImage", null, null);
                    }
                }
            }
            ProcessDestroys();
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = owner, routine = routine };
            if (Step(c))
            {
                coroutines.Add(c);
            }
            return c;
        }

        static bool Step(Coroutine c)
        {
            try
            {
                if (!c.routine.MoveNext())
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
            return true;
        }

        /// <summary>The scripts' coroutines all wait for the fixed step.</summary>
        static void ResumeCoroutines()
        {
            // Whatever a routine yields, it resumes after the next fixed step, whereas Unity
            // resumes a null yield after Update and a WaitForSeconds once that time has passed.
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.owner.destroyed)
                {
                    coroutines.Remove(c);
                }
                else if (c.owner.gameObject.activeInHierarchy && !Step(c))
                {
                    coroutines.Remove(c);
                }
            }
        }

        static void ProcessDestroys()
        {
            List<Object> list = new List<Object>(pendingDestroys);
            pendingDestroys.Clear();
            // Destroyed behaviours get no OnDisable or OnDestroy message here, unlike Unity.
            foreach (Object o in list)
            {
                if (o is GameObject go)
                {
                    DestroyGameObject(go);
                }
                else if (o is Component c && !c.destroyed)
                {
                    c.gameObject.components.Remove(c);
                    Unregister(c);
                }
            }
        }

        static void DestroyGameObject(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToArray())
            {
                DestroyGameObject(child.gameObject);
            }
            foreach (Component c in go.components)
            {
                Unregister(c);
            }
            go.transform.parent?.children.Remove(go.transform);
            go.destroyed = true;
        }

        static void Unregister(Component c)
        {
            c.destroyed = true;
            switch (c)
            {
                case MonoBehaviour b: behaviours.Remove(b); break;
                case Rigidbody r: bodies.Remove(r); break;
                case Collider col: colliders.Remove(col); break;
                case Camera cam: cameras.Remove(cam); break;
            }
        }

        /// <summary>Instantiate: the whole hierarchy with every component's field values, references
        /// inside it pointed at the clones; then Awake.</summary>
        internal static GameObject Clone(GameObject original, Vector3 position, Quaternion rotation)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<(Component, Component)> pairs = new List<(Component, Component)>();
            GameObject clone = CloneObjects(original, null, map, pairs);
            clone.name = original.name + "(Clone)";
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            foreach ((Component from, Component to) in pairs)
            {
                for (Type t = from.GetType(); t != typeof(Object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(fieldFlags))
                    {
                        // Every instance field that is neither [NonSerialized] nor readonly is
                        // copied, private ones included, whereas Unity copies only public or
                        // [SerializeField] fields of serializable types.
                        if (!f.IsNotSerialized && !f.IsInitOnly)
                        {
                            // Instances of plain classes, dictionaries and any other values Remap
                            // leaves alone end up shared by the original and the clone, where
                            // Unity gives each serializable class field an independent copy.
                            f.SetValue(to, Remap(f.GetValue(from), map));
                        }
                    }
                }
            }
            foreach ((Component from, Component to) in pairs)
            {
                Register(to);
            }
            foreach ((Component from, Component to) in pairs)
            {
                Awake(to);
            }
            return clone;
        }

        static GameObject CloneObjects(GameObject original, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            bool making = makingPrefabs;
            makingPrefabs = false;
            GameObject go = new GameObject(original.name);
            makingPrefabs = making;
            go.layer = original.layer;
            go.tag = original.tag;
            go.SetActive(original.activeSelf);
            map[original] = go;
            map[original.transform] = go.transform;
            go.transform.parent = parent;
            go.transform.localPosition = original.transform.localPosition;
            go.transform.localRotation = original.transform.localRotation;
            go.transform.localScale = original.transform.localScale;
            foreach (Component c in original.components)
            {
                if (!(c is Transform))
                {
                    Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    go.Attach(copy);
                    map[c] = copy;
                    pairs.Add((c, copy));
                }
            }
            foreach (Transform child in original.transform.children)
            {
                CloneObjects(child.gameObject, go.transform, map, pairs);
            }
            return go;
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case Array array:
                    Array copy = (Array)array.Clone();
                    for (int i = 0; i < copy.Length; i++)
                    {
                        copy.SetValue(Remap(copy.GetValue(i), map), i);
                    }
                    return copy;
                case IList list when value.GetType().IsGenericType:
                    IList listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                    {
                        listCopy.Add(Remap(item, map));
                    }
                    return listCopy;
                default:
                    return value;
            }
        }
    }
}
