// Stand-in for the Unity engine's object model: objects, game objects, components, their life
// cycle (Awake, OnEnable, Start, Update, OnGUI), coroutines, Instantiate and Destroy, and the frame
// loop that the host drives through Host. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        internal bool destroyed;

        private static bool Dead(Object o)
        {
            return o is null || o.destroyed;
        }

        // As in the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            return Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Engine.Clone(original, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Engine.Clone(original, copy =>
            {
                copy.transform.position = position;
                copy.transform.rotation = rotation;
            });
        }

        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj != null)
            {
                Engine.destroyQueue.Add((obj, Time.time + t));
            }
        }

        internal virtual Object Copy()
        {
            return (Object)MemberwiseClone();
        }
    }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        internal bool active = true;

        public Transform transform { get; private set; }

        public GameObject(string name)
        {
            this.name = name;
            Attach(transform = new Transform());
            Engine.objects.Add(this);
        }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        internal void Attach(Component component)
        {
            component.gameObject = this;
            if (component is Transform t && transform != null)
            {
                t.SetParentRaw(transform.parent);
                transform.SetParentRaw(null);
                components.Remove(transform);
                transform = t;
            }
            components.Add(component);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            Attach(component);
            if (activeInHierarchy)
            {
                Engine.Wake(component);
            }
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Unlike Unity, switching an object off sends no OnDisable to its behaviours.
        /// </summary>
        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            active = value;
            if (!was && activeInHierarchy)
            {
                Engine.WakeTree(this);
            }
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().mesh = new Mesh();
            go.AddComponent<MeshRenderer>();
            return go;
        }

        internal GameObject CopyTree(Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(name) { active = active };
            copy.components.Clear();
            map[this] = copy;
            foreach (var component in components)
            {
                var c = (Component)component.Copy();
                map[component] = c;
                copy.components.Add(c);
                c.gameObject = copy;
                if (ReferenceEquals(component, transform))
                {
                    copy.transform = (Transform)c;
                }
            }
            copy.transform.SetParentRaw(parent);
            foreach (var child in transform.children)
            {
                child.gameObject.CopyTree(copy.transform, map);
            }
            return copy;
        }

        internal void DestroyNow()
        {
            foreach (var child in transform.children.ToList())
            {
                child.gameObject.DestroyNow();
            }
            destroyed = true;
            foreach (var component in components)
            {
                component.destroyed = true;
            }
            transform.SetParentRaw(null);
            Engine.objects.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field. Unlike Unity, setting it sends neither OnEnable nor OnDisable.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        public void StartCoroutine(IEnumerator routine)
        {
            Engine.Step(new Engine.Routine { owner = this, body = routine });
        }

        /// <summary>
        /// Unlike Unity, whose Instantiate copies only serialized fields, every field of the
        /// behaviour is copied here, private and non-serialized ones included.
        /// </summary>
        internal override Object Copy()
        {
            var copy = (MonoBehaviour)base.Copy();
            copy.awoken = copy.started = false;
            return copy;
        }
    }

    public class ScriptableObject : Object
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame
    {
    }

    public sealed class WaitForFixedUpdate
    {
    }

    public static class Time
    {
        // Every frame lasts 1/60 s.
        public static float deltaTime { get; } = 1f / 60f;
        public static float unscaledDeltaTime { get { return deltaTime; } }
        public static float time { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("ERROR: " + message);
        }
    }

    public static class Application
    {
        /// <summary>
        /// Only stored: frames run as fast as the host calls them, whatever this is set to.
        /// </summary>
        public static int targetFrameRate;
    }

    internal static class Engine
    {
        internal sealed class Routine
        {
            internal MonoBehaviour owner;
            internal IEnumerator body;
            internal object wait;
            internal float due;
            internal int frame;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<(Object obj, float due)> destroyQueue = new List<(Object, float)>();
        internal static readonly List<Action> later = new List<Action>();
        private static readonly List<Routine> routines = new List<Routine>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal static int frame;

        // Services answer on a later frame through this queue.
        internal static void Later(Action action)
        {
            later.Add(action);
        }

        internal static void Wake(Component component)
        {
            if (component is MonoBehaviour behaviour && !behaviour.destroyed)
            {
                if (!behaviour.awoken)
                {
                    behaviour.awoken = true;
                    Send(behaviour, "Awake");
                }
                if (behaviour.enabled)
                {
                    Send(behaviour, "OnEnable");
                }
            }
        }

        internal static void WakeTree(GameObject go)
        {
            foreach (var component in go.components.ToList())
            {
                Wake(component);
            }
            foreach (var child in go.transform.children.ToList())
            {
                if (child.gameObject.activeSelf)
                {
                    WakeTree(child.gameObject);
                }
            }
        }

        internal static Object Clone(Object original, Action<GameObject> place)
        {
            var root = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var copy = root.CopyTree(null, map);
            copy.name += "(Clone)";
            foreach (var behaviour in map.Values.OfType<MonoBehaviour>())
            {
                Remap(behaviour, map);
            }
            place?.Invoke(copy);
            copy.active = false;
            copy.SetActive(root.activeSelf);
            return map[original];
        }

        // References inside the copied hierarchy are pointed at the copies, lists and arrays included.
        private static void Remap(MonoBehaviour behaviour, Dictionary<Object, Object> map)
        {
            for (var type = behaviour.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var value = field.GetValue(behaviour);
                    if (value is Object o)
                    {
                        field.SetValue(behaviour, map.TryGetValue(o, out var mapped) ? mapped : o);
                    }
                    else if (value is Array array && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
                    {
                        var copy = (Array)array.Clone();
                        for (int i = 0; i < copy.Length; i++)
                        {
                            if (copy.GetValue(i) is Object item && map.TryGetValue(item, out var m))
                            {
                                copy.SetValue(m, i);
                            }
                        }
                        field.SetValue(behaviour, copy);
                    }
                    else if (value is IList list && field.FieldType.IsGenericType && typeof(Object).IsAssignableFrom(field.FieldType.GetGenericArguments()[0]))
                    {
                        var copy = (IList)Activator.CreateInstance(field.FieldType);
                        foreach (var item in list)
                        {
                            copy.Add(item is Object io && map.TryGetValue(io, out var m) ? m : item);
                        }
                        field.SetValue(behaviour, copy);
                    }
                }
            }
        }

        // Messages are found by name at any visibility, as the engine does.
        internal static void Send(MonoBehaviour behaviour, string message, params object[] args)
        {
            var key = (behaviour.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
            {
                for (var type = behaviour.GetType(); method == null && type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                }
                messages[key] = method;
            }
            if (method != null)
            {
                Guard(() => method.Invoke(behaviour, args));
            }
        }

        // An exception in a script is logged and the frame goes on.
        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                var inner = e is TargetInvocationException t ? t.InnerException : e;
                Console.WriteLine("Exception: " + inner);
            }
        }

        internal static IEnumerable<MonoBehaviour> Behaviours()
        {
            return objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<MonoBehaviour>().Where(b => b.enabled).ToList();
        }

        private static bool Live(MonoBehaviour behaviour)
        {
            return !behaviour.destroyed && behaviour.enabled && behaviour.gameObject.activeInHierarchy;
        }

        internal static void Step(Routine routine)
        {
            bool more = false;
            Guard(() => more = routine.body.MoveNext());
            if (!more)
            {
                routines.Remove(routine);
                return;
            }
            routine.wait = routine.body.Current;
            routine.frame = frame;
            if (routine.wait is WaitForSeconds seconds)
            {
                routine.due = Time.time + seconds.seconds;
            }
            if (!routines.Contains(routine))
            {
                routines.Add(routine);
            }
        }

        private static void Resume(Func<Routine, bool> ready)
        {
            foreach (var routine in routines.ToList())
            {
                if (routine.owner.destroyed || !routine.owner.gameObject.activeInHierarchy)
                {
                    routines.Remove(routine);
                }
                else if (ready(routine))
                {
                    Step(routine);
                }
            }
        }

        internal static void Frame()
        {
            frame++;
            Time.time += Time.deltaTime;
            Input.down = Input.pressed;
            Input.pressed = false;
            foreach (var action in later.ToList())
            {
                later.Remove(action);
                Guard(action);
            }
            foreach (var behaviour in Behaviours())
            {
                if (!behaviour.started && Live(behaviour))
                {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }
            }
            // One physics step per frame, where Unity runs fixed steps at their own rate.
            // FixedUpdate and LateUpdate are never sent.
            Physics.Step();
            Resume(r => r.wait is WaitForFixedUpdate && r.frame < frame);
            foreach (var behaviour in Behaviours())
            {
                if (behaviour.started && Live(behaviour))
                {
                    Send(behaviour, "Update");
                }
            }
            Resume(r => (r.wait == null && r.frame < frame) || (r.wait is WaitForSeconds && r.due <= Time.time));
            GUILayout.labels.Clear();
            foreach (var behaviour in Behaviours())
            {
                if (Live(behaviour))
                {
                    Send(behaviour, "OnGUI");
                }
            }
            GUILayout.click = null;
            Resume(r => r.wait is WaitForEndOfFrame);
            Input.down = false;
            foreach (var entry in destroyQueue.Where(e => e.due <= Time.time).ToList())
            {
                destroyQueue.Remove(entry);
                if (entry.obj is GameObject go)
                {
                    // Unlike Unity, destroying sends neither OnDisable nor OnDestroy.
                    go.DestroyNow();
                }
                else
                {
                    entry.obj.destroyed = true;
                    ((Component)entry.obj).gameObject.components.Remove((Component)entry.obj);
                }
            }
        }

        internal static void Clear()
        {
            foreach (var go in objects.ToList())
            {
                go.DestroyNow();
            }
            destroyQueue.Clear();
            routines.Clear();
        }
    }

    /// <summary>
    /// The host's side of the engine: loads a scene, runs frames, presses the mouse, clicks an IMGUI
    /// label and reads the IMGUI labels.
    /// </summary>
    public static class Host
    {
        public static void LoadScene(string name, Action build)
        {
            // Unlike Unity's SceneManager.LoadScene, which finishes loading in the next frame, the
            // old scene is removed and the new one built at once.
            SceneManagement.SceneManager.Load(name, build);
        }

        public static void Frame()
        {
            Engine.Frame();
        }

        public static void Run(float seconds)
        {
            for (int i = 0; i < Math.Round(seconds * 60); i++)
            {
                Engine.Frame();
            }
        }

        public static void Press(Vector3 position)
        {
            Input.mousePosition = position;
            Input.pressed = true;
        }

        public static void Click(string label)
        {
            GUILayout.click = label;
        }

        public static IReadOnlyList<string> Labels
        {
            get { return GUILayout.labels; }
        }

        public static IReadOnlyList<GameObject> Objects
        {
            get { return Engine.objects; }
        }
    }
}
