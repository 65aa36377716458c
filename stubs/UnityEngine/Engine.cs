// Stand-in for the Unity engine (UnityEngine): objects, components, the frame loop with its coroutines,
// resources and the few services the game's code calls. Nothing is rendered. Prefabs are not written: a
// placeholder object stands in for each, and a new component's empty GameObject or component fields are
// filled with child objects of that name before its Awake runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public string name { get; set; }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            if (a is null || b is null)
            {
                return (a is null || a.destroyed) && (b is null || b.destroyed);
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static void Destroy(Object obj)
        {
            // Destruction happens at once here, so a destroyed object equals null on the very next
            // line, whereas Unity waits until the current frame's updates are over.
            obj.destroyed = true;
            if (obj is GameObject gameObject)
            {
                foreach (Transform child in gameObject.transform.children.ToArray())
                {
                    Destroy(child.gameObject);
                }
                gameObject.components.ForEach(component => { component.destroyed = true; FrameLoop.Stop(component); });
                GameObject.all.Remove(gameObject);
            }
        }

        // A clone of a placeholder prefab is a placeholder under the parent.
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            // Only the name and the placeholder flag carry over; Unity would also copy the
            // original's components and children.
            GameObject clone = new GameObject(original.name + "(Clone)") { placeholder = original.placeholder };
            clone.transform.SetParent(parent);
            return clone;
        }

        public static T[] FindObjectsOfType<T>() where T : Component
        {
            return GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        // A placeholder answers GetComponent<T> with a new T the first time.
        internal bool placeholder;
        private bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new RectTransform { gameObject = this };
            components.Add(transform);
            all.Add(this);
        }

        public Transform transform { get; }
        public GameObject gameObject => this;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            // Only the flag changes: no OnEnable or OnDisable runs and the object's coroutines
            // keep going, whereas Unity stops them when it deactivates the object.
            active = value;
        }

        public static GameObject Find(string name)
        {
            return all.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault() ?? (placeholder ? AddComponent<T>() : null);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return transform;
            }
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            for (Type declaring = type; declaring != typeof(MonoBehaviour) && declaring != null; declaring = declaring.BaseType)
            {
                foreach (FieldInfo field in declaring.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && field.GetValue(component) == null)
                    {
                        if (field.FieldType == typeof(GameObject))
                        {
                            // A plain object of the prefab (a board or a message) waits hidden until it is shown.
                            field.SetValue(component, Child(field.Name, true));
                        }
                        else if (typeof(Component).IsAssignableFrom(field.FieldType))
                        {
                            field.SetValue(component, Child(field.Name, false).AddComponent(field.FieldType));
                        }
                    }
                }
            }
            // Awake is the only message sent; Unity would also call OnEnable and, before the next
            // frame, Start.
            type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            return component;
        }

        private GameObject Child(string childName, bool bare)
        {
            GameObject child = new GameObject(childName) { placeholder = bare, active = !bare };
            child.transform.SetParent(transform);
            return child;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            return InTree(transform).Where(c => c.gameObject.activeInHierarchy).OfType<T>().FirstOrDefault();
        }

        private static IEnumerable<Component> InTree(Transform root)
        {
            return root.gameObject.components.Concat(root.children.SelectMany(InTree));
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localScale = Vector3.one;
        public Transform parent { get; private set; }

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return FrameLoop.Start(this, routine);
        }

        public void StopAllCoroutines()
        {
            FrameLoop.Stop(this);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Component owner;
        private readonly IEnumerator routine;
        internal object wait;
        private float resumeAt;
        internal bool done;

        internal Coroutine(Component owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal bool Ready => wait is WaitForSeconds ? Time.time >= resumeAt
            : wait is Coroutine nested ? nested.done
            : !(wait is AsyncOperation operation) || operation.isDone;

        // Runs the routine to its next yield; as in Unity, an exception is logged and ends the coroutine.
        internal void Step()
        {
            try
            {
                done = !routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.Log(e);
                done = true;
            }
            wait = done ? null : routine.Current;
            if (wait is WaitForSeconds seconds)
            {
                resumeAt = Time.time + seconds.seconds;
            }
        }
    }

    public static class Time
    {
        // Game time, on the stand-in's own clock: it moves only as the host runs frames.
        public static float time { get; private set; }

        internal static void Advance(float seconds)
        {
            time += seconds;
        }
    }

    // Not Unity's: the host's call that runs frames. A web request answers within the frame that waits for it.
    public static class FrameLoop
    {
        public const float FrameTime = 0.05f;
        private static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(Component owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(owner, routine);
            coroutine.Step();
            if (!coroutine.done)
            {
                running.Add(coroutine);
            }
            return coroutine;
        }

        internal static void Stop(Component owner)
        {
            running.ForEach(c => c.done |= ReferenceEquals(c.owner, owner));
        }

        // Runs frames until the span of game time has passed and no coroutine waits for a web request.
        public static void Run(float seconds)
        {
            float end = Time.time + seconds;
            while (Time.time < end || running.Exists(c => !c.done && c.wait is AsyncOperation))
            {
                running.ForEach(c => (c.wait as AsyncOperation)?.Wait());
                Time.Advance(FrameTime);
                foreach (Coroutine coroutine in running.ToArray())
                {
                    if (!coroutine.done && coroutine.Ready)
                    {
                        coroutine.Step();
                    }
                }
                running.RemoveAll(c => c.done);
            }
        }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 one => new Vector3(1f, 1f, 1f);
    }

    public static class Mathf
    {
        public static float Min(float a, float b)
        {
            return a < b ? a : b;
        }
    }

    public static class Application
    {
        // Settable by the host; Unity's is the player's own folder.
        public static string persistentDataPath { get; set; } = Path.Combine(Environment.CurrentDirectory, "persistent");

        public static event Action quitting;

        public static void Quit()
        {
            // Only the quitting event is raised and the program goes on, whereas Unity's Quit also
            // ends the built player.
            quitting?.Invoke();
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public byte[] bytes { get; }
        public string text => Encoding.UTF8.GetString(bytes);
    }

    // Loads from the Resources folder beside the program; a prefab is a placeholder object.
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(GameObject))
            {
                // Every call makes a new object that joins the scene, whatever the path; Unity
                // returns the stored asset, or null when none is at the path.
                return new GameObject(Path.GetFileName(path)) { placeholder = true } as T;
            }
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
            string file = Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            return file == null ? null : new TextAsset(File.ReadAllBytes(file)) as T;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get; } =
            Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant();
    }
}
