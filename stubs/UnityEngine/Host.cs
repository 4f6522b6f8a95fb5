// Stand-in for the Unity engine (UnityEngine): the scene, the frame loop and Resources, driven by
// the host program that plays the engine's part. Not Unity's code; written from the game's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The host's side of the engine. Objects built after Clear form the scene and get Awake and
    /// OnEnable on the first Frame. One frame: pending Starts, FixedUpdate, physics, Update,
    /// coroutines and invokes, LateUpdate, end-of-frame coroutines, destroys.
    /// </summary>
    public static class Host
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> scripts = new List<MonoBehaviour>();
        internal static readonly HashSet<Component> awoken = new HashSet<Component>();
        static readonly HashSet<Behaviour> started = new HashSet<Behaviour>();
        static readonly List<Behaviour> pendingStart = new List<Behaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static bool endOfFrame;

        internal class Invocation
        {
            internal MonoBehaviour owner;
            internal string method;
            internal double at;
            internal float rate;
        }

        internal static bool Loading { get; private set; } = true;

        /// <summary>
        /// Destroys the whole scene and every asset, and starts a new scene at frame 0.
        /// </summary>
        public static void Clear()
        {
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                go.components.ForEach(c => c.destroyed = true);
            }
            objects.Clear();
            scripts.Clear();
            awoken.Clear();
            started.Clear();
            pendingStart.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            resources.Clear();
            Physics2D.contacts.Clear();
            EventSystems.EventSystem.current.selected = null;
            Time.frameCount = 0;
            Loading = true;
        }

        /// <summary>
        /// Makes the object a prefab: outside the scene, copied into it by Instantiate.
        /// </summary>
        public static GameObject Asset(GameObject go)
        {
            go.isAsset = true;
            return go;
        }

        /// <summary>
        /// Registers an asset for Resources.Load and Resources.LoadAll under a path such as
        /// "Music/Track 1".
        /// </summary>
        public static void AddResource(string path, Object asset)
        {
            if (asset is GameObject go)
            {
                Asset(go);
            }
            resources[path] = asset;
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Frame();
            }
        }

        public static void Frame()
        {
            if (Loading)
            {
                Loading = false;
                foreach (GameObject go in objects.ToList())
                {
                    foreach (Component c in go.components.ToList())
                    {
                        if (go.Live && !awoken.Contains(c))
                        {
                            Awaken(c);
                        }
                    }
                }
            }
            Time.frameCount++;
            foreach (Behaviour b in pendingStart.ToList())
            {
                pendingStart.Remove(b);
                if (b.isActiveAndEnabled && started.Add(b))
                {
                    Send(b, "Start");
                }
            }
            // FixedUpdate and the physics step run exactly once per frame here, whereas Unity runs
            // them on a fixed timestep, which can mean zero or several runs in one frame.
            Run("FixedUpdate");
            Physics2D.Step();
            Run("Update");
            Resume(false);
            foreach (Invocation i in invokes.ToList())
            {
                if (i.owner.destroyed)
                {
                    invokes.Remove(i);
                }
                else if (Time.time >= i.at - 1e-4 && invokes.Contains(i))
                {
                    if (i.rate < 0)
                    {
                        invokes.Remove(i);
                    }
                    else
                    {
                        i.at = System.Math.Max(i.at + i.rate, Time.time);
                    }
                    Send(i.owner, i.method);
                }
            }
            Run("LateUpdate");
            endOfFrame = true;
            Resume(true);
            endOfFrame = false;
            foreach (Object o in destroyQueue.ToList())
            {
                DestroyNow(o);
            }
            destroyQueue.Clear();
        }

        static void Run(string message)
        {
            foreach (MonoBehaviour m in scripts.ToList())
            {
                if (started.Contains(m) && m.isActiveAndEnabled)
                {
                    Send(m, message);
                }
            }
        }

        static void Resume(bool atEndOfFrame)
        {
            foreach (Coroutine co in coroutines.ToList())
            {
                if (co.done)
                {
                    coroutines.Remove(co);
                    continue;
                }
                bool ready;
                if (co.waitingFor is WaitForEndOfFrame)
                {
                    ready = atEndOfFrame && !(co.yieldedAtEndOfFrame && co.yieldFrame == Time.frameCount);
                }
                else if (atEndOfFrame)
                {
                    ready = false;
                }
                else if (co.waitingFor is WaitForSeconds)
                {
                    ready = co.yieldFrame < Time.frameCount && Time.time >= co.resumeAt - 1e-4;
                }
                else if (co.waitingFor is Coroutine other)
                {
                    ready = other.done;
                }
                else
                {
                    ready = co.yieldFrame < Time.frameCount;
                }
                if (ready)
                {
                    Step(co);
                }
            }
        }

        internal static void Step(Coroutine co)
        {
            bool more;
            try
            {
                more = !co.done && co.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more)
            {
                co.done = true;
                return;
            }
            co.waitingFor = co.routine.Current;
            co.yieldFrame = Time.frameCount;
            co.yieldedAtEndOfFrame = endOfFrame;
            if (co.waitingFor is WaitForSeconds wait)
            {
                co.resumeAt = Time.time + (double)wait.seconds;
            }
        }

        internal static IEnumerable<GameObject> SceneObjects()
        {
            return objects.Where(g => !g.destroyed && !g.transform.root.gameObject.isAsset);
        }

        /// <summary>
        /// Applies a change to go's place or state; what it makes active gets Awake (once) and
        /// OnEnable, what it makes inactive gets OnDisable and loses its coroutines.
        /// </summary>
        internal static void Change(GameObject go, Action change)
        {
            var before = go.GetComponentsInChildren<Component>(true).Where(c => c.gameObject.Live).ToList();
            change();
            foreach (Component c in before)
            {
                if (!c.gameObject.Live && c is Behaviour b && b.enabled && awoken.Contains(b))
                {
                    Send(b, "OnDisable");
                }
            }
            foreach (Coroutine co in coroutines)
            {
                co.done |= !co.owner.gameObject.activeInHierarchy;
            }
            foreach (Component c in go.GetComponentsInChildren<Component>(true).Except(before).ToList())
            {
                if (c.gameObject.Live)
                {
                    if (!awoken.Contains(c))
                    {
                        Awaken(c);
                    }
                    else if (c is Behaviour b && b.enabled)
                    {
                        Enabled(b);
                    }
                }
            }
        }

        /// <summary>
        /// Wakes what a new copy holds: Instantiate builds it silently.
        /// </summary>
        internal static void Activated(GameObject go)
        {
            foreach (Component c in go.GetComponentsInChildren<Component>(true).ToList())
            {
                if (c.gameObject.Live && !awoken.Contains(c))
                {
                    Awaken(c);
                }
            }
        }

        internal static void Awaken(Component c)
        {
            awoken.Add(c);
            Send(c, "Awake");
            if (c is Behaviour b && b.enabled && b.gameObject.Live)
            {
                Enabled(b);
            }
        }

        internal static void Enabled(Behaviour b)
        {
            Send(b, "OnEnable");
            if (!started.Contains(b))
            {
                pendingStart.Add(b);
            }
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed)
            {
                return;
            }
            if (o is GameObject go)
            {
                Change(go, () => go.activeSelf_ = false);
                Component[] all = go.GetComponentsInChildren<Component>(true);
                foreach (Component c in all)
                {
                    Send(c, "OnDestroy");
                }
                go.transform.Detach();
                foreach (Component c in all)
                {
                    c.destroyed = true;
                    c.gameObject.destroyed = true;
                }
            }
            else if (o is Component c)
            {
                if (c is Behaviour b && b.isActiveAndEnabled)
                {
                    Send(b, "OnDisable");
                }
                Send(c, "OnDestroy");
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else
            {
                o.destroyed = true;
            }
            objects.RemoveAll(g => g.destroyed);
            scripts.RemoveAll(m => m.destroyed);
            coroutines.RemoveAll(co => co.owner.destroyed);
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (!methods.TryGetValue((type, name), out MethodInfo found))
            {
                for (Type t = type; t != null && found == null; t = t.BaseType)
                {
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(m => m.Name == name && m.GetParameters().Length <= 1)
                        .OrderBy(m => m.GetParameters().Length).FirstOrDefault();
                }
                methods[(type, name)] = found;
            }
            return found;
        }

        /// <summary>
        /// Calls a message if the component has it; an exception is logged and the frame goes on.
        /// </summary>
        internal static void Send(Component c, string message, object argument = null)
        {
            MethodInfo m = FindMethod(c.GetType(), message);
            if (m != null)
            {
                Invoke(c, m, m.GetParameters().Length == 0 ? null : new[] { argument });
            }
        }

        internal static void Invoke(Component c, MethodInfo m, object[] args)
        {
            try
            {
                m.Invoke(c, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }

    public static class Resources
    {
        public static Object Load(string path)
        {
            return Host.resources.TryGetValue(path, out Object asset) ? asset : null;
        }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            // Only assets registered under a deeper path, such as "Music/Track 1" for "Music", are
            // returned; in Unity, a path that names a single asset also returns that asset.
            return Host.resources.Where(r => r.Key.StartsWith(path + "/") && systemTypeInstance.IsInstanceOfType(r.Value))
                .Select(r => r.Value).ToArray();
        }
    }
}
