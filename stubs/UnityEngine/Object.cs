// Stand-in for Unity's object model: Object, GameObject, Component, Behaviour and MonoBehaviour.
// Written from the plugin's calls; the frame loop that drives them is in World.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Base of everything the engine owns. A destroyed object compares equal to null, as in Unity.
    /// </summary>
    public class Object
    {
        private static int _nextId;
        private readonly int _id = ++_nextId;
        private string _name = string.Empty;

        internal bool destroyed;

        public virtual string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID()
        {
            return _id;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && IsNull(this);
        }

        public override int GetHashCode()
        {
            return _id;
        }

        /// <summary>Carried out at the end of the frame, as in Unity.</summary>
        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (!IsNull(obj))
            {
                World.ScheduleDestroy(obj, Time.time + t);
            }
        }

        /// <summary>Keeps the object's root through SceneManager.LoadScene.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                // A child object marks its root here, so the whole tree survives
                // SceneManager.LoadScene; Unity instead warns that DontDestroyOnLoad only works
                // for root GameObjects or components on them.
                go.transform.root.gameObject.keptOnLoad = true;
            }
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            return World.Components<T>().ToArray();
        }

        private static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keptOnLoad;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            World.Register(this);
        }

        public Transform transform { get; }

        /// <summary>A MonoBehaviour's Awake runs at once, as in Unity.</summary>
        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T), true);
            Attach(component);
            if (component is MonoBehaviour behaviour)
            {
                behaviour.Call("Awake");
            }
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault(c => c != null);
        }

        /// <summary>A sphere (radius 0.5) or cube (size 1) with its mesh, renderer and collider.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = type == PrimitiveType.Sphere ? Mesh.UnitSphere : Mesh.UnitCube;
            go.AddComponent<MeshRenderer>();
            // Any type other than Sphere gets the unit cube mesh and a BoxCollider in this stub,
            // whereas Unity gives Capsule and Cylinder a CapsuleCollider and Plane and Quad a
            // MeshCollider, each with its own mesh.
            if (type == PrimitiveType.Sphere)
            {
                go.AddComponent<SphereCollider>();
            }
            else
            {
                go.AddComponent<BoxCollider>();
            }
            return go;
        }

        private void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        /// <summary>Itself first, then up the parents.</summary>
        public T GetComponentInParent<T>() where T : Component
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>Itself and every descendant; no object is ever inactive in the stand-in.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            var found = new List<T>();
            Collect(transform, found);
            return found.ToArray();
        }

        private static void Collect<T>(Transform t, List<T> found) where T : Component
        {
            found.AddRange(t.gameObject.components.OfType<T>().Where(c => c != null));
            foreach (Transform child in t.children)
            {
                Collect(child, found);
            }
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    /// <summary>
    /// The frame loop calls the Awake, Update, LateUpdate, OnGUI and OnDestroy that a class
    /// declares, private or not.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();

        internal void Call(string message)
        {
            Type type = GetType();
            if (!Messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                }
                Messages[(type, message)] = method;
            }
            try
            {
                method?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                // Unity logs a behaviour's exception and goes on with the frame.
                Console.WriteLine("[Error  : Unity] " + e.InnerException);
            }
        }
    }
}
