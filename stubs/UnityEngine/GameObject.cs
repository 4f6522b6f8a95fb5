// Stand-in for the Unity engine (UnityEngine): GameObject, Component and messages by name.
// Not Unity's code; written from the game's calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf_ = true;
        /// <summary>
        /// A prefab or other asset: outside the scene, it gets no messages and Find skips it.
        /// </summary>
        internal bool isAsset;
        readonly Transform transform_;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform_ = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform_.go = this;
            this.components.Add(transform_);
            Host.objects.Add(this);
            foreach (Type t in components.Where(t => t != typeof(RectTransform)))
            {
                AddComponent(t);
            }
        }

        public Transform transform { get { return transform_; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return activeSelf_; } }

        public bool activeInHierarchy
        {
            get { return activeSelf_ && !destroyed && (transform_.parent == null || transform_.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// In the scene, active, and the scene loaded: the state in which scripts get messages.
        /// </summary>
        internal bool Live
        {
            get { return !Host.Loading && activeInHierarchy && !transform_.root.gameObject.isAsset; }
        }

        public void SetActive(bool value)
        {
            if (value == activeSelf_)
            {
                return;
            }
            Host.Change(this, () => activeSelf_ = value);
        }

        public static GameObject Find(string name)
        {
            // Only an exact object name is matched here, whereas Unity's GameObject.Find also
            // accepts a hierarchy path written with slashes, such as "Parent/Child".
            return Host.SceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        internal Component AddComponentSilently(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour m)
            {
                Host.scripts.Add(m);
            }
            return c;
        }

        public Component AddComponent(Type type)
        {
            Component c = AddComponentSilently(type);
            // Before the first Host.Frame, Loading keeps Live false, so the new component's Awake
            // and OnEnable wait for that frame; Unity calls Awake inside AddComponent when the
            // object is active in a loaded scene.
            if (Live)
            {
                Host.Awaken(c);
            }
            return c;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>
        /// Matches the type itself, a base type or an interface.
        /// </summary>
        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public T[] GetComponents<T>()
        {
            return components.Where(c => !c.destroyed).OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        /// <summary>
        /// This object and its descendants, depth first in child order.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            found.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform)
            {
                Collect(child.gameObject, includeInactive, found);
            }
        }

        /// <summary>
        /// Calls the method of that name, of any visibility, on every script of an active object.
        /// </summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (!Deliver(this, methodName, value) && options == SendMessageOptions.RequireReceiver && activeInHierarchy)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (GameObject go in GetComponentsInChildren<Transform>().Select(t => t.gameObject))
            {
                received |= Deliver(go, methodName, parameter);
            }
            if (!received && options == SendMessageOptions.RequireReceiver && activeInHierarchy)
            {
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
            }
        }

        static bool Deliver(GameObject go, string methodName, object value)
        {
            bool received = false;
            if (!go.activeInHierarchy)
            {
                return false;
            }
            foreach (Component c in go.components.ToList())
            {
                if (c is MonoBehaviour && !c.destroyed)
                {
                    MethodInfo m = Host.FindMethod(c.GetType(), methodName);
                    if (m != null)
                    {
                        received = true;
                        ParameterInfo[] ps = m.GetParameters();
                        object[] args = ps.Length == 0 ? null : new[] { value };
                        if (ps.Length > 0 && value != null && !ps[0].ParameterType.IsInstanceOfType(value))
                        {
                            try
                            {
                                args[0] = Convert.ChangeType(value, ps[0].ParameterType, CultureInfo.InvariantCulture);
                            }
                            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
                            {
                                Debug.LogError("Failed to call function " + methodName + " of class " + c.GetType().Name + ": " + value + " is no " + ps[0].ParameterType.Name);
                                continue;
                            }
                        }
                        Host.Invoke(c, m, args);
                    }
                }
            }
            return received;
        }
    }

    public class Component : Object
    {
        [NonSerialized]
        internal GameObject go;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }

        public override string name
        {
            get { return go.name; }
            set { go.name = value; }
        }

        public Component GetComponent(Type type) { return go.GetComponent(type); }
        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return go.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            go.SendMessage(methodName, value, options);
        }

        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            go.BroadcastMessage(methodName, parameter, options);
        }
    }

    public class Behaviour : Component
    {
        bool enabled_ = true;

        public bool enabled
        {
            get { return enabled_; }
            set
            {
                if (value == enabled_)
                {
                    return;
                }
                bool was = isActiveAndEnabled && Host.awoken.Contains(this);
                enabled_ = value;
                if (value && gameObject.Live && Host.awoken.Contains(this))
                {
                    Host.Enabled(this);
                }
                else if (!value && was)
                {
                    Host.Send(this, "OnDisable");
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return enabled_ && gameObject.Live; }
        }
    }
}
