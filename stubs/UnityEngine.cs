// Stand-in for Unity's UnityEngine and UnityEngine.Networking assemblies: plain objects with the members the
// plugin and the other stand-ins call. Not the engine: nothing is rendered, simulated or sent over a network.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Only a null reference is false here; in Unity a destroyed object is false as well.
        /// </summary>
        public static implicit operator bool(Object o) => !(o is null);

        /// <summary>
        /// A copy as Unity makes it: a GameObject comes with copies of its components and children, and
        /// references between them point at the copies; arrays are copied; assets stay shared.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            var copies = new Dictionary<Object, Object>();
            var copy = original is GameObject gameObject ? CopyTree(gameObject, copies) : Copy(original, copies);
            foreach (var made in copies.Values)
            {
                for (var type = made.GetType(); type != null; type = type.BaseType)
                {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var value = field.GetValue(made);
                        if (value is Object reference && copies.TryGetValue(reference, out var referenceCopy))
                        {
                            field.SetValue(made, referenceCopy);
                        }
                        else if (value is Array array)
                        {
                            var arrayCopy = (Array)array.Clone();
                            for (int i = 0; i < arrayCopy.Length; i++)
                            {
                                if (arrayCopy.GetValue(i) is Object element && copies.TryGetValue(element, out var elementCopy))
                                {
                                    arrayCopy.SetValue(elementCopy, i);
                                }
                            }
                            field.SetValue(made, arrayCopy);
                        }
                    }
                }
            }
            return (T)copy;
        }

        /// <summary>
        /// The copy keeps the original's name; Unity adds "(Clone)" to it.
        /// </summary>
        private static Object Copy(Object original, Dictionary<Object, Object> copies) => copies[original] = (Object)original.MemberwiseClone();

        private static GameObject CopyTree(GameObject original, Dictionary<Object, Object> copies)
        {
            var copy = (GameObject)Copy(original, copies);
            copy.components = original.components.Select(component => (Component)Copy(component, copies)).ToList();
            copy.transform.children = original.transform.children.Select(child => CopyTree(child.gameObject, copies).transform).ToList();
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
        }

        public Transform transform => (Transform)components[0];

        /// <summary>Adds the component and calls its Awake, as Unity does.</summary>
        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T));
            component.gameObject = this;
            components.Add(component);
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() where T : Component =>
            GetComponent<T>() ?? transform.children.Select(child => child.gameObject.GetComponentInChildren<T>()).FirstOrDefault(found => found != null);
    }

    public class Component : Object
    {
        public GameObject gameObject;
    }

    public class Transform : Component
    {
        public Vector3 localScale = Vector3.one;
        internal List<Transform> children = new List<Transform>();
    }

    public class MonoBehaviour : Component { }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x; this.y = y; this.z = z;
        }

        public static Vector3 one => new Vector3(1f, 1f, 1f);

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Color { }

    public class Texture : Object { }

    public class Texture2D : Texture { }

    public class Sprite : Object { }

    public class Material : Object
    {
        public string[] shaderKeywords;
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        /// <summary>An int from min to max, max excluded.</summary>
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class Time
    {
        public static float fixedDeltaTime = 0.02f;
    }

    public static class Debug
    {
        /// <summary>
        /// Warnings go to standard output here, where the tests capture them; Unity writes them to
        /// its log.
        /// </summary>
        public static void LogWarning(object message) => Console.WriteLine(message);
    }
}

namespace UnityEngine.Networking
{
    public class NetworkIdentity : MonoBehaviour
    {
        public bool localPlayerAuthority;
    }
}
