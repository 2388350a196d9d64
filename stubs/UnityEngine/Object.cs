// A stand-in for the Unity engine: objects, game objects and components, with Unity's deferred
// Destroy and its "destroyed equals null" comparison. Not Unity's code.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool Destroyed;

        public string name { get; set; }

        /// <summary>
        /// Takes effect at the end of the frame; a null object is ignored.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject && !gameObject.Destroyed)
            {
                gameObject.Doomed = true;
                Host.Doomed.Add(gameObject);
            }
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var clone = new GameObject(original.name + "(Clone)");
            clone.transform.position = position;
            return clone;
        }

        public static T FindFirstObjectByType<T>() where T : Object
        {
            return Host.Live.SelectMany(o => o.Components).OfType<T>().FirstOrDefault();
        }

        public static void DontDestroyOnLoad(Object target)
        {
            ((target as Component)?.gameObject ?? (GameObject)target).Kept = true;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.Destroyed, bNull = b is null || b.Destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o && this == o;

        public override int GetHashCode() => base.GetHashCode();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new();
        internal bool Kept;
        internal bool Doomed;

        public GameObject(string name) : this(name, true)
        {
        }

        internal GameObject(string name, bool live)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            if (live)
            {
                Host.Live.Add(this);
            }
        }

        public Transform transform { get; }

        public static GameObject Find(string name) => Host.Live.FirstOrDefault(o => o.name == name);

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Adds the component and runs its Awake at once; Start waits for the next frame.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this, name = name };
            Components.Add(component);
            (component as MonoBehaviour)?.Call("Awake");
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;
    }

    public class Transform : Component
    {
        public Vector3 position { get; set; }
    }

    public class MonoBehaviour : Component
    {
        internal bool Started;

        /// <summary>
        /// Runs one of Unity's messages (Awake, Start, Update, OnApplicationQuit) if the script has
        /// it; what it throws is logged and the frame goes on.
        /// </summary>
        internal void Call(string message)
        {
            MethodInfo method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                method?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException);
            }
        }
    }
}
