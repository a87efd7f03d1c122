// Stand-in for the Unity engine (UnityEngine): objects and components, scenes' object lists, the frame
// loop with coroutines on a virtual clock, and the few value types and helpers the plug-in calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public bool destroyed;

        public virtual string name { get; set; }

        public static bool IsGone(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static implicit operator bool(Object o) => !IsGone(o);

        public static bool operator ==(Object a, Object b) => IsGone(a) ? IsGone(b) : ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => base.GetHashCode();

        public Object Copy() => (Object)MemberwiseClone();

        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            // Only a GameObject can be cloned here: a component fails this cast, whereas Unity
            // copies the component's GameObject and returns the clone's matching component; no
            // Awake is sent to the copies either.
            GameObject copy = ((GameObject)(Object)original).Clone(parent);
            copy.name += "(Clone)";
            return (T)(Object)copy;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in GameObject.all.ToList())
            {
                // Only the object's own activeSelf counts, while Unity also skips objects under an
                // inactive parent.
                if (go && go.activeSelf)
                {
                    foreach (Component c in go.components)
                    {
                        if (c is T found)
                        {
                            return found;
                        }
                    }
                }
            }
            return null;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            ((target as Component)?.gameObject ?? (GameObject)target).persistent = true;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; set; }

        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        public bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.Start(this, routine);
    }

    public sealed class GameObject : Object
    {
        public static List<GameObject> all = new List<GameObject>();

        public List<Component> components = new List<Component>();
        public bool persistent;
        public bool activeSelf = true;

        public int layer { get; set; }

        public Transform transform { get; }

        public GameObject gameObject => this;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            all.Add(this);
            transform = AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            Component component = (Component)Activator.CreateInstance(componentType);
            component.gameObject = this;
            components.Add(component);
            // Awake is sent at once even on an inactive object, and OnEnable never is; Unity holds
            // Awake until the object is active.
            Engine.SendMessage(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>()
        {
            // Inactive objects are searched as well, while Unity's default GetComponentInChildren
            // skips them.
            T found = GetComponent<T>();
            foreach (Transform child in transform.children)
            {
                if (found == null)
                {
                    found = child.gameObject.GetComponentInChildren<T>();
                }
            }
            return found;
        }

        /// <summary>
        /// Only the flag flips: no OnEnable or OnDisable is sent, and the object's coroutines keep
        /// running, whereas Unity stops them when the object deactivates.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        /// <summary>A name without '/' matches any active object; a path walks names from a root.</summary>
        public static GameObject Find(string name)
        {
            string[] parts = name.Split('/');
            if (parts.Length == 1)
            {
                return all.FirstOrDefault(go => go && go.activeSelf && go.name == name);
            }
            GameObject current = all.FirstOrDefault(go => go && go.transform.parent == null && go.name == parts[0]);
            foreach (string part in parts.Skip(1))
            {
                current = current?.transform.children.Select(t => t.gameObject).FirstOrDefault(go => go.name == part);
            }
            return current;
        }

        public GameObject Clone(Transform parent)
        {
            GameObject copy = new GameObject(name) { layer = layer, activeSelf = activeSelf };
            copy.transform.position = transform.position;
            copy.transform.localScale = transform.localScale;
            foreach (Component component in components.Where(c => !(c is Transform)))
            {
                Component clone = (Component)component.Copy();
                clone.gameObject = copy;
                if (clone is MonoBehaviour behaviour)
                {
                    behaviour.started = false;
                }
                copy.components.Add(clone);
            }
            foreach (Transform child in transform.children.ToList())
            {
                child.gameObject.Clone(copy.transform);
            }
            copy.transform.SetParent(parent);
            return copy;
        }

        /// <summary>
        /// Destruction happens at once and sends no OnDestroy, unlike Unity's Object.Destroy, which
        /// waits until after the current Update loop.
        /// </summary>
        public void Destroy()
        {
            destroyed = true;
            all.Remove(this);
            components.ForEach(c => c.destroyed = true);
            transform.children.ToList().ForEach(child => child.gameObject.Destroy());
        }
    }

    public class Transform : Component
    {
        public List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        /// <summary>
        /// position and localPosition are stored apart and never update each other, and SetParent
        /// touches neither; in Unity each follows from the other and the parent.
        /// </summary>
        public Vector3 position { get; set; }
        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);
        public Vector3 eulerAngles { get; set; }

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Unlike Unity's CreateInstance, no Awake or OnEnable is sent.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
        public FilterMode filterMode { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Takes a PNG file; its size is read from the header.</summary>
        public bool LoadImage(byte[] data)
        {
            // Only the PNG signature and the header's size fields are read: no pixels are decoded,
            // and JPG data gives false, where Unity decodes either format.
            if (data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G')
            {
                return false;
            }
            width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            // rect, pivot and pixelsPerUnit are ignored.
            return new Sprite { texture = texture };
        }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public class BoxCollider2D : Component
    {
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public float pitch = 1f;
        public bool loop;
        public float volume = 1f;
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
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

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    }

    public enum FilterMode { Bilinear, Point }

    public enum KeyCode { None }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine("[debug] " + message);
    }

    public static class Time
    {
        public const float Step = 0.02f;

        public static float time { get; set; }

        /// <summary>
        /// It equals time, which only Engine.Frame moves, by Step each frame, whereas Unity's
        /// unscaledTime follows real time and ignores the time scale.
        /// </summary>
        public static float unscaledTime => time;
    }

    public static class Mathf
    {
        public static int RoundToInt(float f) => (int)Math.Round(f);

        public static int Min(int a, int b) => Math.Min(a, b);

        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        public static int Range(int min, int max) => random.Next(min, max);
    }

    /// <summary>No keyboard is attached: no key goes down or up.</summary>
    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => false;

        public static bool GetKeyUp(KeyCode key) => false;
    }

    public static class Resources
    {
        public static T[] LoadAll<T>(string path) where T : Object => DiskCardGame.GameData.Assets(path).OfType<T>().ToArray();
    }

    public class WaitForSeconds
    {
        public float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class WaitForEndOfFrame
    {
    }

    public class WaitUntil
    {
        public Func<bool> predicate;

        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
    }

    public class WaitWhile
    {
        public Func<bool> predicate;

        public WaitWhile(Func<bool> predicate) => this.predicate = predicate;
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class SerializeField : Attribute
    {
    }

    /// <summary>A running coroutine: a stack of nested enumerators and what the top one waits for.</summary>
    public class Coroutine
    {
        public MonoBehaviour owner;
        public Stack<IEnumerator> stack = new Stack<IEnumerator>();
        public object waitingFor;
        public float waitUntilTime;
        public bool done;

        public bool Ready()
        {
            switch (waitingFor)
            {
                case WaitForSeconds _: return Time.time >= waitUntilTime;
                case WaitUntil until: return until.predicate();
                case WaitWhile whileTrue: return !whileTrue.predicate();
                case Coroutine other: return other.done;
                // WaitForEndOfFrame lands here and resumes on the next frame's coroutine pass, not
                // at the end of the same frame as in Unity.
                default: return true;
            }
        }

        public void Step()
        {
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                try
                {
                    if (!top.MoveNext())
                    {
                        stack.Pop();
                        continue;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("[error] " + e);
                    break;
                }
                if (top.Current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                waitingFor = top.Current;
                if (waitingFor is WaitForSeconds wait)
                {
                    waitUntilTime = Time.time + wait.seconds;
                }
                return;
            }
            done = true;
        }
    }

    /// <summary>
    /// The engine loop: each frame runs Start once and Update/ManagedUpdate on every active behaviour,
    /// then resumes the coroutines whose wait is over, then advances the clock.
    /// </summary>
    public static class Engine
    {
        public static List<Coroutine> running = new List<Coroutine>();
        static readonly Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();

        public static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { owner = owner };
            if (routine != null)
            {
                coroutine.stack.Push(routine);
                running.Add(coroutine);
            }
            coroutine.Step();
            return coroutine;
        }

        /// <summary>Calls a Unity message (Awake, Start, Update...) by name, private ones too.</summary>
        public static void SendMessage(Component target, string message)
        {
            string key = target.GetType().FullName + "." + message;
            if (!messages.TryGetValue(key, out MethodInfo method))
            {
                for (Type type = target.GetType(); type != null && method == null; type = type.BaseType)
                {
                    method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[key] = method;
            }
            try
            {
                method?.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine("[error] " + e.InnerException);
            }
        }

        public static void Frame()
        {
            foreach (GameObject go in GameObject.all.ToList())
            {
                foreach (MonoBehaviour behaviour in go.components.OfType<MonoBehaviour>().ToList())
                {
                    if (behaviour && go.activeSelf)
                    {
                        if (!behaviour.started)
                        {
                            behaviour.started = true;
                            SendMessage(behaviour, "Start");
                        }
                        SendMessage(behaviour, "Update");
                        SendMessage(behaviour, "ManagedUpdate");
                    }
                }
            }
            foreach (Coroutine coroutine in running.ToList())
            {
                if (!coroutine.owner)
                {
                    coroutine.done = true;
                }
                else if (!coroutine.done && coroutine.Ready())
                {
                    coroutine.Step();
                }
            }
            running.RemoveAll(c => c.done);
            Time.time += Time.Step;
        }

        /// <summary>Runs at least one frame, then frames until no coroutine is left or the cap is reached.</summary>
        public static void Run(int maxFrames = 100000)
        {
            int frames = 0;
            do
            {
                Frame();
            }
            while (running.Count > 0 && ++frames < maxFrames);
        }
    }
}
