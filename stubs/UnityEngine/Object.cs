// Stands in for the Unity engine: objects, components and the hierarchy that the scripts in src/ use.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        // A destroyed object counts as null, as it does in the engine.
        public static implicit operator bool(Object obj)
        {
            return !ReferenceEquals(obj, null) && !obj.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            return a ? ReferenceEquals(a, b) : !b;
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        /// <summary>
        /// This only clones components: a GameObject passed here makes the cast give null and the
        /// next line throw, whereas Unity's Instantiate also copies GameObjects and other objects.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            Component component = original as Component;
            GameObject clone = component.gameObject.Clone();
            return (T)(Object)clone.components[component.gameObject.components.IndexOf(component)];
        }

        /// <summary>
        /// Destruction is immediate here: the object leaves the scene list, counts as null and gets
        /// OnDestroy before this returns, whereas Unity defers destruction to the end of the
        /// current frame.
        /// </summary>
        public static void Destroy(GameObject obj)
        {
            if (!obj) return;
            obj.destroyed = true;
            GameObject.all.Remove(obj);
            foreach (Transform child in obj.transform.children.ToArray())
            {
                Destroy(child.gameObject);
            }
            obj.transform.SetParent(null);
            foreach (Component component in obj.components)
            {
                component.destroyed = true;
                component.Send("OnDestroy");
            }
        }

        public static void DontDestroyOnLoad(GameObject target)
        {
            target.kept = true;
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool kept;

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            all.Add(this);
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        void Add(Component component)
        {
            component.gameObject = this;
            component.started = false;
            components.Add(component);
            // Awake is sent at once even on an inactive object, whereas Unity delays Awake until
            // the object first becomes active.
            component.Send("Awake");
        }

        internal GameObject Clone()
        {
            GameObject clone = new GameObject(name) { activeSelf = activeSelf };
            foreach (Component component in components)
            {
                clone.Add(component.Clone());
            }
            foreach (Transform child in transform.children)
            {
                child.gameObject.Clone().transform.SetParent(clone.transform, false);
            }
            return clone;
        }

        internal void Collect<T>(List<T> found)
        {
            found.AddRange(components.OfType<T>());
            foreach (Transform child in transform.children)
            {
                child.gameObject.Collect(found);
            }
        }
    }

    public class Component : Object
    {
        internal bool started;

        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        /// <summary>
        /// Components on inactive children are collected too, whereas Unity's
        /// GetComponentsInChildren without arguments skips inactive objects.
        /// </summary>
        public T[] GetComponentsInChildren<T>()
        {
            List<T> found = new List<T>();
            gameObject.Collect(found);
            return found.ToArray();
        }

        internal Component Clone()
        {
            return (Component)MemberwiseClone();
        }

        // The scripts' message methods are private, so they are found by name.
        internal void Send(string message)
        {
            MethodInfo method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            method?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
        }
    }
}
