// Stand-in for the Unity engine's objects, game objects and components: not Unity, only a plain
// replacement with the members that the library calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum HideFlags
    {
        None = 0
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }

    public class Object
    {
        static readonly List<Object> Live = new List<Object>();
        volatile bool _destroyed;
        string _name;

        public virtual string name
        {
            get => _name;
            set => _name = value;
        }

        public HideFlags hideFlags { get; set; }

        internal void Register()
        {
            lock (Live)
            {
                Live.Add(this);
            }
        }

        /// <summary>
        /// The live objects of a type, in the order they were made; safe from any thread.
        /// </summary>
        internal static T[] FindAll<T>()
        {
            lock (Live)
            {
                return Live.OfType<T>().ToArray();
            }
        }

        static bool IsNull(Object obj)
        {
            return ReferenceEquals(obj, null) || obj._destroyed;
        }

        public static implicit operator bool(Object obj)
        {
            return !IsNull(obj);
        }

        public static bool operator ==(Object a, Object b)
        {
            return IsNull(a) ? IsNull(b) : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object obj ? this == obj : other == null && IsNull(this);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Destroys at once: a game object with its children and components, a behaviour getting
        /// OnDisable (when enabled on an active object) and then OnDestroy.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!obj)
            {
                return;
            }
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.Children.ToArray())
                {
                    Destroy(child.gameObject);
                }
                foreach (var component in go.Components.ToArray())
                {
                    Destroy(component);
                }
            }
            else if (obj is Behaviour behaviour)
            {
                if (behaviour.enabled && behaviour.gameObject.activeSelf)
                {
                    Engine.Send(behaviour, "OnDisable");
                }
                Engine.Send(behaviour, "OnDestroy");
            }
            if (obj is Component destroyed)
            {
                destroyed.gameObject.Components.Remove(destroyed);
            }
            // The object tests as null from this point on, whereas Unity destroys it only after
            // the current Update loop, so there it still tests as live until then.
            obj._destroyed = true;
            lock (Live)
            {
                Live.Remove(obj);
            }
        }

        /// <summary>
        /// Keeps the object's game object when a single scene load destroys the others.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            ((target as Component)?.gameObject ?? (GameObject)target).Kept = true;
        }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            Engine.CheckMainThread("FindObjectsOfTypeAll");
            return Object.FindAll<T>();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        internal bool Kept;

        public GameObject(string name)
        {
            Engine.CheckMainThread("GameObject");
            this.name = name;
            Register();
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public bool activeSelf { get; private set; } = true;

        /// <summary>
        /// Makes the component; a behaviour gets Awake, then OnEnable when its object is active.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            Components.Add(component);
            component.Register();
            if (component is Behaviour behaviour)
            {
                // Awake is sent even when the object is inactive in this stub; Unity delays Awake
                // until the object first becomes active.
                Engine.Send(behaviour, "Awake");
                if (behaviour && activeSelf && behaviour.enabled)
                {
                    Engine.Send(behaviour, "OnEnable");
                }
            }
            return component;
        }

        public T GetComponent<T>()
        {
            return Components.OfType<T>().FirstOrDefault();
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value)
            {
                return;
            }
            activeSelf = value;
            // Only this object's own behaviours get OnEnable or OnDisable here; Unity also sends
            // them to the behaviours of its children, whose activeInHierarchy changes with it.
            foreach (var behaviour in Components.OfType<Behaviour>().Where(b => b.enabled).ToArray())
            {
                Engine.Send(behaviour, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();
        Transform _parent;

        /// <summary>
        /// Positions are plain stored values here, so moving a parent leaves its children's
        /// position unchanged, unlike Unity, where a child's world position follows its parent.
        /// </summary>
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);

        public Transform parent
        {
            get => _parent;
            set
            {
                _parent?.Children.Remove(this);
                _parent = value;
                value?.Children.Add(this);
            }
        }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value)
                {
                    return;
                }
                _enabled = value;
                if (gameObject.activeSelf)
                {
                    Engine.Send(this, value ? "OnEnable" : "OnDisable");
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Runs the routine to its first yield at once; the frames resume it until it ends or this
        /// behaviour is destroyed.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Coroutines.Start(this, routine);
        }
    }
}
