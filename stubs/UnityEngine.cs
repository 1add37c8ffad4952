// Stand-in for the UnityEngine engine, which can't be had outside the editor or a player build.
// It holds only the members that src/ uses, doing plain work: Debug writes to the standard streams,
// persistent data lives in ./PersistentData, and the scene types keep their own arithmetic.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Console.Out.WriteLine(message); }
        /// <summary>
        /// Warnings and errors go to standard error and messages to standard output here, while
        /// Unity sends all three to its Console and log file.
        /// </summary>
        public static void LogWarning(object message) { Console.Error.WriteLine(message); }
        public static void LogError(object message) { Console.Error.WriteLine(message); }
    }

    public static class Application
    {
        /// <summary>Nothing here runs in play mode.</summary>
        public static bool isPlaying => false;

        /// <summary>The folder PersistentData under the current directory, created when read.</summary>
        public static string persistentDataPath => Directory.CreateDirectory(Path.Combine(Directory.GetCurrentDirectory(), "PersistentData")).FullName;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        /// <summary>
        /// The header text is dropped here, whereas Unity keeps it in a public header field for the
        /// Inspector to draw.
        /// </summary>
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        /// <summary>
        /// The tooltip text is dropped too, while Unity keeps it in a public tooltip field.
        /// </summary>
        public TooltipAttribute(string tooltip) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class Object
    {
        public string name;
    }

    public class GameObject : Object
    {
        readonly List<Component> components = new List<Component>();

        public Transform transform { get; }

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

        /// <summary>The object's own components first, then those of every descendant.</summary>
        public T[] GetComponentsInChildren<T>()
        {
            List<T> found = components.OfType<T>().ToList();
            foreach (Transform child in transform.children)
                found.AddRange(child.gameObject.GetComponentsInChildren<T>());
            return found.ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 position;

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                parentTransform?.children.Add(this);
            }
        }
    }

    public class Renderer : Component
    {
        public Bounds bounds;
        public bool enabled = true;
    }

    public class Camera : Component
    {
        public float fieldOfView = 60f;
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            extents = size * 0.5f;
        }

        /// <summary>Grows the box to cover another box as well.</summary>
        public void Encapsulate(Bounds other)
        {
            Vector3 min = center - extents, max = center + extents;
            Vector3 otherMin = other.center - other.extents, otherMax = other.center + other.extents;
            min = new Vector3(Math.Min(min.x, otherMin.x), Math.Min(min.y, otherMin.y), Math.Min(min.z, otherMin.z));
            max = new Vector3(Math.Max(max.x, otherMax.x), Math.Max(max.y, otherMax.y), Math.Max(max.z, otherMax.z));
            center = (min + max) * 0.5f;
            extents = (max - min) * 0.5f;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 forward => new Vector3(0f, 0f, 1f);

        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
    }

    public static class Mathf
    {
        public const float Deg2Rad = (float)(Math.PI / 180.0);

        public static float Sin(float f) { return (float)Math.Sin(f); }
    }
}
