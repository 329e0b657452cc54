// Stand-in for the Unity engine: plain objects, components and a player loop, with no rendering.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Copies only the components on this one object, with public fields copied and references
        /// into the source remapped to the copy; child objects are not cloned, unlike Unity, which
        /// clones the whole hierarchy.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Component
        {
            var source = original.gameObject;
            var copy = new GameObject(source.name);
            copy.SetActive(source.activeSelf);
            var map = new Dictionary<object, object> { [source] = copy };
            foreach (var c in source.components)
            {
                map[c] = c is Transform ? copy.transform : copy.AddComponent(c.GetType());
            }
            foreach (var pair in map.Where(p => p.Key is Component))
            {
                foreach (var field in pair.Key.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    var value = field.GetValue(pair.Key);
                    field.SetValue(pair.Value, value != null && map.TryGetValue(value, out var own) ? own : value);
                }
            }
            copy.transform.parent = parent;
            return (T)map[original];
        }
    }

    public class GameObject : Object
    {
        public static List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public Transform transform;
        public bool activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            // Every object here gets a RectTransform, whereas Unity's new GameObject gets a plain
            // Transform.
            transform = AddComponent<RectTransform>();
            All.Add(this);
        }

        /// <summary>
        /// Only the flag changes here; Unity also sends OnEnable or OnDisable, and children follow
        /// in the hierarchy.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.components.OfType<T>().FirstOrDefault();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (t.TryGetComponent<T>(out var found)) return found;
            }
            return default;
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (var g in GameObject.All.Where(g => includeInactive || g.activeSelf))
            {
                for (var t = g.transform; t != null; t = t.parent)
                {
                    if (t == transform && g.transform.TryGetComponent<T>(out var found)) return found;
                }
            }
            return default;
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
    }

    public class Transform : Component
    {
        /// <summary>
        /// A child's position does not follow its parent here, unlike Unity's world position.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation;
        public Transform parent;
        public Vector3 eulerAngles => rotation.eulerAngles;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// Taken from the parent's position here, whereas Unity measures it from the anchors.
        /// </summary>
        public Vector2 anchoredPosition => parent == null ? new Vector2(position.x, position.y)
            : new Vector2(position.x - parent.position.x, position.y - parent.position.y);
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector2Int
    {
        public int x, y;

        public Vector2Int(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y) : this(x, y, 0) { }

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => new Vector3(Mathf.Lerp(a.x, b.x, t), Mathf.Lerp(a.y, b.y, t), Mathf.Lerp(a.z, b.z, t));
    }

    public struct Quaternion
    {
        public Vector3 eulerAngles;
        public static Quaternion identity => default;

        public static Quaternion Euler(float x, float y, float z) => new Quaternion { eulerAngles = new Vector3(x, y, z) };
    }

    public static class Mathf
    {
        public static float Lerp(float a, float b, float t)
        {
            t = Math.Clamp(t, 0f, 1f);
            return a * (1 - t) + b * t;
        }
    }

    public static class Random
    {
        private static System.Random random = new System.Random();

        public static void InitState(int seed) => random = new System.Random(seed);
        public static int Range(int min, int max) => random.Next(min, max);
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
    }

    public static class Time
    {
        public static float deltaTime;
    }

    public class Animator : Component
    {
        public List<string> Triggers = new List<string>();

        /// <summary>
        /// Only records and prints the name; no animation state changes, unlike Unity.
        /// </summary>
        public void SetTrigger(string trigger)
        {
            Triggers.Add(trigger);
            Console.WriteLine($"{gameObject.name}: {trigger}");
        }
    }

    public enum RenderMode { ScreenSpaceCamera }

    public class Canvas : Component
    {
        public RenderMode renderMode;
        public Camera worldCamera;
    }

    public class Camera : Component
    {
    }

    public class SpaceAttribute : Attribute
    {
        public readonly float height;

        public SpaceAttribute(float height) => this.height = height;
    }

    public class Sprite : Object
    {
    }

    public class Material : Object
    {
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying;

        public void Play() => isPlaying = true;
    }

    public class MainThreadContext : SynchronizationContext
    {
        public static MainThreadContext Instance = new MainThreadContext();
        private readonly List<(SendOrPostCallback, object)> posted = new List<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback callback, object state)
        {
            lock (posted) posted.Add((callback, state));
        }

        internal void RunPosted()
        {
            (SendOrPostCallback, object)[] now;
            lock (posted)
            {
                now = posted.ToArray();
                posted.Clear();
            }
            foreach (var (callback, state) in now) callback(state);
        }
    }

    public static class PlayerLoop
    {
        public static void RunFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            MainThreadContext.Instance.RunPosted();
            var behaviours = GameObject.All.Where(g => g.activeSelf).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
            // Awake, OnEnable and other messages are never sent here, unlike Unity.
            foreach (var b in behaviours.Where(b => !b.started))
            {
                b.started = true;
                Call(b, "Start");
            }
            foreach (var b in behaviours.Where(b => b.gameObject.activeSelf))
            {
                Call(b, "Update");
            }
        }

        private static void Call(MonoBehaviour behaviour, string name)
        {
            for (var type = behaviour.GetType(); type != null; type = type.BaseType)
            {
                var method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (method == null) continue;
                method.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
                return;
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Sprite sprite;
    }
}
