// Plain stand-in for the Unity engine's API (objects, components and the live scene), written from the game's callers.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        // Destroying a component takes it off its GameObject; destroying a GameObject takes it,
        // with its components, out of the live scene.
        public static void Destroy(Object obj)
        {
            Component component = obj as Component;
            if (component != null)
            {
                if (component.gameObject != null)
                {
                    component.gameObject.components.Remove(component);
                }
                MonoBehaviour.live.Remove(component as MonoBehaviour);
                return;
            }

            GameObject gameObject = obj as GameObject;
            if (gameObject != null && GameObject.live.Remove(gameObject))
            {
                foreach (Component each in gameObject.components)
                {
                    MonoBehaviour.live.Remove(each as MonoBehaviour);
                }
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            live.Add(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            component.name = name;
            components.Add(component);
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null && live.Contains(this))
            {
                MonoBehaviour.live.Add(behaviour);
            }
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (Component component in components)
            {
                T found = component as T;
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }

    public class MonoBehaviour : Component
    {
        internal static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();

        // Set by the host once it has called this behaviour's Start.
        public bool Started { get; set; }

        // Every MonoBehaviour on a live GameObject, in the order they were added.
        public static MonoBehaviour[] GetLive()
        {
            return live.ToArray();
        }
    }
}

namespace UnityEngine.iOS
{
}
